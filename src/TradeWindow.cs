using UnityEngine;

/// <summary>
/// Trade screen for the local player (player1, left) and the remote player (player2, right). Each
/// side has six slots, indexed 0 to 5, and these indices are what travel over the network.
/// </summary>
public class TradeWindow : MonoSingleton<TradeWindow>
{
    public GameObject mainGameObject; // To avoid accessing all children's Awake()
    public UIWidget mainWidget; // Used to determine size of window for reset
    public UISprite player1BGSprite;
    public UISprite player2BGSprite;
    public UITexture player1Avatar;
    public UITexture player2Avatar;
    public UILabel player1Name;
    public UILabel player2Name;

    public UIInventoryDragDropSurface[] player1Items;
    public UIInventoryDragDropSurface[] player2Items;
    public UIInput player1MoneyInput;
    public UIInput player1MatterInput;
    public UIInput player1FuelInput;
    public UILabel player1Money;
    public UILabel player1Matter;
    public UILabel player1Fuel;
    public UILabel player2Money;
    public UILabel player2Matter;
    public UILabel player2Fuel;
    public UILabel player1Ready;
    public UILabel player2Ready;
    public UILabel tradeTimerLabel;
    public UIButton acceptTradeButton;
    public UILabel acceptTradeButtonLabel;

    public GameObject inventoryItemPrefab;
    public GameObject itemPopupPrefab;

    private UIItemInfoWindow itemPopup;
    private InventoryItem displayedItem;
    private float lastHoverSoundTrigger = 0;
    private int previousValidMoney;
    private int previousValidMatter;
    private int previousValidFuel;
    private bool isReadyForTrade;
    private bool isRemoteReadyForTrade;
    private bool isTradeComplete;
    /// <summary>
    /// Zero doubles as the "no countdown" sentinel, so isCountdownInProgress only reads this field.
    /// Any positive Time.time value means a countdown is running.
    /// </summary>
    private float countdownEnds = 0; // Time when the countdown ends (0 if inactive)
    private NetPlayer remotePlayer;

    // The visibility of the window. We want it to always be active so we don't have to call
    // Awake() on the gameobject. Set the visibility of the window through this property.
    public bool visible
    {
        // The window is shown and hidden by toggling mainGameObject, not this component, so the
        // singleton's own object stays active.
        get { return mainGameObject.activeInHierarchy; }
        set { NGUITools.SetActive(mainGameObject, value); }
    }

    public bool readyForTrade
    {
        get { return isReadyForTrade; }
    }

    private bool isCountdownInProgress
    {
        get { return countdownEnds != 0; }
    }

	// Use this for initialization
	void Start ()
    {
        tradeTimerLabel.enabled = false;
        player1Ready.enabled = false;
        player2Ready.enabled = false;

        // Reposition window (needed because UIRoot was resized to 18 pixels per meter

        mainGameObject.transform.localPosition = new Vector3(-0.5f * mainWidget.width, -0.5f * mainWidget.height, -10.0f);

        // Set tradeSlotIndex for drop surfaces and register event handler
        for (int i = 0; i < 6; i++)
        {
            player1Items[i].tradeSlotIndex = i;
            player1Items[i].OnDropItem += OnDropInventoryItem;
            player2Items[i].tradeSlotIndex = i;
        }

        // Instantiate item popup
        GameObject popup = NGUITools.AddChild(MonoSingleton<MetaGameHandler>.instance.uiRoot, itemPopupPrefab);
        itemPopup = popup.GetComponent<UIItemInfoWindow>();
        popup.transform.position = new Vector3(0f, 0f, -5f);
        // The popup stays inactive until SetDisplayedItem shows it.
        popup.SetActive(false);

        visible = false;

        // These subscriptions are undone in OnDestroy, and they need the GameManager ship to exist
        // when Start runs.
        MonoSingletonMultiScene<GameManager>.instance.ship.OnCreditsChange += OnCreditsChange;
        MonoSingletonMultiScene<GameManager>.instance.ship.OnMatterChange += OnMatterChange;
        MonoSingletonMultiScene<GameManager>.instance.ship.OnFuelChange += OnFuelChange;
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // We can't use MonoSingletonCommon here, since if we are called from GameManager.OnDestroy(), the scene will already
        // have been destroyed, and accessing the instance will create a new instance, which will cause an exception

        if (MonoSingletonMultiScene<GameManager>.instance != null)
        {
            MonoSingletonMultiScene<GameManager>.instance.ship.OnCreditsChange -= OnCreditsChange;
            MonoSingletonMultiScene<GameManager>.instance.ship.OnMatterChange -= OnMatterChange;
            MonoSingletonMultiScene<GameManager>.instance.ship.OnFuelChange -= OnFuelChange;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (!isCountdownInProgress)
            return;

        // Update timer label
        int countdown = 1 + (int) Mathf.Max(0f, countdownEnds - Time.time);
        tradeTimerLabel.text = string.Format(Language.GetTranslationByOriginal("Completing trade in {0}..."), countdown);
    }

    /// <summary>
    /// Initializes a new trade with the specified NetPlayer.
    /// </summary>
    public void BeginTrade(NetPlayer player)
    {
        // The avatars and names are set before Cleanup. Cleanup resets only slots, amounts and
        // ready state, so it leaves them alone.
        NetPlayer me = MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer;
        remotePlayer = player;

        player1Avatar.mainTexture = me.avatar;
        player2Avatar.mainTexture = remotePlayer.avatar;
        player1Name.text = me.name;
        player2Name.text = remotePlayer.name;

        Cleanup();
        visible = true;
        isTradeComplete = false;

        // Starting a trade drops any ready state the player has on the quest screen.
        QuestScreen.instance.CancelReadyStateIfNecessary();
    }

    /// <summary>
    /// Closes the trade window.
    /// </summary>
    public void Hide()
    {
        // Returning early makes repeated Hide calls no-ops, so the popup and slots are not touched
        // twice.
        if (!visible)
            return;

        Cleanup();
        visible = false;
        isTradeComplete = false;
        SetDisplayedItem(null);
    }

    /// <summary>
    /// Destroys the item widgets on both sides and resets all offers to 0. It also clears both
    /// ready flags and re-enables the input fields. countdownEnds is reset here and the label
    /// is hidden.
    /// </summary>
    private void Cleanup()
    {
        // Destroy inventory items
        foreach (UIInventoryDragDropSurface slot in player1Items)
        {
            UIInventoryItem tradeItem = slot.item;

            if (tradeItem != null)
            {
                // The slot is emptied before the widget is destroyed, so it never points at a
                // destroyed object.
                slot.SetDroppedItem(null, true);
                NGUITools.Destroy(tradeItem.gameObject);
            }
        }

        foreach (UIInventoryDragDropSurface slot in player2Items)
        {
            UIInventoryItem tradeItem = slot.item;

            if (tradeItem != null)
            {
                slot.SetDroppedItem(null, true);
                NGUITools.Destroy(tradeItem.gameObject);
            }
        }

        // Reset credit tally
        previousValidMoney = 0;
        previousValidMatter = 0;
        previousValidFuel = 0;
        player1MoneyInput.value = previousValidMoney.ToString();
        // The defaultText is kept equal to the value so an emptied field shows the last valid
        // amount.
        player1MoneyInput.defaultText = player1MoneyInput.value;
        player1MatterInput.value = previousValidMatter.ToString();
        player1MatterInput.defaultText = player1MatterInput.value;
        player1FuelInput.value = previousValidFuel.ToString();
        player1FuelInput.defaultText = player1FuelInput.value;
        player2Money.text = "0";
        player2Matter.text = "0";
        player2Fuel.text = "0";

        // Clear ready status
        player1Ready.enabled = false;
        player2Ready.enabled = false;
        acceptTradeButtonLabel.text = Language.GetTranslationByOriginal("READY");
        player1MoneyInput.enabled = true;
        player1MoneyInput.collider.enabled = true;
        player1MatterInput.enabled = true;
        player1MatterInput.collider.enabled = true;
        player1FuelInput.enabled = true;
        player1FuelInput.collider.enabled = true;
        player1BGSprite.enabled = true;
        player2BGSprite.enabled = true;
        isReadyForTrade = false;
        isRemoteReadyForTrade = false;

        // Disable countdown
        countdownEnds = 0;
        tradeTimerLabel.enabled = false;
    }

    /// <summary>
    /// Called to end the trade.
    /// </summary>
    private void EndTrade()
    {
        // A client asks the server, while a host ends the trade directly through TradeManager. On
        // other peers only the local window closes.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.GameState.EndTrade();
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            Singleton<TradeManager>.instance.EndTrade(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, TradeResult.playerCancelled);

        Hide();
    }

    public void OnClickCloseButton()
    {
        CautionBox.instance.Display(Language.GetTranslationByOriginal("CANCEL TRADE"), Language.GetTranslationByOriginal("Are you sure you want to cancel the current trade?"),
        delegate(bool yesOrNo)
        {
            // The callback ends the trade regardless of which button's result it receives.
            EndTrade();
        },
        null,
        Language.GetTranslationByOriginal("YES"),
        Language.GetTranslationByOriginal("NO"));
    }

    public void OnMoneyInputValueChange()
    {
        if (isTradeComplete)
            return;

        // An empty field counts as offering 0. The text stays empty so the player can keep typing.
        if (string.IsNullOrEmpty(player1MoneyInput.value))
        {
            UpdateCredits(0);
            return;
        }

        // We take the freedom to only allow whole numbers, even though Credits is a float
        int money;

        // Accepts only whole numbers from 0 up to the ship's current credits. Anything else, such
        // as "-5", "abc", a value over the balance or overflowing digits, is reverted to the last
        // valid offer.
        if (int.TryParse(player1MoneyInput.value, out money)
            && money >= 0 && money <= MonoSingletonMultiScene<GameManager>.instance.ship.credits)
        {
            UpdateCredits(money);
        }
        else
        {
            player1MoneyInput.value = previousValidMoney.ToString();
        }
    }

    private void UpdateCredits(int value)
    {
        // The offer is stored before it is sent. CompleteTrade later deducts this stored amount,
        // not the field text.
        previousValidMoney = value;
        player1MoneyInput.defaultText = previousValidMoney.ToString();

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.GameState.ModifyTradeCredits(value);
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            Singleton<TradeManager>.instance.ModifyTradeCredits(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, value);
    }

    public void OnMatterInputValueChange()
    {
        if (isTradeComplete)
            return;

        if (string.IsNullOrEmpty(player1MatterInput.value))
        {
            UpdateMatter(0);
            return;
        }

        // We take the freedom to only allow whole numbers, even though Credits is a float
        int Matter;

        // The same rule applies as for credits, checked against ship matter. A decimal such as
        // "2.5" fails int parsing and is reverted.
        if (int.TryParse(player1MatterInput.value, out Matter)
            && Matter >= 0 && Matter <= MonoSingletonMultiScene<GameManager>.instance.ship.matter)
        {
            UpdateMatter(Matter);
        }
        else
        {
            player1MatterInput.value = previousValidMatter.ToString();
        }
    }

    private void UpdateMatter(int value)
    {
        previousValidMatter = value;
        player1MatterInput.defaultText = previousValidMatter.ToString();

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.GameState.ModifyTradeMatter(value);
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            Singleton<TradeManager>.instance.ModifyTradeMatter(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, value);
    }

    public void OnFuelInputValueChange()
    {
        if (isTradeComplete)
            return;

        if (string.IsNullOrEmpty(player1FuelInput.value))
        {
            UpdateFuel(0);
            return;
        }

        // We take the freedom to only allow whole numbers, even though Credits is a float
        int Fuel;

        // The same rule applies as for credits, checked against ship fuel.
        if (int.TryParse(player1FuelInput.value, out Fuel)
            && Fuel >= 0 && Fuel <= MonoSingletonMultiScene<GameManager>.instance.ship.fuel)
        {
            UpdateFuel(Fuel);
        }
        else
        {
            player1FuelInput.value = previousValidFuel.ToString();
        }
    }

    private void UpdateFuel(int value)
    {
        previousValidFuel = value;
        player1FuelInput.defaultText = previousValidFuel.ToString();

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.GameState.ModifyTradeFuel(value);
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            Singleton<TradeManager>.instance.ModifyTradeFuel(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, value);
    }

    /// <summary>
    /// Remote amounts are only displayed. The local client never applies them; it receives its
    /// gains through CompleteTrade.
    /// </summary>
    public void SetRemotePlayerCredits(int credits)
    {
        player2Money.text = credits.ToString();
    }

    public void SetRemotePlayerMatter(int matter)
    {
        player2Matter.text = matter.ToString();
    }

    public void SetRemotePlayerFuel(int fuel)
    {
        player2Fuel.text = fuel.ToString();
    }

    /// <summary>
    /// Checks if the given InventoryItem is currently being traded. Returns the UIInventoryItem if it is, and null if the item cannot be found in the trade window.
    /// </summary>
    private UIInventoryItem GetDroppedItem(InventoryItem item, out UIInventoryDragDropSurface oldSlot)
    {
        // Only the local side's slots are searched.
        for (int i = 0; i < 6; i++)
        {
            if (player1Items[i].item != null && player1Items[i].item.item == item)
            {
                oldSlot = player1Items[i];
                return player1Items[i].item;
            }
        }

        oldSlot = null;
        return null;
    }

    public void OnDropInventoryItem(UIInventoryItem item, GameObject surfaceObj)
    {
        // surfaceObj is null when the item is dropped onto nothing.
        var surface = surfaceObj == null ? null : surfaceObj.GetComponent<UIInventoryDragDropSurface>();

        if (surface != null && surface.item == null && surface.isTradeSlot && surface.isActive)
        {
            // Moved from one drop surface to another
            UIInventoryDragDropSurface oldSlot = item.GetPreviousParentSlotType() == UIInventoryItem.ItemSlotTypes.UIItemDragDropSurface
                ? item.previousParent.GetComponent<UIInventoryDragDropSurface>()
                : null;

            // extra test to make sure we remove the old slot first
            var oldParent = item.transform.parent.GetComponent<UIInventoryDragDropSurface>();
            if(oldParent != null)
                oldSlot = oldParent;
            if (oldSlot != null)
                oldSlot.SetDroppedItem(null, true);

            // The target slot is marked before reparenting, and the item stays clickable at depth
            // 5 like other trade items.
            surface.SetDroppedItem(item, true);
            item.transform.parent = surface.transform;
            item.transform.localPosition = Vector3.zero;
            item.actualWidget.depth = 5;
            item.collider.enabled = true;

            // Both branches dereference oldSlot and assume the item came from another trade slot.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                ClientSend.GameState.MoveTradeItem(oldSlot.tradeSlotIndex, surface.tradeSlotIndex);
            else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                Singleton<TradeManager>.instance.MoveTradeItem(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, (byte) oldSlot.tradeSlotIndex, (byte) surface.tradeSlotIndex);
        }
        else
        {
            // Removed from a slot and not dropped onto another drop surface
            UIInventoryDragDropSurface oldSlot = item.previousParent.GetComponent<UIInventoryDragDropSurface>();

            UIInventoryItem targetItem = surfaceObj == null ? null : surfaceObj.GetComponent<UIInventoryItem>();

            // Dropping onto another trade item puts the dragged item back into its old slot, and
            // nothing is sent.
            if (targetItem != null && targetItem.isTradeItem && oldSlot != null)
            {
                oldSlot.SetDroppedItem(item, true);
                item.transform.parent = oldSlot.transform;
                item.transform.localPosition = Vector3.zero;
                item.actualWidget.depth = 5;
                item.collider.enabled = true;
            }
            else
            {
                if (oldSlot != null)
                    oldSlot.SetDroppedItem(null, true);

                // Otherwise the item leaves the trade. The widget is destroyed and the other side
                // is told which slot emptied.
                NGUITools.Destroy(item.gameObject);

                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    ClientSend.GameState.RemoveTradeItem(oldSlot.tradeSlotIndex);
                else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                    Singleton<TradeManager>.instance.RemoveTradeItem(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, (byte) oldSlot.tradeSlotIndex);
            }
        }
    }

    /// <summary>
    /// Adds an item, or moves the item if it is already added to the trade window.
    /// </summary>
    public void OnDropInventoryItem(InventoryItem item, UIInventoryDragDropSurface slot)
    {
        // Adds a new item to the given slot, or moves an item that is already offered there.
        UIInventoryDragDropSurface oldSlot;
        UIInventoryItem uiItem = GetDroppedItem(item, out oldSlot);

        if (uiItem != null)
        {
            // Item is already in this pane
            if (uiItem.GetPreviousParentSlotType() == UIInventoryItem.ItemSlotTypes.UIInventoryGrid) // Item now in ship inventory
                return;

            OnDropInventoryItem(uiItem, slot.gameObject);
            return;
        }

        AddNewInventoryItem(item, slot, false);

        // send message to other player
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.GameState.AddTradeItem(item, slot.tradeSlotIndex);
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            Singleton<TradeManager>.instance.AddTradeItem(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, item, (byte) slot.tradeSlotIndex);
    }

    private void AddNewInventoryItem(InventoryItem item, UIInventoryDragDropSurface slot, bool isRemoteItem = false)
    {
        // A fresh widget is created under the slot. The InventoryItem is shared with the
        // inventory, not copied by this code.
        var uiObj = NGUITools.AddChild(slot.gameObject, inventoryItemPrefab);

        var uiItem = uiObj.GetComponent<UIInventoryItem>();
        uiItem.item = item;
        uiItem.isTradeItem = true;
        uiItem.actualWidget.depth = 5;

        // half-hack to fix issue with item depth since replaced uipanels
        uiItem.SetCutRect(new Vector4(-Screen.width, -Screen.height, Screen.width, Screen.height));
        if (isRemoteItem)
        {
            // Remote items can be hovered for info but not dragged.
            uiItem.dragDropActivated = false;
        }

        uiItem.OnMouseClick = OnTradeItemClick;
        uiItem.OnMouseHover = OnTradeItemHover;
        slot.SetDroppedItem(uiItem, true);

        OnTradeItemsModified();
    }

    private void OnTradeItemHover(UIItem item, bool over)
    {
        SetDisplayedItem(over ? item.item : null);

        // Hover sounds are throttled to at most one every 0.05 s.
        if (lastHoverSoundTrigger + 0.05f < Time.time)
        {
            lastHoverSoundTrigger = Time.time;
            FMOD_StudioSystem.instance.PlayOneShot(MetagameSoundContainer.instance.soundAssets[0], AudioHandler.instance.transform.position);
        }
    }

    /// <summary>
    /// Returning true swallows the click, so trade items cannot be equipped or moved to the
    /// inventory.
    /// </summary>
    private bool OnTradeItemClick(UIItem item, bool pressed)
    {
        // Disable equipping and adding to inventory while in a trade
        return true;
    }

    private void SetDisplayedItem(InventoryItem item)
    {
        displayedItem = item;

        if (item == null)
        {
            itemPopup.Hide();
        }
        else
        {
            itemPopup.SetItem(displayedItem, null);
            itemPopup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Adds a remote player's item to the trade window.
    /// </summary>
    public void AddRemotePlayerItem(InventoryItem item, byte slot)
    {
        // Out-of-range slots from the network are ignored. Whatever already sits in a valid slot
        // is replaced.
        if (slot >= 6)
            return;

        UIInventoryDragDropSurface oldSlot = player2Items[slot];
        UIInventoryItem tradeItem = oldSlot.item;

        if (tradeItem != null)
        {
            oldSlot.SetDroppedItem(null, true);
            NGUITools.Destroy(tradeItem.gameObject);
        }

        AddNewInventoryItem(item, oldSlot, true);
    }

    /// <summary>
    /// Moves the remote player's item in the trade window.
    /// </summary>
    public void MoveRemotePlayerItem(byte oldSlot, byte newSlot)
    {
        // Out-of-range or same-slot moves are ignored. If the old slot is empty, nothing moves,
        // but the popup is still hidden.
        if (oldSlot >= 6 || newSlot >= 6 || oldSlot == newSlot)
            return;

        UIInventoryDragDropSurface oldSurface = player2Items[oldSlot];
        UIInventoryDragDropSurface newSurface = player2Items[newSlot];
        UIInventoryItem tradeItem = oldSurface.item;
        
        if (tradeItem != null)
        {
            oldSurface.SetDroppedItem(null, true);
            newSurface.SetDroppedItem(tradeItem, true);
            tradeItem.transform.parent = newSurface.transform;
            tradeItem.transform.localPosition = Vector3.zero;
            tradeItem.actualWidget.depth = 5;
            tradeItem.collider.enabled = true;
        }

        OnTradeItemsModified();
    }

    /// <summary>
    /// Removes the remote player's item in the trade window.
    /// </summary>
    public void RemoveRemotePlayerItem(byte slot)
    {
        if (slot >= 6)
            return;

        UIInventoryDragDropSurface oldSlot = player2Items[slot];
        UIInventoryItem tradeItem = oldSlot.item;

        if (tradeItem != null)
        {
            oldSlot.SetDroppedItem(null, true);
            NGUITools.Destroy(tradeItem.gameObject);
        }

        OnTradeItemsModified();
    }

    /// <summary>
    /// Any change to the slots hides the item popup, so it never shows an item that is gone.
    /// </summary>
    private void OnTradeItemsModified()
    {
        SetDisplayedItem(null);
    }

    /// <summary>
    /// Gets the total number of trade items that I have right now.
    /// </summary>
    public int MyTradeItemsCount
    {
        get
        {
            int itemCount = 0;

            for (int i = 0; i < 6; i++)
            {
                UIInventoryItem tradeItem = player1Items[i].item;

                if (tradeItem != null)
                {
                    itemCount++;
                }
            }

            return itemCount;
        }
    }

    /// <summary>
    /// Gets the total number of trade items that the remote player has right now.
    /// </summary>
    public int TheirTradeItemsCount
    {
        get
        {
            int itemCount = 0;

            for (int i = 0; i < 6; i++)
            {
                UIInventoryItem tradeItem = player2Items[i].item;

                if (tradeItem != null)
                {
                    itemCount++;
                }
            }

            return itemCount;
        }
    }

    public void OnClickAcceptButton()
    {
        // Make sure we have enough inventory space to make the trade
        if (TheirTradeItemsCount - MyTradeItemsCount > Singleton<InventoryManager>.instance.EmptyShipStorageSpace)
        {
            MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage(null, SystemMessageDisplay.Message.NotEnoughInventorySpaceForTrade);
            return;
        }

        // The button toggles ready state. While ready, the amount fields are locked so the offer
        // cannot change.
        isReadyForTrade = !isReadyForTrade;

        if (isReadyForTrade)
        {
            acceptTradeButtonLabel.text = Language.GetTranslationByOriginal("CANCEL");
            player1MoneyInput.enabled = false;
            player1MoneyInput.collider.enabled = false;
            player1MatterInput.enabled = false;
            player1MatterInput.collider.enabled = false;
            player1FuelInput.enabled = false;
            player1FuelInput.collider.enabled = false;
        }
        else
        {
            acceptTradeButtonLabel.text = Language.GetTranslationByOriginal("READY");
            player1MoneyInput.enabled = true;
            player1MoneyInput.collider.enabled = true;
            player1MatterInput.enabled = true;
            player1MatterInput.collider.enabled = true;
            player1FuelInput.enabled = true;
            player1FuelInput.collider.enabled = true;
        }

        player1Ready.enabled = isReadyForTrade;
        
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.GameState.ReadyForTrade(isReadyForTrade);
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            Singleton<TradeManager>.instance.SetPlayerReady(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, isReadyForTrade);

        // Both ready flags must be set for the countdown to start. Clearing either one stops it.
        UpdateCountdownStatus();
    }

    public void RemotePlayerReadyForTrade(bool ready)
    {
        isRemoteReadyForTrade = ready;
        player2Ready.enabled = ready;

        UpdateCountdownStatus();
    }

    private void UpdateCountdownStatus()
    {
        if (!isCountdownInProgress && isReadyForTrade && isRemoteReadyForTrade)
        {
            // The countdown lasts five seconds from the moment both sides became ready.
            countdownEnds = Time.time + 5f;

            tradeTimerLabel.enabled = true;
        }
        else if (isCountdownInProgress && (!isReadyForTrade || !isRemoteReadyForTrade))
        {
            countdownEnds = 0;
            tradeTimerLabel.enabled = false;
        }
    }

    /// <summary>
    /// Called when the server completes the trade. Output is an array of InventoryItems that we will receive. The items will be removed from the window after this call.
    /// </summary>
    public void CompleteTrade(InventoryItem[] items, int credits, int matter, int fuel)
    {
        MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, "[ff0000]" + Language.GetTranslationByOriginal("Trade has been completed!"));
        // Setting this first stops the input handlers from re-sending amounts while the ship
        // values change below.
        isTradeComplete = true;

        // Outgoing items are unequipped before they leave the inventory.
        for (int i = 0; i < 6; i++)
        {
            UIInventoryItem tradeItem = player1Items[i].item;

            if (tradeItem != null)
            {
                if (tradeItem.item.IsEquipped())
                {
                    CrewScreen.instance.ProcessInventoryItemRemove(tradeItem.item);
                }

                Singleton<InventoryManager>.instance.RemoveFromInventory(tradeItem.item);
            }
        }

        // Process credit loss
        if (previousValidMoney > 0) // avoid removing credits by mistake if credits are zero
            MonoSingletonMultiScene<GameManager>.instance.ship.RemoveCredits(previousValidMoney);

        // Process matter loss
        if (previousValidMatter > 0) // avoid removing credits by mistake if credits are zero
            MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(previousValidMatter);

        // Process fuel loss
        if (previousValidFuel > 0) // avoid removing credits by mistake if credits are zero
            MonoSingletonMultiScene<GameManager>.instance.ship.RemoveFuel(previousValidFuel);

        // Process inventory items gain
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            if (item != null)
            {
                Singleton<InventoryManager>.instance.AddToInventory(item);
            }
        }

        // Process credit gain
        if (credits > 0) // avoid adding credits by mistake if credits are zero
            MonoSingletonMultiScene<GameManager>.instance.ship.AddCredits(credits);

        // Process matter gain
        if (matter > 0) // avoid adding Matter by mistake if Matter are zero
            MonoSingletonMultiScene<GameManager>.instance.ship.AddMatter(matter);

        // Process Fuel gain
        if (fuel > 0) // avoid adding Fuel by mistake if Fuel are zero
            MonoSingletonMultiScene<GameManager>.instance.ship.AddFuel(fuel);
        
        // Refresh inventory list in the crew screen, if active
        if (CrewScreen.instance.itemGrid.gameObject.activeInHierarchy)
        {
            CrewScreen.instance.itemGrid.Display();
        }

        // Hide resets the window, so the stored offers are cleared only after they have been
        // deducted.
        Hide();
    }

    /// <summary>
    /// Drops an item from the local offer, for example when it leaves the inventory elsewhere. The
    /// slot reference is not cleared here.
    /// </summary>
    public void RemoveItem(InventoryItem item)
    {
        foreach (UIInventoryDragDropSurface slot in player1Items)
        {
            UIInventoryItem tradeItem = slot.item;

            if (tradeItem != null && tradeItem.item == item)
            {
                NGUITools.Destroy(tradeItem.gameObject);

                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    ClientSend.GameState.RemoveTradeItem(slot.tradeSlotIndex);
                else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                    Singleton<TradeManager>.instance.RemoveTradeItem(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, (byte) slot.tradeSlotIndex);
            }
        }
    }

    // If player spends credits
    private void OnCreditsChange(int oldCredits, int newCredits)
    {
        if (!visible)
            return;

        // Only spending below the offered amount matters. For example, an offer of 100 with a
        // balance falling to 80 lowers the offer to 80.
        if (newCredits >= previousValidMoney)
            return;    // Not spending credits, which results in our trade offer being less credits than we have available

        // Don't allow a trade to proceed if the player is spending credits
        if (isCountdownInProgress)
            OnClickAcceptButton();

        UpdateCredits(newCredits);
        player1MoneyInput.value = newCredits.ToString();
    }

    private void OnMatterChange(float oldMatter, float newMatter)
    {
        if (!visible)
            return;

        // Fractional matter is truncated, so 7.9 becomes an offer limit of 7.
        var intMatter = (int)newMatter;
        if (intMatter >= previousValidMatter)
            return;    // Not spending credits, which results in our trade offer being less Matter than we have available

        // Don't allow a trade to proceed if the player is spending credits
        if (isCountdownInProgress)
            OnClickAcceptButton();

        UpdateMatter(intMatter);
        player1MatterInput.value = intMatter.ToString();
    }

    private void OnFuelChange(float oldFuel, float newFuel)
    {
        if (!visible)
            return;

        // Fractional fuel is truncated the same way as matter.
        var intFuel = (int)newFuel;
        if (intFuel >= previousValidFuel)
            return;    // Not spending credits, which results in our trade offer being less Fuel than we have available

        // Don't allow a trade to proceed if the player is spending credits
        if (isCountdownInProgress)
            OnClickAcceptButton();

        UpdateFuel(intFuel);
        player1FuelInput.value = intFuel.ToString();
    }
}
