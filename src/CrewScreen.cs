using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CrewScreen : MetaGameScreen
{
	/// <summary>
	/// Kilograms of matter per crate. Here it is used only in the tooltip and confirmation text,
	/// formatted with N0, so 50.0 prints as "50".
	/// </summary>
	public const float MatterCrateAmount = 50.0f;

	public List<GameObject> inventoryTabButtons = new List<GameObject>();
	
	/// <summary>
	/// Set in Awake, so the most recently woken screen is the one the static instance property
	/// returns. ActuallyHireCharacter checks it for null before touching any UI.
	/// </summary>
	static CrewScreen myInstance;
	
	public UILabel crewHeaderLabel;
	public UIGrid crewGrid;
	public UIScrollView crewScrollView;
	public GameObject gridItemPrefab;
	public UIButton dismissButton;
	
	public GameObject hirePanel;
	public UIGrid hireGrid;
	public UIScrollView hireScrollView;
	public UIButton hireButton;
	public UILabel hireTimer;

	public GameObject inventoryPanel;
	public UIInventoryItemContainerGrid inventoryGrid;
	public UIScrollView inventoryScrollView;
	public UIScrollBar inventoryScrollBar;
	public GameObject itemButtonPrefab;

	public GameObject crewScreenPanel;

	public UIToolTipButton tabInventory;
	public UIToolTipButton tabHire;

	public UICharacterInfoPanel charInfoPanel;

	public GameObject dragDropRoot;
	
	// PopupInfo - Header, Quality, Mods, KG, Primary / Secondary Stats, Rarity, Description
	public GameObject itemPopupPrefab;
	/// <summary>
	/// itemPopup1 shows the hovered item. itemPopup2 is flagged as comparing in Start and shows the
	/// selected character's item of the same type.
	/// </summary>
	UIItemInfoWindow itemPopup1;
	UIItemInfoWindow itemPopup2;
	/// <summary>
	/// The items SetDisplayedItem last chose for the two popups. ToggleItemVisible reads them to
	/// decide which popups to show again; displayedItem2 stays null when there is no comparison.
	/// </summary>
	InventoryItem displayedItem1;
	InventoryItem displayedItem2;

	/// <summary>
	/// Holds the item while a drag is in progress and is cleared on drop by OnDragDropEvent. Both
	/// OnDragDropHover overloads do nothing while it is null.
	/// </summary>
	UIInventoryItem draggedItem;

	// sorting
	public UIToggleableButton sortArmor;
	public UIToggleableButton sortWeapon;
	public UIToggleableButton sortHelmet;
	public UIToggleableButton sortTool;
	public UIToggleableButton sortName;
	public UIToggleableButton sortQuality;
	public UIToggleableButton sortLevel;
	public UIToggleableButton sortPrimaryStat;
	public UIToggleableButton sortPrice;
	public UIButton sortButton;
	public UILabel sortButtonLabel;
	public UIWidget sortWidget;

	/// <summary>
	/// True while the sort options widget replaces the inventory scroll view; OnClickSortButton
	/// flips it.
	/// </summary>
	bool sortViewVisible;

	/// <summary>
	/// The single sort-by button that is currently toggled on, or null when none is.
	/// OnClickSortByButton uses it to give the buttons radio-button behaviour.
	/// </summary>
	UIToggleableButton sortToggle;

	public GameObject disintegrationEffectPrefab;
	public UIToolTipButton disintegrationButton;
	public UIToolTipButton fuelConversionButton;
	public GameObject loadFuelEffectPrefab;
	public GameObject loadMatterEffectPrefab;
	public UIButton loadFuelButton;
	/// <summary>
	/// Pending fuel and matter items, set through SetFuelToBeLoaded and SetMatterToBeInjected.
	/// OnAcknowledgeLoadFuelMessage consumes them and acts only when exactly one of the two is set.
	/// </summary>
	InventoryItem fuelToBeLoaded;
	InventoryItem matterToBeInjected;

	public UIButton renameButton;
	public UIWidget renameBoxWidget;
	public UIButton renameDudeButton;
	public UIButton cancelRenameButton;
	public UILabel renameLabel;
	public UILabel renameInputLabel;
	public UIInput renameInput;
	/// <summary>
	/// Non-null only while the rename box is open. Update checks it to keep right-click and the D
	/// key from toggling grid modes while the player is typing a name.
	/// </summary>
	CrewMember dudeToBeRenamed;

	/// <summary>
	/// currentlyDisplayedCrewMember is the primary selection and currentlyComparedCrewMember is the
	/// second card shown beside it. hireableCrewMember is the card HireCharacter would hire: either
	/// a displayed non-crew card or the compared card.
	/// </summary>
	UICharacterGridListItem currentlyDisplayedCrewMember;
	UICharacterGridListItem currentlyComparedCrewMember;
	UICharacterGridListItem hireableCrewMember;

	/// <summary>
	/// Starts false so that the first ToggleInventoryAndHireWindow(0) call in Start actually
	/// activates the inventory panel; the method only acts on a real change of tab.
	/// </summary>
	bool inventoryVisible = false;

	/// <summary>
	/// The market whose characters fill the hire grid, or null when the inspected target cannot
	/// hire. Display compares it with the inspected market to skip needless rebuilds.
	/// </summary>
	MapTargetMarket market;
	/// <summary>
	/// Hire cards whose removal is deferred. RemoveCrewMembersToBeRemoved flushes this list, and
	/// AddHireableCharacterToGrid takes a card back out of it when the market still offers that
	/// character.
	/// </summary>
	List<UICharacterGridListItem> membersToBeDestroyed;

	Dictionary<InventoryItem, UIInventoryItem> inventoryItems;
	/// <summary>
	/// Crew cards keyed by member. Only living members are added, and Dictionary.Add throws if a
	/// member is added twice.
	/// </summary>
	Dictionary<CrewMember, UICharacterGridListItem> characterItems;
	/// <summary>
	/// hireableCharacters and hireableCharacterItems describe the same hire cards, one as a list
	/// and one keyed by member. Both are added to together and cleaned up together in
	/// RemoveHireableCharacterFromGrid.
	/// </summary>
	List<UICharacterGridListItem> hireableCharacters;
	Dictionary<CrewMember, UICharacterGridListItem> hireableCharacterItems;

	public UIInventoryItemContainerGrid itemGrid;

	/// <summary>
	/// Captured when the fuel-conversion button is clicked, so the confirmation callback uses those
	/// values. For example, on a client with 20 fuel, origFuel becomes 20 - 8.064516 = 11.935484.
	/// </summary>
	float fuelConversionTotalFuel;
	float fuelConversionRequiredFuel;

	public static CrewScreen instance
	{
		get { return myInstance; }
	}
	
	public UIItemInfoWindow itemInfoWindow1
	{
		get { return itemPopup1; }
	}
	
	public bool IsItemPopupVisible
	{
		get
		{
			if (itemPopup1.visible || itemPopup2.visible)
			{
				return true;
			}
			
			return false;
		}
	}
	
	public void HideItemPopups()
	{
		itemPopup1.Hide();
		itemPopup2.Hide();
	}
	
	/// <summary>
	/// Null-safe: yields null when no card is selected, which is the same result
	/// GetSelectedCharacter gives.
	/// </summary>
	public CrewMember currentMember 
	{
		get	{ return currentlyDisplayedCrewMember != null ? currentlyDisplayedCrewMember.crewMember : null; }
	}

	public GameObject inventoryGridList
	{
		get { return inventoryGrid.gameObject; }
	}

	/// <summary>
	/// The collections are built here rather than in Start because Start subscribes to manager
	/// events whose handlers index into them.
	/// </summary>
	void Awake()
	{
		myInstance = this;
		screen = Screen.crew;

		inventoryItems = new Dictionary<InventoryItem, UIInventoryItem>();
		characterItems = new Dictionary<CrewMember, UICharacterGridListItem>();
		hireableCharacters = new List<UICharacterGridListItem>();
		hireableCharacterItems = new Dictionary<CrewMember, UICharacterGridListItem>();
		membersToBeDestroyed = new List<UICharacterGridListItem>();
	}

	/// <summary>
	/// The order here matters. The inventory tab is opened first, the popups are created, the event
	/// handlers are subscribed, and Hide runs last so the screen starts hidden. Hide also removes
	/// inventory grid handlers that were never added, which C# delegate removal treats as a no-op.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		ToggleInventoryAndHireWindow(0);

		// Load item popup window prefab
		GameObject go = NGUITools.AddChild(MonoSingleton<MetaGameHandler>.instance.uiRoot, itemPopupPrefab);
		
		itemPopup1 = go.GetComponent<UIItemInfoWindow>();
		go.transform.position = new Vector3(0, 0, -5);
		go.SetActive(false);

		// Load item popup window prefab
		GameObject go2 = NGUITools.AddChild(MonoSingleton<MetaGameHandler>.instance.uiRoot, itemPopupPrefab);
		
		itemPopup2 = go2.GetComponent<UIItemInfoWindow>();
		// Marks the second popup as the comparison window used by SetDisplayedItem.
		itemPopup2.comparing = true;
		go2.transform.position = new Vector3(0, 0, -5);
		go2.SetActive(false);

		// Each subscription here must have a matching removal in OnDestroy.
		InventoryManager.instance.OnRemoveItem += new InventoryManager.OnInventoryChangeCB(RemoveItemFromInventory);
		CrewManager.instance.OnAddCrewMember += new CrewManager.OnCrewChangeCB(AddCrewMemberToGrid);
		CrewManager.instance.OnRemoveCrewMember += new CrewManager.OnCrewChangeCB(RemoveCrewMemberFromGrid);
		CrewManager.instance.OnCrewMemberUpdate += new CrewManager.OnCrewChangeCB(UpdateCrewMember);
		MapManager.instance.OnMarketChange += OnSelectMarketStation;
		TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;

		// disable sort window by default
		sortWidget.gameObject.SetActive(false);

		// Both numbers come from constants: MatterCrateAmount with N0 gives "50", and 8.064516
		// with N1 gives "8.1". The same fuel figure is charged in OnClickFuelToMatterButton.
		string tooltip = string.Format(Language.GetTranslationByOriginal("Convert spare fuel to matter crates. One matter crate ({0} kg matter) costs {1} fuel."), MatterCrateAmount.ToString("N0"), 8.064516f.ToString("N1"));
		fuelConversionButton.tooltipText = tooltip;
		fuelConversionButton.HideTooltipForActiveButtons = false;

		tabHire.tooltipText = Language.GetTranslationByOriginal("You must be next to a market station to hire crew.");
		// The hire tab stays inactive until OnSelectMarketStation receives a station that can hire
		// crew.
		tabHire.isActive = false;

		tabInventory.isSelected = true;
		tabHire.isSelected = false;

		Hide();
	}
	
	void OnDestroy()
	{
		// When the GameManager singleton is already gone, this returns without unsubscribing, so
		// none of the manager singletons are accessed during that teardown.
		if (MonoSingletonMultiScene<GameManager>.instance == null) return;
		InventoryManager.instance.OnRemoveItem -= new InventoryManager.OnInventoryChangeCB(RemoveItemFromInventory);
		CrewManager.instance.OnAddCrewMember -= new CrewManager.OnCrewChangeCB(AddCrewMemberToGrid);
		CrewManager.instance.OnRemoveCrewMember -= new CrewManager.OnCrewChangeCB(RemoveCrewMemberFromGrid);
		CrewManager.instance.OnCrewMemberUpdate -= new CrewManager.OnCrewChangeCB(UpdateCrewMember);
		MapManager.instance.OnMarketChange -= OnSelectMarketStation;
		TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;
	}

	/// <summary>
	/// Runs each time the screen is shown. It refreshes the header and grids, attaches the
	/// inventory handlers, restores sort toggles and button states, selects a default crew member,
	/// and finally syncs the hire grid with the inspected market. The market step returns early in
	/// several cases, so anything added after it may not run.
	/// </summary>
	public override void Display()
	{
		base.Display();
		Debug.Log("CrewScreen display");
		UpdateCrewHeaderLabel();

		((UISortableGrid)crewGrid).sortByPosition = false;
		crewGrid.repositionNow = false;

		Reposition((UISortableGrid)crewGrid, crewScrollView);

		hireGrid.Reposition();
		hireScrollView.ResetPosition();

		// These handlers are removed in Hide. If Display ran twice without a Hide in between, each
		// handler would be attached twice.
		inventoryGrid.OnHoverItem += OnItemHover;
		inventoryGrid.OnClickItem += OnItemClick;
		// The grid's own click handler is subscribed after this screen's, so multicast invocation
		// calls it second.
		inventoryGrid.OnClickItem += inventoryGrid.OnItemClick;
		inventoryGrid.Display();

		RestorePreviousSortSettings();

		// The conversion button is visible only if at least one of the two technologies has been
		// achieved.
		NGUITools.SetActive(fuelConversionButton.gameObject, TechTree.local.mattConvFueInj.achieved || TechTree.local.highEneMolRe.achieved);

		bool selectedMember = currentlyDisplayedCrewMember != null;
		// Dismiss and rename need a selected card whose member is already part of the crew; hire
		// candidates never enable them.
		dismissButton.isEnabled = selectedMember && currentlyDisplayedCrewMember.crewMember.partOfCrew;
		renameButton.isEnabled = selectedMember && currentlyDisplayedCrewMember.crewMember.partOfCrew;
		hireButton.isEnabled = (hireableCrewMember != null);

		if (selectedMember)
		{
			currentlyDisplayedCrewMember.SetItemPositions(true);
		}

		bool comparedMember = currentlyComparedCrewMember != null;
		// This assignment replaces the one a few lines above, so after Display the hire button is
		// enabled only while a character is being compared.
		hireButton.isEnabled = comparedMember;

		if (comparedMember)
		{
			currentlyComparedCrewMember.SetItemPositions(false);
		}

		// Selects the first crew member who is not dead when nothing is selected.
		// AddCrewMemberToGrid gives every living member a card, so the dictionary lookup expects
		// to find one.
		if (currentlyDisplayedCrewMember == null && CrewManager.instance.crew.Count != 0)
		{
			CrewMember firstAliveMember = CrewManager.instance.crew.Find(x => !x.dead);
			if (firstAliveMember != null)
			{
				DisplayCrewMember(firstAliveMember, characterItems[firstAliveMember]);
			}
		}

		// Deferred hire-card removals are flushed only when the hire tab, not the inventory, is
		// the active tab.
		if (!inventoryVisible)
		{
			RemoveCrewMembersToBeRemoved();
		}

		// Tutorial
		if (GameManager.instance.currentlyInTutorialGalaxy)
		{
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen);
		}

		// in case abilities tab is shown don't delay opening the ability tab when showing up from another tab
		if (AbilityTab.instance.AbilityTabObject.activeInHierarchy && currentlyDisplayedCrewMember != null)
		{
			AbilityTab.instance.Show();
		}

		// handle market dudes

		// Set market reference and refresh dudes if needed
		if (MapManager.instance.inspectedMarket == null || !MapManager.instance.inspectedMarket.CanHireCrew())
		{
			// Clear market dudes if switching from dude station
			if (market != null)
				DestroyHireableCharacters();
			market = null;
			return;
		}

		MapTarget target = MapManager.instance.inspectedMarket;
		MapTargetMarket curMarket = target.GetMarket();

		// Market dude refresh optimization
		if (curMarket == market && market != null && !market.newDudesAvailable)
			return;

		market = MapManager.instance.inspectedMarket.GetMarket();

		/* Handle market refresh */

		DestroyHireableCharacters();
		InstantiateHireableCharacters();
	}

	/// <summary>
	/// Hiding turns off the selected and compared cards' item buttons separately from the cards
	/// themselves; those buttons are created under dragDropRoot in InstantiateItemButton.
	/// </summary>
	public override void Hide()
	{
		base.Hide();

		if (currentlyDisplayedCrewMember != null)
		{
			currentlyDisplayedCrewMember.ToggleItemVisibility(false);
		}
		
		if (currentlyComparedCrewMember != null)
		{
			currentlyComparedCrewMember.ToggleItemVisibility(false);
		}

		itemPopup1.gameObject.SetActive(false);
		itemPopup2.gameObject.SetActive(false);

		if (itemGrid != null)
		{
			itemGrid.ResetClickMode();
		}

		// Mirrors the subscriptions made in Display.
		inventoryGrid.OnHoverItem -= OnItemHover;
		inventoryGrid.OnClickItem -= OnItemClick;
		inventoryGrid.OnClickItem -= inventoryGrid.OnItemClick;

		// Disintegration buttons
		if (disintegrationButton != null)
		{
			disintegrationButton.tooltipText = Language.GetTranslationByOriginal("Disintegrate items into matter. Click or press D to toggle on and off. While active, click on items to convert them to matter. This destroys the item.");
			disintegrationButton.HideTooltipForActiveButtons = false;	
		}

		if (MainScreenHandler.instance.tooltip.gameObject.activeSelf)
		{
			MainScreenHandler.instance.tooltip.Hide();
		}

		HideRenameBox();

		// hide crafting cube
		CraftingCube.instance.Hide();
	}
	
	/// <summary>
	/// A null station disables the hire tab and switches back to inventory. A station that cannot
	/// hire leaves the tab state as it was.
	/// </summary>
	void OnSelectMarketStation(MarketStationTarget station)
	{
		if (station == null)
		{
			tabHire.isActive = false;
			ToggleInventoryAndHireWindow(0);
		}
		else if (station.CanHireCrew())
		{
			tabHire.isActive = true;
		}
	}
	
	/// <summary>
	/// When the advMedicalization technology is achieved, every crew card's class is recomputed
	/// from its member's tool and the card is refreshed.
	/// </summary>
	void OnAchieveNewTechnology(TechTree tree, Technology tech)
	{
		// Execute method when specific new tech is achieved
		if (TechTree.local != null && tech == TechTree.local.advMedicalization)
		{
			// Update character class for all crew members
			foreach(KeyValuePair<CrewMember, UICharacterGridListItem> pair in characterItems)
			{
				pair.Key.stats.SetCharacterClass(pair.Key.tool);
				pair.Value.UpdateData();
			}
		}
	}

	public CrewMember GetSelectedCharacter()
	{
		return currentlyDisplayedCrewMember != null ? currentlyDisplayedCrewMember.crewMember : null;
	}
	
	/// <summary>
	/// Dead members get no card. The card is built, textured and given item buttons before it is
	/// registered in characterItems.
	/// </summary>
	public void AddCrewMemberToGrid(CrewMember member)
	{
		if (member.dead) {
			return;
		}

		GameObject crewItem = NGUITools.AddChild(crewGrid.gameObject, gridItemPrefab);
		
		UICharacterGridListItem uiCrewItem = crewItem.GetComponent<UICharacterGridListItem>();
		uiCrewItem.crewMember = member;
		uiCrewItem.Toggle(false);
		uiCrewItem.draggable = true;
		
		InitializeCharacterListItemPaperdoll(uiCrewItem, true);
		InstantiateCharacterInventory(member, uiCrewItem, true);
		crewGrid.Reposition();
		crewScrollView.ResetPosition();
		characterItems.Add(member, uiCrewItem);
	}
	
	/// <summary>
	/// A member that already has a hire card keeps it: the card is only taken off the
	/// pending-destruction list. Without this, rebuilding the hire grid while removals are deferred
	/// would give that member a duplicate card.
	/// </summary>
	public void AddHireableCharacterToGrid(CrewMember member)
	{	
		if (hireableCharacterItems.ContainsKey(member))
		{	
			UICharacterGridListItem crewItem = hireableCharacterItems[member];

			if (membersToBeDestroyed.Contains(crewItem))
			{
				membersToBeDestroyed.Remove(crewItem);
			}

			return;
		}
		
		GameObject crewItem2 = NGUITools.AddChild(hireGrid.gameObject, gridItemPrefab);
		
		UICharacterGridListItem uiCrewItem2 = crewItem2.GetComponent<UICharacterGridListItem>();
		uiCrewItem2.crewMember = member;
		uiCrewItem2.Toggle(false);
		
		InitializeCharacterListItemPaperdoll(uiCrewItem2, false);
		InstantiateCharacterInventory(member, uiCrewItem2, false);
		hireableCharacters.Add(uiCrewItem2);
		hireableCharacterItems.Add(member, uiCrewItem2);
		hireGrid.Reposition();
		hireScrollView.ResetPosition();
	}
	
	/// <summary>
	/// The card is found by scanning the grid's children rather than through the dictionary. If no
	/// card is found, the dictionary entry is left as it is. If the removed card was selected, the
	/// info panel is cleared.
	/// </summary>
	public void RemoveCrewMemberFromGrid(CrewMember member)
	{
		UICharacterGridListItem uiCrewItem = null;
		
		for (int i = 0; i < crewGrid.transform.childCount; i++)
		{
			UICharacterGridListItem crewItem = crewGrid.transform.GetChild(i).gameObject.GetComponent<UICharacterGridListItem>();
			if(crewItem != null && crewItem.crewMember == member)
			{
				uiCrewItem = crewItem;
				break;
			}
		}
		
		if (uiCrewItem == null)
			return;
		
		if (characterItems.ContainsKey(member))
			characterItems.Remove(member);
		
		NGUITools.Destroy(uiCrewItem.gameObject);
		crewGrid.Reposition();
		crewScrollView.ResetPosition();
		
		if (uiCrewItem == currentlyDisplayedCrewMember)
			UICharacterInfoPanel.instance.DisplayInfo(null);
	}

	/// <summary>
	/// The card's item buttons are destroyed one by one, and their inventoryItems entries removed,
	/// before the card itself is destroyed. The dictionary entry is removed only if it still points
	/// to this same card.
	/// </summary>
	void RemoveHireableCharacterFromGrid(CrewMember member)
	{
		UICharacterGridListItem uiCrewItem = null;
		
		for (int i = 0; i < hireGrid.transform.childCount; i++)
		{
			UICharacterGridListItem crewItem = hireGrid.transform.GetChild(i).gameObject.GetComponent<UICharacterGridListItem>();
			if (crewItem != null && crewItem.crewMember == member)
			{
				uiCrewItem = crewItem;
				break;
			}
		}
		
		if (uiCrewItem == null)
			return;
		
		foreach (UIInventoryItem item in uiCrewItem.itemList)
		{
			if (inventoryItems.ContainsKey(item.item))
			{
				inventoryItems.Remove(item.item);
			}
			
			NGUITools.Destroy(item.gameObject);
		}
		
		if (hireableCharacters.Contains(uiCrewItem))
		{
			hireableCharacters.Remove(uiCrewItem);
		}
		
		if (hireableCharacterItems.ContainsKey(uiCrewItem.crewMember) && hireableCharacterItems[uiCrewItem.crewMember] == uiCrewItem)
		{
			hireableCharacterItems.Remove(uiCrewItem.crewMember);
		}
		
		NGUITools.Destroy(uiCrewItem.gameObject);
		hireGrid.Reposition();
		hireScrollView.ResetPosition();
		
		if (uiCrewItem == currentlyComparedCrewMember)
			UICharacterInfoPanel.instance.DisplayComparedInfo(null);
	}

	/// <summary>
	/// Removes every deferred hire card and then empties the list. Running it on an empty list does
	/// nothing.
	/// </summary>
	void RemoveCrewMembersToBeRemoved()
	{
		foreach (UICharacterGridListItem member in membersToBeDestroyed)
		{
			RemoveHireableCharacterFromGrid(member.crewMember);
		}
		
		membersToBeDestroyed.Clear();
	}
	
	/// <summary>
	/// Clearing newDudesAvailable afterwards keeps Update from rebuilding the hire grid again on
	/// every frame.
	/// </summary>
	void InstantiateHireableCharacters()
	{
		if (market == null)
			return;
		
		foreach (CrewMember hireableMember in market.hireableCharacters)
		{
			AddHireableCharacterToGrid(hireableMember);
		}
		
		market.newDudesAvailable = false;
	}
	
	/// <summary>
	/// Iterates over a copy because RemoveHireableCharacterFromGrid removes entries from
	/// hireableCharacters, and changing a List during foreach throws. Removal is deferred while the
	/// inventory tab is visible or the screen's object is inactive.
	/// </summary>
	void DestroyHireableCharacters()
	{
		if (hireableCharacters.Count == 0)
			return;
		
		UICharacterGridListItem[] membersToRemove = new UICharacterGridListItem[hireableCharacters.Count];
		hireableCharacters.CopyTo(membersToRemove);
		
		foreach (UICharacterGridListItem member in membersToRemove)
		{
			if (inventoryVisible || !gameObject.activeInHierarchy)
			{
				membersToBeDestroyed.Add(member);
			}
			else
			{
				RemoveHireableCharacterFromGrid(member.crewMember);
			}
		}
		
		// hide compared character box
		if (currentlyComparedCrewMember != null)
		{
			currentlyComparedCrewMember = null;
		}
	}


	/// <summary>
	/// Members without a crew card, such as dead or hireable ones, are ignored.
	/// </summary>
	public void UpdateCrewMember(CrewMember member)
	{
		if (characterItems.ContainsKey(member))
		{
			characterItems[member].UpdateData();
		}
	}
	
	void InitializeCharacterListItemPaperdoll(UICharacterGridListItem item, bool partOfCrew)
	{
		item.gridListItemPaperdoll.SetParentCrewMember(item.crewMember);
		item.gridListItemPaperdoll.ApplyTextures();
		SetPaperdollCutRect(item, partOfCrew);
	}
	
	/// <summary>
	/// NGUI world corners 0 and 2 are opposite corners of the scroll view panel. They are swapped
	/// per axis so min never exceeds max; for example, x values of 3 and -3 become -3 to 3. The
	/// rect is packed as (minX, minY, maxX, maxY) for the paperdoll and both hand sprites.
	/// </summary>
	void SetPaperdollCutRect(UICharacterGridListItem item, bool partOfCrew)
	{
		UIScrollView view = (partOfCrew ? crewScrollView : hireScrollView);
		
		Vector3 minCutRect = view.GetComponent<UIPanel>().worldCorners[0];
		Vector3 maxCutRect = view.GetComponent<UIPanel>().worldCorners[2];

		if (minCutRect.x > maxCutRect.x)
		{
			// Swap
			float t = minCutRect.x;
			minCutRect.x = maxCutRect.x;
			maxCutRect.x = t;
		}
		
		if (minCutRect.y > maxCutRect.y)
		{
			// Swap
			float t = minCutRect.y;
			minCutRect.y = maxCutRect.y;
			maxCutRect.y = t;
		}
		
		Vector4 cutRect = new Vector4(minCutRect.x, minCutRect.y, maxCutRect.x, maxCutRect.y);
						
		item.gridListItemPaperdoll.transform.localScale = new Vector3(68.57563f, 68.57563f, 1.0f);
		item.gridListItemPaperdoll.SetCutRect(cutRect);
		
		SetSpriteCutRect(item.leftHand, cutRect);
		SetSpriteCutRect(item.rightHand, cutRect);
	}
	
	/// <summary>
	/// The _Size vector is 10% of the sprite's texture size on each axis; a 256x128 texture gives
	/// (25.6, 12.8, 25.6, 12.8).
	/// </summary>
	void SetSpriteCutRect(SpriteRenderer sprite, Vector4 cutRect)
	{
		float x = sprite.sprite.texture.width * 0.1f;
		float y = sprite.sprite.texture.height * 0.1f;
		
		sprite.material.SetVector("_CutRect", cutRect);
		sprite.material.SetVector("_Size", new Vector4(x, y, x, y));
	}
	
	/// <summary>
	/// With disable set, the rect spans plus and minus the screen size, for example (-1920, -1080,
	/// 1920, 1080) at 1080p. Otherwise the item is clipped to the inventory panel sprite's bounds,
	/// sorted the same way as in SetPaperdollCutRect.
	/// </summary>
	void SetInventoryItemCutRect(UIInventoryItem item, bool disable = false)
	{
		Vector3 minCutRect;
		Vector3 maxCutRect;

		if (disable)
		{
			minCutRect = new Vector3(-UnityEngine.Screen.width, -UnityEngine.Screen.height, 0);
			maxCutRect = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 0);
		}
		else
		{
			minCutRect = inventoryPanel.GetComponent<UISprite>().worldCorners[0];
			maxCutRect = inventoryPanel.GetComponent<UISprite>().worldCorners[2];

			if (minCutRect.x > maxCutRect.x)
			{
				// Swap
				float t = minCutRect.x;
				minCutRect.x = maxCutRect.x;
				maxCutRect.x = t;
			}
			
			if (minCutRect.y > maxCutRect.y)
			{
				// Swap
				float t = minCutRect.y;
				minCutRect.y = maxCutRect.y;
				maxCutRect.y = t;
			}
		}

				
		item.SetCutRect(new Vector4(minCutRect.x, minCutRect.y, maxCutRect.x, maxCutRect.y));
	}
	
	/// <summary>
	/// The ±50000 rect keeps the dragged paperdoll from being clipped while it moves. Reposition
	/// without a view only flags the grid to reposition.
	/// </summary>
	public void ProcessCrewMemberDrag(UICharacterGridListItem charItem)
	{
		Vector4 cutRect = new Vector4(-50000, -50000, 50000, 50000);
		Reposition((UISortableGrid)crewGrid);
		charItem.gridListItemPaperdoll.SetCutRect(cutRect);
	}
	
	/// <summary>
	/// Always returns true, whatever the target. The card's clip rect is restored by a coroutine,
	/// and the crew grid is repositioned against the target's scroll view. The target is found
	/// either through the card dropped onto or through the "Scroll View/Grid" path under the list.
	/// </summary>
	public bool ProcessCrewMemberDrop(UICharacterGridListItem charItem, GameObject list)
	{
		charItem.UpdateData();
		StartCoroutine(SetCutRect(charItem));
		
		if (list == null)
			return true;
		
		Transform grid = null;
		Transform view = null;
		
		UICharacterGridListItem tempCharItem = list.GetComponent<UICharacterGridListItem>();
		
		if (tempCharItem != null)
		{
			grid = tempCharItem.transform.parent;
			view = grid.parent;
		}
		else
		{
			grid = list.transform.Find("Scroll View/Grid");
			view = list.transform.Find("Scroll View");
		}
		
		if (grid == null || view == null)
			return true;
		
		UIGrid targetGrid = grid.gameObject.GetComponent<UIGrid>();
		UIScrollView targetView = view.gameObject.GetComponent<UIScrollView>();
		
		if (targetGrid == null || targetView == null)
			return true;
		
		Reposition((UISortableGrid)crewGrid, targetView);
		AudioHandler.instance.PlayUISound(MetagameSound.INV_medium3);
		return true;
	}

	/// <summary>
	/// Waits two frames before reading the card's new parent. The scroll view is passed where a
	/// bool is expected; Unity's object-to-bool conversion makes it true when it exists, so the
	/// crew scroll view's bounds are applied.
	/// </summary>
	IEnumerator SetCutRect(UICharacterGridListItem charItem)
	{
		yield return null;
		yield return null;

		if ((charItem.transform.parent != null) && 
		    (charItem.transform.parent.parent != null) &&
		    (charItem.transform.parent.parent.GetComponent<UIScrollView>() != null))
		{
			SetPaperdollCutRect(charItem, charItem.transform.parent.parent.GetComponent<UIScrollView>());
		}
	}

	public void RemoveItemFromInventory(InventoryItem item)
	{
	}

	/// <summary>
	/// Buttons start unclipped and are positioned by the info panel. Buttons for non-crew
	/// characters cannot be dragged, so a hire candidate's gear cannot be taken off.
	/// </summary>
	public void InstantiateItemButton(UICharacterGridListItem character, InventoryItem item, 
	                                  bool crewItem, bool secondary = false)
	{
		GameObject itemButton = NGUITools.AddChild(dragDropRoot, itemButtonPrefab);
		UIInventoryItem itemr = itemButton.GetComponent<UIInventoryItem>();
		itemr.item = item;
		itemr.OnMouseHover = OnItemHover;
		itemr.OnMouseClick = OnItemClick;

		SetInventoryItemCutRect(itemr, true);
		
		UICharacterInfoPanel.instance.SetItemButtonPosition(itemr, crewItem, secondary);
		character.AddItemRef(itemr);
		
		if (!crewItem)
		{
			itemr.dragDropActivated = false;
		}
	}
	
	public void RegisterClickAndHoverCallback(UIInventoryItem item)
	{
		item.OnMouseClick = OnItemClick;
		item.OnMouseHover = OnItemHover;
	}
	
	/// <summary>
	/// Slots that are null or hold the type's empty sentinel get no button. The off-hand weapon is
	/// flagged as secondary. All buttons start hidden until the card is selected.
	/// </summary>
	void InstantiateCharacterInventory(CrewMember member, UICharacterGridListItem characterItem, bool memberOfCrew)
	{
		if (member.weapon != null && member.weapon != InventoryWeaponItem.empty)
		{
			InstantiateItemButton(characterItem, member.weapon, memberOfCrew);
		}
		
		if (member.secondaryWeapon != null
		    && member.secondaryWeapon != InventoryWeaponItem.empty)
		{
			InstantiateItemButton(characterItem, member.secondaryWeapon, memberOfCrew, true);
		}
		
		if (member.armor != null && member.armor != InventoryArmorItem.empty)
		{
			InstantiateItemButton(characterItem, member.armor, memberOfCrew);
		}
		
		if (member.helmet != null && member.helmet != InventoryHelmetItem.empty)
		{
			InstantiateItemButton(characterItem, member.helmet, memberOfCrew);
		}
		
		if (member.tool != null && member.tool != InventoryToolItem.empty)
		{
			InstantiateItemButton(characterItem, member.tool, memberOfCrew);
		}
		
		characterItem.ToggleItemVisibility(false);
	}

	/// <summary>
	/// True when the selected card is the hire target or belongs to someone outside the crew. If
	/// hireableCrewMember is set, a card must be selected, because the second test reads
	/// currentlyDisplayedCrewMember.
	/// </summary>
	public bool ViewingHireableDude()
	{
		return currentlyDisplayedCrewMember == hireableCrewMember || !currentlyDisplayedCrewMember.crewMember.partOfCrew;
	}

	/// <summary>
	/// Passing the already displayed card to DisplayCrewMember takes its deselect path, which also
	/// clears hireableCrewMember.
	/// </summary>
	public void HideAllHireStuff()
	{
		// no need to compare anymore if you've hired the crew memebr
		if (currentlyDisplayedCrewMember == hireableCrewMember || !currentlyDisplayedCrewMember.crewMember.partOfCrew)
		{
			DisplayCrewMember(currentlyDisplayedCrewMember.crewMember, currentlyDisplayedCrewMember);
		}

		tabHire.isActive = false;
		ToggleInventoryAndHireWindow(0);
	}
	
	/// <summary>
	/// Selecting the card that is already displayed deselects it and ends any comparison. Selecting
	/// a crew card while a hire candidate is displayed moves the candidate into the compare slot
	/// first. A non-crew card that gets displayed becomes the hire target.
	/// </summary>
	public void DisplayCrewMember(CrewMember member, UICharacterGridListItem uiItem)
	{
		Debug.Log(string.Format("DisplayCrewMember '{0}' (gender: {1})", member.name, member.stats.gender == EntityGender.male ? "male" : "female"));
		HideRenameBox();

		if (currentlyDisplayedCrewMember != null)
		{
			// special case if you're comparing someone and display that person
			if (currentlyDisplayedCrewMember == hireableCrewMember && currentlyDisplayedCrewMember != uiItem && uiItem.crewMember.partOfCrew)
			{
				CompareCrewMember(currentlyDisplayedCrewMember.crewMember, currentlyDisplayedCrewMember, true);
			}
			else
			{
				currentlyDisplayedCrewMember.Toggle(false);
				currentlyDisplayedCrewMember.ToggleItemVisibility(false);
				dismissButton.isEnabled = false;
				renameButton.isEnabled = false;
				hireButton.isEnabled = hireableCrewMember != null;
			}
		}
		
		if (currentlyDisplayedCrewMember == uiItem)
		{
			// The forced compare of the compared card takes its end-comparison branch, which
			// clears currentlyComparedCrewMember and hireableCrewMember, so the second check below
			// normally finds null.
			if (currentlyComparedCrewMember != null)
			{
				CompareCrewMember(currentlyComparedCrewMember.crewMember, currentlyComparedCrewMember, true);
			}
			
			if (currentlyComparedCrewMember != null)
			{
				currentlyComparedCrewMember.ToggleItemVisibility(false);
			}
			
			if (currentlyDisplayedCrewMember == hireableCrewMember)
			{
				hireableCrewMember = null;
			}
			
			currentlyDisplayedCrewMember = null;
			dismissButton.isEnabled = false;
			renameButton.isEnabled = false;
			hireButton.isEnabled = hireableCrewMember != null;
			
			if (currentlyComparedCrewMember == null)
			{
				UICharacterInfoPanel.instance.DisplayInfo(null);
				return;
			}
		}

		// A member without a class cannot use the Abilities tab, so the panel falls back to the
		// Character tab.
		if (currentlyDisplayedCrewMember != uiItem && uiItem != null && member != null && member.stats.characterClass == CharacterClass.none && UICharacterInfoPanel.instance.CurrentTab == UICharacterInfoPanel.InfoPanelTabs.Abilities)
		{
			UICharacterInfoPanel.instance.SwitchTabs(UICharacterInfoPanel.InfoPanelTabs.Character);
		}

		UICharacterInfoPanel.instance.DisplayInfo(member);

		uiItem.Toggle(true);
		uiItem.SetItemPositions(true);

		if (currentlyComparedCrewMember != null)
		{
			currentlyComparedCrewMember.SetItemPositions(false);
		}
		
		currentlyDisplayedCrewMember = uiItem;
		dismissButton.isEnabled = member.partOfCrew;
		renameButton.isEnabled = member.partOfCrew;
		
		if (!member.partOfCrew)
		{
			hireableCrewMember = uiItem;
		}
		
		hireButton.isEnabled = hireableCrewMember != null;

		// Re-selecting the current tab refreshes its content for the newly displayed member.
		UICharacterInfoPanel.instance.SwitchTabs(UICharacterInfoPanel.instance.CurrentTab);
	}
	
	/// <summary>
	/// Does nothing without a selected card. If the selection is a hire candidate and forceHide is
	/// false, the card is displayed instead. Comparing the card that is already compared ends the
	/// comparison; any other card becomes both the compared card and the hire target.
	/// </summary>
	public void CompareCrewMember(CrewMember member, UICharacterGridListItem uiItem, bool forceHide = false)
	{
		if (currentlyDisplayedCrewMember == null)
			return;

		if (currentlyDisplayedCrewMember == null || ViewingHireableDude())
		{
			if (!forceHide)
			{
				DisplayCrewMember(member, uiItem);
				return;
			}
		}
		
		HideRenameBox();

		if (currentlyComparedCrewMember != null)
		{
			currentlyComparedCrewMember.Toggle(false);
			currentlyComparedCrewMember.ToggleItemVisibility(false);
			hireButton.isEnabled = false;
		}
		
		if (currentlyComparedCrewMember == uiItem)
		{
			currentlyComparedCrewMember = null;
			hireableCrewMember = null;
			hireButton.isEnabled = false;
			UICharacterInfoPanel.instance.DisplayComparedInfo(null);
			currentlyDisplayedCrewMember.SetItemPositions(true);

			return;
		}
		
		UICharacterInfoPanel.instance.DisplayComparedInfo(member);
		
		uiItem.Toggle(true);

		if (currentlyDisplayedCrewMember != null)
		{
			uiItem.SetItemPositions(false);
		}
		
		currentlyComparedCrewMember = uiItem;
		hireableCrewMember = uiItem;
		hireButton.isEnabled = true;
	}
		
	/// <summary>
	/// The second AddItem argument is true when the item's type differs from the slot it was
	/// dropped into. The class is updated before CrewManager is told about the change, and the
	/// paperdoll and info panel are refreshed last.
	/// </summary>
	public void ProcessInventoryItemDrop(UIInventoryItem item, InventoryItem.Type slotType)
	{
		if (currentlyDisplayedCrewMember == null)
			return;
		
		currentlyDisplayedCrewMember.AddItemRef(item);

		CrewMember member = currentlyDisplayedCrewMember.crewMember;
		
		if (member != null)
		{
			member.AddItem(item.item, item.item.type != slotType);

            if (GameManager.instance.currentlyInTutorialGalaxy && !TutorialManager.instance.hasChangedCharClass && item.item.baseName == "Target Marker")
            {
                TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen8);
                TutorialManager.instance.hasChangedCharClass = true;
            }

			charInfoPanel.UpdateCharacterClass(member);

			CrewManager.instance.UpdateCrewMember(member);
		}

		currentlyDisplayedCrewMember.gridListItemPaperdoll.ApplyTextures();
		
		UICharacterInfoPanel.instance.DisplayInfo(member);
	}
	
	/// <summary>
	/// The item is clipped back to the inventory panel even when no card is selected. The member's
	/// data changes only if the item was equipped.
	/// </summary>
	public void ProcessInventoryItemRemove(UIInventoryItem item)
	{
		SetInventoryItemCutRect(item);

		if (currentlyDisplayedCrewMember == null)
			return;

		currentlyDisplayedCrewMember.RemoveItemRef(item);
		CrewMember member = currentlyDisplayedCrewMember.crewMember;

		if (member != null && item.item.IsEquipped())
		{
			member.RemoveItem(item.item);
			charInfoPanel.UpdateCharacterClass(member);
			CrewManager.instance.UpdateCrewMember(member);
		}
		
		currentlyDisplayedCrewMember.gridListItemPaperdoll.ApplyTextures();
		
		UICharacterInfoPanel.instance.DisplayInfo(member);
	}

	/// <summary>
	/// Works from the item data, so it handles gear on any crew member, not only the selected one.
	/// It finds the button, clears the drop surface beside it and destroys it. A member without a
	/// crew card only has the item removed from its data.
	/// </summary>
	public void ProcessInventoryItemRemove(InventoryItem item)
	{
		if (!item.IsEquipped())
			return;

		CrewMember member = item.crewMember;
		UICharacterGridListItem gridListItem = (characterItems.ContainsKey(member)) ? characterItems[member] : null;

		if (gridListItem != null)
		{
			UIInventoryItem uiItem = gridListItem.itemList.Find(x => x.item == item);

			if (uiItem != null)
			{
				gridListItem.RemoveItemRef(uiItem);

				UIInventoryDragDropSurface surface = uiItem.transform.parent.GetComponentInChildren<UIInventoryDragDropSurface>();
				if (surface != null)
				{
					surface.SetDroppedItem(null);
				}

				if (inventoryItems.ContainsKey(item))
				{
					inventoryItems.Remove(item);
				}

				NGUITools.Destroy(uiItem.gameObject);
			}

			member.RemoveItem(item);
			charInfoPanel.UpdateCharacterClass(member);
			CrewManager.instance.UpdateCrewMember(member);

			// if item was removed from selected crew member
			if (gridListItem == currentlyDisplayedCrewMember)
			{
				currentlyDisplayedCrewMember.gridListItemPaperdoll.ApplyTextures();
				UICharacterInfoPanel.instance.DisplayInfo(member);
			}
		}
		else
		{
			member.RemoveItem(item);
		}
	}

	/// <summary>
	/// Types without a surface in this switch are never equippable. Otherwise the result is true
	/// only when the surface reports no failure for the selected character.
	/// </summary>
	public bool CanEquip(InventoryItem item, bool calledFromUpdate = false)
	{
		if (currentlyDisplayedCrewMember == null)
			return false;

		UIInventoryDragDropSurface surface = null;

		switch (item.type)
		{
			case InventoryItem.Type.weapon:
				surface = UICharacterInfoPanel.instance.weaponSurface;
				break;

			case InventoryItem.Type.armour:
				surface = UICharacterInfoPanel.instance.armourSurface;
				break;

			case InventoryItem.Type.tool:
				surface = UICharacterInfoPanel.instance.toolSurface;
				break;

			case InventoryItem.Type.helmet:
				surface = UICharacterInfoPanel.instance.helmetSurface;
				break;
		}

		if (surface == null)
			return false;

		if (surface.CanDropItemType(GetSelectedCharacter(), item, calledFromUpdate) == InventoryDragDropFailure.none)
			return true;

		return false;
	}

	/// <summary>
	/// Returns none both when there is no selection and when the type has no surface, so in those
	/// cases none does not mean the item can be equipped.
	/// </summary>
	public InventoryDragDropFailure CanEquipWithCheese(InventoryItem item)
	{
		if (currentlyDisplayedCrewMember == null)
			return InventoryDragDropFailure.none;

		UIInventoryDragDropSurface surface = null;

		switch (item.type)
		{
			case InventoryItem.Type.weapon:
			surface = UICharacterInfoPanel.instance.weaponSurface;
				break;

			case InventoryItem.Type.armour:
			surface = UICharacterInfoPanel.instance.armourSurface;
				break;

			case InventoryItem.Type.tool:
			surface = UICharacterInfoPanel.instance.toolSurface;
				break;

			case InventoryItem.Type.helmet:
			surface = UICharacterInfoPanel.instance.helmetSurface;
				break;
		}

		if (surface == null)
			return InventoryDragDropFailure.none;

		return surface.CanDropItemType(GetSelectedCharacter(), item, false);
	}

	/// <summary>
	/// Refuses the change when the selected member's remaining gear would fail the carry check
	/// without the current item of this type. An occupied slot swaps items when allowed. An empty
	/// slot takes the item out of its container, reparents it onto the surface, records the equip,
	/// and re-attaches this screen's callbacks.
	/// </summary>
	public void TryToEquip(UIInventoryItem item)
	{
		if (currentlyDisplayedCrewMember == null)
			return;

		// can't do anything because the current equipment need the item to prevent a stat drop
		if (!SelectedCrewMemberHasValidGear(item.item.type))
			return;

		UIInventoryDragDropSurface surface = null;

		switch (item.item.type)
		{
			case InventoryItem.Type.weapon:
				surface = UICharacterInfoPanel.instance.weaponSurface;
				break;

			case InventoryItem.Type.armour:
				surface = UICharacterInfoPanel.instance.armourSurface;
				break;

			case InventoryItem.Type.tool:
				surface = UICharacterInfoPanel.instance.toolSurface;
				break;

			case InventoryItem.Type.helmet:
				surface = UICharacterInfoPanel.instance.helmetSurface;
				break;
		}

		if (surface == null)
			return;

		if (surface.hasItem)
		{
			if (UIInventoryItem.CanSwap(item, surface.item))
			{
				AudioHandler.instance.PlayItemDragDropReleaseSound(item.item);
				UIInventoryItem.Swap(item, surface.item);
                MarketScreen.instance.OnRemoveInventoryItem(item.item);
			}
		}
		else if (surface.CanDropItemType(GetSelectedCharacter(), item.item) == InventoryDragDropFailure.none)
		{
            item.item.RemoveFromContainer();
            MarketScreen.instance.OnRemoveInventoryItem(item.item);
			item.ReparentTo(surface.transform.parent.gameObject);
			CrewScreen.instance.ProcessInventoryItemDrop(item, surface.slotType);
			surface.SetDroppedItem(item);
			item.previousParent = null;

			if (item.parentGrid != null)
			{
				item.parentGrid.RemoveFromDisplayedUIItems(item);
				RegisterClickAndHoverCallback(item);
			}
			AudioHandler.instance.PlayItemDragDropReleaseSound(item.item);
		}
	}

	/// <summary>
	/// The item data goes into the container that GetFirstNonEmptyShipStorageContainer returns. If
	/// that container is on display, the button moves into the returned slot; otherwise only the
	/// button is destroyed and the item stays in the container. A null container only logs an
	/// error.
	/// </summary>
	public void TryToRemove(UIInventoryItem item)
	{
		if (currentlyDisplayedCrewMember == null)
			return;

		if (!SelectedCrewMemberHasValidGear(item.item))
			return;

		InventoryItemContainer nonEmptyContainer = InventoryManager.instance.GetFirstNonEmptyShipStorageContainer();

		if (nonEmptyContainer != null)
		{
			ProcessInventoryItemRemove(item);
			AudioHandler.instance.PlayItemDragDropReleaseSound(item.item);

			int slot = nonEmptyContainer.AddInventoryItem(item.item);
			item.CurrentDragDropSurface.SetDroppedItem(null);
			item.parentGrid = itemGrid;
			if(inventoryGrid.IsDisplayingContainer(nonEmptyContainer))
			{
				UIInventoryGridSlot gridSlot = inventoryGrid.GetSlot(slot);
				item.ReparentTo(gridSlot.gameObject);
				item.parentGrid.AddToDisplayedUIItems(item);
			}
			else
			{
				Destroy(item.gameObject);
			}
		}
		else
		{
			Debug.LogError ("Trying to remove a gear slot item but inventory is full");
		}
	}

	public void OnDragDropEvent(UIInventoryItem item, bool dropped)
	{
		draggedItem = dropped ? null : item;
	}

	/// <summary>
	/// No tooltip for none or inactiveSlot. Other failures show their text after 0.65 seconds,
	/// right-aligned for the armour and weapon slots.
	/// </summary>
	public void OnDragDropHover(UIInventoryDragDropSurface surf, bool hover)
	{
		if (draggedItem == null)
			return;

		Tooltip tooltip = MainScreenHandler.instance.tooltip;

		if (!hover)
		{
			tooltip.Hide();
			return;
		}

		InventoryDragDropFailure failure = surf.CanDropItemType(GetSelectedCharacter(), draggedItem.item);

		if (failure == InventoryDragDropFailure.none || failure == InventoryDragDropFailure.inactiveSlot)
			return;

		float waitToShowTooltip = 0.65f;

		bool rightAlignTooltip = surf.slotType == InventoryItem.Type.armour || surf.slotType == InventoryItem.Type.weapon;

		tooltip.Display(GetInventoryDragDropFailureText(draggedItem.item, failure), rightAlignTooltip, waitToShowTooltip);
	}

	/// <summary>
	/// Maps each failure to a translated message; the level message includes the item's level. Any
	/// other value gives an empty string.
	/// </summary>
	public string GetInventoryDragDropFailureText(InventoryItem item, InventoryDragDropFailure failure)
	{
		switch (failure)
		{
			case InventoryDragDropFailure.weightLimit:
				return Language.GetTranslationByOriginal("This item is too heavy for the character to carry.");

			case InventoryDragDropFailure.levelLimit:
				return string.Format(Language.GetTranslationByOriginal("The character must be at least level {0} to be able to equip this item."), item.itemLevel);

			case InventoryDragDropFailure.stimPack:
				return Language.GetTranslationByOriginal("Hygienic Combat Hypoinjections [BIO: 2] is required before being able to use stimpack injectors.");

			case InventoryDragDropFailure.wrongSlot:
				return Language.GetTranslationByOriginal("This item does not go there.");

			case InventoryDragDropFailure.twoHander:
				return Language.GetTranslationByOriginal("You can only dual wield one handed weapons.");

			case InventoryDragDropFailure.bigTool:
				return Language.GetTranslationByOriginal("You can't carry two handed weapons with big tools.");

			case InventoryDragDropFailure.meleeRanged:
				return Language.GetTranslationByOriginal("You can't dual wield a combination of melee and ranged weapon.");

			case InventoryDragDropFailure.rangedTool:
				return Language.GetTranslationByOriginal("Tool is only compatible with ranged weapons.");

			case InventoryDragDropFailure.statDependencyPreventsRemoval:
				return Language.GetTranslationByOriginal("Item cannot be removed because other equipment is relying on its stat bonuses.");

			default:
				return string.Empty;
		}
	}

	public void OnDragDropHover(UIInventoryTabButton tab, bool hover)
	{
		if (draggedItem == null)
			return;
		
		// Takes the first run of digits in the button's name and makes it zero-based, so "Tab3"
		// gives 2. A name without digits makes int.Parse throw.
		int tabIdx = int.Parse(System.Text.RegularExpressions.Regex.Match(tab.GetComponent<UIButton>().name, @"\d+").Value);
		tabIdx--;
	}
	
	public void ProcessDragDropStart(UIInventoryItem item)
	{
		HideRenameBox();
		
		SetInventoryItemCutRect(item, true);
	}
	
	public void PressInventoryTab()
	{
		ToggleInventoryAndHireWindow(0);
	}

	public void PressHireWindowTab()
	{
		ToggleInventoryAndHireWindow(1);
	}

	/// <summary>
	/// Acts only on a real change of tab. Opening the hire tab flushes deferred card removals.
	/// Opening the inventory ends any hire comparison: a displayed candidate is deselected, or the
	/// compared card is compared again, which removes it. The rename box is closed in every case.
	/// </summary>
	void ToggleInventoryAndHireWindow(int tab)
	{
		if (tab == 1 && inventoryVisible)
		{
			inventoryPanel.SetActive(false);
			hirePanel.SetActive(true);

			hireGrid.Reposition();
			hireScrollView.ResetPosition();

			tabInventory.isSelected = false;
			tabHire.isSelected = true;

			inventoryVisible = false;
			RemoveCrewMembersToBeRemoved();
		}
		else if (tab == 0 && !inventoryVisible)
		{
			inventoryPanel.SetActive(true);
			hirePanel.SetActive(false);
			tabInventory.isSelected = true;
			tabHire.isSelected = false;
			inventoryVisible = true;

			if (hireableCrewMember != null)
			{
				if (ViewingHireableDude())
				{
					DisplayCrewMember(hireableCrewMember.crewMember, hireableCrewMember);
				}
				else
				{
					// When a hire target exists but is not the displayed card, it is the compared
					// card, so comparing it again takes the end-comparison branch.
					CompareCrewMember(currentlyComparedCrewMember.crewMember, currentlyComparedCrewMember, false);
				}

				currentlyComparedCrewMember = null;
			}
		}

		HideRenameBox();
	}

	/// <summary>
	/// Returns null when no card is selected or the selected card has no item of that type.
	/// </summary>
	InventoryItem GetCharacterItemOfType(InventoryItem.Type type)
	{
		if (currentlyDisplayedCrewMember != null)
		{
			UIInventoryItem item = currentlyDisplayedCrewMember.GetItem(type);
			
			if (item != null)
			{
				return item.item;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Stops on a missing target, a full crew (showing a notice) or too few credits (silently).
	/// Otherwise a client sends a hire request, a host broadcasts the hire for its local player by
	/// market index, and offline play hires directly.
	/// </summary>
	public void HireCharacter()
	{
		if (hireableCrewMember == null || hireableCrewMember.crewMember == null)
		{
			return;
		}

		if (CrewManager.instance.crew.Count >= CrewManager.instance.CrewMaxCapacity)
		{
			CautionBox.instance.Display("CREW CAPACITY FULL", "Your ship can't accommodate any more privateers. Install additional living quarters or disintegrate privateers to make more room.", null, Language.GetTranslationByOriginal("OK"));
			return;
		}

		CrewMember member = hireableCrewMember.crewMember;

		if (GameManager.instance.ship.credits < member.GetHireCost())
			return;

		if (NetworkManager.instance.isClient)
		{
			ClientSend.GameState.HireCharacter(member);
		}
		else if (NetworkManager.instance.isHost)
		{
			HostSend.GameState.HireCharacter(NetworkManager.instance.host.localPlayer, member.marketIndex);
		}
		else
		{
			ActuallyHireCharacter(member.marketIndex);
		}
	}

	/// <summary>
	/// Static so that network handlers can call it. The member is looked up again by index in the
	/// inspected market. The UI is updated only if the screen exists, and the market is told about
	/// the hire after that.
	/// </summary>
	public static void ActuallyHireCharacter(byte marketIndex, bool hiredByLocalPlayer = true)
	{
		// hire character
		MapTarget mapTarget = MapManager.instance.inspectedMarket;
		if (mapTarget == null) return;
		MapTargetMarket market = mapTarget.GetMarket();
		if (market == null) return;
		CrewMember member = market.GetHireableMember(marketIndex);
		if (member == null) return;

		if (instance != null)
		{
			instance.HireDudeForRealThisTime(member, hiredByLocalPlayer);
		}

		market.HireCharacter(member);
	}
	
	/// <summary>
	/// The card is captured before RemoveHireableCharacterFromGrid deletes its dictionary entry.
	/// Only the local player pays and gains the member, with 30 free points when psychoSocPhyRep is
	/// achieved.
	/// </summary>
	void HireDudeForRealThisTime(CrewMember member, bool hiredByLocalPlayer)
	{
		UICharacterGridListItem hiredItem = hireableCharacterItems.ContainsKey(member) ? hireableCharacterItems[member] : null;
		RemoveHireableCharacterFromGrid(member);

		if (hiredByLocalPlayer)
		{
			GameManager.instance.ship.RemoveCredits((int)member.GetHireCost());

			CrewManager.instance.AddMemberToCrew(member);

			if (TechTree.local.psychoSocPhyRep.achieved)
			{
				member.stats.SetFreeTP(30);
			}

			if (NetworkManager.instance.isHost)
			{
				NetworkManager.instance.UpdateMultiplayerLobbyData();
			}
		}

		hireButton.isEnabled = false;
		
		// Only the card that this screen displays or compares as the hire target is refreshed.
		UICharacterGridListItem crewItem = hiredItem == hireableCrewMember ? hiredItem : null;
		
		if (crewItem == null)
			return;
		
		// Passing the removed card back in takes either the deselect path of DisplayCrewMember or
		// the end-comparison path of CompareCrewMember, and both clear the references to it.
		if (ViewingHireableDude())
		{
			DisplayCrewMember(member, crewItem);
		}
		else
		{
			CompareCrewMember(member, crewItem);
		}
	}

	/// <summary>
	/// The last crew member cannot be dismissed. Unless the warning is disabled, a confirmation box
	/// calls OnDismissSelectedCrewmember with the player's don't-show-again choice; the lobby data
	/// update happens only on the direct path.
	/// </summary>
	public void DismissCharacter()
	{
		if (currentlyDisplayedCrewMember == null || currentlyDisplayedCrewMember.crewMember == null)
		{
			return;
		}

		if (CrewManager.instance.crew.Count <= 1)
		{
			return;
		}

		if (!SettingsManager.instance.dismissCrewMemberWarningDisabled)
		{
			CrewMember member = currentlyDisplayedCrewMember.crewMember;

			string message = string.Format("Are you sure you want to disintegrate {0}? You will gain matter equal to {1} and any currently equipped gear.",
			                               member.name, member.stats.gender == EntityGender.male ? Language.GetTranslationByOriginal("him") : Language.GetTranslationByOriginal("her"));

			CautionBox.instance.Display("DISINTEGRATE CREW MEMBER", message, OnDismissSelectedCrewmember, null, "DISINTEGRATE", Language.GetTranslationByOriginal("CANCEL"), true);
		}
		else
		{
			OnDismissSelectedCrewmember(true);

			if (NetworkManager.instance.isHost)
			{
				NetworkManager.instance.UpdateMultiplayerLobbyData();
			}
		}
	}

	/// <summary>
	/// The matter is totalled before the items are destroyed. For example, a weapon worth 10,
	/// armour worth 5 and a teleport cost of 20 give 35, shown as "35.0". The result box appears
	/// after half a second.
	/// </summary>
	void OnDismissSelectedCrewmember(bool dontShowAgain)
	{
		if (currentlyDisplayedCrewMember == null || currentlyDisplayedCrewMember.crewMember == null)
		{
			return;
		}

		QuestScreen.instance.CancelReadyStateIfNecessary();
		CrewMember member = currentlyDisplayedCrewMember.crewMember;
		float matterAmount = 0f;

		if (member.hasWeapon)
			matterAmount += member.weapon.MatterReceivedFromDisintegration();

		if (member.hasArmor)
			matterAmount += member.armor.MatterReceivedFromDisintegration();

		if (member.hasHelmet)
			matterAmount += member.helmet.MatterReceivedFromDisintegration();

		if (member.hasTool)
			matterAmount += member.tool.MatterReceivedFromDisintegration();
		
		if (member.secondaryWeapon != InventoryWeaponItem.empty)
			matterAmount += member.secondaryWeapon.MatterReceivedFromDisintegration();

		matterAmount += member.GetTeleportCost();

		CrewManager.instance.RemoveMemberFromCrew(member);
		currentlyDisplayedCrewMember.RemoveUIItems();
		member.DestroyItems();

		dismissButton.isEnabled = false;
		renameButton.isEnabled = false;

		HideRenameBox();
		SettingsManager.instance.dismissCrewMemberWarningDisabled = dontShowAgain;

		string lastWords = Utils.GetRandomLastWords(member.stats.gender);
		string title = "CREW MEMBER DISINTEGRATED";
		string message = string.Format("You disintegrated {0}. {3}{3} Their final words were: \"{1}\". {3}{3}You got {2} KG of matter.", member.name, lastWords, matterAmount.ToString("N1"), System.Environment.NewLine);

		GameManager.instance.ship.AddMatter(matterAmount);

		StartCoroutine(DisplayCautionBox(title, message, 0.5f));

		AudioHandler.instance.PlayUISound(MetagameSound.disintegrate);
	}

	IEnumerator DisplayCautionBox(string title, string message, float waitForSeconds = 1f)
	{
		yield return new WaitForSeconds(waitForSeconds);
		CautionBox.instance.Display(title, message, null, "OK");
	}

	/// <summary>
	/// The timer splits the remaining seconds into minutes and seconds; 125.7 gives 2 and 5,
	/// displayed as "02:05". Right-click leaves disintegration or upgrade mode, and D toggles
	/// disintegration, but neither works while renaming or, for D, while any input box is active.
	/// </summary>
	protected override void Update()
	{
		base.Update ();

		if (market != null)
		{
			int minute = (int)(market.timeRemaining / 60);
			int second = (int)(market.timeRemaining - (60 * minute));
			hireTimer.text = minute.ToString("D2")+":"+second.ToString("D2");

			if (market.newDudesAvailable)
			{
				DestroyHireableCharacters();
				InstantiateHireableCharacters();
			}
		}
		
		if (Input.GetMouseButtonUp(1) && dudeToBeRenamed == null)
		{
			if (itemGrid.gameObject.activeInHierarchy && itemGrid.isDisintegrating)
			{
				OnClickDisintegrateButton();
			}

			if (itemGrid.gameObject.activeInHierarchy && itemGrid.isUpgradingItem && itemGrid != null)
			{
				itemGrid.ToggleItemUpgradeMode();
			}
		}

		if (itemGrid.gameObject.activeInHierarchy && dudeToBeRenamed == null && Input.GetKeyDown(KeyCode.D) && !InputManager.instance.IsAnyInputBoxActive())
		{
			OnClickDisintegrateButton();
		}

		UpdateCrewHeaderLabel();
	}

	/// <summary>
	/// The count turns red with NGUI colour tags when the crew is overburdened, for example "(7 /
	/// 6)", and is cyan otherwise.
	/// </summary>
	void UpdateCrewHeaderLabel()
	{
		if (crewHeaderLabel != null)
		{
			string coloredCount = null;

			if (CrewManager.instance.IsOverburdened)
			{
				coloredCount = string.Format("[ff0000]({0} / {1})[-]", CrewManager.instance.crew.Count, CrewManager.instance.CrewMaxCapacity);
			}
			else
			{
				coloredCount = string.Format("[00ffff]({0} / {1})[-]", CrewManager.instance.crew.Count, CrewManager.instance.CrewMaxCapacity);
			}

			crewHeaderLabel.text = string.Format("[00ffff]SHIP CREW[-] {0}", coloredCount);
		}
	}

	/// <summary>
	/// The hover sound plays at most once every 0.05 seconds, however many hover events arrive.
	/// </summary>
	float lastHoverSoundTrigger = 0f;

	void OnItemHover(UIItem item, bool over)
	{
		SetDisplayedItem(over ? item.item : null);

		if (lastHoverSoundTrigger + 0.05f < Time.time)
		{
			lastHoverSoundTrigger = Time.time;
			FMOD_StudioSystem.instance.PlayOneShot(MetagameSoundContainer.instance.soundAssets[0], AudioHandler.instance.transform.position);
		}
	}
	
	/// <summary>
	/// Outside special click modes, popups hide while the button is pressed and return on release.
	/// Alt-clicking a stack of more than one opens the split window and returns false.
	/// </summary>
	bool OnItemClick(UIItem item, bool pressed)
	{
		if (!itemGrid.IsSpecialClickModeActive())
		{
			ToggleItemVisible(item.item, !pressed);
		}

		if (item.item.stackable && item.item.stack > 1 && Input.GetKey(KeyCode.LeftAlt))
		{
			StackSplitWindow.instance.Show(item.item);
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Items that are neither in a container nor equipped get no popup. A second popup is shown
	/// only when the selected character has a different item of the same type, and never in special
	/// click mode.
	/// </summary>
	void SetDisplayedItem(InventoryItem item)
	{
        CraftingCube.instance.HideItemPopup();
		displayedItem1 = item;
		displayedItem2 = null;

		if (item == null)
		{
			itemPopup1.Hide();
			itemPopup2.Hide();
			return;
		}
		
		if (!item.IsInAContainer && !item.IsEquipped())
		{
			itemPopup1.Hide();
			itemPopup2.Hide();
			return;
		}

		displayedItem2 = GameManager.instance.IsSpecialClickModeActive ? null : GetCharacterItemOfType(item.type);
		
		// compare item is same as hovered item, no comparison to be made
		if (displayedItem2 == null || displayedItem2 == displayedItem1)
		{
			itemPopup1.gameObject.SetActive(true);
			itemPopup1.SetItem(item, null);
			displayedItem2 = null;
		}
		else // comparison to be made
		{
			itemPopup1.SetItem(displayedItem1, displayedItem2);
			itemPopup2.SetItem(displayedItem2, displayedItem1);
			
			itemPopup1.gameObject.SetActive(true);
			itemPopup2.gameObject.SetActive(true);
		}
	}

	public void ToggleItemVisible(InventoryItem item, bool toggle)
	{
		if (!toggle)
		{
			itemPopup1.Hide();
			itemPopup2.Hide();
		}
		else
		{
			if (displayedItem1 != null)
			{
				itemPopup1.Display();
			}
			
			if (displayedItem2 != null)
			{
				itemPopup2.Display();
			}
		}
	}

	/// <summary>
	/// The four type flags map directly onto their toggles. Only quality, level, name and primary
	/// stat restore a sort-by toggle; for any other stored type, sortToggle keeps its previous
	/// value.
	/// </summary>
	void RestorePreviousSortSettings()
	{
		// flags
		SortTypeFlags itemTypeFlags = SettingsManager.instance.inventorySortFlags;
		sortWeapon.toggled = (itemTypeFlags & SortTypeFlags.weapon) != 0;
		sortArmor.toggled = (itemTypeFlags & SortTypeFlags.armour) != 0;
		sortHelmet.toggled = (itemTypeFlags & SortTypeFlags.helmet) != 0;
		sortTool.toggled = (itemTypeFlags & SortTypeFlags.tool) != 0;

		// sorttype
		SortType type = SettingsManager.instance.inventorySortType;

		switch (type)
		{
			case SortType.quality:
				sortQuality.toggled = true;
				sortToggle = sortQuality;
				break;
			
			case SortType.level:
				sortLevel.toggled = true;
				sortToggle = sortLevel;
				break;
			
			case SortType.name:
				sortName.toggled = true;
				sortToggle = sortName;
				break;
			
			case SortType.primaryStat:
				sortPrimaryStat.toggled = true;
				sortToggle = sortPrimaryStat;
				break;
		}
	}

	/// <summary>
	/// Buttons other than the four type buttons give the none flag, so the bitwise update leaves
	/// the flags unchanged. Untoggling armour from weapon|armour leaves weapon.
	/// </summary>
	public void OnClickSortTypeButton(UIToggleableButton button)
	{
		button.toggled = !button.toggled;
		SortTypeFlags flag = SortTypeFlags.none;

		if (button == sortArmor)
		{
			flag = SortTypeFlags.armour;
		}
		else if (button == sortWeapon)
		{
			flag = SortTypeFlags.weapon;
		}
		else if (button == sortHelmet)
		{
			flag = SortTypeFlags.helmet;
		}
		else if (button == sortTool)
		{
			flag = SortTypeFlags.tool;
		}

		if (button.toggled)
		{
			SettingsManager.instance.inventorySortFlags |= flag;
		}
		else
		{
			SettingsManager.instance.inventorySortFlags &= ~flag;
		}
	}

	/// <summary>
	/// Clicking the active button clears the selection and returns without writing settings, so the
	/// stored sort type stays as it was. An unrecognised button stores SortType.none.
	/// </summary>
	public void OnClickSortByButton(UIToggleableButton button)
	{
		SortType type = SortType.none;

		if (sortToggle != null)
		{
			sortToggle.toggled = false;
		}

		if (button == sortToggle)
		{
			sortToggle = null;
			return;
		}

		button.toggled = true;
		sortToggle = button;

		if (button == sortName)
		{
			type = SortType.name;
		}
		else if (button == sortQuality)
		{
			type = SortType.quality;
		}
		else if (button == sortLevel)
		{
			type = SortType.level;
		}
		else if (button == sortPrimaryStat)
		{
			type = SortType.primaryStat;
		}
		else if (button == sortPrice)
		{
			type = SortType.price;
		}

		SettingsManager.instance.inventorySortType = type;
	}

	/// <summary>
	/// Switches the inventory view between its scroll view and the sort options, changes the button
	/// label, and closes the rename box.
	/// </summary>
	public void OnClickSortButton()
	{
		if (!sortViewVisible)
		{
			sortViewVisible = true;
			inventoryScrollView.gameObject.SetActive(false);
			inventoryScrollBar.gameObject.SetActive(false);
			
			sortWidget.gameObject.SetActive(true);
			sortButtonLabel.text = "SORT NOW";
		}
		else
		{
			sortViewVisible = false;
			inventoryScrollView.gameObject.SetActive(true);
			inventoryScrollBar.gameObject.SetActive(true);
			inventoryScrollView.ResetPosition();
			
			sortWidget.gameObject.SetActive(false);
			sortButtonLabel.text = "SORT ITEMS";
		}

		HideRenameBox();
	}
	
	public void OnClickDisintegrateButton()
	{
		if (itemGrid != null)
		{
			itemGrid.ToggleDisintegrationMode();
		}
	}

	/// <summary>
	/// Refuses while the ship is moving, when ship storage is full, or when there is less fuel than
	/// needed. A client compares against origFuel rather than fuel. The values are stored before
	/// the optional confirmation.
	/// </summary>
	public void OnClickFuelToMatterButton()
	{
		if (!GameManager.instance.ship.shipStationary)
		{
			CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO CONVERT"), Language.GetTranslationByOriginal("Fuel to matter conversion is not allowed while the ship is moving"), null, Language.GetTranslationByOriginal("OK"));
			return;
		}

		if (InventoryManager.instance.IsShipStorageFull)
		{
			CautionBox.instance.Display(Language.GetTranslationByOriginal("FULL INVENTORY"), Language.GetTranslationByOriginal("Not enough inventory space for a fuel to matter conversion"), null, Language.GetTranslationByOriginal("OK"));
			return;
		}

		float requiredFuel = 8.064516f;
		float totalFuel = NetworkManager.instance.isClient ? GameManager.instance.ship.origFuel : GameManager.instance.ship.fuel;

		if (requiredFuel > totalFuel)
		{
			string message = string.Format(Language.GetTranslationByOriginal("Not enough fuel to perform a fuel to matter conversion ({0} fuel required)"), 8.064516f.ToString("N1"));

			CautionBox.instance.Display(Language.GetTranslationByOriginal("NOT ENOUGH FUEL"), message, null, Language.GetTranslationByOriginal("OK"));
			return;
		}

		fuelConversionRequiredFuel = requiredFuel;
		fuelConversionTotalFuel = totalFuel;

		if (!SettingsManager.instance.fuelConversionWarningDisabled)
		{
			string message = string.Format(Language.GetTranslationByOriginal("Are you sure you want to convert {0} fuel into a Matter Crate ({1} kg matter)?"), 8.064516f.ToString("N1"), MatterCrateAmount.ToString("N0"));

			CautionBox.instance.Display(Language.GetTranslationByOriginal("FUEL CONVERSION"), message, instance.OnAcknowledgeFuelConversionMessage, null, Language.GetTranslationByOriginal("CONVERT"), Language.GetTranslationByOriginal("CANCEL"), true);
		}
		else
		{
			instance.OnAcknowledgeFuelConversionMessage(true);
		}

	}
	
	/// <summary>
	/// A client writes the reduced original fuel, computed from the values captured at click time,
	/// while a host or offline player removes the fuel directly. The crate is created at the crew's
	/// level, and the grid is redrawn only if it is active.
	/// </summary>
	void OnAcknowledgeFuelConversionMessage(bool dontShowAgain)
	{
		SettingsManager.instance.fuelConversionWarningDisabled = dontShowAgain;

		if (NetworkManager.instance.isClient)
		{
			GameManager.instance.ship.SetOriginalFuel(fuelConversionTotalFuel - fuelConversionRequiredFuel);
		}
		else
		{
			GameManager.instance.ship.RemoveFuel(fuelConversionRequiredFuel);
		}

		InventoryItem item = InventoryManager.instance.CreateRandomFromModel("Matter Crate", CrewManager.instance.GetCrewLevel());
		InventoryManager.instance.AddToInventory(item);

		if (instance.itemGrid.gameObject.activeInHierarchy)
		{
			instance.itemGrid.Display();
		}
	}
	
	/// <summary>
	/// Each branch plays an effect at the item's button, sets the particle layer on the effect's
	/// root and its direct children, and destroys the effect after 4 seconds. It then credits fuel
	/// or matter (a client sends the fuel amount instead of adding it), removes the item and its
	/// button, and clears the pending field.
	/// </summary>
	public void OnAcknowledgeLoadFuelMessage(bool dontShowAgain)
	{
		if (fuelToBeLoaded != null && matterToBeInjected == null)
		{
			UIInventoryItem gridItem = itemGrid.GetUIInventoryItem(fuelToBeLoaded);
			
			if (gridItem != null)
			{
				GameObject psObj = (GameObject)Instantiate(loadFuelEffectPrefab, gridItem.transform.position, loadFuelEffectPrefab.transform.rotation);
				NotifyParticleSystem.instance.CreateTrail(gridItem.gameObject, MainScreenHandler.instance.fuelLabel.gameObject, NotifyParticleSystem.Effects.Fuel);
				
				int mgMasklayer = LayerMask.NameToLayer("MetagameParticles");
				Transform psObjTransform = psObj.transform;
				psObj.layer = mgMasklayer;
				for (int i = 0; i < psObjTransform.childCount; i++)
				{
					psObjTransform.GetChild(i).gameObject.layer = mgMasklayer;    
				}
				
				Destroy(psObj, 4f);
			}
			
			AudioHandler.instance.PlayUISound(MetagameSound.load_matter);

			if (NetworkManager.instance.isClient)
			{
				ClientSend.GameState.SendFuel(((FuelPacketMiscItem)((InventoryFuelPacketMiscItem)fuelToBeLoaded).stats).baseFuelAmount);
			}
			else
			{
				GameManager.instance.ship.AddFuel(((FuelPacketMiscItem)((InventoryFuelPacketMiscItem)fuelToBeLoaded).stats).baseFuelAmount);
			}

			InventoryManager.instance.RemoveFromInventory(fuelToBeLoaded);

			if (gridItem != null)
			{
				NGUITools.Destroy(gridItem.gameObject);
			}
			
			fuelToBeLoaded = null;
			SettingsManager.instance.loadFuelWarningDisabled = dontShowAgain;
		}
		else if (matterToBeInjected != null && fuelToBeLoaded == null)
		{
			UIInventoryItem gridItem = itemGrid.GetUIInventoryItem(matterToBeInjected);
			
			if (gridItem != null)
			{
				GameObject psObj = (GameObject)Instantiate(loadMatterEffectPrefab, gridItem.transform.position, loadMatterEffectPrefab.transform.rotation);
				NotifyParticleSystem.instance.CreateTrail(gridItem.gameObject, MainScreenHandler.instance.matterLabel.gameObject, NotifyParticleSystem.Effects.Matter);
				
				int mgMasklayer = LayerMask.NameToLayer("MetagameParticles");
				Transform psObjTransform = psObj.transform;
				psObj.layer = mgMasklayer;
				for (int i = 0; i < psObjTransform.childCount; i++)
				{
					psObjTransform.GetChild(i).gameObject.layer = mgMasklayer;    
				}
				
				Destroy(psObj, 4f);
			}

			GameManager.instance.ship.AddMatter(((MatterPacketMiscItem)((InventoryMatterPacketMiscItem)matterToBeInjected).stats).baseMatterAmount);
			AudioHandler.instance.PlayUISound(MetagameSound.load_matter);

			InventoryManager.instance.RemoveFromInventory(matterToBeInjected);
									
			// update tutorial
			if (GameManager.instance.currentlyInTutorialGalaxy)
			{
				// In the tutorial, the next message appears once the count of matter packets
				// reaches zero.
				TutorialManager.instance.numMatterPacketsInInventory--;

				if (TutorialManager.instance.numMatterPacketsInInventory == 0)
				{
					TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen10);
				}
			}
			
			if (gridItem != null)
			{
				NGUITools.Destroy(gridItem.gameObject);
			}
			
			matterToBeInjected = null;
			SettingsManager.instance.loadFuelWarningDisabled = dontShowAgain;
		}
	}
	
	public void SetFuelToBeLoaded(InventoryItem fuel)
	{
		fuelToBeLoaded = fuel;
	}
	
	public void SetMatterToBeInjected(InventoryItem matter)
	{
		matterToBeInjected = matter;
	}
	
	/// <summary>
	/// Opens the rename box prefilled with the current name and focused, and records which member
	/// is being renamed.
	/// </summary>
	public void ShowRenameBox(CrewMember member)
	{
		NGUITools.SetActive(renameBoxWidget.gameObject, true);
		dudeToBeRenamed = member;
		renameInput.value = member.name;
		renameInput.isSelected = true;
		renameLabel.text = string.Format(Language.GetTranslationByOriginal("Rename {0}:"), member.name);
	}
	
	/// <summary>
	/// Clears the rename target and input focus only if the box is actually open.
	/// </summary>
	public void HideRenameBox()
	{
		if (renameBoxWidget.gameObject.activeSelf) {
			NGUITools.SetActive (renameBoxWidget.gameObject, false);
			dudeToBeRenamed = null;
			renameInput.RemoveFocus ();
		}
	}
	
	public void OnClickRenameButton()
	{
		if (currentlyDisplayedCrewMember == null)
			return;
		
		CrewMember member = currentlyDisplayedCrewMember.crewMember;
		
		if (!member.partOfCrew)
			return;
		
		ShowRenameBox(member);
	}
	
	/// <summary>
	/// Empty names are ignored. This relies on the rename box being open so that dudeToBeRenamed is
	/// set. Renaming also resets cloneGeneration to 0 before the crew update and the panel refresh.
	/// </summary>
	public void OnRenameCrewMember()
	{
		string name = renameInput.value;
				
		if (name.Length >= 1)
		{
			QuestScreen.instance.CancelReadyStateIfNecessary();

			dudeToBeRenamed.SetName(name);
			dudeToBeRenamed.cloneGeneration = 0;
			CrewManager.instance.UpdateCrewMember(dudeToBeRenamed);
			charInfoPanel.UpdateCrewMemberName(dudeToBeRenamed);
			HideRenameBox();
		}
	}
	
	public void OnCancelRename()
	{
		HideRenameBox();
	}

	/// <summary>
	/// Returns true if the member has valid gear equipped and false if if those gears has no stats left to hold on to
	/// </summary>
	public bool CrewMemberHasValidGear(CrewMember member, InventoryItem equippedItemToOmit = null)
	{
		if (member == null)
			return false;

		InventoryWeaponItem weapon = member.weapon;
		InventoryWeaponItem offhand = member.secondaryWeapon;
		InventoryHelmetItem helmet = member.helmet;
		InventoryArmorItem armor = member.armor;
		InventoryToolItem tool = member.tool;

		if (equippedItemToOmit != null && equippedItemToOmit.name != "none")
		{
			if (equippedItemToOmit == weapon)
			{
				member.weapon = InventoryWeaponItem.empty;
			}
			
			if (equippedItemToOmit == offhand)
			{
				member.secondaryWeapon = InventoryWeaponItem.empty;
			}
			
			if (equippedItemToOmit == helmet)
			{
				member.helmet = InventoryHelmetItem.empty;
			}
			
			if (equippedItemToOmit == armor)
			{
				member.armor = InventoryArmorItem.empty;
			}

			if (equippedItemToOmit == tool)
			{
				member.tool = InventoryToolItem.empty;
			}
		}

		List<InventoryItem> items = new List<InventoryItem>();
		
		if (member.weapon != InventoryWeaponItem.empty)
		{
			items.Add(member.weapon);
		}
		
		if (member.secondaryWeapon != InventoryWeaponItem.empty)
		{
			items.Add(member.secondaryWeapon);
		}
		
		if (member.helmet != InventoryHelmetItem.empty)
		{
			items.Add(member.helmet);
		}
		
		if (member.armor != InventoryArmorItem.empty)
		{
			items.Add(member.armor);
		}
		
		if (member.tool != InventoryToolItem.empty)
		{
			items.Add(member.tool);
		}

		bool validGear = true;
		
		foreach(InventoryItem item in items)
		{
			if (!IsItemValidToKeep(currentlyDisplayedCrewMember.crewMember, item))
			{
				validGear = false;
			}
		}
		
		if (equippedItemToOmit != null && equippedItemToOmit.name != "none")
		{
			if (equippedItemToOmit == weapon)
			{
				member.weapon = weapon;
			}
			
			if (equippedItemToOmit == offhand)
			{
				member.secondaryWeapon = offhand;
			}
			
			if (equippedItemToOmit == helmet)
			{
				member.helmet = helmet;
			}
			
			if (equippedItemToOmit == armor)
			{
				member.armor = armor;
			}

			if (equippedItemToOmit == tool)
			{
				member.tool = tool;
			}
		}

		return validGear;
	}

	/// <summary>
	/// Returns true if the member has valid gear equipped and false if if those gears has no stats left to hold on to
	/// </summary>
 	public bool SelectedCrewMemberHasValidGear(InventoryItem equippedItemToOmit = null)
	{
		if (currentlyDisplayedCrewMember == null || currentlyDisplayedCrewMember.crewMember == null)
			return false;

		return CrewMemberHasValidGear(currentlyDisplayedCrewMember.crewMember, equippedItemToOmit);
	}

	/// <summary>
	/// Returns true if the member has valid gear equipped and false if if those gears has no stats left to hold on to
	/// </summary>
 	public bool SelectedCrewMemberHasValidGear(InventoryItem.Type omitType = InventoryItem.Type.numTypes)
	{
		if (currentlyDisplayedCrewMember == null)
			return false;
		
		InventoryWeaponItem weapon = currentlyDisplayedCrewMember.crewMember.weapon;
		InventoryWeaponItem offhand = currentlyDisplayedCrewMember.crewMember.secondaryWeapon;
		InventoryHelmetItem helmet = currentlyDisplayedCrewMember.crewMember.helmet;
		InventoryArmorItem armor = currentlyDisplayedCrewMember.crewMember.armor;
		InventoryToolItem tool = currentlyDisplayedCrewMember.crewMember.tool;

		if (omitType == InventoryItem.Type.weapon)
		{
			currentlyDisplayedCrewMember.crewMember.weapon = InventoryWeaponItem.empty;
		}

		if (omitType == InventoryItem.Type.helmet)
		{
			currentlyDisplayedCrewMember.crewMember.helmet = InventoryHelmetItem.empty;
		}
		
		if (omitType == InventoryItem.Type.armour)
		{
			currentlyDisplayedCrewMember.crewMember.armor = InventoryArmorItem.empty;
		}

		if (omitType == InventoryItem.Type.tool)
		{
			// off hand might be a tool if toolphasing is achieved
			if (offhand != InventoryWeaponItem.empty)
			{
				currentlyDisplayedCrewMember.crewMember.secondaryWeapon = InventoryWeaponItem.empty;
			}
			else
			{
				currentlyDisplayedCrewMember.crewMember.tool = InventoryToolItem.empty;
			}
		}

		List<InventoryItem> items = new List<InventoryItem>();

		if (currentlyDisplayedCrewMember.crewMember.weapon != InventoryWeaponItem.empty)
		{
			items.Add(currentlyDisplayedCrewMember.crewMember.weapon);
		}
		
		if (currentlyDisplayedCrewMember.crewMember.secondaryWeapon != InventoryWeaponItem.empty)
		{
			items.Add(currentlyDisplayedCrewMember.crewMember.secondaryWeapon);
		}
		
		if (currentlyDisplayedCrewMember.crewMember.helmet != InventoryHelmetItem.empty)
		{
			items.Add(currentlyDisplayedCrewMember.crewMember.helmet);
		}
		
		if (currentlyDisplayedCrewMember.crewMember.armor != InventoryArmorItem.empty)
		{
			items.Add(currentlyDisplayedCrewMember.crewMember.armor);
		}
		
		if (currentlyDisplayedCrewMember.crewMember.tool != InventoryToolItem.empty)
		{
			items.Add(currentlyDisplayedCrewMember.crewMember.tool);
		}
		
		bool validGear = true;
		
		foreach(InventoryItem item in items)
		{
			if (!IsItemValidToKeep(currentlyDisplayedCrewMember.crewMember, item))
			{
				validGear = false;
			}
		}
		
		if (omitType == InventoryItem.Type.weapon)
		{
			currentlyDisplayedCrewMember.crewMember.weapon = weapon;
		}
		
		if (omitType == InventoryItem.Type.helmet)
		{
			currentlyDisplayedCrewMember.crewMember.helmet = helmet;
		}
		
		if (omitType == InventoryItem.Type.armour)
		{
			currentlyDisplayedCrewMember.crewMember.armor = armor;
		}
		
		if (omitType == InventoryItem.Type.tool)
		{
			// off hand might be a tool if toolphasing is achieved
			if (offhand != InventoryWeaponItem.empty)
			{
				currentlyDisplayedCrewMember.crewMember.secondaryWeapon = offhand;
			}
			else
			{
				currentlyDisplayedCrewMember.crewMember.tool = tool;
			}
		}
		
		return validGear;
	}

	// Returns true if the item are okay
	bool IsItemValidToKeep(CrewMember member, InventoryItem item)
	{
		float stat = member.actualStats.CarryAmount();
		float limit = member.actualStats.MaxCarryAmount();

		float vanguardReduction = (member.stats.characterClass == CharacterClass.vanguard && item.type == InventoryItem.Type.armour
		                           && TechTree.local.roboskele.achieved)? 0.5f * item.actualWeight : 0f;

		vanguardReduction = (member.stats.characterClass == CharacterClass.engineer && item.type == InventoryItem.Type.weapon &&
							 (((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.special || ((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.projectile)
							 && TechTree.local.mechanoArm.achieved)? 0.3f * item.actualWeight : vanguardReduction;

		if ((stat - vanguardReduction) > limit)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The coroutine runs on the GameManager object rather than this screen, so it does not depend
	/// on this screen's GameObject being active.
	/// </summary>
	void Reposition(UISortableGrid grid, UIScrollView view = null)
	{
		MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(RepositionStuffSometimeInTheFuture(grid, view));
	}

	/// <summary>
	/// Crew order is written only if the grid was not already flagged to reposition when this
	/// started. Without a view, it only flags the grid. Otherwise it waits until the grid clears
	/// the flag, then resets the view, orders the crew and turns position sorting back on.
	/// </summary>
	IEnumerator RepositionStuffSometimeInTheFuture(UISortableGrid grid, UIScrollView view)
	{
		bool orderCrew = !grid.repositionNow;
		grid.repositionNow = true;

		if (view == null)
			yield break;

		while (grid.repositionNow)
		{
			yield return null;
		}

		view.ResetPosition();

		if (orderCrew)
		{
			OrderCrew();
		}

		grid.sortByPosition = true;
		yield break;
	}

	List<UICharacterGridListItem> GetSortedListFromGrid(UISortableGrid grid)
	{
		List<UICharacterGridListItem> sortedItems = new List<UICharacterGridListItem>();

		for (int i = 0; i < grid.transform.childCount; i++)
		{
			UICharacterGridListItem item = grid.transform.GetChild(i).GetComponent<UICharacterGridListItem>();

			// will return false for items that are being dragged
			if (item != null && item.crewMember.IsOwnedByLocalPlayer())
			{
				sortedItems.Add(item);
			}
		}

		// Sorts by world y from highest to lowest, so cards at y 3, 1 and 2 come out as 3, 2, 1.
		sortedItems.Sort((x, y) => -1 * x.transform.position.y.CompareTo(y.transform.position.y));

		return sortedItems;
	}

	public void OrderCrew()
	{
		byte index = 0;
		List<UICharacterGridListItem> sortedItems = GetSortedListFromGrid((UISortableGrid)crewGrid);
		// Numbers the cards 0, 1, 2 and so on from top to bottom; the byte counter wraps back to 0
		// after 255. CrewManager then sorts the crew by these values.
		sortedItems.ForEach(c => c.crewMember.order = index++);
		CrewManager.instance.SortCrew();
	}

	public void RepositionCrewGrid()
	{
		crewGrid.Reposition();
	}
}
