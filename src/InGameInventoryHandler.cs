/*
 * Drives an in-game inventory window whose item grid switches between ship storage and research
 * inventory. Start sets the static instance, closes the window, wires the grid's click and hover
 * callbacks, and creates a hidden item info window under the scene's UI root, so Show, Hide and
 * the hover display rely on Start having run. The chosen storage type is kept in a static field,
 * so each Show restores the last view picked, even through a new handler.
 */
using UnityEngine;

public class InGameInventoryHandler : MonoBehaviour {
	
	public static InGameInventoryHandler instance = null;
	public GameObject itemInfoPrefab;
	private UIItemInfoWindow itemInfo;
	public UILabel windowHeaderLabel;
	public UILabel switchInventoryTypeButtonTextLabel;
	public UIWidget disintegrateAllButtonColorBG;
	public UIInventoryItemContainerGrid itemGrid;
	
	public static UIInventoryItemContainerGrid.StorageTypes currentDisplayedStorageType;
	
	private void Start () {
		instance = this;
		
		// The window starts closed; Show has to be called to open it.
		this.gameObject.SetActive(false);
		
		itemGrid.OnClickItem = new UIItem.OnClickCB(itemGrid.OnItemClick);
		
		itemGrid.OnHoverItem = new UIItem.OnHoverCB(ShowInventoryItem);

		GameObject itemInfoGO = NGUITools.AddChild(GameObject.Find("UI Root"), itemInfoPrefab);
		
		itemInfoGO.transform.position = new Vector3(0.0f, 0.0f, -5.0f);

		itemInfo = itemInfoGO.GetComponent<UIItemInfoWindow>();
		
		itemInfo.Hide();

		itemInfo.is2D = true;

        itemInfo.SetIconLayer("UITutorial");
		
		itemInfo.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Hover callback: entering an item activates and fills the info window, and leaving
	/// deactivates and hides it; before Start has created the window, nothing happens.
	/// </summary>
	private void ShowInventoryItem(UIItem item, bool over)
	{
		if (itemInfo == null)
		{
			return;
		}
		
		if (over)
		{			
			itemInfo.gameObject.SetActive(true);

			itemInfo.Display();
			
			itemInfo.SetItem(item.item, null);
		}
		else
		{
			itemInfo.gameObject.SetActive(false);

			itemInfo.Hide();
		}
	}
	
	private void Update()
	{
		//if a button is held on an item then cancel the mode if the user clicks anywhere
		if (itemGrid.IsSpecialClickModeActive() && Input.GetMouseButtonUp(1))
		{
			itemGrid.SetClickMode(UIInventoryItemContainerGrid.ClickMode.none);
		}
	}
	
	public bool IsVisible
	{
		get { return this.gameObject.activeSelf; }
	}
	
	public void Show()
	{		
		// The grid is given the remembered storage type before activation, so the first Display
		// already uses the right view.
		itemGrid.DisplayStorageType = currentDisplayedStorageType;

		this.gameObject.SetActive(true);
		
		itemGrid.UpdateDisintegrateAllColor(disintegrateAllButtonColorBG);
		itemGrid.UpdateDisintegrateAllButtonTooltip();
		
		itemGrid.Display();
		
		UpdateWindowHeaderAndButtonText();
	}
	
	public void Hide()
	{
		itemGrid.SetClickMode(UIInventoryItemContainerGrid.ClickMode.none);
		// Clearing the click mode means the window opens again with no special mode active.
		itemInfo.Hide();
		this.gameObject.SetActive(false);
	}
	
	public void OnPressSwitchInventoryViewButton()
	{
		if (itemGrid.DisplayStorageType == UIInventoryItemContainerGrid.StorageTypes.Inventory)
		{
			itemGrid.DisplayStorageType = UIInventoryItemContainerGrid.StorageTypes.Research;
		}
		else
		{
			itemGrid.DisplayStorageType = UIInventoryItemContainerGrid.StorageTypes.Inventory;
		}
		
		itemGrid.Display();

		UpdateWindowHeaderAndButtonText();

		// Stored only after the switch, so the next Show opens on this same view.
		currentDisplayedStorageType = itemGrid.DisplayStorageType;
	}
	
	/// <summary>
	/// Header and button labels always name opposite storage types, so the button offers the view
	/// that is not shown.
	/// </summary>
	private void UpdateWindowHeaderAndButtonText()
	{
		if (itemGrid.DisplayStorageType == UIInventoryItemContainerGrid.StorageTypes.Inventory)
		{
			windowHeaderLabel.text = "SHIP STORAGE";
			
			switchInventoryTypeButtonTextLabel.text = "SHOW RESEARCH INVENTORY";
		}
		else
		{
			windowHeaderLabel.text = "RESEARCH INVENTORY";
			
			switchInventoryTypeButtonTextLabel.text = "SHOW SHIP STORAGE";
		}
	}
}
