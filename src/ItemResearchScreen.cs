using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

/// <summary>
/// This screen collects all unidentified items and researchs them
/// until either they become identified and added to the inventory
/// </summary>
public class ItemResearchScreen : MetaGameScreen
{
    public enum CurrentTabs
    {
        Identify,
        Research,
        Archive
    }

    private static ItemResearchScreen myInstance;
    public static ItemResearchScreen instance
    {
        get
        {
            return myInstance;
        }
    }

    /// <summary>
    /// Top right corner button
    /// </summary>
    public UIToolTipButton unidentifiedTab;

    /// <summary>
    /// Top left corner button
    /// </summary>
    public UIToolTipButton artifactTab;

    /// <summary>
    /// Button to the right of the artifactTab
    /// </summary>
    public UIToolTipButton archivesTab;

    /// <summary>
    /// Label for the research point count
    /// </summary>
    public UILabel researchPointLabel;

    /// <summary>
    /// The container that stores all undetected items
    /// </summary>
    public UIInventoryItemContainerGrid itemGrid;

    /// <summary>
    /// The scroll view for the identify item inventory
    /// </summary>
    public UIScrollView itemScrollView;

    /// <summary>
    /// The grid object that will store all researchable items
    /// </summary>
    public UIGrid researchGrid;

    /// <summary>
    /// The scroll view for the research grid
    /// </summary>
    public UIScrollView researchScrollView;

    /// <summary>
    /// The archive view
    /// </summary>
    public GameObject archivesInventory;
    public UIInventoryItemContainerGrid archivesGrid;

    /// <summary>
    /// Root Ui of the scene
    /// </summary>
    public UIRoot root;

    /// <summary>
    /// The prefab that stores our unidentified items
    /// </summary>
    public GameObject itemButtonPrefab;

    /// <summary>
    /// The prefab that stores our researchable items
    /// </summary>
    public GameObject researchButtonPrefab;

    /// <summary>
    /// The popup prefab
    /// </summary>
    public GameObject itemPopupPrefab;

    /// <summary>
    /// The text color for the whole screen
    /// </summary>
    public Color textColour;
    public Color valueColour;

    private List<UIInventoryItem> unidentifiedItems = new List<UIInventoryItem>();
    private List<UIInventoryItem> artifactItems = new List<UIInventoryItem>();
    private List<UIInventoryItem> allItems = new List<UIInventoryItem>();
    private List<UIResearchItem> researchItems = new List<UIResearchItem>();
    private List<UIResearchItem> researchCommonItems = new List<UIResearchItem>();
    private List<UIResearchItem> researchArtifacts = new List<UIResearchItem>();

    /// <summary>
    /// Dictionary used to sort the items below
    /// </summary>
    private Dictionary<InventoryItem, UIInventoryItem> itemList = new Dictionary<InventoryItem, UIInventoryItem>();

    /// <summary>
    /// The dictionary that stores all our research items,
    /// KVP with the item being identified as the key and the 
    /// researchable item as the object
    /// </summary>
    private Dictionary<InventoryItem, UIResearchItem> researchList = new Dictionary<InventoryItem, UIResearchItem>();
    
    /// <summary>
    /// The item info label popup
    /// </summary>
    private UIItemInfoWindow itemPopup;

    /// <summary>
    /// The currently selected item
    /// </summary>
    private UIInventoryItem selectedItem;
    private bool viewingUnidentifiedItems = true;
    private CurrentTabs CurrentTab;
    public GameObject disintegrationEffectPrefab;
    public UIButton disintegrationButton;

    private List<InventoryItem> itemsToBeDestroyed = new List<InventoryItem>();

    public UIButton resumeResearchAllButton;
    public UIButton pauseResearchAllButton;
    public UIButton identifyAllButton;

    public UILabel ResearchWindowLabel;

    public int CurrentTabIndex;

    public CurrentTabs DisplayedTab
    {
        get 
        {
            return CurrentTab;
        }
    }
    private void Awake()
    {
        myInstance = this;

    }
    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        screen = Screen.itemResearch;
        // Create popup
        GameObject go = NGUITools.AddChild(root.gameObject, itemPopupPrefab);

        itemPopup = go.GetComponent<UIItemInfoWindow>();
        go.transform.position = new Vector3(0,0,-5f);
        go.SetActive(false);

        // Subscriptions made here are undone in OnDestroy. Hide runs last so the screen starts
        // hidden but has already registered for events.
        Singleton<InventoryManager>.instance.OnAddUnidentifiedItem += AddNewUnidentifiedItem;
        Singleton<InventoryManager>.instance.OnRemoveItem += OnItemRemovedFromInventory;
        Singleton<ResearchManager>.instance.OnResearchPointChange += OnResearchPointsChange;
        Singleton<ResearchManager>.instance.OnItemResearchProgress += OnItemResearchProgress;
        Singleton<ResearchManager>.instance.OnItemResearchCompleted += OnItemResearchCompleted;

        bool unidItems = unidentifiedItems.Count != 0;

        identifyAllButton.isEnabled = unidItems;

        unidentifiedTab.isSelected = true;

        Hide();
    }

    void OnDestroy()
    {
        // When the game manager is gone, the singletons are not touched during teardown.
        if (GameManager.instance == null)
        {
            return;
        }
        Singleton<InventoryManager>.instance.OnAddUnidentifiedItem -= AddNewUnidentifiedItem;
        Singleton<InventoryManager>.instance.OnRemoveItem -= OnItemRemovedFromInventory;
        Singleton<ResearchManager>.instance.OnResearchPointChange -= OnResearchPointsChange;
        Singleton<ResearchManager>.instance.OnItemResearchProgress -= OnItemResearchProgress;
        Singleton<ResearchManager>.instance.OnItemResearchCompleted -= OnItemResearchCompleted;
    }

    private bool repositionGrid;

    /// <summary>
    /// There was a bug when dragging cargo items to the research grid,
    /// then they wouldnt display properly. I found it easier to set a flag and 
    /// reposition it after the update loop.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Removals that arrive while the screen object is inactive are queued in
        // OnItemRemovedFromInventory and applied on the next Update. The list is cleared only
        // after the loop, because DestroyItem does not touch this list.
        if (itemsToBeDestroyed.Count != 0)
        {
            foreach (var item in itemsToBeDestroyed)
            {
                DestroyItem(item);
            }
            itemsToBeDestroyed.Clear();
        }
        // The flag is never reset here, so once RemoveCompletedItem sets it the grid is
        // repositioned every frame after that.
        if (repositionGrid)
        {
            researchGrid.Reposition();
        }
        // A right mouse release cancels disintegration mode, but only while the item grid is
        // visible.
        if (Input.GetMouseButtonUp(1) && itemGrid.gameObject.activeInHierarchy && itemGrid.isDisintegrating)
        {
            OnClickDisintegrateButton();
        }
    }

    /// <summary>
    /// Shows the screen
    /// </summary>
    public override void Display()
    {
        base.Display();
        if (CurrentTab == CurrentTabs.Archive)
        {
            NGUITools.SetActive(archivesInventory.gameObject, true);
            HideItems();
        }
        else
        {
            ShowItems();
            NGUITools.SetActive(archivesInventory.gameObject, false);
        }
        
        // Handlers are reassigned with = on every Display, so they are not stacked. The grid's own
        // click handler is then chained after this screen's handler.
        itemGrid.OnHoverItem = OnMouseHoverOverItem;
        itemGrid.OnClickItem = OnClickItem;
        itemGrid.OnClickItem += itemGrid.OnItemClick;

        archivesGrid.OnHoverItem = OnMouseHoverOverItem;
        
        itemGrid.CondenseItems();
        researchGrid.Reposition();
        researchScrollView.ResetPosition();

        if (GameManager.instance.currentlyInTutorialGalaxy)
        {
            TutorialManager.instance.AddTutorialMessage(TutorialMessage.itemResearch);
        }

        UpdatePauseResumeAllButtons();
        // Passing 0 as the old value only refreshes the label, because the handler uses the new
        // value alone.
        OnResearchPointsChange(0, Singleton<ResearchManager>.instance.researchPoints);
    }

    bool CurrentTabHasActiveItems
    {
        get
        {
            // The archive tab never shows the pause or resume buttons. The other tabs show them
            // only while some research there is unfinished.
            if ((CurrentTab == CurrentTabs.Identify && !HasActiveItems() )||
                (CurrentTab == CurrentTabs.Research && !HasActiveArtifacts())||
                CurrentTab == CurrentTabs.Archive)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// This decides which single button is shown, resume or pause. It is true only when strictly
    /// more than half of the current tab's research entries are paused.
    /// </summary>
    bool CurrentTabHasMostActiveItemsPaused
    {
        get
        {
            int numPaused = 0;
            int numTotal = 0;
            if (CurrentTab == CurrentTabs.Identify)
            {
                numTotal = researchCommonItems.Count;
                foreach (UIResearchItem researchItem in researchCommonItems)
                {
                    if (researchItem.item.research != null)
                    {
                        // A speed of zero counts as paused. Items with no research record count
                        // toward the total but never as paused.
                        if (researchItem.item.research.speed == 0)
                        {
                            numPaused++;
                        }
                    }
                }
            }
            else
            if (CurrentTab == CurrentTabs.Research)
            {
                numTotal = researchArtifacts.Count;
                foreach (UIResearchItem researchItem in researchArtifacts)
                {
                    if (researchItem.item.research != null)
                    {
                        if (researchItem.item.research.speed == 0)
                        {
                            numPaused++;
                        }
                    }
                }
            }
            // Integer truncation sets the threshold. With 5 items, (int)(5 * 0.5f) is 2, so 3
            // paused items count as most. With 1 item the threshold is 0, so one paused item is
            // enough. With no items it is never true.
            if (numPaused > (int)(numTotal * 0.5f))
            {
                return true;
            }
            return false;
        }
    }

    public void UpdatePauseResumeAllButtons()
    {
        if (!CurrentTabHasActiveItems)
        {
            resumeResearchAllButton.gameObject.SetActive(false);
            pauseResearchAllButton.gameObject.SetActive(false);
        }
        else
        {
            if (CurrentTabHasMostActiveItemsPaused)
            {
                pauseResearchAllButton.gameObject.SetActive(false);
                resumeResearchAllButton.gameObject.SetActive(true);
                resumeResearchAllButton.isEnabled = true;
            }
            else
            {
                pauseResearchAllButton.gameObject.SetActive(true);
                resumeResearchAllButton.gameObject.SetActive(false);
                pauseResearchAllButton.isEnabled = true;
            }
        }
    }

    /// <summary>
    /// Hides the UI and screen, do any additional clean up in here
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        
        itemPopup.gameObject.SetActive(false);
        // Leaving the screen also leaves disintegration mode, because the handler toggles it off.
        if (itemGrid.isDisintegrating)
        {
            OnClickDisintegrateButton();
        }
    }

    public void HideItems()
    {
        foreach (UIResearchItem researchItem in researchItems)
        {
            if (researchItem.gameObject.activeSelf)
            {
                researchItem.gameObject.SetActive(false);
            }
        }
        UpdatePauseResumeAllButtons();
    }

    private void ShowItems()
    {
        // All research buttons are hidden first, and then only the current tab's list is shown and
        // refreshed.
        foreach (UIResearchItem researchItem in researchItems)
        {
            if (researchItem.gameObject.activeSelf)
            {
                researchItem.gameObject.SetActive(false);
            }
        }
        if (CurrentTab == CurrentTabs.Identify)
        {
            foreach (UIResearchItem researchItem in researchCommonItems)
            {
                if (!researchItem.gameObject.activeSelf)
                {
                    researchItem.gameObject.SetActive(true);
                }
                researchItem.RefreshItemUI();
            }
        }
        else
            if (CurrentTab == CurrentTabs.Research)
        {
            foreach (UIResearchItem researchItem in researchArtifacts)
            {
                if (!researchItem.gameObject.activeSelf)
                {
                    researchItem.gameObject.SetActive(true);
                }
                researchItem.RefreshItemUI();
            }
        }
        researchGrid.Reposition();
        researchScrollView.ResetPosition();

        UpdatePauseResumeAllButtons();

    }

    /// <summary>
    /// Create the item to display in our grid
    /// </summary>
    /// <param name="item"></param>
    private void AddNewUnidentifiedItem(InventoryItem item)
    {
        // An item that already has a research entry is ignored, so the same item never gets two
        // research buttons.
        if (researchList.ContainsKey(item))
        {
            return;
        }
        // Only items already under research or already identified get a button here. Unidentified
        // items with no research record wait until the player clicks them or uses identify all.
        if (item.research != null || item.unidentified == false)
        {
            AddNewResearchedItem(item);
        }
    }

    /// <summary>
    /// Add our newly researchable item to the researchGrid object
    /// that parents a scrollview.
    /// Items get re-arranged using the grid object.
    /// </summary>
    private void AddNewResearchedItem(InventoryItem item, bool displayTab = false)
    {
        // Create the object
        GameObject go = NGUITools.AddChild(researchGrid.gameObject, researchButtonPrefab);
        UIResearchItem researchItem = go.GetComponent<UIResearchItem>();
        // An existing research record keeps its progress. A new unidentified item starts at 0 and
        // registers research with the manager. An identified item with no record gets neither.
        if (item.research != null)
        {
            researchItem.progress = item.research.progress;
        }
        else
        if (item.unidentified)
        {
            researchItem.progress = 0;
            Singleton<ResearchManager>.instance.AddNewResearch(item);
        }
        researchItem.item = item;
        researchItem.OnMouseHover = OnMouseHoverOverResearchedItem;
        researchItem.RefreshItemUI();
        SetInventoryItemCutRect(researchItem, this.researchScrollView);
        
        // The new button is hidden when it belongs to the other tab. For example, an artifact is
        // hidden while the identify tab is showing.
        if (researchItem.item.artifact == viewingUnidentifiedItems)
        {
            researchItem.gameObject.SetActive(false);
        }
        researchItems.Add(researchItem);
        // The guard keeps Add from throwing on a duplicate key. researchItems still receives the
        // new button even when the key already exists.
        if (!researchList.ContainsKey(item))
        {
            researchList.Add(item, researchItem);
        }

        researchGrid.Reposition();

        // Every button goes into exactly one of the two tab lists according to item.artifact.
        // ShowItems and pause or resume all act only on these lists.
        if (item.artifact)
        {
            researchArtifacts.Add(researchItem);
        }
        else
        {
            researchCommonItems.Add(researchItem);
        }
        UpdatePauseResumeAllButtons();
        researchItem.RefreshItemUI();

        // Only a player click passes true, so the view switches to the tab where the new button
        // lives.
        if (displayTab)
        {
            if (item.artifact)
            {
                SelectArtifactTab();
            }
            else
            {
                SelectUnidentifiedTab();
            }
        }
    }

    /// <summary>
    /// Called when an item is remove from the inventory, this happens when it gets identified or destroyed.
    /// </summary>
    /// <param name="item"></param>
    private void OnItemRemovedFromInventory(InventoryItem item)
    {
        // Removals are deferred while the object is inactive and flushed in Update once the screen
        // is active again.
        if (!gameObject.activeSelf)
        {
            itemsToBeDestroyed.Add(item);
            return;
        }
        DestroyItem(item);
    }

    private void DestroyItem(InventoryItem item)
    {
        if (itemList.ContainsKey(item))
        {
            UIInventoryItem uiItem = itemList[item];
            if (allItems.Contains(uiItem))
            {
                allItems.Remove(uiItem);
            }
            if (unidentifiedItems.Contains(uiItem))
            {
                unidentifiedItems.Remove(uiItem);
            }
            if (artifactItems.Contains(uiItem))
            {
                artifactItems.Remove(uiItem);
            }
            // This second Remove does nothing if the item was already removed above, because
            // List.Remove returns false on a miss.
            unidentifiedItems.Remove(uiItem);
            // Remove the item from our list
            itemList.Remove(item);
            // Destroy it from the game
            if (uiItem != null)
            {
                NGUITools.Destroy(uiItem.gameObject);
            }
            itemGrid.Reposition();
            itemScrollView.ResetPosition();
        }
        else if (researchList.ContainsKey(item))
        {
            UIResearchItem researchItem = researchList[item];
            researchItems.Remove(researchItem);
            researchList.Remove(item);
            if (researchCommonItems.Contains(researchItem))
            {
                researchCommonItems.Remove(researchItem);
            }
            if (researchArtifacts.Contains(researchItem))
            {
                researchArtifacts.Remove(researchItem);
            }

            NGUITools.Destroy(researchItem.gameObject);
            researchGrid.Reposition();
            researchScrollView.ResetPosition();
        }
        // Both buttons are enabled only while the unidentified list is non-empty.
        bool unidItems = unidentifiedItems.Count != 0;
        disintegrationButton.isEnabled = unidItems;
        identifyAllButton.isEnabled = unidItems;

        // Disintegration mode is switched off once the grid has nothing left to disintegrate.
        if (itemGrid.Container.Empty && itemGrid.isDisintegrating )
        {
            OnClickDisintegrateButton();
        }
    }

    /// <summary>
    /// Displays the item popup
    /// </summary>
    /// <param name="item"></param>
    /// <param name="hover"></param>
    private void OnMouseHoverOverItem(UIItem item, bool hover)
    {
        if (hover)
        {
            itemPopup.gameObject.SetActive(true);
            itemPopup.SetItem(item.item);
        }
        else
        {
            itemPopup.gameObject.SetActive(false);
            itemPopup.SetItem(null);
        }
    }

    /// <summary>
    /// Starts research if the item is unidentified
    /// </summary>
    /// <param name="item"></param>
    /// <param name="pressed"></param>
    private bool OnClickItem(UIItem item, bool pressed)
    {
        // Clicks are ignored for items marked for destruction, for any input other than the mouse
        // (the touch id is -1 only for the left mouse button), and during disintegration mode. A
        // press returns true without acting, so research starts on release.
        if (item.tobeDestroyed)
        {
            return false;
        }
        if (UICamera.currentTouchID != -1)
        {
            return false;
        }
        if (itemGrid.isDisintegrating)
        {
            return false;
        }
        if (pressed)
        {
            return true;
        }
        // Only unidentified items with no research record start research, which keeps one record
        // per item.
        if (item.item.unidentified && item.item.research == null)
        {
            AddNewResearchedItem(item.item, true);
            
            bool singlesActive = (viewingUnidentifiedItems && HasActiveItems()) || (!viewingUnidentifiedItems && HasActiveArtifacts());
            resumeResearchAllButton.isEnabled = singlesActive;
            pauseResearchAllButton.isEnabled = singlesActive;
        }
        return true;
    }

    /// <summary>
    /// Displays the popup screen
    /// </summary>
    /// <param name="item"></param>
    /// <param name="hover"></param>
    private void OnMouseHoverOverResearchedItem(UIItem item, bool hover)
    {
        if (hover && !item.item.unidentified)
        {
            itemPopup.gameObject.SetActive(true);
            itemPopup.SetItem(item.item);
        }
        else
        {
            itemPopup.gameObject.SetActive(false);
            itemPopup.SetItem(null);
        }
    }

    
    /// <summary>
    /// Helpmethod for setting the scrolling window mask
    /// </summary>
    /// <param name="scrollView"></param>
    /// <param name="item"></param>
    private void SetInventoryItemCutRect(UIItem item, UIScrollView scrollView, bool disable = false)
    {
        Vector3 topLeft;
        Vector3 bottomRight;

        if (disable)
        {
            // Disabling the clip uses a rectangle of twice the screen size in each direction, so
            // nothing is cut off.
            topLeft = new Vector3(-UnityEngine.Screen.width, -UnityEngine.Screen.height, 0);
            bottomRight = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 0);
        }
        else
        {
            // Corners 0 and 2 are opposite corners of the panel. Their axes are swapped below if
            // needed so the rectangle runs min to max, because the corner order may be reversed in
            // world space.
            topLeft = scrollView.GetComponent<UIPanel>().worldCorners[0];
            bottomRight = scrollView.GetComponent<UIPanel>().worldCorners[2];

            //make sure the cut rect goes from top left to bottom right
            if (topLeft.x > bottomRight.x)
            {
                float temp = topLeft.x;
                topLeft.x = bottomRight.x;
                bottomRight.x = temp;
            }
            if (topLeft.y > bottomRight.y)
            {
                float temp = topLeft.y;
                topLeft.y = bottomRight.y;
                bottomRight.y = temp;
            }
        }
        item.SetCutRect(new Vector4(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y));
    }

    /// <summary>
    /// Called when new research points are gained
    /// </summary>
    private void OnResearchPointsChange(int oldPoints, int newPoints)
    {
        // Final check on uilabel
        string researchPointsString = Language.GetTranslationByOriginal("RESEARCH POINTS");
        string changeString = Language.GetTranslationByOriginal("CHANGE");
        // Colour tags and brackets are NGUI markup. Doubled brackets print a literal bracket
        // around the coloured value. Points use "N0", so 12345 shows with a group separator,
        // depending on the culture.
        researchPointLabel.text = string.Format("[{2}]{0}: [[{3}]{1}[{2}]]", researchPointsString, newPoints.ToString("N0"), textColour.ToHex(), valueColour.ToHex());
        
        int rpCyclePoints = Singleton<ResearchManager>.instance.researchPointsPerCycle;
        if (rpCyclePoints != 0)
        {
            // The rate line appears only when the rate is not zero. The "+0;-0;+0" format always
            // shows a sign, so 3 shows as +3 and -2 as -2.
            researchPointLabel.text += string.Format("   {0}: [[{3}]{1} RP/S [{2}]]",changeString, rpCyclePoints.ToString("+0;-0;+0"), textColour.ToHex(), valueColour.ToHex());
        }
    }

    /// <summary>
    /// Message from our manager, very useful
    /// </summary>
    private void OnItemResearchProgress(InventoryItem item, float progress)
    {
        // Progress events can come for items with no button here. Those events are ignored.
        if (!researchList.ContainsKey(item))
        {
            return;
        }
        UIResearchItem researchItem = researchList[item];
        researchItem.progress = progress;
    }


    /// <summary>
    /// Called when an item is removed from ships cargo // an artifact was identified earlier.
    /// </summary>
    /// <param name="item"></param>
    public void OnAddToCargoButtonPressed(InventoryItem item)
    {
        if (!Singleton<InventoryManager>.instance.IsShipStorageFull)
        {
            AudioHandler.instance.PlayUISound(MetagameSound.transferItem);
        }
        // This reuses the completion path, so an item left in research because cargo was full
        // retries the transfer. The sound plays only if storage has room.
        OnItemResearchCompleted(item);
    }

    /// <summary>
    /// Called when an item has completed its research
    /// We want to display a small icons for cargo transfering and deleting the item entirely
    /// </summary>
    private void OnItemResearchCompleted(InventoryItem item)
    {

        // Completion for items this screen does not track is ignored, and so is a repeated call
        // after the item was removed.
        if (!researchList.ContainsKey(item))
        {
            return;
        }
        UIResearchItem researchItem = researchList[item];

        researchItem.progress = 1.0f;
        researchItem.item = item;
        item.unidentified = false;
        if (itemPopup.visible)
        {
            itemPopup.Hide();
        }
        //If the item is an artifact add it to the archive and give matter for its disintegration.
        if (item.research != null && item.research.isArtifact)
        {
            Singleton<InventoryManager>.instance.AddToArchive(item);
            MonoSingletonMultiScene<GameManager>.instance.ship.AddMatter(item.MatterReceivedFromDisintegration());
            //Also remove it from the UI.
            RemoveCompletedItem(item);
            
        }
        else if (!Singleton<InventoryManager>.instance.IsShipStorageFull)
        {
            Singleton<InventoryManager>.instance.AddToInventory(researchItem.item);
            // Open inventory grids on other screens are redrawn so the added item appears in them
            // at once.
            if (CrewScreen.instance.itemGrid.gameObject.activeInHierarchy)
            {
                CrewScreen.instance.itemGrid.Display();
            }
            if (ReplicatorScreen.instance.inventoryGrid.gameObject.activeInHierarchy)
            {
                ReplicatorScreen.instance.inventoryGrid.Display();
            }
            RemoveCompletedItem(item);
        }
        else
        {
            researchItem.RefreshItemUI();
        }
        //If the archives are currently displayed, update the display.
        if (archivesInventory.activeInHierarchy)
        {
            archivesGrid.Display(archiveContainer);
        }
        UpdatePauseResumeAllButtons();
    }

    /// <summary>
    /// Removes an item from the UI.
    /// </summary>
    public void RemoveCompletedItem(InventoryItem item)
    {
        // The indexer throws if the item is not registered, so callers must check researchList
        // first, as OnItemResearchCompleted does.
        UIResearchItem researchItem = researchList[item];
        researchItems.Remove(researchItem);
        // Only artifacts are removed from the inventory here, because the archive now holds them.
        // Common items were just moved to cargo.
        if (item.research != null && item.research.isArtifact)
        {
            researchArtifacts.Remove(researchItem);
            Singleton<InventoryManager>.instance.RemoveFromInventory(item);
        }
        else
        {
            researchCommonItems.Remove(researchItem);
        }
        UnityEngine.Object.Destroy(researchItem.gameObject);
        researchList.Remove(item);
        // The object destroyed above stays in the hierarchy until the end of the frame, so the
        // grid is repositioned later in Update.
        repositionGrid = true;
        itemGrid.Display();
    }

    /// <summary>
    /// Called when the player wishes to increase research speed
    /// </summary>
    /// <param name="researchItem"></param>
    public void IncreaseResearchSpeed(UIResearchItem researchItem, int spd)
    {
        Singleton<ResearchManager>.instance.SetResearchSpeed(researchItem.item,spd);
    }

    /// <summary>
    /// Called when the player wishes to decrease the research speed
    /// </summary>
    /// <param name="researchItem"></param>
    public void DecreaseResearchSpeed(UIResearchItem researchItem, int spd)
    {
        Singleton<ResearchManager>.instance.SetResearchSpeed(researchItem.item, spd);
    }

    public void StartResearch(UIResearchItem researchItem)
    {
        Singleton<ResearchManager>.instance.StartResearch(researchItem.item);
    }

    public void PauseResearch(UIResearchItem researchItem)
    {
        Singleton<ResearchManager>.instance.PauseResearch(researchItem.item);
    }

    /// <summary>
    /// Called when the player clicks the unidentified tab instead the artifact button,
    /// here we remove all artifact items and disable them and enabled the items tagged as unidentified. All of the
    /// items will scroll correctly and the session will remain the same for the other tab
    /// </summary>
    public void SelectUnidentifiedTab()
    {
        if (CurrentTab == CurrentTabs.Identify)
        {
            return;
        }
        CurrentTab = CurrentTabs.Identify;
        
        viewingUnidentifiedItems = true;
        unidentifiedTab.isSelected = true;
        artifactTab.isSelected = false;
        archivesTab.isSelected = false;

        ShowItems();
        NGUITools.SetActive(archivesInventory, false);
        ResearchWindowLabel.text = Language.GetTranslationByOriginal("<< ITEMS BEING IDENTIFIED >>");
    }
    /// <summary>
    /// The opposite, same as above mostly
    /// Called when the player clicks the artifacts tab instead the 
    /// unidentified items button 
    /// </summary>
    public void SelectArtifactTab()
    {
        // The artifact and archive tabs do nothing while the screen is inactive. The identify tab
        // has no such guard.
        if (CurrentTab == CurrentTabs.Research || !gameObject.activeInHierarchy)
        {
            return;
        }
        
        CurrentTab = CurrentTabs.Research;
        
        // In the tutorial galaxy, research starts automatically for named artifacts that have no
        // research yet.
        if (GameManager.instance.currentlyInTutorialGalaxy)
        {
            TutorialManager.instance.AddTutorialMessage(TutorialMessage.itemResearch3);
            //As we know all aliens' identities don't start research or display the aliens, just an alien artifact which can be studied.
            List<InventoryItem> alienArtifacts = Singleton<InventoryManager>.instance.GetUnidentifiedItemsByName("Alien Warp Capacitor");
            if(alienArtifacts.Count > 0)
            {
                foreach(InventoryItem item in alienArtifacts)
                {
                    if(item.research == null)
                    {
                        Singleton<ResearchManager>.instance.AddNewResearch(item);
                        // The research record now exists, so AddNewResearchedItem keeps progress
                        // from it instead of registering it again.
                        AddNewResearchedItem(item);
                    }
                }
            }
        }

        viewingUnidentifiedItems = false;
        unidentifiedTab.isSelected = false;
        artifactTab.isSelected = true;
        archivesTab.isSelected = false;

        ShowItems();
        NGUITools.SetActive(archivesInventory, false);
        ResearchWindowLabel.text = Language.GetTranslationByOriginal("<< ARTIFACTS BEING RESEARCHED >>");
    }

    /// <summary>
    /// The third tab that displays all the artifacts that have been researched.
    /// </summary>
    public void SelectArchiveTab()
    {
        if (CurrentTab == CurrentTabs.Archive || !gameObject.activeInHierarchy)
        {
            return;
        }
        if (GameManager.instance.currentlyInTutorialGalaxy)
        {
            TutorialManager.instance.AddTutorialMessage(TutorialMessage.itemResearch4);
        }
        CurrentTab = CurrentTabs.Archive;
        viewingUnidentifiedItems = false;
        unidentifiedTab.isSelected = false;
        artifactTab.isSelected = false;
        archivesTab.isSelected = true;

        HideItems();
        UpdateArchiveContainer();
        NGUITools.SetActive(archivesInventory, true);
        archivesGrid.Display(archiveContainer);

        ResearchWindowLabel.text = Language.GetTranslationByOriginal("<< RESEARCH STATISTICS >>");

        researchScrollView.ResetPosition();
    }

    InventoryItemContainer archiveContainer;

    /// <summary>
    /// The container is rebuilt from the archive each time the archive tab is opened. Each archived
    /// entry is shown as a freshly created item of its template. Entries whose template or item
    /// cannot be created are skipped.
    /// </summary>
    private void UpdateArchiveContainer()
    {
        if (archiveContainer == null)
        {
            // The container is created lazily on first use with a capacity of 60.
            archiveContainer = new InventoryItemContainer(60);
        }
        archiveContainer.Clear();
        archivesGrid.AllowDragDrop = false;
        foreach (KeyValuePair<string, ResearchItemData> item in Singleton<InventoryManager>.instance.ResearchArchive)
        {
            Loot key = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(item.Value.ItemName);
            if (key != null)
            {
                InventoryItem instantiatedItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(key.lootName, 1, null, true, true, true, true);
                if (instantiatedItem != null)
                {
                    archiveContainer.AddInventoryItem(instantiatedItem);
                }
            }
        }
    }

    private string GetArchivesLabelContent()
    {
        // An empty archive returns a prompt instead of the statistics.
        if (Singleton<InventoryManager>.instance.ResearchArchive.Keys.Count == 0)
        {
            return Language.GetTranslationByOriginal("Nothing has been researched yet, find some alien items to study!");
        }
        string researchStats = string.Format("{1}{0}-----------------------------{0}{0}", Environment.NewLine, "Alien Artifacts researched so far");

        foreach (KeyValuePair<string, ResearchItemData> item in Singleton<InventoryManager>.instance.ResearchArchive)
        {
            researchStats += string.Format("{0}{1}", Environment.NewLine, item.Value.DisplayString());
        }

        return researchStats;
    }

    /// <summary>
    /// This is true if any entry in the tab has research that is not finished. Entries without a
    /// research record do not count.
    /// </summary>
    private bool HasActiveItems()
    {
        foreach (var item in researchCommonItems)
        {
            if (item.item.research!=null && !item.item.research.completed)
            {
                return true;
            }
        }
        return false;
    }
    private bool HasActiveArtifacts()
    {
        foreach (var item in researchArtifacts)
        {
            if (item.item.research != null && !item.item.research.completed)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts research for all unidentified items in my inventory that have not already been identified.
    /// </summary>
    public void OnClickIdentifyAllButton()
    {
        // Every slot of every research lab container is scanned. Empty slots, identified items and
        // items already being researched are skipped, so calling it twice adds nothing new.
        foreach(InventoryItemContainer container in Singleton<InventoryManager>.instance.researchLabContainers)
        {
            for (int i = 0; i < container.Size; i++)
            {
                if (container[i] != null && container[i].unidentified && container[i].research == null)
                {
                    AddNewResearchedItem(container[i]);
                }
            }
        }
    }

    /// <summary>
    /// When the disintegrate button is clicked it calls an item grid function.
    /// </summary>
    public void OnClickDisintegrateButton()
    {
        if (itemGrid != null)
        {
            itemGrid.ToggleDisintegrationMode();
        }
    }

    /// <summary>
    /// Pauses all the items in the current tab
    /// </summary>
    public void OnClickPauseAllButton()
    {
        SetItemPauseState(true);
        UpdatePauseResumeAllButtons();
    }

    /// <summary>
    /// Resumes all the items in the current tab
    /// </summary>
    public void OnClickResumeAllButton()
    {
        SetItemPauseState(false);
        UpdatePauseResumeAllButtons();
    }

    /// <summary>
    /// Only the current tab's list is affected. The archive tab leaves everything unchanged.
    /// </summary>
    private void SetItemPauseState(bool paused)
    {
        if (CurrentTab == CurrentTabs.Identify)
        {
            foreach (var item in researchCommonItems)
            {
                item.SetPaused(paused);
            }

        }
        else if (CurrentTab == CurrentTabs.Research)
        {
            foreach (var item in researchArtifacts)
            {
                item.SetPaused(paused);
            }
        }
    }
}
