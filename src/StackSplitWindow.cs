/*
 * A singleton window that splits an inventory stack in two. Show stores the item and activates the
 * window, and Update turns the slider value into the two amounts on every frame. OK clones the
 * item with the second amount into the first non-empty ship storage container, keeps the first
 * amount on the original, redraws the crew item grid and hides the window.
 */
using UnityEngine;

public class StackSplitWindow : MonoBehaviour {
	
	public UILabel Stack1AmountLabel;
	public UILabel Stack2AmountLabel;
	public UISlider Slider;
	public InventoryItem itemToSplit = null;
	private int stack1 = 0;
	private int stack2 = 0;

	public static StackSplitWindow instance;
	public void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	void Start () {
		Hide();
	}
	
	public void Show(InventoryItem item)
	{
		itemToSplit = item;
		NGUITools.SetActive(gameObject, true);
	}

	public void Hide()
	{
		itemToSplit = null;
		NGUITools.SetActive(gameObject, false);
	}

	// Update is called once per frame
	void Update () {
	
		if (itemToSplit != null)
		{

			// Example: a stack of 10 at slider 0.95 rounds to 10, leaving 0, so one item moves
			// across to give 9 and 1. A stack of 1 ends as 0 and 1.
			stack1 = Mathf.RoundToInt( itemToSplit.stack * Slider.value );
			if (stack1 == 0) stack1 = 1;

			stack2 = itemToSplit.stack - stack1;
			if (stack2 == 0)
			{
				stack2++;
				stack1--;
			}

			Stack1AmountLabel.text = stack1.ToString();
			Stack2AmountLabel.text = stack2.ToString();

		}
	}

	public void OnOKButtonPressed()
	{
		var container = Singleton<InventoryManager>.instance.GetFirstNonEmptyShipStorageContainer();

		if (container != null)
		{
			InventoryItem newItem = itemToSplit.Clone();
			newItem.stack = (byte)stack2;
			
			itemToSplit.stack = (byte)stack1;
            Singleton<InventoryManager>.instance.AddToInventory(newItem, container, container.GetFirstEmptySlotIndex());
			
		}
		else
		{
			Debug.LogError("Tried to split a stack of items, but there is no room in the inventory!");
		}


		CrewScreen.instance.itemGrid.Display();
		Hide();
	}

	public void OnCancelButtonPressed()
	{
		Hide();
	}
}
