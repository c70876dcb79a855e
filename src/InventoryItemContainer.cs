/*
 * Holds a fixed number of item slots, with null marking a free slot, and keeps each item's
 * container and slot fields in step with where it sits. Adding takes an item out of its old
 * container only once room is found here, so a failed add leaves it where it was. Storage and
 * research status come from membership in the inventory manager's container lists, and the
 * availability properties ask that manager about this container.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryItemContainer
{
	public int Size;
	public InventoryItem[] ItemGrid;
	/// <summary>
	/// CanPlace refuses items whose baseName is listed here; neither add overload consults it.
	/// </summary>
	public List<string> BannedItemNames = new List<string>();
	
	public InventoryItemContainer(int size)
	{
		Size = size;
		
		ItemGrid = new InventoryItem[Size];
	}
	
	public InventoryItem this[int index]
	{
		get
		{
			return ItemGrid[index];
		}
		set
		{
			ItemGrid[index] = value;
		}
	}
	
	/// <summary>
	/// True only for a storage or research container that the manager reports unavailable while it
	/// still holds at least one item; any other container returns false.
	/// </summary>
	public bool IsOverburdened
	{
		get
		{
			if (IsStorageContainer)
			{
				if (InventoryManager.instance != null)
				{
					bool isAvailable = InventoryManager.instance.IsContainerAvailable(this, MainShipRoomType.numTypes, MainShipRoomType.numTypes);
					
					if (!isAvailable && !Empty)
					{
						return true;
					}
				}
			}
			else if (IsResearchContainer)
			{
				if (InventoryManager.instance != null)
				{
					bool isAvailable = InventoryManager.instance.IsContainerAvailable(this, MainShipRoomType.numTypes, MainShipRoomType.numTypes);
					
					if (!isAvailable && !Empty)
					{
						return true;
					}
				}
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// For storage and research containers this is false only when the manager reports them
	/// unavailable and they hold no items, because a container with items still counts. Other
	/// containers return true.
	/// </summary>
	public bool IsAvailable
	{
		get
		{
			if (IsStorageContainer)
			{
				if (InventoryManager.instance != null)
				{
					bool isAvailable = InventoryManager.instance.IsContainerAvailable(this, MainShipRoomType.numTypes, MainShipRoomType.numTypes);
					
					if (isAvailable || (!isAvailable && !Empty))
					{
						return true;
					}
					
					return false;
				}
			}
			else if (IsResearchContainer)
			{
				if (InventoryManager.instance != null)
				{
					bool isAvailable = InventoryManager.instance.IsContainerAvailable(this, MainShipRoomType.numTypes, MainShipRoomType.numTypes);
					
					if (isAvailable || (!isAvailable && !Empty))
					{
						return true;
					}
					
					return false;
				}
			}
			
			return true;
		}
	}
	
	public bool IsStorageContainer
	{
		get
		{
			return InventoryManager.instance.shipStorageContainers.Contains(this);
		}
	}
	
	public bool IsResearchContainer
	{
		get
		{
			return InventoryManager.instance.researchLabContainers.Contains(this);
		}
	}
	
	public bool CanPlace(InventoryItem item)
	{
		if (BannedItemNames.Contains(item.baseName))
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Full as soon as no slot is null, so a zero-size container is both Full and Empty.
	/// </summary>
	public bool Full
	{
		get
		{
			for (int i = 0; i < ItemGrid.Length; i++)
			{
				if (ItemGrid[i] == null)
				{
					return false;
				}
			}
			
			return true;
		}
	}
	
	public bool Empty
	{
		get
		{
			if (NumberOfItems == 0)
			{
				return true;
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// Counts non-null slots up to Size: a 4-slot container with slots 0 and 2 filled gives 2, and
	/// EmptySpace gives the other 2.
	/// </summary>
	public int NumberOfItems
	{
		get
		{
			int containerSlotsFilled = 0;
			
			for (int i = 0; i < Size; i++)
			{
				if (ItemGrid[i] != null)
				{
					containerSlotsFilled++;
				}
			}
			
			return containerSlotsFilled;
		}
	}
	
	public int EmptySpace
	{
		get
		{
			int emptySpace = 0;
			
			for (int i = 0; i < Size; i++)
			{
				if (ItemGrid[i] == null)
				{
					emptySpace++;
				}
			}
			
			return emptySpace;
		}
	}
	
	//returns the slotIndex of where the item was added or -1 if failed
	public int AddInventoryItem(InventoryItem item)
	{
		// Items fill the lowest free index: with slots 0 and 1 filled and slot 2 free, the item
		// lands in 2 and 2 is returned.
		int firstEmptySlotIndex = GetFirstEmptySlotIndex();
		
		if (Full || firstEmptySlotIndex < 0)
		{
			Debug.LogError("Trying to add an item to a container that's already full!");
			return -1;
		}
		
		// The item leaves its current container only once this one has room for it.
		if (item.container != null)
		{
			item.container.RemoveInventoryItem(item);
		}
		
		ItemGrid[firstEmptySlotIndex] = item;
		item.container = this;
		item.inventorySlot = firstEmptySlotIndex;
		// Any earlier previous-container record is cleared; unlike the slot overload, inInventory
		// is left unchanged.
		item.previousContainer = null;
		item.previousContainerSlotIndex = -1;
		
		return firstEmptySlotIndex;
	}
	
	public int GetFirstEmptySlotIndex()
	{
		for (int i = 0; i < ItemGrid.Length; i++)
		{
			if (ItemGrid[i] == null)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Places the item at a given index; an out-of-range or occupied slot logs an error and changes
	/// nothing.
	/// </summary>
	public void AddInventoryItem(InventoryItem item, int slotIndex)
	{
		if (slotIndex < 0 || slotIndex >= ItemGrid.Length)
		{
			Debug.LogError(string.Format("Trying to add item '{0}' to container (slot [{1}], but index is out of bounds", item.name, slotIndex));
			return;
		}
		
		// An occupied slot is rejected and the item stays in its old container; it leaves that
		// container only once this slot is free for it.
		if (ItemGrid[slotIndex] == null)
		{
			if (item.container != null)
			{
				item.container.RemoveInventoryItem(item);
			}
			
			ItemGrid[slotIndex] = item;
			item.container = this;
			item.inventorySlot = slotIndex;
			item.previousContainer = null;
			item.previousContainerSlotIndex = -1;
			item.inInventory = true;
		}
		else
		{
			Debug.LogError(string.Format("Trying to add item '{0}' to container (slot [{1}], but there is already an item there! (slot has item '{2}')", item.name, slotIndex, ItemGrid[slotIndex].name));
			return;
		}
	}
	
	/// <summary>
	/// Matches by reference, so a null item yields -1 even though empty slots hold null.
	/// </summary>
	public int GetInventoryItemSlotIndex(InventoryItem item)
	{
		for (int i = 0; i < ItemGrid.Length; i++)
		{
			if (item != null && ItemGrid[i] == item)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// The item leaves its old slot for the target slot, which must be empty.
	/// </summary>
	public void MoveInventoryItemToSlot(InventoryItem item, int slotIndex)
	{
		// Only moves within this container, so the item's container field stays the same; a
		// missing item or occupied target logs an error and leaves the grid unchanged.
		int itemSlotIndex = GetInventoryItemSlotIndex(item);
		
		if (itemSlotIndex >= 0)
		{
			if (ItemGrid[slotIndex] == null)
			{
				ItemGrid[itemSlotIndex] = null;
				ItemGrid[slotIndex] = item;
				item.inventorySlot = slotIndex;
			}
			else
			{
				Debug.LogError("Target slot already has an item!");
				return;
			}
		}
		else
		{
			Debug.LogError("Current item is not in this container!");
			return;
		}
	}
	
	/// <summary>
	/// Both items must be in this container; if either is missing nothing changes and no error is
	/// logged.
	/// </summary>
	public void SwapItems(InventoryItem item1, InventoryItem item2)
	{
		int slotIndex1 = GetInventoryItemSlotIndex(item1);
		
		int slotIndex2 = GetInventoryItemSlotIndex(item2);
		
		if (slotIndex1 >= 0 && slotIndex2 >= 0)
		{
			ItemGrid[slotIndex1] = item2;
			item2.inventorySlot = slotIndex1;
			
			ItemGrid[slotIndex2] = item1;
			item1.inventorySlot = slotIndex2;
		}
	}
	
	public void RemoveAll(List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			RemoveInventoryItem(item);
		}
	}
	
	/// <summary>
	/// Clears only the first slot holding the item and resets its container and slot, leaving
	/// previousContainer as it was; an item not found here is untouched.
	/// </summary>
	public void RemoveInventoryItem(InventoryItem item)
	{
		for (int i = 0; i < ItemGrid.Length; i++)
		{
			if (ItemGrid[i] != null && ItemGrid[i] == item)
			{
				ItemGrid[i] = null;
				item.container = null;
				item.inventorySlot = -1;
				return;
			}
		}
	}
	
	/// <summary>
	/// Each occupied slot goes through RemoveInventoryItem so its item also drops its container
	/// link before the slot is nulled.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < Size; i++)
		{
			if (ItemGrid[i] != null)
			{
				RemoveInventoryItem(ItemGrid[i]);
			}
			
			ItemGrid[i] = null;
		}
	}
	
	/// <summary>
	/// Returns a new list in slot order without gaps, so list positions are not slot indices.
	/// </summary>
	public List<InventoryItem> GetAllItems()
	{
		List<InventoryItem> items = new List<InventoryItem>();
		
		foreach (InventoryItem item in ItemGrid)
		{
			if (item != null)
			{
				items.Add(item);
			}
		}
		
		return items;
	}
}
