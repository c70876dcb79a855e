/*
 * Popup that lists consumable items for one skill-bar slot and puts the clicked item into that
 * slot. RefreshSelector rebuilds the grid in a coroutine, with one button per distinct item name.
 * Each button's click goes back through OnClickConsumable, which sets the parent slot, saves the
 * skill bar's item names and closes the popup. Update also closes the popup on a left click over
 * the game area or on Escape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConsumableSelector : MonoBehaviour
{
	public SkillBarConsumableButton parentButton;
	
	public GameObject consumableButtonPrefab;
	public UIScrollView scrollView;
	public UIGrid grid;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Input.GetMouseButtonDown(0) && LandingPartyControlUI.instance.IsMouseOverGameArea)
		{
			parentButton.SetConsumableSelector(false);
		}
		
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			parentButton.SetConsumableSelector(false);
		}
	}
	
	public void RefreshSelector(List<InventoryItem> items)
	{
		StartCoroutine(RefreshPosition(items));
	}
	
	public void OnClickConsumable(SkillBarConsumableButton button)
	{
		parentButton.SetItem(button.ConsumableItemTemplateName);
		SkillBar.instance.SaveConsumableButtonItemNames();
		parentButton.SetConsumableSelector(false);
	}
	
	/// <summary>
	/// Old buttons are destroyed first. Unity defers those destructions to the end of the frame,
	/// and the one-frame yield lets them finish before new children are added, so grid.Reposition
	/// lays out only the new buttons.
	/// </summary>
	IEnumerator RefreshPosition(List<InventoryItem> items)
	{
		foreach (Transform child in grid.transform) {
             Destroy(child.gameObject);
		}
	
		yield return null;
		
		List<string> itemNames = new List<string>();
		
		foreach(InventoryItem item in items)
		{
			// Items that share a name get one button, so three stacks named "A" produce a single
			// button.
			if(itemNames.Contains(item.name)) continue;
			
			GameObject itemButton = NGUITools.AddChild(grid.gameObject, consumableButtonPrefab);
			SkillBarConsumableButton buttonScript = itemButton.GetComponentInChildren<SkillBarConsumableButton>();

			UIDragScrollView dragger = itemButton.GetComponentInChildren<UIDragScrollView>();
			if(dragger != null)
			{
				dragger.scrollView = scrollView;
			}


			UIButton button = buttonScript.GetComponent<UIButton>();
			
			// The delegate binds OnClickConsumable with this button's script as its argument.
			// Clearing onClick first removes any handlers the prefab already carried.
			EventDelegate lolDelegate = new EventDelegate(this, "OnClickConsumable");
			lolDelegate.parameters[0].value = buttonScript;
			button.onClick.Clear();
			button.onClick.Add(lolDelegate);
			
			
			List<InventoryConsumableMiscItem> itemList = new List<InventoryConsumableMiscItem>();
			itemList.Add(item as InventoryConsumableMiscItem);
			
			buttonScript.SetItem(item.name);
			
			
			itemNames.Add(item.name);
		}
		
		grid.Reposition();
	}
}
