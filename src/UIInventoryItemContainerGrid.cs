/*
 * Shows one storage container of either the ship storage or the research lab as a grid of fixed
 * slot widgets, and fills the occupied slots with item buttons taken from a pool. Display picks
 * the container from DisplayStorageType and InventoryTabIndex, and RefreshView rebuilds the slots
 * and buttons. A coroutine then repositions the grid and restyles the tab buttons one frame later.
 * A click mode (none, disintegrate, item upgrade) decides what OnItemClick does, and it also
 * drives the cursor and UICamera.SpecialClickMode. Destructive actions wait for a CautionBox
 * confirmation, whose callback acts on the item stored in a field when the item was clicked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class UIInventoryItemContainerGrid : UIGrid
{
	/// <summary>
	/// Returns the container last passed to Display(container); it is null until the first display.
	/// </summary>
	public InventoryItemContainer Container
	{
		get
		{
			return container;
		}
	}

	private InventoryItemContainer container;
	/// <summary>
	/// Created once by InstantiateSlots; entry i is bound to container index i. RefreshView walks
	/// MaxInventoryTabSize entries, so the array must be at least that long.
	/// </summary>
	private UIInventoryGridSlot[] slots;

	public GameObject itemSlotPrefab;
	public GameObject itemButtonPrefab;

	public UIWidget InventoryPanelWidget;

	public enum ClickMode {none, disintegrate, itemUpgrade };
	public enum StorageTypes { Inventory, Research };
	public StorageTypes DisplayStorageType;

	private ClickMode clickMode = ClickMode.none;
	/// <summary>
	/// Is true during the frame in which SetClickMode ran, so isDisintegrating and isUpgradingItem
	/// stay false for the same click that switched the mode.
	/// </summary>
	private bool modeChangedThisFrame = false;

	public GameObject disintegrationEffectPrefab;
	public UIButton disintegrationButton;
	public InventoryItem itemToBeDisintegrated;
	/// <summary>
	/// Static, so every grid instance shares one threshold; its start value is the enum's zero
	/// member.
	/// </summary>
	public static ItemQuality DisintegrateAllQualityThreshold = default(ItemQuality);
	public ShowTooltip disintegrateAllButtonTooltip;
	public UIWidget disintegrateAllButtonColorElement;

	public int InventoryTabIndex;
	public List<GameObject> inventoryTabButtons = new List<GameObject>();
	/// <summary>
	/// Sets the number of slot widgets and of initially pooled buttons. A container larger than
	/// this shows only its first MaxInventoryTabSize entries.
	/// </summary>
	public int MaxInventoryTabSize = 30;

	public UIItem.OnClickCB OnClickItem;
	public UIItem.OnHoverCB OnHoverItem;

	public Action OnDisplay;

	/// <summary>
	/// Holds the inactive buttons parented under itemButtonPoolParent; a button is removed while it
	/// is shown in a slot.
	/// </summary>
	private List<GameObject> itemButtonsPool = new List<GameObject>();
	private List<GameObject> activeItemElements = new List<GameObject>();

	/// <summary>
	/// Holds the buttons currently shown. GetUIInventoryItem uses it to map an item back to its
	/// widget, and RefreshView empties it on every rebuild.
	/// </summary>
	public List<UIInventoryItem> DisplayedUIInventoryItems = new List<UIInventoryItem>();
	public bool AllowDragDrop = true;

	public Transform itemButtonPoolParent;

	public Transform particleEffectParent;

	public UIPopupList sortPopupList;

	/// <summary>
	/// Guards InitElements so that slots and buttons are built only once.
	/// </summary>
	private bool instantiated = false;

	private ShipConsumable_ItemUpgrader itemUpgrader;
	/// <summary>
	/// Keeps the clicked item between OnItemClick and the upgrade confirmation callback.
	/// </summary>
	private InventoryItem itemToBeUpgraded;

	/// <summary>
	/// Rebinds every tab button so that it calls OnClickStorageTab with itself as the argument.
	/// Clear removes any earlier handler, so only this one fires.
	/// </summary>
	protected override void Start()
	{
		foreach (GameObject tabButton in inventoryTabButtons)
		{
			UIToolTipButton toolTipButton = tabButton.GetComponent<UIToolTipButton>();
			// EventDelegate finds the target method by its name string, so renaming
			// OnClickStorageTab breaks this binding.
			EventDelegate onClickEvent = new EventDelegate(this, "OnClickStorageTab");
			onClickEvent.parameters[0] = new EventDelegate.Parameter(tabButton);
			toolTipButton.onClick.Clear();
			toolTipButton.onClick.Add(onClickEvent);
		}

		InitElements();

		if (sortPopupList != null)
		{
			sortPopupList.Clear();
			sortPopupList.AddItem(string.Format("Sort by {0}", SortType.level), SortType.level);
			sortPopupList.AddItem(string.Format("Sort by {0}", SortType.quality), SortType.quality);
			sortPopupList.AddItem(string.Format("Sort by {0}", SortType.type), SortType.type);
			sortPopupList.AddItem(string.Format("Sort by {0}", SortType.weight), SortType.weight);
			sortPopupList.AddItem(string.Format("Sort by {0}", SortType.name), SortType.name);
			sortPopupList.AddItem(string.Format("Sort by {0}", SortType.damage), SortType.damage);
			sortPopupList.AddItem(string.Format("Sort by {0}", SortType.armor), SortType.armor);
			sortPopupList.AddItem(string.Format("Condense", SortType.condense), SortType.condense);


			List<SortType> sortTypes = Utils.EnumList<SortType>();
			sortTypes.RemoveAt(0);
			foreach (SortType sortType in sortTypes)
			{
			}
		}

		// Runs UIGrid's own start-up after the slot children have been added under this object.
		base.Start();
	}

	/// <summary>
	/// Does nothing while the object is inactive in the hierarchy; the next Display(container)
	/// calls it again, so creation is deferred rather than lost.
	/// </summary>
	private void InitElements()
	{
		if (!instantiated && gameObject.activeInHierarchy)
		{
			InstantiateSlots(MaxInventoryTabSize);
			InstantiateItemButtons(MaxInventoryTabSize);
			instantiated = true;
		}
	}

	/// <summary>
	/// Slot widgets are drawn one depth above the panel and item buttons two above it, so buttons
	/// render over their slots. Slots start hidden, and RefreshView shows only as many as the
	/// container holds.
	/// </summary>
	public void InstantiateSlots(int amount)
	{
		this.slots = new UIInventoryGridSlot[amount];

		for (int i = 0; i < amount; i++)
		{
			// AddChild parents each slot under the grid itself, so the grid lays the slots out.
			GameObject slot = NGUITools.AddChild(this.gameObject, itemSlotPrefab);
			slot.layer = this.gameObject.layer;
			slot.gameObject.GetComponent<UIWidget>().depth = this.InventoryPanelWidget.depth + 1;
			UIInventoryGridSlot uiInvSlot = slot.GetComponent<UIInventoryGridSlot>();
			slots[i] = uiInvSlot;
			// Binds this slot widget to container index i.
			uiInvSlot.inventoryItemContainerSlot = i;
			NGUITools.SetActive(slot, false);
		}
	}

	/// <summary>
	/// Creates inactive buttons under itemButtonPoolParent and appends them to the pool.
	/// </summary>
	void InstantiateItemButtons(int amount)
	{
		for (int i = 0; i < amount; i++)
		{
			GameObject itemButton = NGUITools.AddChild(this.itemButtonPoolParent.gameObject, itemButtonPrefab);
			itemButton.layer = this.gameObject.layer;
			itemButton.GetComponent<UIWidget>().depth = this.InventoryPanelWidget.depth + 2;
			itemButtonsPool.Add(itemButton);
			NGUITools.SetActive(itemButton, false);
		}
	}

	/// <summary>
	/// Refreshes the disintegrate-all colour, then shows the container at InventoryTabIndex in the
	/// list for the current storage type. InventoryTabIndex must be a valid index into that list.
	/// </summary>
	public void Display()
	{
		if (disintegrateAllButtonColorElement != null)
		{
			UpdateDisintegrateAllColor(disintegrateAllButtonColorElement);
		}

		List<InventoryItemContainer> containerList = GetInventoryContainerList(DisplayStorageType);

		Display(containerList[InventoryTabIndex]);
	}

	void OnDestroy()
	{
		if (MonoSingletonMultiScene<GameManager>.instance == null)
		{
			return;
		}
	}

	/// <summary>
	/// Compares by reference with the container currently shown; returns false before any display.
	/// </summary>
	public bool IsDisplayingContainer(InventoryItemContainer container)
	{
		if (this.container != null && this.container == container)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sets a rect from minus to plus the screen size around the origin. On a 1920x1080 screen this
	/// gives (-1920, -1080, 1920, 1080).
	/// </summary>
	void SetInventoryItemCutRect(UIInventoryItem item)
	{
		Vector3 topLeft = new Vector3(-Screen.width, -Screen.height, 0);
		Vector3 bottomRight = new Vector3(Screen.width, Screen.height, 0);
		item.SetCutRect(new Vector4(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y));
	}

	/// <summary>
	/// Returns InventoryManager's own lists, not copies, and null for any other storage type.
	/// </summary>
	List<InventoryItemContainer> GetInventoryContainerList(StorageTypes storageType)
	{
		if (storageType == StorageTypes.Inventory)
		{
			return InventoryManager.instance.shipStorageContainers;
		}
		else if (storageType == StorageTypes.Research)
		{
			return InventoryManager.instance.researchLabContainers;
		}

		return null;
	}

	/// <summary>
	/// Returns null when index is at or past the list count. RefreshTabButtons treats that case as
	/// a locked tab.
	/// </summary>
	InventoryItemContainer GetInventoryContainer(StorageTypes storageType, int index)
	{
		if (storageType == StorageTypes.Inventory)
		{
			if (index < InventoryManager.instance.shipStorageContainers.Count)
			{
				return InventoryManager.instance.shipStorageContainers[index];
			}
		}
		else if (storageType == StorageTypes.Research)
		{
			if (index < InventoryManager.instance.researchLabContainers.Count)
			{
				return InventoryManager.instance.researchLabContainers[index];
			}
		}

		return null;
	}

	/// <summary>
	/// Reads the tab index from the first run of digits in the button's name, which is one-based:
	/// "Tab 3" gives 3, then 2. The name must contain a number, or rexMatches[0] throws.
	/// </summary>
	public void OnClickStorageTab(GameObject tabButton)
	{
		MatchCollection rexMatches = Regex.Matches(tabButton.name, @"\d+");
		int tabIndex = int.Parse(rexMatches[0].Value);
		tabIndex--;

		InventoryTabIndex = tabIndex;

		List<InventoryItemContainer> containerList = GetInventoryContainerList(DisplayStorageType);

		Display(containerList[InventoryTabIndex]);
	}

	/// <summary>
	/// Switches tabs only on hover-enter while an item is being dragged, so a drag can be carried
	/// to another tab. The index is parsed from the button name the same way as in
	/// OnClickStorageTab.
	/// </summary>
	public void OnDragDropHover(UIInventoryTabButton tab, bool hover)
	{
		if (!hover)
		{
			return;
		}

		if (UIInventoryItem.CurrentlyDraggedItem == null)
		{
			return;
		}

		MatchCollection rexMatches = Regex.Matches(tab.GetComponent<UIButton>().name, @"\d+");
		int tabIndex = int.Parse(rexMatches[0].Value);
		tabIndex--;

		InventoryTabIndex = tabIndex;

		Display();
	}

	/// <summary>
	/// The i-th tab button maps to the i-th container. Both branches increment TabIndex, which
	/// keeps that pairing.
	/// </summary>
	public void RefreshTabButtons()
	{
		int TabIndex = 0;

		foreach (GameObject tabButton in inventoryTabButtons)
		{
			UIToolTipButton toolTipButton = tabButton.GetComponent<UIToolTipButton>();
			toolTipButton.defaultColor = Color.white;
			toolTipButton.disabledColor = Color.white;

			InventoryItemContainer container = GetInventoryContainer(DisplayStorageType, TabIndex);

			// A missing or unavailable container shows child 0 (the locked look) instead of child
			// 1, and disables the button.
			if (container == null || (container != null && container.IsAvailable == false))
			{
				NGUITools.SetActive(tabButton.transform.GetChild(0).gameObject, true);
				NGUITools.SetActive(tabButton.transform.GetChild(1).gameObject, false);
				toolTipButton.isEnabled = false;
				toolTipButton.normalSprite = "Tab Button_cutGlow";

				// If the selected tab is locked, the selection falls back to tab 0. Only the index
				// changes here; nothing is redisplayed.
				if (InventoryTabIndex == TabIndex)
				{
					InventoryTabIndex = 0;
				}

				TabIndex++;
			}
			else
			{
				if (container.IsOverburdened)
				{
					toolTipButton.tooltipText = "Clear this tab or the ship won't move!";
				}

				NGUITools.SetActive(tabButton, true);
				NGUITools.SetActive(tabButton.transform.GetChild(0).gameObject, false);
				NGUITools.SetActive(tabButton.transform.GetChild(1).gameObject, true);

				// The selected tab is disabled so it cannot be clicked again. The sprite name
				// takes an overburdened variant when that container is overburdened.
				if (InventoryTabIndex == TabIndex)
				{
					if (container.IsOverburdened)
					{
						toolTipButton.normalSprite = "Tab Button Selected_cutGlow_overburdened";
					}
					else
					{
						toolTipButton.normalSprite = "Tab Button Selected_cutGlow";
					}
					
					toolTipButton.isEnabled = false;
				}
				else
				{
					if (container.IsOverburdened)
					{
						toolTipButton.normalSprite = "Tab Button_cutGlow_overburdened";
					}
					else
					{
						toolTipButton.normalSprite = "Tab Button_cutGlow";
					}
					
					toolTipButton.isEnabled = true;
				}

				TabIndex++;
			}
		}
	}

	/// <summary>
	/// Does nothing while the object is inactive. InitElements runs first because the slots may not
	/// exist yet. After the view is rebuilt, repositioning and tab styling run one frame later, and
	/// OnDisplay fires last.
	/// </summary>
	public void Display(InventoryItemContainer container)
	{
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}

		InitElements();

		this.container = container;

		RefreshView(container);
		StartCoroutine(RepositionAfterFrames(1));

		UpdateDisintegrateAllButtonTooltip();

		if (OnDisplay != null)
		{
			OnDisplay();
		}
	}

	/// <summary>
	/// Each yield return null waits one frame. With numFrames 1, Reposition and RefreshTabButtons
	/// run on the next frame.
	/// </summary>
	public IEnumerator RepositionAfterFrames(int numFrames)
	{
		for (int i = 0; i < numFrames; i++)
		{
			yield return null;
		}

		Reposition();

		RefreshTabButtons();

	}

	/// <summary>
	/// Ignores items already in the list, so the callbacks are wired once. It sets the grid's hover
	/// and click callbacks on the item.
	/// </summary>
	public void AddToDisplayedUIItems(UIInventoryItem item)
	{
		if (DisplayedUIInventoryItems.Contains(item))
		{
			return;
		}

		item.parentGrid = this;
		SetInventoryItemCutRect(item);
		item.OnMouseHover = OnHoverItem;
		item.OnMouseClick = OnClickItem;
		DisplayedUIInventoryItems.Add(item);
	}

	/// <summary>
	/// Reverses AddToDisplayedUIItems; it does nothing for an item not in the list.
	/// </summary>
	public void RemoveFromDisplayedUIItems(UIInventoryItem item)
	{
		if (!DisplayedUIInventoryItems.Contains(item))
		{
			return;
		}

		item.parentGrid = null;
		item.OnMouseHover = null;
		item.OnMouseClick = null;
		DisplayedUIInventoryItems.Remove(item);
	}

	/// <summary>
	/// Takes the first pooled button. When the pool is empty it creates one, which is then the only
	/// entry, so index 0 is that new button.
	/// </summary>
	public GameObject GetItemButtonFromPool()
	{
		if (itemButtonsPool.Count > 0)
		{
			GameObject itemButton = itemButtonsPool[0];
			itemButtonsPool.Remove(itemButton);
			return itemButton;
		}

		InstantiateItemButtons(1);
		GameObject itemButtonLast = itemButtonsPool[0];
		itemButtonsPool.Remove(itemButtonLast);
		return itemButtonLast;
	}

	/// <summary>
	/// Removes the button from pool bookkeeping without reparenting or deactivating it.
	/// </summary>
	public void DetachItemButtonFromPool(UIInventoryItem item)
	{
		if (itemButtonsPool.Contains(item.gameObject)) {
			itemButtonsPool.Remove(item.gameObject);
		}
	}

	/// <summary>
	/// A second return logs an error and stops, so each button appears in the pool at most once.
	/// Otherwise the button is reparented to the pool, reset and deactivated.
	/// </summary>
	public void ReturnItemButtonToPool(GameObject itemButton)
	{
		if (itemButtonsPool.Contains(itemButton))
		{
			Debug.LogError("Trying to return an item that's already supposedly in the pool!");
			return;
		}

		itemButton.transform.parent = itemButtonPoolParent;
		itemButtonsPool.Add(itemButton);
		itemButton.GetComponent<UIInventoryItem>().Reset();

		NGUITools.SetActive(itemButton, false);
	}

	/// <summary>
	/// Every slot up to MaxInventoryTabSize is cleared, has its button returned and is hidden. Then
	/// slots below container.Size are shown again and given buttons for their non-null items. With
	/// Size 20 and a maximum of 30, slots 0 to 19 show and 20 to 29 stay hidden.
	/// </summary>
	public void RefreshView(InventoryItemContainer container)
	{
		DisplayedUIInventoryItems.Clear();

		for (int i = 0; i < MaxInventoryTabSize; i++)
		{
			slots[i].ClearSlot();

			if (slots[i].itemButton != null)
			{
				ReturnItemButtonToPool(slots[i].itemButton.gameObject);
			}
			NGUITools.SetActive(slots[i].gameObject, false);

			if (i < container.Size)
			{
				NGUITools.SetActive(slots[i].gameObject, true);

				slots[i].container = container;

				// A null entry is an empty container slot, which gets no button.
				InventoryItem item = container[i];

				if (item != null)
				{
					GameObject itemButtonGO = GetItemButtonFromPool();
					NGUITools.SetActive(itemButtonGO, true);
					itemButtonGO.transform.parent = slots[i].gameObject.transform;
					itemButtonGO.transform.localPosition = Vector3.zero;
					itemButtonGO.layer = this.gameObject.layer;

					// Enumerating a Transform yields only its direct children, so deeper
					// descendants keep their layer.
					foreach (Transform child in itemButtonGO.transform)
					{
						child.gameObject.layer = this.gameObject.layer;
					}

					UIInventoryItem uiInvItem = itemButtonGO.GetComponent<UIInventoryItem>();
					uiInvItem.item = item;
					AddToDisplayedUIItems(uiInvItem);

					if (MonoSingleton<MetaGameHandler>.instance != null)
					{
						// Items shown under the replicator or item research screen cannot be
						// dragged. The test compares the grid's grandparent object with those
						// panels.
						if (transform.parent.parent.gameObject == MonoSingleton<MetaGameHandler>.instance.replicatorScreenPanel.gameObject ||
							transform.parent.parent.gameObject == MonoSingleton<MetaGameHandler>.instance.itemResearchScreenPanel.gameObject)
						{
							uiInvItem.dragDropActivated = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns null instead of throwing for any index outside the slots array.
	/// </summary>
	public UIInventoryGridSlot GetSlot(int index)
	{
		if (index < 0 || index >= slots.Length)
		{
			return null;
		}
		return slots[index];
	}

	public void UpdateDisintegrateAllButtonTooltip()
	{
		if (disintegrateAllButtonTooltip != null)
		{
			string mouse1Message = string.Format("Left-Click: Disintegrate ALL equipment of quality '{0}' and below.", DisintegrateAllQualityThreshold.ToString());
			string mouse2Message = "Right-Click: Cycle through available quality thresholds.";
			disintegrateAllButtonTooltip.TooltipText = string.Format("{0}\n{1}", mouse1Message, mouse2Message);
		}
	}

	public void UpdateDisintegrateAllColor(UIWidget colorBG)
	{
		// The colour table holds 0 to 255 components, so dividing scales them to 0 to 1, and alpha
		// is forced opaque. A component of 255 becomes 1.
		Color color = ItemQualityColors.Colors[(int)DisintegrateAllQualityThreshold] / 255.0f;
		color.a = 1.0f;

		if (colorBG != null)
		{
			colorBG.color = color;
		}
	}

	/// <summary>
	/// Releasing the right mouse button cycles the threshold and skips the confirmation. Any other
	/// click asks for confirmation before disintegrating.
	/// </summary>
	public void OnClickDisintegrateAllButton(UIWidget colorBG)
	{
		if (Input.GetMouseButtonUp(1)) // Right-click
		{
			DisintegrateAllQualityThreshold++;

			// The threshold wraps back to poor when it reaches epic, so epic is never selected by
			// cycling.
			if (DisintegrateAllQualityThreshold == ItemQuality.epic)
			{
				DisintegrateAllQualityThreshold = ItemQuality.poor;
			}

			UpdateDisintegrateAllColor(colorBG);
			UpdateDisintegrateAllButtonTooltip();

			return;
		}

		string message = string.Format("Are you sure you want to disintegrate ALL equipment of {0} or lower quality? All of the items will be converted to matter.", DisintegrateAllQualityThreshold.ToString());

		CautionBox.instance.Display("DISINTEGRATE ALL", message, OnAcknowledgeDisintegrateAllMessage, null, "DISINTEGRATE"
		, "OOPS", false);
	}

	private void OnAcknowledgeDisintegrateAllMessage(bool dontShowAgain)
	{
		// The second argument is true only for the research storage type.
		List<InventoryItem> items = InventoryManager.instance.GetAllItems(DisintegrateAllQualityThreshold, DisplayStorageType == StorageTypes.Inventory ? false : true);
		MassDisintegrate(items);
	}

	/// <summary>
	/// Toggles disintegrate mode without the click sound that ToggleDisintegrationMode plays.
	/// </summary>
	public void OnClickDisintegrateButton()
	{
		SetClickMode((clickMode == ClickMode.disintegrate) ? ClickMode.none : ClickMode.disintegrate);
	}

	public void OnItemHover(UIItem item, bool over)
	{
	}

	/// <summary>
	/// Button releases return true at once, and right-click presses return false. The method
	/// returns false whenever it refuses an item or waits for a confirmation dialog.
	/// </summary>
	public bool OnItemClick(UIItem item, bool pressed)
	{
		if (!pressed)
		{
			return true;
		}

		if (Input.GetMouseButton(1)) // RIGHT-CLICK
		{
			return false;
		}

		if (clickMode == ClickMode.disintegrate)
		{
			// Refuses favourites, quest items that cannot be destroyed, and items being
			// replicated.
			if (item.item.favourite == true ||
				(item.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)item.item).stats.miscType == MiscItemType.questItem && item.item.IsDestroyable == false) ||
				item.item.IsBeingReplicated == true)
			{
				return false;
			}

			if (item.item.IsDestroyable == false)
			{
				return false;
			}

			// Research items always ask for confirmation, whatever the warning setting says.
			if (item.item.artifact)
			{
				itemToBeDisintegrated = item.item;
				CautionBox.instance.Display(Language.GetTranslationByOriginal("RESEARCH ITEM"), Language.GetTranslationByOriginal("Are you sure you want to disintegrate this research item? It will be automatically converted to matter once it stops yielding RP."), OnAcknowledgeDisintegrationMessage, null, Language.GetTranslationByOriginal("DISINTEGRATE")
				, Language.GetTranslationByOriginal("OOPS"), false);


				return false;
			}

			if (!SettingsManager.instance.disintegrateWarningDisabled)
			{
				itemToBeDisintegrated = item.item;
				CautionBox.instance.Display(Language.GetTranslationByOriginal("DISINTEGRATING ITEM"), Language.GetTranslationByOriginal("Are you sure you want to disintegrate this item and turn it into matter? You will lose the item permanently."), OnAcknowledgeDisintegrationMessage, null, Language.GetTranslationByOriginal("DISINTEGRATE")
				, "DON'T DO IT", true);

				return false;
			}

			itemToBeDisintegrated = item.item;
			// Passing true keeps the warning disabled, because the callback writes this argument
			// into the setting.
			OnAcknowledgeDisintegrationMessage(true);
		}
		else if (clickMode == ClickMode.itemUpgrade)
		{
			// A missing upgrader or an item that cannot be upgraded drops back to the normal mode.
			if (itemUpgrader == null || itemUpgrader.CanUpgradeItem(item.item) == false)
			{
				ResetClickMode();
				return false;
			}

			itemToBeUpgraded = item.item;
			item.DisableDragDropForAShortPeriodOfTime();
			// Cancelling resets the click mode; confirming upgrades the item and then resets it.
			CautionBox.instance.Display(Language.GetTranslationByOriginal("UPGRADING ITEM"), itemUpgrader.GetUpgradeMessage(itemToBeUpgraded), OnAcknowledgeUpgradeMessage, () => { ResetClickMode(); }, Language.GetTranslationByOriginal("UPGRADE")
			, Language.GetTranslationByOriginal("DON'T DO IT"), false);

			MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
		}

		return true;
	}

	/// <summary>
	/// For each destroyable item it spawns an effect if the item is displayed, adds matter, pauses
	/// research, destroys the widget and removes the item. A single sound plays at the end, not one
	/// per item.
	/// </summary>
	void MassDisintegrate(List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			if (item.IsDestroyable == false)
			{
				continue;
			}

			UIInventoryItem uiItem = GetUIInventoryItem(item);

			// Uses CrewScreen's effect prefab when that screen exists, and falls back to the
			// grid's own prefab otherwise.
			if (uiItem != null && CrewScreen.instance != null)
			{
				InstantiateItemEffect(uiItem, CrewScreen.instance.disintegrationEffectPrefab);
			}
			else if (uiItem != null && CrewScreen.instance == null && disintegrationEffectPrefab != null)
			{
				InstantiateItemEffect(uiItem, disintegrationEffectPrefab);
			}

			MonoSingletonMultiScene<GameManager>.instance.ship.AddMatter(item.MatterReceivedFromDisintegration());

			if (item.research != null)
			{
				ResearchManager.instance.PauseResearch(item);
			}

			if (uiItem != null)
			{
				GameObject go = uiItem.gameObject;
				GameObject.Destroy(go);
			}

			InventoryManager.instance.RemoveFromInventory(item);
		}

		AudioHandler.instance.PlayUISound(MetagameSound.disintegrate);
	}

	/// <summary>
	/// Acts on the item stored by OnItemClick and does nothing if it was cleared, for example by
	/// ResetClickMode. At the end the dialog's checkbox value becomes the warning setting.
	/// </summary>
	private void OnAcknowledgeDisintegrationMessage(bool dontShowAgain)
	{
		if (itemToBeDisintegrated == null)
		{
			return;
		}

		UIInventoryItem uiItem = GetUIInventoryItem(itemToBeDisintegrated);
		
		if (uiItem != null && CrewScreen.instance != null)
		{
			InstantiateItemEffect(uiItem, CrewScreen.instance.disintegrationEffectPrefab);
		}
		else if (uiItem != null && CrewScreen.instance == null && disintegrationEffectPrefab != null)
		{
			InstantiateItemEffect(uiItem, disintegrationEffectPrefab);
		}

		if (uiItem != null)
		{
			// Reports a hover-out before the widget is destroyed.
			OnHoverItem(uiItem, false);
		}

		MonoSingletonMultiScene<GameManager>.instance.ship.AddMatter(itemToBeDisintegrated.MatterReceivedFromDisintegration());

		if (itemToBeDisintegrated.research != null)
		{
			ResearchManager.instance.PauseResearch(itemToBeDisintegrated);
		}

		AudioHandler.instance.PlayUISound(MetagameSound.disintegrate);

		if (uiItem != null)
		{
			GameObject go = uiItem.gameObject;
			GameObject.Destroy(go);
		}

		InventoryManager.instance.RemoveFromInventory(itemToBeDisintegrated);

		SettingsManager.instance.disintegrateWarningDisabled = dontShowAgain;
	}

	private void OnAcknowledgeUpgradeMessage(bool dontShowAgain)
	{
		if (itemToBeUpgraded == null)
		{
			return;
		}

		itemUpgrader.UpgradeItem(itemToBeUpgraded);

		ResetClickMode();
	}

	/// <summary>
	/// In combat the effect becomes an NGUI child of particleEffectParent on the UICombat layer,
	/// placed at the item with the prefab's rotation and scale. Elsewhere it is a free-standing
	/// instance on MetagameParticles. Both are destroyed after 4 seconds.
	/// </summary>
	public void InstantiateItemEffect(UIItem uiItem, GameObject effectPrefab)
	{
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			GameObject particleFX = (GameObject)NGUITools.AddChild(particleEffectParent.gameObject, effectPrefab);
			particleFX.transform.position = uiItem.transform.position;
			particleFX.transform.rotation = effectPrefab.transform.rotation;
			particleFX.transform.localScale = effectPrefab.transform.localScale;

			int newLayer = LayerMask.NameToLayer("UICombat");
			Transform fxTransform = particleFX.transform;
			particleFX.layer = newLayer;

			// Only the root and its direct children get the new layer.
			for (int j = 0; j < fxTransform.childCount; j++)
			{
				fxTransform.GetChild(j).gameObject.layer = newLayer;
			}

			// Adds a RenderQueueSetter only when the effect lacks one, so it never gets a second
			// component.
			if (particleFX.GetComponent<RenderQueueSetter>() == null)
			{
				particleFX.AddComponent<RenderQueueSetter>();
			}

			GameObject.Destroy(particleFX, 4);
		}
		else
		{
			GameObject particleFX = (GameObject)Instantiate(effectPrefab, uiItem.transform.position, effectPrefab.transform.rotation);
			int newLayer = LayerMask.NameToLayer("MetagameParticles");
			Transform fxTransform = particleFX.transform;
			particleFX.layer = newLayer;

			for (int j = 0; j < fxTransform.childCount; j++)
			{
				fxTransform.GetChild(j).gameObject.layer = newLayer;
			}

			GameObject.Destroy(particleFX, 4);
		}
	}

	/// <summary>
	/// Searches only the buttons currently shown, so an item on another tab returns null.
	/// </summary>
	public UIInventoryItem GetUIInventoryItem(InventoryItem item)
	{
		foreach (UIInventoryItem uiItem in DisplayedUIInventoryItems)
		{
			if (uiItem.item != null && uiItem.item == item)
			{
				return uiItem;
			}
		}

		return null;
	}

	public void CondenseItems()
	{
		SortBy(SortType.condense);
	}

	public void OnSortDropdownValueChanged(string newValue)
	{
		// Label and data entries are paired by position, so the event is skipped while their
		// counts differ.
		if (sortPopupList.itemData.Count != sortPopupList.items.Count)
		{
			return;
		}

		Debug.Log(newValue);

		SortType sortType = (SortType)sortPopupList.itemData[sortPopupList.items.IndexOf(newValue)];
		SortBy(sortType);
	}

	public void SortBy(SortType sortType)
	{
		// The second argument is true only for research storage; the grid is redisplayed
		// afterwards.
		InventoryManager.instance.SortItems(sortType, DisplayStorageType == StorageTypes.Research ? true : false);
		Display();
	}

	public void ToggleDisintegrationMode()
	{
		AudioHandler.instance.PlayUISound(MetagameSound.clickButton);
		SetClickMode((clickMode == ClickMode.disintegrate) ? ClickMode.none : ClickMode.disintegrate);
	}

	/// <summary>
	/// Stores the upgrader before toggling, even when the toggle turns the mode off.
	/// </summary>
	public void ToggleItemUpgradeMode(ShipConsumable_ItemUpgrader upgrader = null)
	{
		itemUpgrader = upgrader;
		AudioHandler.instance.PlayUISound(MetagameSound.clickButton);
		SetClickMode((clickMode == ClickMode.itemUpgrade) ? ClickMode.none : ClickMode.itemUpgrade);
	}

	public void SetClickMode(ClickMode mode)
	{
		// Without a disintegration button the mode stays unchanged.
		if (disintegrationButton == null)
		{
			Debug.Log("What is disintegration button? We just don't know");
			return;
		}

		clickMode = mode;

		switch(mode)
		{
			case ClickMode.none:
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
				MonoSingletonMultiScene<CursorManager>.instance.ResetOverrideCursor();
				// Leaving a special mode drops any pending disintegrate or upgrade target.
				itemToBeDisintegrated = null;
				itemToBeUpgraded = null;
				UICamera.SpecialClickMode = false;
				break;
			case ClickMode.disintegrate:
				MonoSingletonMultiScene<CursorManager>.instance.SetOverrideCursor(CursorType.disintegrate);
				UICamera.SpecialClickMode = true;
				break;
			case ClickMode.itemUpgrade:
				MonoSingletonMultiScene<CursorManager>.instance.ResetOverrideCursor();
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hackColor);
				UICamera.SpecialClickMode = true;
				break;
		}

		//This part is so that the pressed state of the buttons changes. I thought this should happen automatically, but not the case
		if (this.gameObject.activeInHierarchy)
		{
			modeChangedThisFrame = true;
			StartCoroutine(ResetClickModeChangeFlag());
		}
	}

	IEnumerator ResetClickModeChangeFlag()
	{
		yield return null;
		// Clears the flag one frame later, which re-enables the isDisintegrating and
		// isUpgradingItem checks.
		modeChangedThisFrame = false;
	}

	public void ResetClickMode()
	{
		SetClickMode(ClickMode.none);
	}

	public bool isDisintegrating
	{
		get { return (clickMode == ClickMode.disintegrate && !modeChangedThisFrame); }
	}

	public bool isUpgradingItem
	{
		get { return (clickMode == ClickMode.itemUpgrade && !modeChangedThisFrame); }
	}

	/// <summary>
	/// Unlike isDisintegrating and isUpgradingItem, this ignores the same-frame flag.
	/// </summary>
	public bool IsSpecialClickModeActive()
	{
		if (clickMode == ClickMode.none)
		{
			return false;
		}

		return true;
	}
}
