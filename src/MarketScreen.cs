/*
 * Shows the inspected market's stock and the ship's sellable items as NGUI rows, one row per item,
 * each filed into a category list. The buy/sell tab, the market/black-market tab and the selected
 * category decide which list DisplayItems shows. CreateMarketItem makes rows hidden, and
 * RemoveItemFromLists detaches them: active rows are then queued and destroyed in Update, while
 * inactive ones are flagged tobeDestroyed and later revived or queued. Manager events subscribed
 * in Start keep rows, crew paperdolls and credits current. Purchases go through a network send or
 * the static BuyItem, which calls back into the singleton; sales apply locally, and replicas pay
 * less each time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registered as the static instance in Awake so the static BuyItem can reach it. The public fields
/// in the Fields region are wired in the inspector and read without null checks.
/// </summary>
public class MarketScreen : MetaGameScreen {
    /// <summary>
    /// Set in Awake and read through the static instance property; this class never clears it.
    /// </summary>
    private static MarketScreen myInstance;

/// <summary>
/// ToggleBuySellButtons shows buyButton only on the buy tab and the two sell buttons only on the
/// sell tab, and sets their enabled state from the selection, credits and visible rows.
/// </summary>
public UIButton buyButton;
public UIButton sellButton;
public UIButton sellAllButton;

    /// <summary>
    /// Creates every list and dictionary before any other method needs them; Unity calls Awake
    /// before Start, and Start's first SelectCategory and the event handlers all read these
    /// collections. The defaults make the regular market's buy view the starting view, and the tab
    /// states set in Start match them.
    /// </summary>
    private void Awake() {
        myInstance = this;

        marketItems = new List<UIMarketItem>();
        inventoryItems = new List<UIMarketItem>();
        currentlyVisibleItems = new List<UIMarketItem>();

        marketWeapons = new List<UIMarketItem>();
        marketArmors = new List<UIMarketItem>();
        marketHelmets = new List<UIMarketItem>();
        marketTools = new List<UIMarketItem>();
        marketMisc = new List<UIMarketItem>();

        blackMarketWeapons = new List<UIMarketItem>();
        blackMarketArmors = new List<UIMarketItem>();
        blackMarketHelmets = new List<UIMarketItem>();
        blackMarketTools = new List<UIMarketItem>();
        blackMarketMisc = new List<UIMarketItem>();

        inventoryWeapons = new List<UIMarketItem>();
        inventoryArmors = new List<UIMarketItem>();
        inventoryHelmets = new List<UIMarketItem>();
        inventoryTools = new List<UIMarketItem>();
        inventoryMisc = new List<UIMarketItem>();

        createdItems = new Dictionary<InventoryItem, UIMarketItem>();
        crewMembers = new Dictionary<CrewMember, UICharacterGridListItem>();

        membersToBeDestroyed = new List<CrewMember>();
        itemsToBeDestroyed = new List<UIMarketItem>();

        buyItems = true;
        blackMarket = false;
    }

    protected override void Start() {
        base.Start();

        screen = Screen.market;

        // selectedCategory starts as numTypes, so SelectCategory's same-category check does not
        // skip this first call. The weapon lists are still empty here; Display later refreshes the
        // category with real rows.
        SelectCategory(InventoryItem.Type.weapon, categoryWeapon);

        // Create popup window for displaying the details of the item being hovered over
        GameObject popup1 = NGUITools.AddChild(MonoSingleton<MetaGameHandler>.instance.uiRoot, popupPrefab);
        popup1.name = "Popup 1 (MarketScreen)";

        // The hover popup is pinned right of centre; SetDisplayedItem shows the hovered item here
        // alone, or the equipped item when comparing.
        itemPopup1 = popup1.GetComponent<UIItemInfoWindow>();
        itemPopup1.useOverrideDisplayPosition = true;
        // The two popups use mirrored x offsets, +350 here and -350 for the comparison popup, so
        // both can be open side by side.
        itemPopup1.overrideDisplayPosition = new Vector3(350, 150, -50);

        popup1.transform.position = new Vector3(0, 0, -5);
        // Both popups start inactive; SetDisplayedItem activates them on hover, and Hide
        // deactivates them.
        popup1.SetActive(false);

        // Create popup window for displaying the details of the item you are comparing to
        GameObject popup2 = NGUITools.AddChild(MonoSingleton<MetaGameHandler>.instance.uiRoot, popupPrefab);
        popup2.name = "Popup 2 (MarketScreen)";

        itemPopup2 = popup2.GetComponent<UIItemInfoWindow>();
        // Marked as the comparing window; SetDisplayedItem fills it only when the selected crew
        // member has a different item of the hovered type equipped.
        itemPopup2.comparing = true;
        popup2.transform.position = new Vector3(0, 0, -5);
        itemPopup2.useOverrideDisplayPosition = true;
        itemPopup2.overrideDisplayPosition = new Vector3(-350, 150, -50);
        popup2.SetActive(false);

        // Add listeners for relevant things
        creditsLabel.text = GameManager.instance.ship.credits.ToString("N0");

        // Every subscription here has a matching unsubscription in OnDestroy, and the two blocks
        // must be kept in step when a handler is added or removed.
        InventoryManager.instance.OnAddItem += OnAddInventoryItem;
        InventoryManager.instance.OnAddMiscItem += OnAddMiscItem;
        InventoryManager.instance.OnRemoveItem += OnRemoveInventoryItem;
        CrewManager.instance.OnAddCrewMember += AddCrewMemberToGrid;
        CrewManager.instance.OnRemoveCrewMember += RemoveCrewMemberFromGrid;
        CrewManager.instance.OnCrewMemberUpdate += UpdateCrewMember;

        GameManager.instance.ship.OnCreditsChange += OnCreditsChange;

        TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;
        MapManager.instance.OnMarketChange += OnSelectMarketStation;

        // Start Disabled
        buyButton.isEnabled = false;

// Tab highlight state matching buyItems = true and blackMarket = false from Awake.
buyTab.isSelected = true;
marketTab.isSelected = true;

        // The screen starts hidden; Hide also deactivates both popups and turns off
        // UICamera.SpecialClickMode, which Display turns back on.
        Hide();
    }

    /// <summary>
    /// Runs each frame while the screen object is active. It drains the deferred crew and row
    /// removals, updates the restock timer, and rebuilds the market rows when the market reports
    /// new stock.
    /// </summary>
    protected override void Update() {
        base.Update();

        // RemoveCrewMemberFromGrid queues crew rows removed while the screen was inactive. Update
        // does not run while the object is inactive, so these rows are destroyed on the first
        // frame after the screen is shown again.
        if(membersToBeDestroyed.Count != 0) {
            foreach(CrewMember member in membersToBeDestroyed) {
                DestroyCrewMember(member);
            }
            membersToBeDestroyed.Clear();
        }

        // When DisplayItems has just activated rows flagged tobeDestroyed, it sets
        // waitAFrameBeforeDestroyingStuff, and this batch waits one more Update. The flag is
        // cleared further down, after this check, so the batch is destroyed on the next frame
        // unless DisplayItems sets the flag again.
        if(itemsToBeDestroyed.Count != 0 && !waitAFrameBeforeDestroyingStuff) {
            foreach(UIMarketItem item in itemsToBeDestroyed) {
                DestroyMarketItem(item);
            }
            itemsToBeDestroyed.Clear();

            // Destroying rows leaves gaps in the grid, so the grid is laid out again and the
            // scroll view is reset to its start.
            grid.Reposition();
            scrollView.ResetPosition();
        }

        // This falls back to the inspected market when none is set yet. The code below reads
        // market.newItemsAvailable only when market is set.
        market = market ?? MapManager.instance.inspectedMarket.GetMarket();

        if(market != null) {
            // Formats the remaining restock time in seconds as mm:ss. For timeRemaining 135.7, m =
            // 2 and s = (int)(135.7 - 120) = 15, giving 02:15; past 99 minutes, D2 prints three or
            // more digits.
            int m = (int) (market.timeRemaining / 60f);
            int s = (int) (market.timeRemaining - m * 60);

            timeLabel.text = m.ToString("D2") + ":" + s.ToString("D2");
        }
        waitAFrameBeforeDestroyingStuff = false;
        // InstantiateMarketItems clears newItemsAvailable, so this rebuild runs once per restock.
        // DestroyMarketItems first detaches the visible for-sale rows, which also drops them from
        // createdItems, and flags the hidden ones. Hidden rows whose InventoryItem is stocked
        // again are then revived by CreateMarketItem's duplicate check instead of being rebuilt.
        if(market != null && market.newItemsAvailable) {
            DestroyMarketItems();
            InstantiateMarketItems();
            // With parahistoricEval, up to one in five black-market items per category get their
            // quality revealed; Display and ForceRefreshStock repeat this same block.
            if(TechTree.local != null) {
                if(TechTree.local.parahistoricEval.achieved) {
                    Debug.Log("REVEALAUS 3");
                    RevealRandomItemQualitiesInList(blackMarketArmors);
                    RevealRandomItemQualitiesInList(blackMarketWeapons);
                    RevealRandomItemQualitiesInList(blackMarketHelmets);
                    RevealRandomItemQualitiesInList(blackMarketTools);
                    RevealRandomItemQualitiesInList(blackMarketMisc);
                }
            }
            if(TechTree.local != null) {
                // Either technology makes every black-market row show its extra info. This check
                // is separate from the reveal above, so galaIteAr alone shows extra info without
                // revealing any qualities.
                if(TechTree.local.parahistoricEval.achieved || TechTree.local.galaIteAr.achieved) {
                    foreach(UIMarketItem i in blackMarketArmors) {
                        i.ShowExtraInfo();
                    }
                    foreach(UIMarketItem i in blackMarketWeapons) {
                        i.ShowExtraInfo();
                    }
                    foreach(UIMarketItem i in blackMarketHelmets) {
                        i.ShowExtraInfo();
                    }
                    foreach(UIMarketItem i in blackMarketTools) {
                        i.ShowExtraInfo();
                    }
                    foreach(UIMarketItem i in blackMarketMisc) {
                        i.ShowExtraInfo();
                    }
                }
            }
            // Forced, so the current category is redisplayed with the new rows even though the
            // category has not changed.
            SelectCategory(selectedCategory, GetCategoryButton(selectedCategory), true);
        }
    }

    /// <summary>
    /// Removes the handlers added in Start. When GameManager.instance is null, it returns without
    /// unsubscribing anything; the MapManager handler is removed only when MapManager.instance is
    /// non-null.
    /// </summary>
    private void OnDestroy() {
        if(GameManager.instance == null) {
            return;
        }

        InventoryManager.instance.OnAddItem -= OnAddInventoryItem;
        InventoryManager.instance.OnAddMiscItem -= OnAddMiscItem;
        InventoryManager.instance.OnRemoveItem -= OnRemoveInventoryItem;
        CrewManager.instance.OnAddCrewMember -= AddCrewMemberToGrid;
        CrewManager.instance.OnRemoveCrewMember -= RemoveCrewMemberFromGrid;
        CrewManager.instance.OnCrewMemberUpdate -= UpdateCrewMember;

        GameManager.instance.ship.OnCreditsChange -= OnCreditsChange;

        TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;
        if(MapManager.instance != null) {
            MapManager.instance.OnMarketChange -= OnSelectMarketStation;
        }
    }

    /// <summary>
    /// Opens the screen for the inspected market. It points market at that market, rebuilds the
    /// sell rows from ship storage and the for-sale rows from the market, reveals black-market
    /// qualities once, and redisplays the current category.
    /// </summary>
    public override void Display() {
        base.Display();
		// SpecialClickMode is on while the screen is shown; Hide switches it back off.
		UICamera.SpecialClickMode = true;

        // Without an inspected target offering a regular market, the method logs and stops after
        // base.Display, leaving the market field and the existing rows unchanged.
        if(MapManager.instance.inspectedMarket == null || !MapManager.instance.inspectedMarket.RegularMarketAvailable()) {
            Debug.LogError("Inspected target is null, or we're not orbiting a market station!");
            return;
        }

        market = MapManager.instance.inspectedMarket.GetMarket();

        // Only for-sale rows are detached or flagged here. Sell rows for ship storage are kept and
        // are reused by the loop below through the duplicate check in CreateMarketItem.
        DestroyMarketItems();

        // Walks every slot of each ship storage container and skips null slots. CreateMarketItem
        // drops consumables, gems, quest items and unsellable items, and revives rows that already
        // exist for an item.
        foreach(InventoryItemContainer itemContainer in InventoryManager.instance.shipStorageContainers) {
            for(int itemIndex = 0; itemIndex < itemContainer.Size; itemIndex++) {
                if(itemContainer[itemIndex] != null) {
                    CreateMarketItem(itemContainer[itemIndex], false);
                }
            }
        }

        InstantiateMarketItems();
        if(!market.newItemsAvailable) {
            // The reveal and extra-info block runs only while oldBMItemsRevealed is false. Once it
            // sets the flag, later Displays skip it, and only Update and ForceRefreshStock reveal
            // qualities for restocked items.
            if(!oldBMItemsRevealed) {
                if(TechTree.local != null) {
                    if(TechTree.local.parahistoricEval.achieved) {
                        Debug.Log("REVEALAUS 2");
                        RevealRandomItemQualitiesInList(blackMarketArmors);
                        RevealRandomItemQualitiesInList(blackMarketWeapons);
                        RevealRandomItemQualitiesInList(blackMarketHelmets);
                        RevealRandomItemQualitiesInList(blackMarketTools);
                        RevealRandomItemQualitiesInList(blackMarketMisc);
                    }
                }
                if(TechTree.local != null) {
                    if(TechTree.local.parahistoricEval.achieved || TechTree.local.galaIteAr.achieved) {
                        foreach(UIMarketItem i in blackMarketArmors) {
                            i.ShowExtraInfo();
                        }
                        foreach(UIMarketItem i in blackMarketWeapons) {
                            i.ShowExtraInfo();
                        }
                        foreach(UIMarketItem i in blackMarketHelmets) {
                            i.ShowExtraInfo();
                        }
                        foreach(UIMarketItem i in blackMarketTools) {
                            i.ShowExtraInfo();
                        }
                        foreach(UIMarketItem i in blackMarketMisc) {
                            i.ShowExtraInfo();
                        }
                    }
                }
                oldBMItemsRevealed = true;
            }
        }


        // Forced refresh, so the rows created above are shown under the current tab and category.
        SelectCategory(selectedCategory, GetCategoryButton(selectedCategory), true);

        // Crew rows can be added and removed while the screen is hidden, so the crew grid is laid
        // out again on every Display.
        crewGrid.Reposition();
        crewScrollView.ResetPosition();
    }

    public override void Hide() {
        base.Hide();
        itemPopup1.gameObject.SetActive(false);
        itemPopup2.gameObject.SetActive(false);
		UICamera.SpecialClickMode = false;
    }

    #region Events
    /// <summary>
    /// N0 formats the credits with group separators and no decimals, for the current culture.
    /// </summary>
    private void OnCreditsChange(int oldCredits, int newCredits) {
        creditsLabel.text = newCredits.ToString("N0");
    }

    private void OnAchieveNewTechnology(TechTree tree, Technology tech) {
    }
    #endregion

    #region Market
    /// <summary>
    /// Marks up to one in five items in the list as quality-revealed and rolls whether a revealed
    /// high-quality item is fake. Seeding UnityEngine.Random from the inspected market's seed plus
    /// its level makes the picks repeat for the same market, level and list order. The seed is
    /// global, so later UnityEngine.Random calls elsewhere continue from this sequence.
    /// </summary>
    public void RevealRandomItemQualitiesInList(List<UIMarketItem> list) {
        Random.seed = MapManager.instance.inspectedMarket.seed + MapManager.instance.inspectedMarket.marketLevel;
        // The quota is the list size rounded down to a multiple of five, then divided by five: 12
        // items give (12 - 2) / 5 = 2 reveals. Fewer than 5 items give 0, so an empty list never
        // reaches Random.Range. Draws that hit an already revealed item do not use up the quota,
        // and the loop stops after 30 draws even if the quota is not met.
        for(int itemsAllowedToBeRevealed = (list.Count - (list.Count % 5)) / 5, attempts = 0; itemsAllowedToBeRevealed > 0 && attempts < 30; attempts++) {
            int rand = Random.Range(0, list.Count);
            if(!list[rand].item.isQualityRevealedInBM) {
                itemsAllowedToBeRevealed--;
                list[rand].item.isQualityRevealedInBM = true;
                // Only a newly revealed item is rolled. Artifacts are fake with chance 12 in 100
                // (an integer draw from 0 to 99 below 12); legendary items use 1.2 % and ultimate
                // items 0.12 %, from float draws. Other qualities keep their current fake value.
                switch(list[rand].item.actualQuality) {
                    case ItemQuality.artifact: list[rand].item.fake = (Random.Range(0, 100) < 12); break;
                    case ItemQuality.legendary: list[rand].item.fake = (Random.Range(0f, 100f) < 1.2f); break;
                    case ItemQuality.ultimate: list[rand].item.fake = (Random.Range(0f, 100f) < 0.12f); break;
                }
            }
        }
    }
        
    /// <summary>
    /// Rebuilds the for-sale rows for the given market at once, with the same reveal and extra-info
    /// steps that Update uses after a restock, and redisplays the current category.
    /// </summary>
    public void ForceRefreshStock(MapTargetMarket targetMarket) {
        market = targetMarket;
        // The selection is dropped before the rows are destroyed. DestroyMarketItems clears the
        // selection too, but only when market is non-null.
        if(currentlySelectedItem != null) {
            currentlySelectedItem = null;
        }
        DestroyMarketItems();
        InstantiateMarketItems();
        if(TechTree.local != null) {
            if(TechTree.local.parahistoricEval.achieved) {
                Debug.Log("REVEALAUS 4");
                RevealRandomItemQualitiesInList(blackMarketArmors);
                RevealRandomItemQualitiesInList(blackMarketWeapons);
                RevealRandomItemQualitiesInList(blackMarketHelmets);
                RevealRandomItemQualitiesInList(blackMarketTools);
                RevealRandomItemQualitiesInList(blackMarketMisc);
            }
        }
        if(TechTree.local != null) {
            if(TechTree.local.parahistoricEval.achieved || TechTree.local.galaIteAr.achieved) {
                foreach(UIMarketItem i in blackMarketArmors) {
                    i.ShowExtraInfo();
                }
                foreach(UIMarketItem i in blackMarketWeapons) {
                    i.ShowExtraInfo();
                }
                foreach(UIMarketItem i in blackMarketHelmets) {
                    i.ShowExtraInfo();
                }
                foreach(UIMarketItem i in blackMarketTools) {
                    i.ShowExtraInfo();
                }
                foreach(UIMarketItem i in blackMarketMisc) {
                    i.ShowExtraInfo();
                }
            }
        }
        SelectCategory(selectedCategory, GetCategoryButton(selectedCategory), true);
    }
    #endregion

    #region Paperdoll
    /// <summary>
    /// Adds a paperdoll row for a living crew member; dead members get no row. crewMembers.Add
    /// throws if the member already has a row, so this handler must see each member only once.
    /// </summary>
    private void AddCrewMemberToGrid(CrewMember member) {
        if(member.dead) {
            return;
        }
        GameObject obj = NGUITools.AddChild(crewGrid.gameObject, characterItemPrefab);

        UICharacterGridListItem item = obj.GetComponent<UICharacterGridListItem>();
        item.crewMember = member;
        // Clicks drive the crew selection used for item comparison; the hover handler does
        // nothing.
        item.OnMouseClick = OnClickCharacter;
        item.OnMouseHover = OnMouseHoverOverCharacter;
        item.Toggle(false);

        InitializeCharacterListItemPaperdoll(item);

        crewMembers.Add(member, item);

        crewGrid.Reposition();
        crewScrollView.ResetPosition();
    }

    /// <summary>
    /// While the screen object is inactive, removal is deferred to Update.
    /// </summary>
    private void RemoveCrewMemberFromGrid(CrewMember member) {
        if(!gameObject.activeSelf) {
            membersToBeDestroyed.Add(member);
            return;
        }
        DestroyCrewMember(member);
    }

    /// <summary>
    /// Members without a row are ignored. For the others, the row GameObject is destroyed and the
    /// crew grid is laid out again.
    /// </summary>
    private void DestroyCrewMember(CrewMember member) {
        if(!crewMembers.ContainsKey(member)) {
            return;
        }

        NGUITools.Destroy(crewMembers[member].gameObject);

        crewGrid.Reposition();
        crewScrollView.ResetPosition();
    }

    /// <summary>
    /// Refreshes only members that have a row; all others are ignored.
    /// </summary>
    private void UpdateCrewMember(CrewMember member) {
        if(crewMembers.ContainsKey(member)) {
            crewMembers[member].UpdateData();
        }
    }
    #endregion

    /// <summary>
    /// Creates rows for both stock lists of the current market, falling back to the inspected
    /// market when market is unset. It then clears newItemsAvailable, so Update does not rebuild
    /// the same stock again.
    /// </summary>
    private void InstantiateMarketItems() {
        market = market ?? MapManager.instance.inspectedMarket.GetMarket();

        foreach(InventoryItem item in market.GetItemList(MapTargetMarket.Type.market)) {
            CreateMarketItem(item);
        }
        foreach(InventoryItem item in market.GetItemList(MapTargetMarket.Type.blackMarket)) {
            // Black-market rows are for sale and flagged; CreateMarketItem also marks their items
            // unidentified.
            CreateMarketItem(item, true, true);
        }

        market.newItemsAvailable = false;
    }

    /// <summary>
    /// Detaches every unsold for-sale row. Rows that are active in the hierarchy are removed from
    /// the lists and queued for Update to destroy; hidden rows are only flagged tobeDestroyed.
    /// Without a market it does nothing, not even clearing the selection.
    /// </summary>
    private void DestroyMarketItems() {
        if(market == null) {
            return;
        }

        currentlySelectedItem = null;
        buyButton.isEnabled = false;

        // Iterates a copy, because RemoveItemFromLists removes entries from marketItems during the
        // loop.
        UIMarketItem[] itemCopy = new UIMarketItem[marketItems.Count];
        marketItems.CopyTo(itemCopy);

        foreach(var item in itemCopy) {
            // Sold rows are kept as they are.
            if(item.Sold) {
                continue;
            }

            if(item.gameObject.activeInHierarchy) {
                RemoveItemFromLists(item);
                if(!itemsToBeDestroyed.Contains(item)) {
                    itemsToBeDestroyed.Add(item);
                }
            } else {
                // A flagged hidden row stays in its lists and in createdItems. CreateMarketItem
                // clears the flag if the item is stocked again; otherwise DisplayItems queues the
                // row the next time its list is shown.
                item.tobeDestroyed = true;
            }
        }
    }

    /// <summary>
    /// Immediate removal that Update uses for queued rows: the row is detached from all lists, then
    /// its GameObject is destroyed.
    /// </summary>
    private void DestroyMarketItem(UIMarketItem item) {
        RemoveItemFromLists(item);
        NGUITools.Destroy(item.gameObject);
    }

    /// <summary>
    /// Makes a hidden row for an item, either for sale (market or black market) or as a sell row
    /// for an owned item. It files the row into the matching lists and createdItems and sets its
    /// price. Through createdItems each InventoryItem gets at most one row; a second call for the
    /// same item revives the existing row instead.
    /// </summary>
    public void CreateMarketItem(InventoryItem item, bool forSale = true, bool blackMarketItem = false) {
        // Misc items filtered and not put up for sale
        if(!forSale && item.type == InventoryItem.Type.misc) {
            // The cast relies on every misc-type item being an InventoryMiscItem; any other object
            // would throw InvalidCastException.
            if(((InventoryMiscItem) item).stats.miscType == MiscItemType.shipConsumable || ((InventoryMiscItem) item).stats.miscType == MiscItemType.abyssGem || ((InventoryMiscItem) item).stats.miscType == MiscItemType.questItem) {
                return;
            }
        }

        // Filter unsellable items
        if(!forSale && !item.IsSellable) {
            return;
        }

        // Avoid duplicating any items
        if(createdItems.ContainsKey(item)) {
            // The existing row is kept, and clearing tobeDestroyed cancels a pending flag set on
            // it while it was hidden. An unidentified item outside the inventory shows extra info
            // when either technology is achieved.
            createdItems[item].tobeDestroyed = false;
            if(item.unidentified && !item.inInventory) {
                if(TechTree.local.galaIteAr.achieved || TechTree.local.parahistoricEval.achieved) {
                    createdItems[item].ShowExtraInfo();
                }
            }
            return;
        }

        // Sell rows use a separate prefab; both kinds are parented to the shared item grid.
        GameObject obj = NGUITools.AddChild(grid.gameObject, forSale ? marketItemPrefab : marketSellItemPrefab);

        UIMarketItem marketItem = obj.GetComponent<UIMarketItem>();
        marketItem.Init();
        // Sets the item's unidentified flag from the row kind: true for black-market rows, false
        // for regular and sell rows. RemoveItemFromLists later reads this flag to choose between
        // the black-market and regular category lists.
        item.unidentified = blackMarketItem;
        marketItem.item = item;
        marketItem.OnMouseHover = OnMouseHoverOverItem;
        marketItem.OnMouseClick = OnClickItem;
        marketItem.forSale = forSale;

        // Clips the row to the scroll view panel's rectangle as measured at this moment.
        SetInventoryItemCutRect(marketItem);

        // Items of any other type are not filed into a category list, but they still join
        // marketItems or inventoryItems and createdItems below.
        switch(item.type) {
            case InventoryItem.Type.weapon:
                if(forSale) {
                    if(!blackMarketItem) {
                        marketWeapons.Add(marketItem);
                    } else {
                        blackMarketWeapons.Add(marketItem);
                    }
                } else {
                    inventoryWeapons.Add(marketItem);
                }
                break;
            case InventoryItem.Type.armour:
                if(forSale) {
                    if(!blackMarketItem) {
                        marketArmors.Add(marketItem);
                    } else {
                        blackMarketArmors.Add(marketItem);
                    }
                } else {
                    inventoryArmors.Add(marketItem);
                }
                break;
            case InventoryItem.Type.helmet:
                if(forSale) {
                    if(!blackMarketItem) {
                        marketHelmets.Add(marketItem);
                    } else {
                        blackMarketHelmets.Add(marketItem);
                    }
                } else {
                    inventoryHelmets.Add(marketItem);
                }
                break;
            case InventoryItem.Type.tool:
                if(forSale) {
                    if(!blackMarketItem) {
                        marketTools.Add(marketItem);
                    } else {
                        blackMarketTools.Add(marketItem);
                    }
                } else {
                    inventoryTools.Add(marketItem);
                }
                break;
            case InventoryItem.Type.misc:
                if(forSale) {
                    if(!blackMarketItem) {
                        marketMisc.Add(marketItem);
                    } else {
                        blackMarketMisc.Add(marketItem);
                    }
                } else {
                    inventoryMisc.Add(marketItem);
                }
                break;
        }

        // The buy price is fixed when the row is created, based on which list the row belongs
        // to.
        if(forSale) {
            if(blackMarketItem) {
                marketItem.price = (int) item.ActualBlackMarketPrice();
            } else {
                marketItem.price = (int) item.ActualPrice();
            }
        } else {
            // The sell price is half the actual price, truncated, then multiplied by the stack
            // size for stackable items: ActualPrice 37 and stack 4 give (int)18.5 = 18, then 72.
            // For replicated items, DisplayItems overwrites this with the replica price when the
            // row is shown.
            marketItem.price = (int) (0.5f * item.ActualPrice());

            if(marketItem.item.stackable) {
                marketItem.price *= marketItem.item.stack;
            }
        }

        if(forSale) {
            marketItems.Add(marketItem);
        } else {
            inventoryItems.Add(marketItem);
        }

        // createdItems.Add would throw on a duplicate key; the early return above rules that case
        // out.
        createdItems.Add(item, marketItem);

        if(itemsToBeDestroyed.Contains(marketItem)) {
            itemsToBeDestroyed.Remove(marketItem);
        }

        // Rows start inactive; only DisplayItems activates them.
        obj.SetActive(false);
    }

    #region Category Selection
    /// <summary>
    /// Switches the visible list to the category's list for the current tabs. Calling it again for
    /// the selected category does nothing unless forceRefresh is set, as every tab change and
    /// rebuild does.
    /// </summary>
    private void SelectCategory(InventoryItem.Type cat, UIButton newButton, bool forceRefresh = false) {
        if(cat == selectedCategory && !forceRefresh) {
            return;
        }

        // Changing category always drops the item selection, so a hidden row never stays selected.
        if(currentlySelectedItem != null) {
            currentlySelectedItem.toggled = false;
            currentlySelectedItem = null;
        }

        // A null button, as GetCategoryButton returns for numTypes, leaves the colours unchanged
        // but still replaces selectedCategoryButton below.
        if(newButton != null) {
            if(selectedCategoryButton != null) {
                selectedCategoryButton.defaultColor = defaultCategoryColor;
            }

            newButton.defaultColor = selectedCategoryColor;
        }


        // The sell view uses the inventory lists whatever the black-market tab says. For a type
        // outside these five, nothing is redisplayed and the previous visible list stays.
        switch(cat) {
            case InventoryItem.Type.weapon:
                if(buyItems) {
                    DisplayItems(blackMarket ? blackMarketWeapons : marketWeapons);
                } else {
                    DisplayItems(inventoryWeapons);
                }
                break;
            case InventoryItem.Type.armour:
                if(buyItems) {
                    DisplayItems(blackMarket ? blackMarketArmors : marketArmors);
                } else {
                    DisplayItems(inventoryArmors);
                }
                break;
            case InventoryItem.Type.helmet:
                if(buyItems) {
                    DisplayItems(blackMarket ? blackMarketHelmets : marketHelmets);
                } else {
                    DisplayItems(inventoryHelmets);
                }
                break;
            case InventoryItem.Type.tool:
                if(buyItems) {
                    DisplayItems(blackMarket ? blackMarketTools : marketTools);
                } else {
                    DisplayItems(inventoryTools);
                }
                break;
            case InventoryItem.Type.misc:
                if(buyItems) {
                    DisplayItems(blackMarket ? blackMarketMisc : marketMisc);
                } else {
                    DisplayItems(inventoryMisc);
                }
                break;
        }

        selectedCategory = cat;
        selectedCategoryButton = newButton;
    }

    /// <summary>
    /// Gives a row a world-space clipping rectangle as (minX, minY, maxX, maxY). With disable, it
    /// spans from minus to plus the screen size in pixels on each axis; otherwise it uses the
    /// scroll panel's corners.
    /// </summary>
    private void SetInventoryItemCutRect(UIMarketItem item, bool disable = false) {
        Vector3 minBound;
        Vector3 maxBound;

        if(disable) {
            minBound = new Vector3(-UnityEngine.Screen.width, -UnityEngine.Screen.height, 0);
            maxBound = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 0);
        } else {
            // worldCorners[0] and [2] are opposite corners of the panel; the per-axis swaps below
            // make sure min is never greater than max.
            minBound = scrollView.GetComponent<UIPanel>().worldCorners[0];
            maxBound = scrollView.GetComponent<UIPanel>().worldCorners[2];

            if(minBound.x > maxBound.x) {
                float temp = minBound.x;
                minBound.x = maxBound.x;
                maxBound.x = temp;
            }

            if(minBound.y > maxBound.y) {
                float temp = minBound.y;
                minBound.y = maxBound.y;
                maxBound.y = temp;
            }
        }

        item.SetCutRect(new Vector4(minBound.x, minBound.y, maxBound.x, maxBound.y));
    }

    /// <summary>
    /// Binds the paperdoll to its crew member, applies its textures, and clips it to the crew
    /// scroll view.
    /// </summary>
    private void InitializeCharacterListItemPaperdoll(UICharacterGridListItem item) {
        item.gridListItemPaperdoll.SetParentCrewMember(item.crewMember);
        item.gridListItemPaperdoll.ApplyTextures();

        SetPaperdollCutRect(item);
    }

    /// <summary>
    /// Uses the same corner normalisation as SetInventoryItemCutRect, on the crew panel, and hands
    /// the result to the paperdoll and to both hand sprites.
    /// </summary>
    private void SetPaperdollCutRect(UICharacterGridListItem item) {
        Vector3 minBound = crewScrollView.GetComponent<UIPanel>().worldCorners[0];
        Vector3 maxBound = crewScrollView.GetComponent<UIPanel>().worldCorners[2];

        if(minBound.x > maxBound.x) {
            float temp = minBound.x;
            minBound.x = maxBound.x;
            maxBound.x = temp;
        }

        if(minBound.y > maxBound.y) {
            float temp = minBound.y;
            minBound.y = maxBound.y;
            maxBound.y = temp;
        }

        Vector4 cutRect = new Vector4(minBound.x, minBound.y, maxBound.x, maxBound.y);

        item.gridListItemPaperdoll.SetCutRect(cutRect);
        item.gridListItemPaperdoll.transform.localScale = new Vector3(68.57563f, 68.57563f, 1);

        SetSpriteCutRect(item.leftHand, cutRect);
        SetSpriteCutRect(item.rightHand, cutRect);
    }

    /// <summary>
    /// Writes the clip rectangle and a size vector into the sprite material's _CutRect and _Size
    /// shader properties. The size is a tenth of the texture size, repeated: a 256 x 128 texture
    /// gives (25.6, 12.8, 25.6, 12.8).
    /// </summary>
    private void SetSpriteCutRect(SpriteRenderer sprite, Vector4 cutRect) {
        float size_x = 0.1f * sprite.sprite.texture.width;
        float size_y = 0.1f * sprite.sprite.texture.height;

        sprite.material.SetVector("_CutRect", cutRect);
        sprite.material.SetVector("_Size", new Vector4(size_x, size_y, size_x, size_y));
    }
    #endregion

    #region Inventory
    /// <summary>
    /// Favourite items get no sell row here; DisplayItems also keeps favourite rows hidden.
    /// </summary>
    private void OnAddInventoryItem(InventoryItem item) {
        if(item.favourite) {
            return;
        }

        CreateMarketItem(item, false);
    }

    /// <summary>
    /// Misc items skip the favourite check here, but CreateMarketItem still filters out
    /// non-sellable misc types.
    /// </summary>
    private void OnAddMiscItem(InventoryItem item) {
        CreateMarketItem(item, false);
    }

    /// <summary>
    /// Uses the same deferral as DestroyMarketItems: a row active in the hierarchy is detached and
    /// queued for Update, while a hidden one is only flagged.
    /// </summary>
    public void OnRemoveInventoryItem(InventoryItem item) {
        if(!createdItems.ContainsKey(item)) {
            return;
        }

        UIMarketItem marketItem = createdItems[item];

        if(marketItem.gameObject.activeInHierarchy) {
            RemoveItemFromLists(marketItem);
            if(!itemsToBeDestroyed.Contains(marketItem)) {
                itemsToBeDestroyed.Add(marketItem);
            }
        } else {
            marketItem.tobeDestroyed = true;
        }
    }
    #endregion

    #region Visibility
    /// <summary>
    /// Hides the previously visible rows, then shows the rows of the given list, except favourites.
    /// Rows flagged tobeDestroyed are activated but queued and kept out of currentlyVisibleItems,
    /// and their destruction waits an extra frame.
    /// </summary>
    private void DisplayItems(List<UIMarketItem> items) {
        foreach(var item in currentlyVisibleItems) {
            if(item.gameObject.activeInHierarchy) {
                item.gameObject.SetActive(false);
            }
        }
        currentlyVisibleItems.Clear();

        foreach(var item in items) {
            if(!item.item.favourite) {
                // Activation happens before the tobeDestroyed check, so flagged non-favourite rows
                // are active when queued, like the rows DestroyMarketItems queues.
                item.gameObject.SetActive(true);
            }
            if(item.tobeDestroyed) {
                if(!itemsToBeDestroyed.Contains(item)) {
                    itemsToBeDestroyed.Add(item);
                }

                waitAFrameBeforeDestroyingStuff = true;
            } else {
                if(!item.item.favourite) {
                    currentlyVisibleItems.Add(item);
                    // Replica prices depend on how many replicas this market has already bought,
                    // so they are recomputed each time a row is shown: ActualPrice 100 with one
                    // replica sold gives (int)(0.5 × 100 × 0.75) = 37.
                    if(item.item.replicated) {
                        item.price = (int) (0.5f * item.item.ActualPrice() * replicantMultiplier);
                    }
                }                
            }
        }

        grid.Reposition();
        scrollView.ResetPosition();

        // Button states depend on the new visible rows, so they are refreshed last.
        ToggleBuySellButtons();
    }

    /// <summary>
    /// Payout factor for replicated items, from the market's NumReplicatedItemsSold: 0 gives 1, 1
    /// gives 0.75, 2 gives 0.5, 3 gives 0.25, and any other count, including four or more, gives 0.
    /// </summary>
    private float replicantMultiplier {
        get {
			if(market.NumReplicatedItemsSold == 0)
				return 1;
			if(market.NumReplicatedItemsSold == 1)
				return 0.75f;
			if(market.NumReplicatedItemsSold == 2)
				return 0.5f;
			if(market.NumReplicatedItemsSold == 3)
				return 0.25f;
			
			return 0;
        }
    }

    /// <summary>
    /// Counts visible rows that are active in the hierarchy; ToggleBuySellButtons enables Sell All
    /// only when this count is non-zero.
    /// </summary>
    private int GetAvailableItems() {
        int availableCount = 0;

        foreach(var item in currentlyVisibleItems) {
            if(item.gameObject.activeInHierarchy) {
                availableCount++;
            }
        }

        return availableCount;
    }

    #region Popup/Comparison
    /// <summary>
    /// Fills the item popups for the hovered item, or hides both for null. When the selected crew
    /// member has a different item of the same type equipped, popup 1 shows that equipped item
    /// against the hovered one and popup 2 shows the reverse. Otherwise popup 1 shows the hovered
    /// item alone, and displayedItem2 is cleared.
    /// </summary>
    private void SetDisplayedItem(InventoryItem item) {
        displayedItem1 = item;
        displayedItem2 = null;

        if(item == null) {
            itemPopup1.Hide();
            itemPopup2.Hide();
            return;
        }

        displayedItem2 = GetCharacterItemOfType(item.type);

        if(displayedItem2 == null || displayedItem2 == displayedItem1) {
            itemPopup1.gameObject.SetActive(true);
            itemPopup1.SetItem(item, null);
            displayedItem2 = null;
        } else {
            itemPopup1.SetItem(displayedItem2, displayedItem1);
            itemPopup2.SetItem(displayedItem1, displayedItem2);
            itemPopup1.gameObject.SetActive(true);
            itemPopup2.gameObject.SetActive(true);
        }
    }
    #endregion
    #endregion

    #region UI Item & Paperdoll
    /// <summary>
    /// While the caution box blocker is active, hovering never opens popups, and any open ones are
    /// hidden.
    /// </summary>
    private void OnMouseHoverOverItem(UIItem item, bool hover) {
        if(!CautionBox.instance.blockerActive) {
            SetDisplayedItem(hover ? item.item : null);
        } else {
            SetDisplayedItem(null);
        }
    }

    /// <summary>
    /// Acts on release only and always returns true. Sold rows cannot be selected. Clicking the
    /// selected row deselects it; clicking another row moves the selection and highlights that row.
    /// </summary>
    private bool OnClickItem(UIItem item, bool pressed) {
        if(pressed) {
            return true;
        }

        if(((UIMarketItem)item).Sold) {
            return true;
        }

        if(currentlySelectedItem != null) {
            currentlySelectedItem.toggled = false;
            ToggleBuySellButtons();
        }

        if(currentlySelectedItem == item) {
            currentlySelectedItem = null;
            ToggleBuySellButtons();
            return true;
        }       

        currentlySelectedItem = (UIMarketItem) item;
        currentlySelectedItem.toggled = true;
        ToggleBuySellButtons();

        return true;
    }

    private void OnMouseHoverOverCharacter(UICharacterGridListItem item, bool hover) {
    }

    /// <summary>
    /// The same release-only toggle as OnClickItem, for crew rows; the selected character feeds
    /// GetCharacterItemOfType.
    /// </summary>
    private void OnClickCharacter(UICharacterGridListItem item, bool pressed) {
        if(pressed) {
            return;
        }

        if(currentlySelectedCharacter != null) {
            currentlySelectedCharacter.Toggle(false);
        }

        if(currentlySelectedCharacter == item) {
            currentlySelectedCharacter = null;
            return;
        }

        currentlySelectedCharacter = item;
        currentlySelectedCharacter.Toggle(true);
    }

    /// <summary>
    /// Returns the selected crew member's equipped item of the given type, treating each slot's
    /// empty sentinel as no item. Misc and any other type return null, so misc items are never
    /// compared.
    /// </summary>
    private InventoryItem GetCharacterItemOfType(InventoryItem.Type type) {
        if(currentlySelectedCharacter == null) {
            return null;
        }

        switch(type) {
            case InventoryItem.Type.weapon:
                return currentlySelectedCharacter.crewMember.weapon != InventoryWeaponItem.empty ? currentlySelectedCharacter.crewMember.weapon : null;
            case InventoryItem.Type.armour:
                return currentlySelectedCharacter.crewMember.armor != InventoryArmorItem.empty ? currentlySelectedCharacter.crewMember.armor : null;
            case InventoryItem.Type.helmet:
                return currentlySelectedCharacter.crewMember.helmet != InventoryHelmetItem.empty ? currentlySelectedCharacter.crewMember.helmet : null;
            case InventoryItem.Type.tool:
                return currentlySelectedCharacter.crewMember.tool != InventoryToolItem.empty ? currentlySelectedCharacter.crewMember.tool : null;
        }

        return null;
    }
    #endregion

    #region Input
    /// <summary>
    /// Inspector callbacks for the category buttons. Clicking the category already shown does
    /// nothing, because SelectCategory is not forced here.
    /// </summary>
    public void SelectWeaponCategory(UIButton button) {
        SelectCategory(InventoryItem.Type.weapon, button);
    }

    public void SelectArmorCategory(UIButton button) {
        SelectCategory(InventoryItem.Type.armour, button);
    }

    public void SelectHelmetCategory(UIButton button) {
        SelectCategory(InventoryItem.Type.helmet, button);
    }

    public void SelectToolCategory(UIButton button) {
        SelectCategory(InventoryItem.Type.tool, button);
    }

    public void SelectMiscCategory(UIButton button) {
        SelectCategory(InventoryItem.Type.misc, button);
    }


    /// <summary>
    /// Does nothing when the buy tab is already active; otherwise switches tabs and forces a
    /// redisplay of the current category.
    /// </summary>
    public void SelectBuyTab() {
        if(buyItems) {
            return;
        }

		buyItems = true;
        buyTab.isSelected = true;
        sellTab.isSelected = false;

        SelectCategory(selectedCategory, GetCategoryButton(selectedCategory), true);

        ToggleBuySellButtons();
    }

    public void SelectSellTab() {
        if(!buyItems) {
            return;
        }

        buyItems = false;
        buyTab.isSelected = false;
        sellTab.isSelected = true;

        SelectCategory(selectedCategory, GetCategoryButton(selectedCategory), true);

        ToggleBuySellButtons();
    }

    /// <summary>
    /// Unlike the buy and sell tabs, the market tabs always force a redisplay, even when already
    /// selected, and they make the buy and sell tabs visible.
    /// </summary>
    public void SelectMarketTab() {
        buyTab.gameObject.SetActive(true);
        sellTab.gameObject.SetActive(true);
        marketTab.isSelected = true;
        blackMarketTab.isSelected = false;
        blackMarket = false;
        SelectCategory(selectedCategory, GetCategoryButton(selectedCategory), true);

        ToggleBuySellButtons();
    }

    public void SelectBlackMarketTab() {
        buyTab.gameObject.SetActive(true);
        sellTab.gameObject.SetActive(true);
        marketTab.isSelected = false;
        blackMarketTab.isSelected = true;
        blackMarket = true;
        SelectCategory(selectedCategory, GetCategoryButton(selectedCategory), true);

        ToggleBuySellButtons();
    }

    private void ToggleBuySellButtons() {
        bool buy = buyItems;
        // currentlySelectedItem is tested through Unity's object-to-bool conversion, which is
        // false when the object is null or destroyed. With 500 credits and a selected row priced
        // 600, cantAfford is true and buyButton is disabled. On the sell tab cantAfford is always
        // false.
        bool cantAfford = buy && currentlySelectedItem && GameManager.instance.ship.credits < currentlySelectedItem.price;
        bool selected = currentlySelectedItem != null;

        buyButton.gameObject.SetActive(buy);
        sellButton.gameObject.SetActive(!buy);
        sellAllButton.gameObject.SetActive(!buy);

        buyButton.isEnabled = !cantAfford && selected;
        sellButton.isEnabled = selected;
        // Sell All depends only on visible active rows, not on the selection.
        sellAllButton.isEnabled = GetAvailableItems() != 0;
    }

    /// <summary>
    /// Maps a category to its button; numTypes or any other value gives null, which SelectCategory
    /// accepts.
    /// </summary>
    private UIButton GetCategoryButton(InventoryItem.Type category) {
        switch(category) {
            case InventoryItem.Type.weapon:
                return categoryWeapon;
            case InventoryItem.Type.armour:
                return categoryArmor;
            case InventoryItem.Type.helmet:
                return categoryHelmet;
            case InventoryItem.Type.tool:
                return categoryTool;
            case InventoryItem.Type.misc:
                return categoryMisc;
        }

        return null;
    }

    /// <summary>
    /// Starts buying the selected row after two local checks: enough credits and room in ship
    /// storage. The purchase itself is applied later, and credits are removed only in
    /// BuyItemAndUpdateScreen.
    /// </summary>
    public void OnBuyItem() {
        UIMarketItem item = currentlySelectedItem;

        if(item == null) {
            return;
        }

        if(item.price > GameManager.instance.ship.credits) {
            return;
        }

        if(InventoryManager.instance.IsShipStorageFull && !InventoryManager.instance.CanShipStorageFitItem(item.item)) {
            MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, Language.GetTranslationByOriginal("Crew storage is full!"));
            return;
        }

        InventoryItem purchasedItem = item.item;
        if(blackMarket) {
            AudioHandler.instance.PlayUISound(MetagameSound.buyItem1);
        } else {
            AudioHandler.instance.PlayUISound(MetagameSound.buyItem2);
        }

        // A client sends the item, the host sends the item's market index together with its local
        // player, and offline play calls BuyItem directly with the index.
        if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            ClientSend.GameState.BuyMarketItem(purchasedItem, blackMarket);
        } else if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
            HostSend.GameState.BuyMarketItem(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, purchasedItem.marketIndex, blackMarket);
        } else {
            BuyItem(purchasedItem.marketIndex, blackMarket);
        }

        ToggleBuySellButtons();
    }

    /// <summary>
    /// Applies a purchase by market index to the inspected market on this machine. A missing
    /// target, market or item makes it return silently. The screen is updated first, then the
    /// market records the sale in the stock list chosen by blackMarket. With boughtByLocalPlayer
    /// false, the screen is updated without charging credits.
    /// </summary>
    public static void BuyItem(byte marketIndex, bool blackMarket, bool boughtByLocalPlayer = true) {
        MapTarget target = MapManager.instance.inspectedMarket;

        if(target == null) {
            return;
        }

        MapTargetMarket market = target.GetMarket();

        if(market == null) {
            return;
        }

        InventoryItem item = market.GetItem(marketIndex);

        if(item == null) {
            return;
        }

        // Without a screen instance, only the market is updated.
        if(instance != null) {
            instance.BuyItemAndUpdateScreen(item, blackMarket, boughtByLocalPlayer);
        }


        market.BuyItem(item, blackMarket ? MapTargetMarket.Type.blackMarket : MapTargetMarket.Type.market);
    }

    /// <summary>
    /// Updates rows and credits for a purchase. Items without a row are ignored entirely, credits
    /// included. A fake item has its fakeness applied before anything else.
    /// </summary>
    private void BuyItemAndUpdateScreen(InventoryItem invItem, bool blackMarket, bool boughtByLocalPlayer = true) {
        UIMarketItem item = createdItems.ContainsKey(invItem) ? createdItems[invItem] : null;

        if(item == null) {
            return;
        }

        if(item.item.fake) {
            item.item.ApplyFakeness();
        }

        // The local buyer pays the row's current price. A black-market row stays on screen as
        // purchased, and its item becomes identified. A regular row is replaced by a sell row once
        // the item has joined the inventory.
        if(boughtByLocalPlayer) {
            GameManager.instance.ship.RemoveCredits(item.price);
            if(blackMarket) {
                item.OnPurchase(); // Stop other npcs from buying it
                // From here on, RemoveItemFromLists can find the row in its black-market list only
                // through Sold, since unidentified is now false.
                item.item.unidentified = false;

                currentlySelectedItem.toggled = false;
                currentlySelectedItem = null;
            } else {
                InventoryManager.instance.AddToInventory(invItem);
                Market.BuyItem(invItem, MapTargetMarket.Type.market);

                // This must come before CreateMarketItem: while the for-sale row is still mapped
                // in createdItems, CreateMarketItem would only revive that row instead of building
                // a sell row.
                RemoveItemFromLists(item);
                NGUITools.Destroy(item.gameObject);
                CreateMarketItem(invItem, false);
            }
        } else {
            // Another player made the purchase: the local selection is dropped if it was this row,
            // and the row goes through the usual deferred removal.
            if(item == currentlySelectedItem) {
                currentlySelectedItem = null;
            }

            if(item.gameObject.activeInHierarchy) {
                RemoveItemFromLists(item);
                if(!itemsToBeDestroyed.Contains(item)) {
                    itemsToBeDestroyed.Add(item);
                }
            } else {
                item.tobeDestroyed = true;
            }
        }

        grid.Reposition();
        ToggleBuySellButtons();
    }

    /// <summary>
    /// Public, so other code can lay out the item grid again.
    /// </summary>
    public void RepositionGrid() {
        grid.Reposition();
    }

    /// <summary>
    /// Sells the selected row. When the row is a replica and the replica warning is enabled, it
    /// first asks through the caution box, which calls OnActuallySellItem with the player's
    /// don't-show-again choice.
    /// </summary>
    public void OnSellItem() {
        UIMarketItem item = currentlySelectedItem;

        if(item == null) {
            return;
        }

        if(item.item.replicated && !SettingsManager.instance.sellReplicasWarningDisabled) {
            CautionBox.instance.Display(
                Language.GetTranslationByOriginal("SELLING REPLICAS"),
                Language.GetTranslationByOriginal("It looks like you're selling a replicated item. Each sold replication earns you less and less money."),
                OnActuallySellItem,
                null,
                Language.GetTranslationByOriginal("SELL ANYWAY"),
                Language.GetTranslationByOriginal("CANCEL"),
                true);
        } else {
            // Passing true keeps an already disabled replica warning disabled; for non-replicas
            // the value is not stored.
            OnActuallySellItem(true);
        }
    }

    /// <summary>
    /// dontShowAgain comes from the caution box. It is stored only when a replicated item is sold.
    /// </summary>
    public void OnActuallySellItem(bool dontShowAgain) {
        UIMarketItem item = currentlySelectedItem;

        if(item == null) {
            return;
        }

        int price = item.price;

        // The price is taken with the current multiplier before the counter goes up, so a replica
        // pays the price shown on its row.
        if(item.item.replicated) {
            // With ActualPrice 80 and two replicas already sold, the payout is (int)(0.5 × 80 ×
            // 0.5) = 20, and the counter moves to 3, so the next replica shows 10.
            price = (int) (0.5f * item.item.ActualPrice() * replicantMultiplier);
            market.NumReplicatedItemsSold++;
        }
		
		AudioHandler.instance.PlayUISound(MetagameSound.sellItem2);
        // Credits and inventory change before the row is removed; RemoveItemFromLists then clears
        // the selection.
        GameManager.instance.ship.AddCredits(price);
        InventoryManager.instance.RemoveFromInventory(item.item);

        RemoveItemFromLists(item);
        NGUITools.Destroy(item.gameObject);

        grid.Reposition();
        ToggleBuySellButtons();

        if(item.item.replicated) {
            SettingsManager.instance.sellReplicasWarningDisabled = dontShowAgain;
        }

        // The multiplier has just dropped, so the remaining visible replica rows get their new
        // prices.
        UIMarketItem[] items = currentlyVisibleItems.ToArray();
        foreach(var currentItem in items) {
            if(!currentItem.gameObject.activeInHierarchy) {
                continue;
            }
            if(currentItem.item.replicated) {
				currentItem.price = (int) (0.5f * currentItem.item.ActualPrice() * replicantMultiplier);
            }
        }
    }

    /// <summary>
    /// Asks for confirmation unless the sell-all warning was turned off; OnActuallySellAllItems
    /// stores the player's choice afterwards.
    /// </summary>
    public void OnSellAllItems() {
        if(!SettingsManager.instance.sellAllWarningDisabled) {
            CautionBox.instance.Display(
                Language.GetTranslationByOriginal("SELL ALL ITEMS"),
                Language.GetTranslationByOriginal("Are you sure you want to sell all the items? You will not be able to buy them back."),
                OnActuallySellAllItems,
                null,
                Language.GetTranslationByOriginal("SELL ALL"),
                Language.GetTranslationByOriginal("CANCEL"),
                true);
        } else {
            OnActuallySellAllItems(true);
        }
    }

    private void OnActuallySellAllItems(bool dontShowAgain) {
        // A snapshot is used because each sale removes the item from currentlyVisibleItems. Every
        // sale passes the stored replica warning setting, so it stays as it was.
        UIMarketItem[] items = currentlyVisibleItems.ToArray();

        foreach(var item in items) {
            if(!item.gameObject.activeInHierarchy) {
                continue;
            }

            // Each row is sold by making it the selection and running the single-sale path, so
            // replicas in the same batch pay less one after another.
            currentlySelectedItem = item;
            OnActuallySellItem(SettingsManager.instance.sellReplicasWarningDisabled);
        }

        SettingsManager.instance.sellAllWarningDisabled = dontShowAgain;
    }

    /// <summary>
    /// Detaches a row from marketItems or inventoryItems, the visible list, its category list,
    /// createdItems and the selection, without destroying its GameObject. Callers either destroy
    /// the row or queue it for Update.
    /// </summary>
    public void RemoveItemFromLists(UIMarketItem item) {
        if(item.forSale) {
            marketItems.Remove(item);
        } else {
            inventoryItems.Remove(item);
        }

        if(currentlyVisibleItems.Contains(item)) {
            currentlyVisibleItems.Remove(item);
        }

        // The mapping is removed only when it points at this row, so a newer row made for the same
        // item is left in place.
        if(createdItems.ContainsKey(item.item) && createdItems[item.item] == item) {
            createdItems.Remove(item.item);
        }

        if(currentlySelectedItem == item) {
            currentlySelectedItem = null;
        }

        // For-sale rows are looked up in the black-market list when the item is unidentified or
        // the row is sold, and in the regular list otherwise. List.Remove on a list that lacks the
        // row does nothing.
        if(item.forSale) {
            switch(item.item.type) {
                case InventoryItem.Type.weapon:
                    if(item.item.unidentified || item.Sold) {
                        blackMarketWeapons.Remove(item);
                    } else {
                        marketWeapons.Remove(item);
                    }
                    break;
                case InventoryItem.Type.armour:
                    if(item.item.unidentified || item.Sold) {
                        blackMarketArmors.Remove(item);
                    } else {
                        marketArmors.Remove(item);
                    }
                    break;
                case InventoryItem.Type.helmet:
                    if(item.item.unidentified ||item.Sold) {
                        blackMarketHelmets.Remove(item);
                    } else {
                        marketHelmets.Remove(item);
                    }
                    break;
                case InventoryItem.Type.tool:
                    if(item.item.unidentified || item.Sold) {
                        blackMarketTools.Remove(item);
                    } else {
                        marketTools.Remove(item);
                    }
                    break;
                case InventoryItem.Type.misc:
                    if(item.item.unidentified || item.Sold) {
                        blackMarketMisc.Remove(item);
                    } else {
                        marketMisc.Remove(item);
                    }
                    break;
            }
        } else {
            switch(item.item.type) {
                case InventoryItem.Type.weapon:
                    inventoryWeapons.Remove(item);
                    break;
                case InventoryItem.Type.armour:
                    inventoryArmors.Remove(item);
                    break;
                case InventoryItem.Type.helmet:
                    inventoryHelmets.Remove(item);
                    break;
                case InventoryItem.Type.tool:
                    inventoryTools.Remove(item);
                    break;
                case InventoryItem.Type.misc:
                    inventoryMisc.Remove(item);
                    break;
            }
        }
    }
    #endregion

    #region Local Player
    /// <summary>
    /// Reacts to the map's market change. The parameter shadows the market field, which this
    /// handler leaves unchanged. With no market station, a visible screen hands over to the quest
    /// screen. Otherwise the black-market tab is enabled only if that station offers a black
    /// market.
    /// </summary>
    private void OnSelectMarketStation(MarketStationTarget market) {
        if(market == null) {
            if(isVisible) {
                MainScreenHandler.instance.DisplayQuestScreen(MainScreenHandler.instance.galaxyMapButton);
            }
        } else {
            blackMarketTab.isActive = market.BlackMarketAvailable();
        }
    }
    #endregion

/// <summary>
/// Last screen registered in Awake; the static BuyItem skips the screen update when this is null.
/// </summary>
public static MarketScreen instance{
        get{ return myInstance;}
    }

/// <summary>
/// Read-only view of the market the screen currently shows.
/// </summary>
public MapTargetMarket Market{
get { return market; }
}

    #region Fields

    /// <summary>
    /// Default and highlight colours that SelectCategory swaps between the category buttons.
    /// </summary>
    public Color selectedCategoryColor;
    public Color defaultCategoryColor;

    /// <summary>
    /// marketItemPrefab builds for-sale rows, marketSellItemPrefab builds sell rows, and
    /// characterItemPrefab builds crew rows; Start instantiates popupPrefab twice.
    /// </summary>
    public GameObject marketItemPrefab;
    public GameObject marketSellItemPrefab;
    public GameObject characterItemPrefab;
    public GameObject popupPrefab;

    public UIButton categoryWeapon;
    public UIButton categoryArmor;
    public UIButton categoryHelmet;
    public UIButton categoryTool;
    public UIButton categoryMisc;

    public UIGrid grid;
    public UIScrollView scrollView;

    public UIGrid crewGrid;
    public UIScrollView crewScrollView;

/// <summary>
/// The selection state of these tabs is set by the tab methods together with buyItems and
/// blackMarket.
/// </summary>
public UIToolTipButton buyTab;
public UIToolTipButton sellTab;
public UIToolTipButton marketTab;
public UIToolTipButton blackMarketTab;

    public UILabel buyButtonLabel;
    public UILabel creditsLabel;
    public UILabel timeLabel;

    /// <summary>
    /// itemPopup1 sits right of centre and shows the hovered or equipped item; itemPopup2 sits left
    /// and is used only for comparisons.
    /// </summary>
    private UIItemInfoWindow itemPopup1;
    private UIItemInfoWindow itemPopup2;
    /// <summary>
    /// The items last given to the popups; displayedItem2 is null unless a comparison is shown.
    /// </summary>
    private InventoryItem displayedItem1;
    private InventoryItem displayedItem2;

    private UIButton selectedCategoryButton;
    /// <summary>
    /// The row chosen for buying or selling. It is cleared on a category change, a rebuild, removal
    /// of that row, and a black-market purchase.
    /// </summary>
    private UIMarketItem currentlySelectedItem;

    #region Market
    /// <summary>
    /// numTypes lies outside the five categories, so the first SelectCategory call always runs.
    /// </summary>
    private InventoryItem.Type selectedCategory = InventoryItem.Type.numTypes;
    /// <summary>
    /// True for the buy tab, false for the sell tab.
    /// </summary>
    private bool buyItems;
    /// <summary>
    /// Selects the black-market lists on the buy tab; it is ignored on the sell tab.
    /// </summary>
    private bool blackMarket;
    /// <summary>
    /// Set by Display and ForceRefreshStock, or taken lazily from the inspected market in Update
    /// and InstantiateMarketItems.
    /// </summary>
    private MapTargetMarket market;
    #endregion

    #region Crew
    private UICharacterGridListItem currentlySelectedCharacter;
    #endregion

    /// <summary>
    /// marketItems holds every for-sale row of both markets, inventoryItems holds every sell row,
    /// and currentlyVisibleItems holds the shown rows of the current view. Each row sits in exactly
    /// one of the first two, according to its forSale flag.
    /// </summary>
    private List<UIMarketItem> marketItems;
    private List<UIMarketItem> inventoryItems;
    private List<UIMarketItem> currentlyVisibleItems;

    /// <summary>
    /// Per-category lists for regular stock, black-market stock and inventory sell rows.
    /// SelectCategory picks one, and RemoveItemFromLists keeps them in step with marketItems and
    /// inventoryItems.
    /// </summary>
    private List<UIMarketItem> marketWeapons;
    private List<UIMarketItem> marketArmors;
    private List<UIMarketItem> marketHelmets;
    private List<UIMarketItem> marketTools;
    private List<UIMarketItem> marketMisc;

    private List<UIMarketItem> blackMarketWeapons;
    private List<UIMarketItem> blackMarketArmors;
    private List<UIMarketItem> blackMarketHelmets;
    private List<UIMarketItem> blackMarketTools;
    private List<UIMarketItem> blackMarketMisc;

    private List<UIMarketItem> inventoryWeapons;
    private List<UIMarketItem> inventoryArmors;
    private List<UIMarketItem> inventoryHelmets;
    private List<UIMarketItem> inventoryTools;
    private List<UIMarketItem> inventoryMisc;

    /// <summary>
    /// One row per item. It prevents duplicates and lets inventory and purchase events find an
    /// item's row.
    /// </summary>
    private Dictionary<InventoryItem, UIMarketItem> createdItems;

    /// <summary>
    /// Maps each crew member to its paperdoll row; AddCrewMemberToGrid fills it.
    /// </summary>
    private Dictionary<CrewMember, UICharacterGridListItem> crewMembers;

    /// <summary>
    /// Deferred removals that Update drains. waitAFrameBeforeDestroyingStuff holds the item queue
    /// back one frame after DisplayItems queues flagged rows.
    /// </summary>
    private List<CrewMember> membersToBeDestroyed;
    private List<UIMarketItem> itemsToBeDestroyed;
    private bool waitAFrameBeforeDestroyingStuff;

/// <summary>
/// Set by Display after its one-time reveal; this class never resets it.
/// </summary>
public bool oldBMItemsRevealed;

    #endregion
}
