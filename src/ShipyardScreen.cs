/*
 * Runs the shipyard screen: it lists the ships on sale at the inspected market in a scrolling grid
 * beside the player's current ship, shows details for the clicked entry and buys the selected
 * ship. Display builds the grid and Hide tears it down, while Update polls the market's
 * newShipsAvailable flag each frame and rebuilds once per change. A purchase passes through a
 * caution box, then becomes a client request, a host message or a call to the static BuyShip,
 * which pays, moves the crew and refreshes the screen if visible. Credit and market-selection
 * changes arrive through events subscribed in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ShipyardScreen : MetaGameScreen
{
	#region variables

	//singleton
	private static ShipyardScreen myInstance;
	/// <summary>
	/// Set in Awake; the static BuyShip reads it to refresh the screen when it is open.
	/// </summary>
	public static ShipyardScreen instance
	{
		get { return myInstance; }
	}

	public GameObject shipButtonPrefab;
	public GameObject currentShipItemPrefab;

	public UIGrid availableShipsGrid;
	public UIScrollView scrollView;

	/// <summary>
	/// Grid entry for the ship the player owns; DisplayShipInfo compares against it to hide the
	/// purchase button, and each rebuild replaces it.
	/// </summary>
	private UIShipItem currentShip;
	/// <summary>
	/// Entry the player last clicked, or null; it is cleared whenever the grid children are
	/// destroyed.
	/// </summary>
	private UIShipItem selectedShip;

	public GameObject ShipInfoContainer;
	public GameObject CurrentShipContainer;

	public UILabel     NoShipSelectedLabel;
	public UILabel     ShipDisplayNameLabel;
	public UIButton    ShipDisplayPurchaseButton;
	public UILabel     ShipDisplayModelLabel;
	public UILabel     ShipDisplayDescriptionLabel;
	public UILabel     ShipDisplayCostLabel;
	public UILabel     ShipDisplayRoomsLabel;
	public UILabel     ShipDisplayCustomRoomsLabel;
	public UISprite    ShipDisplayImage;

	public UILabel      TimeLeftLabel;

	/// <summary>
	/// Market of the inspected station, fetched on each rebuild; while null the timer, the ship
	/// list and purchases are all skipped.
	/// </summary>
	private MapTargetMarket market;

	#endregion

	#region monobehaviour functions
	private void Awake()
	{
		myInstance = this;
		screen = Screen.shipyard;
	}

	protected override void Start()
	{
		base.Start();

		// DisplayNewShips later points currentShip at a new entry inside the grid instead of this
		// one.
		GameObject current = NGUITools.AddChild(CurrentShipContainer, shipButtonPrefab);
		current.transform.localPosition = new Vector3(0f, -5f, 0f);
		currentShip = current.GetComponent<UIShipItem>();

		GameManager.instance.ship.OnCreditsChange += OnCreditsChange;
		MapManager.instance.OnMarketChange += OnSelectMarketStation;
		// Starting hidden also clears any grid children.
		Hide();
	}

	private void OnDestroy()
	{
		// The managers may already be destroyed during teardown, so each unsubscribe is guarded.
		if(GameManager.instance != null)
		{
			GameManager.instance.ship.OnCreditsChange -= OnCreditsChange;
		}
		if(MapManager.instance != null)
		{
			MapManager.instance.OnMarketChange -= OnSelectMarketStation;
		}
	}

	protected override void Update()
	{
		base.Update();

		if(market != null)
		{
			// Splits seconds into minutes and leftover seconds: 125.7 gives t = 2 and T = 5, shown
			// as 02:05.
			int t = (int)(market.timeRemaining/60f);
			int T = (int)(market.timeRemaining-60*t);
			TimeLeftLabel.text = t.ToString("D2") + ":" + T.ToString("D2");
			// DisplayNewShips clears this flag, so the grid is rebuilt once per market change
			// rather than every frame.
			if(market.newShipsAvailable)
			{
				RemoveOldShips();
				DisplayNewShips();
			}
		}
	}

	public override void Display()
	{
		base.Display();
		DisplayNewShips();
	}

	public override void Hide()
	{
		// Entries are destroyed before the base hide so the next Display starts from an empty
		// grid.
		RemoveOldShips();
		base.Hide();
	}
	#endregion

	#region novenoberå

	private void RemoveOldShips()
	{
		// Every grid child goes, the current-ship entry included, so the selection that pointed at
		// one of them is dropped too.
		List<Transform> children = availableShipsGrid.GetChildList();
		foreach(Transform child in children)
		{
			NGUITools.Destroy(child.gameObject);
		}

		if(selectedShip != null)
		{
			selectedShip = null;
		}
	}

	private void DisplayNewShips()
	{
		// Read afresh on each rebuild so the list follows whichever station is inspected.
		market = MapManager.instance.inspectedMarket.GetMarket();

		GameObject c = NGUITools.AddChild(availableShipsGrid.gameObject, currentShipItemPrefab);
		currentShip = c.GetComponent<UIShipItem>();

		//make actual ships
		if (market != null)
		{
			foreach(ShipData sd in market.ships)
			{
				GameObject ship = NGUITools.AddChild(availableShipsGrid.gameObject, shipButtonPrefab);
				UIShipItem sm = ship.GetComponent<UIShipItem>();
				sm.SetInfo(sd);

				// Lets a drag that starts on a ship entry scroll the list.
				UIDragScrollView dsv = ship.AddComponent<UIDragScrollView>();
				dsv.scrollView = scrollView;
			}
		}
		availableShipsGrid.Reposition();
		scrollView.ResetPosition();

		ShipData current = GameManager.instance.ship.playerShip;
		// The owned ship shows no price, and its details fill the panel after every rebuild while
		// nothing is selected.
		currentShip.hideCost = true;
		currentShip.SetInfo(current);
        DisplayShipInfo(currentShip);
        if (market != null)
        {
            market.newShipsAvailable = false;
        }
        return;
	}

	public void OnUIShipItemClicked(UIShipItem item)
	{
		// Clicking the selected entry again deselects it and the panel shows the no-selection
		// label; clicking another entry moves the highlight.
		if(selectedShip != null)
		{
			selectedShip.Selected = false;
		}
		
		if(selectedShip == item)
		{
			selectedShip = null;
		}
		else
		{
			selectedShip = item;
			selectedShip.Selected = true;
		}

        DisplayShipInfo(selectedShip);
    }

	private static Dictionary<string, int> bhm;

    /// <summary>
    /// Any model name not listed falls back to the Trainswagen sprite.
    /// </summary>
    public string GetShipSpriteName(string modelName)
    {
        switch (modelName)
        {
			//DLC shipss
			case "Opeth":
				return "Ship_opeth";
			case "Menurester":
				return "Ship_menurester";

			//SHippss
			case "Trainswagen": return "Ship_trainswagen";
			case "A-Pennon": return "Ship_A-Pennon";
			case "AmanChard-L": return "Ship_AmanChard-L";
			
			case "Babel Model-A": return "Ship_BabelModel-A";
			case "Babel Model-B": return "Ship_BabelModel-B";
			
			case "Emancipator": return "Ship_Emancipator";
			case "Fat Sparrow": return "Ship_FatSparrow";
			case "Funicularmory": return "Ship_Funicularmory";
			
			case "Highbeetle": return "Ship_Highbeetle";
			case "Kestrel": return "Ship_Kestrel";
			case "Terpsichore":	return "Ship_Terpichore";
			case "Unihog": return "Ship_Unihog";
			case "V-7000": return "Ship_V-7000";
			case "White Sparrow": return "Ship_WhiteSparrow";
			
			case "Wulfthron": return "Ship_Wulfthron";
			case "Wyndal 9": return "Ship_Wyndal9";
			default: return "Ship_trainswagen";
        }
    }
    public void DisplayShipInfo(UIShipItem item)
    {
        if (item == null)
        {
            NGUITools.SetActive(NoShipSelectedLabel.gameObject, true);
            NGUITools.SetActive(ShipInfoContainer, false);
        }
        else
        {
            NGUITools.SetActive(NoShipSelectedLabel.gameObject, false);
            NGUITools.SetActive(ShipInfoContainer, true);

            ShipDisplayNameLabel.text = item.ship.name;
            ShipDisplayModelLabel.text = Language.GetTranslationByOriginal("Model")+": " + item.ship.layout.modelName;
            ShipDisplayImage.type = UIBasicSprite.Type.Simple;
            ShipDisplayImage.spriteName = GetShipSpriteName(item.ship.layout.modelName);
            ShipDisplayDescriptionLabel.text = item.ship.layout.description;
            ShipDisplayRoomsLabel.text = item.ship.layout.rooms.ToString();
            ShipDisplayCustomRoomsLabel.text = item.ship.layout.freeRooms.ToString();
            ShipDisplayCostLabel.text = item.ShipCostLabel.text;

            // The owned ship cannot be bought, so its price reads N/A and the purchase button is
            // hidden.
            if (item == currentShip)
            {
                ShipDisplayCostLabel.text = Language.GetTranslationByOriginal("N/A");
                NGUITools.SetActive(ShipDisplayPurchaseButton.gameObject, false);
            }
            else
            {
                NGUITools.SetActive(ShipDisplayPurchaseButton.gameObject, true);
                // Equal credits suffice: a cost of 5000 with 5000 credits enables the button, with
                // 4999 it is disabled.
                ShipDisplayPurchaseButton.isEnabled = (item.ship.layout.baseCost <= GameManager.instance.ship.credits);
            }
        }
    }

    public void OnShipPurchaseButtonClick()
    {
        Ship s = GameManager.instance.ship;
        // Needs a market, a selection other than the owned ship, and enough credits; otherwise the
        // click does nothing.
        if (market == null
            || selectedShip == null
            || selectedShip == currentShip
            || selectedShip.ship.layout.baseCost > s.credits
        )
        {
            return;
        }

        string caution = string.Format(Language.GetTranslationByOriginal("Are you sure you want to buy {0} for ${1}? Your current ship will be replaced, and all of "
            + "the installed ship modules will be refunded."), selectedShip.ship.name, selectedShip.ship.layout.baseCost.ToString("N0"));

        string cautionForNotEnoughSpace = string.Format(Language.GetTranslationByOriginal("Are you sure you want to buy {0} for ${1}? Some of the current ship's installed ship modules can't "
            + "fit in your inventory and will not be refunded."), selectedShip.ship.name, selectedShip.ship.layout.baseCost.ToString("N0"));

        //not enough space for the ship modules
        int itemSpaceLeft = InventoryManager.instance.EmptyShipStorageSpace;
        int shipModulesToAdd = s.playerShip.GetTotalNumberOfInstalledRefundableShipModules();

        // Chooses the warning text: with 3 free storage slots and 5 refundable modules installed,
        // the not-enough-space message is shown.
        bool allShipModsFit = (itemSpaceLeft >= shipModulesToAdd);

        CautionBox.instance.Display(Language.GetTranslationByOriginal("BUY NEW SHIP"), allShipModsFit ? caution : cautionForNotEnoughSpace,
            ConfirmBuyShip, null, Language.GetTranslationByOriginal("BUY"), Language.GetTranslationByOriginal("CANCEL"), false);
    }

    /// <summary>
    /// The bool is ignored; it is there so the method fits the callback type CautionBox.Display
    /// takes.
    /// </summary>
    private void ConfirmBuyShip(bool thisIsnotActuallyUsedbutItMustStillBeHere)
    {
        Ship s = GameManager.instance.ship;
        // The checks are repeated because the selection, market and credits can change while the
        // caution box is open.
        if (market == null
            || selectedShip == null
            || selectedShip == currentShip
            || selectedShip.ship.layout.baseCost > s.credits
        )
        {
            return;
        }

        // A client sends the ship itself, a multiplayer host sends its local player and the ship's
        // market index, and offline play buys at once.
        if (NetworkManager.instance.isClient)
        {
            ClientSend.GameState.BuyShip(selectedShip.ship);
        }
        else if (NetworkManager.instance.isHost && NetworkManager.instance.isInMultiplayer)
        {
            HostSend.GameState.BuyShip(NetworkManager.instance.host.localPlayer, selectedShip.ship.marketIndex);
        }
        else
        {
            BuyShip(selectedShip.ship, market);
        }
    }

    /// <summary>
    /// When boughtByLocal is false, paying and replacing the player's ship are skipped; only the
    /// market update and screen refresh run.
    /// </summary>
    public static void BuyShip(ShipData ship, MapTargetMarket market, bool boughtByLocal = true)
    {
        if (boughtByLocal)
        {
            // The old ship is read before SetShipData replaces it, so its crew and vacuum cleaners
            // can move to the new ship.
            ShipData current = GameManager.instance.ship.playerShip;

            //take credits from the player    
            GameManager.instance.ship.RemoveCredits(ship.layout.baseCost);

            //set up crew to new ship
            ship.SetNPCs(current.npcs);
            ship.SetHasVacuumCleaners(current.vacuumCleaners);

            //set ship data to player ship
            GameManager.instance.ship.SetShipData(ship, true);
        }

        // Runs for every buyer, local or not, removing the ship from the market by its index.
        market.BuyShip(ship.marketIndex);
        // Rebuilds the open grid so the bought ship leaves the list and the new owned ship
        // appears.
        if (instance != null && instance.isVisible)
        {
            instance.RemoveOldShips();
            instance.DisplayNewShips();
        }
    }

    private void OnCreditsChange(int oldCredits, int newCredits)
    {
        // The button is active only while a ship other than the owned one is shown, so
        // affordability is rechecked only then.
        if (ShipDisplayPurchaseButton.gameObject.activeInHierarchy)
        {
            ShipDisplayPurchaseButton.isEnabled = (selectedShip.ship.layout.baseCost <= newCredits);
        }
    }

    private void OnSelectMarketStation(MarketStationTarget newTarget)
    {
        // Station changes are ignored while the screen is hidden.
        if (isVisible)
        {
            // A null target or a station without a shipyard leaves this screen and returns to the
            // galaxy map.
            if (newTarget == null || !newTarget.ShipyardAvailable())
            {
                MainScreenHandler.instance.DisplayQuestScreen(MainScreenHandler.instance.galaxyMapButton);
            }
        }
    }

    #endregion

}
