/*
 * A drag-and-drop slot bound to one index of an InventoryItemContainer. itemButton returns the
 * first UIInventoryItem among the direct children, or null if there is none. AddInventoryItem
 * places the item at this slot's index and does nothing after ClearSlot, because the container
 * reference is then null.
 */
using UnityEngine;

public class UIInventoryGridSlot : UIDragDropContainer {
	public UISprite backgroundSprite;
	public UIInventoryItem itemButton {
		get {
			foreach(Transform child in transform) {
				UIInventoryItem item = child.GetComponent<UIInventoryItem>();
				if(item != null) {
					return item;
				}
			}
			return null;
		}
	}
	private int itemContainerSlotIndex;
	public int inventoryItemContainerSlot {
		set {
			itemContainerSlotIndex = value;
		}
		get {
			return itemContainerSlotIndex;
		}
	}
	public InventoryItemContainer container;
	
	public void AddInventoryItem(InventoryItem item) {
		if(container != null) {
			container.AddInventoryItem(item, itemContainerSlotIndex);
		}
	}
	
	public void ClearSlot() {
		container = null;
	}
}
