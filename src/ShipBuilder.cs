/*
 * Builds and drives the on-ship editing interface. Once ship-builder mode is active and a
 * one-second startup delay has passed, it places a button with a popup menu over each replaceable
 * room and over each defence hardpoint, and each menu lists the matching inventory items. Choosing
 * a menu entry either installs a defence item on a hardpoint or changes a room's type to a
 * module's type, sometimes after a confirmation box. The pending room and module are held in
 * fields between the click and ChangeRoom. After each install, the cached inventory lists are
 * re-read and every menu of that kind is rebuilt. It also fills a grid with misc inventory items
 * and shows an info popup on hover.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class ShipBuilder : MonoSingleton<ShipBuilder>
{
	public GameObject ShipRoomButtonPrefab;
	public GameObject shipRoomBuildVisualEffectPrefab;
	public GameObject ShipInventoryPanel;
	public SimpleTooltip tooltip;
	public UIGrid ShipInventoryGrid;
	public UIScrollView InventoryScrollView;
	public GameObject InventoryItemPrefab;
	public GameObject itemPopupPrefab;
	/// <summary>
	/// Created in Start only in ship-builder mode, and OnMouseHoverOverItem depends on it.
	/// </summary>
	UIItemInfoWindow itemPopup;

	private List<ShipBuilderButton> ShipRoomButtons = new List<ShipBuilderButton>();
	/// <summary>
	/// Keyed by room; a room whose defenceHardpoints is null has no entry here.
	/// </summary>
	private Dictionary<MainShipRoom, List<ShipBuilderButton>> hardpointButtons = new Dictionary<MainShipRoom, List<ShipBuilderButton>>();
	/// <summary>
	/// Inventory snapshots taken in InitStuff and re-read after each install; the menus,
	/// HasShipModules and HasDefenceItems read these rather than the live inventory.
	/// </summary>
	private List<InventoryItem> shipModules;
	private List<InventoryItem> defenceObjects;
	private Timer startUpTimer = new Timer(1f, false);

	private List<ActivatePopupMenu> roomModuleMenus = new List<ActivatePopupMenu>();
	private List<ActivatePopupMenu> roomHardpointMenus = new List<ActivatePopupMenu>();
	/// <summary>
	/// Pending change set by OnClickShipModuleMenuItem before any CautionBox is shown, so
	/// ChangeRoom can run later as the box's accept callback; cleared at the end of ChangeRoom.
	/// </summary>
	private MainShipRoom roomToChange;
	private InventoryItem shipModuleToConsume;

	void Start() {
		ShipInventoryPanel.SetActive(false);
		// Outside ship-builder mode the panel is still hidden, but no item popup is created.
		if (!GameManager.instance.shipBuilder) { return; }
		GameObject go = NGUITools.AddChild(this.gameObject, itemPopupPrefab);
		itemPopup = go.GetComponent<UIItemInfoWindow>();
		go.SetLayerRecursively(gameObject.layer);
		NGUITools.SetActive(go, false);
		itemPopup.is2D = true;
	}

	void Update() {
		if(MonoSingletonMultiScene<GameManager>.instance == null ||
			!GameManager.instance.shipBuilder) {
			return;
		}

		// Feeds each frame's time into startUpTimer; InitStuff runs when Tick returns true.
		if(startUpTimer.Tick(Time.deltaTime)) { InitStuff(); }
	}

	private void InitStuff() {
		// Both lists must be read before the loop below, because UpdatePopupMenu and
		// UpdateHardpointMenu build the menus from them.
		shipModules = InventoryManager.instance.GetMiscItems(MiscItemType.shipModule);
		defenceObjects = InventoryManager.instance.GetMiscItems(MiscItemType.shipDefence);

		if (MapManager.instance.map.mapType == MapType.mainShip &&
			GameManager.instance.shipBuilder) {
			foreach (Room room in MonoSingleton<IMap>.instance.rooms) {
				MainShipRoom mainShipRoom = room as MainShipRoom;
				if(mainShipRoom == null) { continue; }
				// Fixed rooms (cantine, command bridge, engine room, their infested forms and the
				// elevator) get no module button, but every MainShipRoom still reaches the
				// hardpoint step below.
				if (mainShipRoom.mainShipRoomType != MainShipRoomType.cantine &&
					mainShipRoom.mainShipRoomType != MainShipRoomType.commandBridge &&
					mainShipRoom.mainShipRoomType != MainShipRoomType.engineRoom &&
					mainShipRoom.mainShipRoomType != MainShipRoomType.infestedCantine &&
					mainShipRoom.mainShipRoomType != MainShipRoomType.infestedCommandBridge &&
					mainShipRoom.mainShipRoomType != MainShipRoomType.infestedEngineRoom &&
					mainShipRoom.mainShipRoomType != MainShipRoomType.elevator) {
					GameObject GO = NGUITools.AddChild(this.gameObject, ShipRoomButtonPrefab);
					ShipBuilderButton button = GO.GetComponent<ShipBuilderButton>();
					button.SetRoom(mainShipRoom);
					ShipRoomButtons.Add(button);

					ActivatePopupMenu popupMenu = GO.AddComponent<ActivatePopupMenu>();
					popupMenu.worldAnchor = true;
					UpdatePopupMenu(popupMenu);
					roomModuleMenus.Add(popupMenu);
				}

				// Might as well instantiate the hardpoint buttons right away
				InstantiateHardpointButtons(mainShipRoom);
			}
		}
	}

	private void InstantiateHardpointButtons(MainShipRoom room) {
		if(room.defenceHardpoints == null) { return; }

		List<ShipBuilderButton> buttons = new List<ShipBuilderButton>();
		// Registered before the loop, so a room with an empty hardpoint array still gets an empty
		// entry; Dictionary.Add throws if the room is already present, which is why UpdateRoom
		// destroys first.
		hardpointButtons.Add(room, buttons);
		
		for(int i = 0; i < room.defenceHardpoints.Length; ++i) {
			GameObject GO = NGUITools.AddChild(this.gameObject, ShipRoomButtonPrefab);
			ShipBuilderButton button = GO.GetComponent<ShipBuilderButton>();
			button.SetHardpoint(room.defenceHardpoints[i]);
			buttons.Add(button);
			
			ActivatePopupMenu popupMenu = GO.AddComponent<ActivatePopupMenu>();
			popupMenu.worldAnchor = true;
			UpdateHardpointMenu(popupMenu);
			roomHardpointMenus.Add(popupMenu);
		}
	}

	private void DestroyHardpointButtons(MainShipRoom room) {
		if(hardpointButtons.ContainsKey(room)) {
			List<ShipBuilderButton> buttons = hardpointButtons[room];
			foreach(ShipBuilderButton button in buttons) {
				ActivatePopupMenu popupMenu = button.GetComponent<ActivatePopupMenu>();
				// Dropping the menu from roomHardpointMenus keeps OnClickHardpointMenuItem from
				// rebuilding menus of destroyed buttons.
				if(popupMenu != null && roomHardpointMenus.Contains(popupMenu)) {
					roomHardpointMenus.Remove(popupMenu);
				}

				NGUITools.Destroy(button.gameObject);
			}
			hardpointButtons.Remove(room);
		}
	}

	/// <summary>
	/// Rebuilds a room's hardpoint buttons from its current defenceHardpoints; destroying must come
	/// first because instantiating adds a new dictionary entry for the room.
	/// </summary>
	public void UpdateRoom(MainShipRoom room) {
		DestroyHardpointButtons(room);
		InstantiateHardpointButtons(room);
	}

	private void UpdatePopupMenu(ActivatePopupMenu popupMenu) {
		// Cleared first so repeated refreshes don't duplicate entries; a button with no room is
		// left with an empty menu.
		popupMenu.ClearMenuItems();

		ShipBuilderButton button = popupMenu.GetComponent<ShipBuilderButton>();
		if(button == null || button.room == null) {
			return;
		}

		foreach(InventoryItem item in shipModules) {
			MiscItem stats = ((InventoryMiscItem)item).stats;
			string itemName = stats.lootName;
			// EventDelegate binds the handler by method name, so renaming
			// OnClickShipModuleMenuItem or changing its two parameters (room, item) breaks every
			// menu entry.
			EventDelegate del = new EventDelegate(this, "OnClickShipModuleMenuItem");
			del.parameters[0] = new EventDelegate.Parameter(button.room);
			del.parameters[1] = new EventDelegate.Parameter(item);

			popupMenu.AddMenuItem(itemName, del, true);
		}
	}

	private void UpdateHardpointMenu(ActivatePopupMenu popupMenu) {
		popupMenu.ClearMenuItems();

		ShipBuilderButton button = popupMenu.GetComponent<ShipBuilderButton>();
		if(button == null || button.hardpoint == null) {
			return;
		}

		// Only items whose defence type equals the hardpoint's itemType are listed; each entry
		// carries the hardpoint and the item for OnClickHardpointMenuItem.
		foreach(InventoryItem item in defenceObjects) {
			InventoryShipDefenceMiscItem miscItem = (InventoryShipDefenceMiscItem)item;
			ShipDefenceObject shipDefenceObject = miscItem.defenceObject;

			if(shipDefenceObject.type != button.hardpoint.itemType) { continue; }
			
			string itemName = miscItem.stats.lootName;
			EventDelegate del = new EventDelegate(this, "OnClickHardpointMenuItem");
			del.parameters[0] = new EventDelegate.Parameter(button.hardpoint);
			del.parameters[1] = new EventDelegate.Parameter(miscItem);
			
			popupMenu.AddMenuItem(itemName, del, true);
			// Sits inside the loop, so the faded installed look is refreshed only when at least
			// one matching item exists.
			button.ToggleHasStuffInstalled(button.hardpoint.hasInstalledItem);
		}
	}

	private MainShipRoomType GetAssignedRoomType(InventoryItem item) {
		ShipModuleMiscItem module = ((InventoryMiscItem)item).stats as ShipModuleMiscItem;
		if(module != null) {
			return module.moduleType;
		}
		// Items whose stats are not a ShipModuleMiscItem map to empty.
		return MainShipRoomType.empty;
	}

	private void OnClickShipModuleMenuItem(MainShipRoom room, InventoryItem item) {
		MainShipRoomType newRoom = GetAssignedRoomType(item);
		MainShipRoomType currentRoom = room.mainShipRoomType;
		// Stored before any dialog so ChangeRoom, whether run now or as the CautionBox accept
		// callback, sees this room and item.
		SetChangeRoomParameters(room, item);
		if(newRoom != currentRoom) {
			// The crew warning fires only when removing the current room lowers capacity and the
			// result falls below the crew count. For example, with capacity 6, crew 5 and 4
			// without the room, 4 < 6 and 4 < 5, so the box is shown. Either warning returns, so
			// the replace-room warning below is not shown as well.
			if(CrewManager.instance.GetCrewMaxCapacityWithoutRoom(currentRoom)
				< CrewManager.instance.CrewMaxCapacity &&        // Check if player has crew unspent
				CrewManager.instance.GetCrewMaxCapacityWithoutRoom(currentRoom)
				< CrewManager.instance.crew.Count) {
				// Check if player has room for the current crew size without the module room
				CautionBox.instance.Display("REDUCED CREW CAPACITY",
					"Replacing this room will reduce the ship's crew capacity below the size of the current crew. Your ship will not be able to move until you rectify the situation.",
					ChangeRoom,
					acceptText: "PROCEED",
					cancelText: Language.GetTranslationByOriginal("CANCEL"),
					showCheckbox: false);
				return;
			} else if(InventoryManager.instance.WillBeOverburdened(currentRoom, newRoom)) {
				CautionBox.instance.Display("REDUCED INVENTORY CAPACITY",
					"Replacing this room will result in one or more of the ship's inventory tabs to become overburdened. Your ship will not be able to move until you rectify the situation.",
					ChangeRoom,
					acceptText: "PROCEED",
					cancelText: Language.GetTranslationByOriginal("CANCEL"),
					showCheckbox: false);
				return;
			}
		}
		
		// When the room already holds one of the types listed as refundable, the player is warned
		// that the old module is lost; otherwise the change happens immediately.
		if(ShipData.IsRefundableShipModule(currentRoom)) {
			CautionBox.instance.Display(Language.GetTranslationByOriginal("REPLACE ROOM"),
				Language.GetTranslationByOriginal("Replacing this room will remove the previous module from your ship. The old module will not be refunded."),
				ChangeRoom,
				acceptText: Language.GetTranslationByOriginal("PROCEED"),
				cancelText: Language.GetTranslationByOriginal("CANCEL"),
				showCheckbox: false);
		}
		else {
			ChangeRoom();
		}
	}

	private void SetChangeRoomParameters(MainShipRoom room, InventoryItem item) {
		roomToChange = room;
		shipModuleToConsume = item;
	}

	private void ClearChangeRoomParameters() {
		roomToChange = null;
		shipModuleToConsume = null;
	}

	/// <summary>
	/// Requires roomToChange and shipModuleToConsume to have been set by OnClickShipModuleMenuItem.
	/// Changes the room type, consumes the module, re-reads the module list and rebuilds every room
	/// menu, then plays the build effect and sound at the room.
	/// </summary>
	public void ChangeRoom(bool lol=false) {
		roomToChange.ChangeRoomType(GetAssignedRoomType(shipModuleToConsume));
		InventoryManager.instance.RemoveFromInventory(shipModuleToConsume);

		shipModules = InventoryManager.instance.GetMiscItems(MiscItemType.shipModule);
		foreach(ActivatePopupMenu popupMenu in roomModuleMenus) {
			UpdatePopupMenu(popupMenu);
		}

		GameObject effectGO = (GameObject)Instantiate(
			shipRoomBuildVisualEffectPrefab,
			roomToChange.transform.position,
			Quaternion.identity);
		AudioHandler.instance.PlayUISound(MetagameSound.buildModule);
		// The build animation is triggered only if the effect prefab has an Animator.
		Animator anim = effectGO.GetComponent<Animator>();
		if(anim != null) {
			anim.SetTrigger("build");
		}

		// Must run before ClearChangeRoomParameters, which nulls roomToChange.
		DeactivateRoomButtonsTemporarily(roomToChange);
		ClearChangeRoomParameters();
	}

	private void DeactivateRoomButtonsTemporarily(MainShipRoom room) {
		// A room whose defenceHardpoints was null has no hardpoint buttons, so an empty list is used.
		List<ShipBuilderButton> buttons;
		if(!hardpointButtons.TryGetValue(room, out buttons)) { buttons = new List<ShipBuilderButton>(); }
		buttons.ForEach(delegate(ShipBuilderButton b) {
			NGUITools.SetActive(b.gameObject, false);
		});

		// Find returns null for fixed rooms, which have no room button.
		ShipBuilderButton button = ShipRoomButtons.Find(delegate(ShipBuilderButton b) {
			return b.room == room;
		});
		if(button != null) {
			NGUITools.SetActive(button.gameObject, false);
		}

		// After four seconds every button hidden above is reactivated, using the list and button
		// captured now.
		Utils.ExecuteAfter(delegate() {
			buttons.ForEach(delegate(ShipBuilderButton b) {
				NGUITools.SetActive(b.gameObject, true);
			});
			if(button != null) {
				NGUITools.SetActive(button.gameObject, true);
			}
		}, 4f);
	}

	private void OnClickHardpointMenuItem(MainShipRoomDefenceHardpoint hardpoint, InventoryShipDefenceMiscItem item) {
		// Any existing item is uninstalled first, then the new one is installed and taken from
		// inventory; the defence list is re-read and all hardpoint menus are rebuilt so their
		// entries match the inventory.
		if(hardpoint.hasInstalledItem) {
			hardpoint.UninstallDefenceItem();
		}

		hardpoint.InstallDefenceItem(item);
		InventoryManager.instance.RemoveFromInventory(item);

		defenceObjects = InventoryManager.instance.GetMiscItems(MiscItemType.shipDefence);
		foreach(ActivatePopupMenu popupMenu in roomHardpointMenus) {
			UpdateHardpointMenu(popupMenu);
		}
	}

	public void OnClickShipInventoryButton() {
		ShipInventoryPanel.SetActive(true);
		// Children are destroyed from the last index down so removals don't shift indices not yet
		// visited.
		for(int i = ShipInventoryGrid.transform.childCount - 1; i >= 0; --i) {
			NGUITools.Destroy(ShipInventoryGrid.transform.GetChild(i).gameObject);
		}
		foreach(InventoryItem item in InventoryManager.instance.items) {
			// Only misc-type items are shown, with drag-and-drop disabled and hover routed to the
			// item popup.
			if(item.type == InventoryItem.Type.misc) {
				GameObject uiItem = NGUITools.AddChild(ShipInventoryGrid.gameObject, InventoryItemPrefab);
				uiItem.SetLayerRecursively(uiItem.layer);

				UIInventoryItem inventoryItemScript = uiItem.GetComponent<UIInventoryItem>();
				inventoryItemScript.item = item;
				inventoryItemScript.dragDropActivated = false;
				inventoryItemScript.OnMouseHover = OnMouseHoverOverItem;
				SetInventoryItemCutRect(inventoryItemScript, InventoryScrollView, false);
				ShipInventoryGrid.Reposition();
			}
		}
	}

	/// <summary>
	/// Uses itemPopup from Start, so it only works in ship-builder mode.
	/// </summary>
	private void OnMouseHoverOverItem(UIItem item, bool hover) {
		if(hover) {
			itemPopup.gameObject.SetActive(true);
			itemPopup.SetItem(item.item, null);
		} else {
			itemPopup.gameObject.SetActive(false);
			itemPopup.SetItem(null, null);
		}
	}

	/// <summary>
	/// Clips an item to the scroll view's panel. worldCorners 0 and 2 are the panel's bottom-left
	/// and top-right, and any axis where they come reversed is swapped: bl.x 3 and tr.x -1 become
	/// -1 and 3. The Vector4 is therefore always (minX, minY, maxX, maxY). With disable set, a
	/// rectangle reaching the screen size in both directions on each axis is used instead.
	/// </summary>
	private void SetInventoryItemCutRect(UIItem item, UIScrollView scrollView, bool disable = false) {
		Vector3 bl;
		Vector3 tr;
		if(disable) {
			// Go overkill
			bl = new Vector3(
				-Screen.width,
				-Screen.height,
				0);
			tr = new Vector3(
				Screen.width,
				Screen.height,
				0);
		} else {
			UIPanel panel = scrollView.GetComponent<UIPanel>();
			bl = panel.worldCorners[0];
			tr = panel.worldCorners[2];
			if(bl.x > tr.x) {
				float tempX = bl.x;
				bl.x = tr.x;
				tr.x = tempX;
			}

			if(bl.y > tr.y) {
				float tempY = bl.y;
				bl.y = tr.y;
				tr.y = tempY;
			}
		}
		
		item.SetCutRect(new Vector4(bl.x, bl.y, tr.x, tr.y));
	}

	public void OnClickShipInventoryCloseButton() {
		ShipInventoryPanel.SetActive(false);
	}

	public bool HasShipModules() {
		// Reads the cached list, so InitStuff must have run first, and the result only changes
		// when the list is re-read.
		return shipModules.Count != 0;
	}
	
	public bool HasDefenceItems(ShipDefenceObject.Type type) {
		// Counts cached defence items of the given type; every entry is cast to
		// InventoryShipDefenceMiscItem.
		List<InventoryItem> items = defenceObjects.FindAll(delegate(InventoryItem x) {
			InventoryShipDefenceMiscItem miscItem = (InventoryShipDefenceMiscItem)x;
			return miscItem.defenceObject.type == type;
		});
		return items.Count != 0;
	}
}
