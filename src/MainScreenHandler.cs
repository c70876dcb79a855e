/*
 * Runs the main meta-game screen: it shows the ship's credits, fuel, matter and research points,
 * switches the navigation tabs on and off, and sends tab presses to MetaGameHandler.DisplayScreen.
 * Start subscribes to ship, research, tech-tree, galaxy-map and market events and fills each label
 * by calling its handler with an old value of 0; OnDestroy removes those subscriptions again. Each
 * Update eases credits and matter toward their targets, while the fuel and research handlers write
 * their labels directly. The market, shipyard and ship tabs follow the inspected market and ship
 * movement, and a ship visit passes a chain of multiplayer and trade checks before the ship scene
 * loads.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Object = UnityEngine.Object;

public class MainScreenHandler : MetaGameScreen
{
	/// <summary>
	/// Set in Awake, so other scripts can reach this screen through instance from their own Start.
	/// </summary>
	private static MainScreenHandler myInstance;

	//These are the new labels in the ui
	public UILabel creditsLabel;
	public UILabel fuelLabel;
	public UILabel matterLabel;
	public UILabel researchPointsLabel;
    public Tooltip tooltip;

	public UIMainWindowTab galaxyMapTab;
	public UIMainWindowTab cloningLabButton;
	public UIMainWindowTab marketButton;
	public UIMainWindowTab shipButton;
	public UIMainWindowTab scienceLabButton;
	public UIMainWindowTab itemResearchButton;
	public UIMainWindowTab replicatorButton;
	public UIMainWindowTab crewScreenButton;
	public UIMainWindowTab shipyardButton;
    public GameObject OptionsPanel;

	public GameObject shipModelGO;
	public GameObject galaxyMapButton;

	/// <summary>
	/// Holds the one coroutine object, so OnEnable resumes that same iterator instead of creating a
	/// new one.
	/// </summary>
	private IEnumerator enableCloningLabCoroutineInstance;

    /// <summary>
    /// Resting colour of the matter label, set in Start and put back whenever matter is not low.
    /// </summary>
    Color labelOriginalColor;

	public GameObject Stars;

	public GameObject Clouds;

	/// <summary>
	/// Each component listed here is switched on or off by the UseImageEffects setting on every
	/// frame, through UpdateVideoSettings.
	/// </summary>
	public List<MonoBehaviour> AllImageEffects = new List<MonoBehaviour>();

    public static MainScreenHandler instance
    {
        get
        {
            return myInstance;
        }
    }

	private void Awake ()
	{
		myInstance = this;
	}

	protected override void Start ()
	{
		base.Start();

		screen = Screen.main;

		labelOriginalColor = new Color32(1, 227, 241, 255);
        
		MonoSingletonMultiScene<GameManager>.instance.ship.OnCreditsChange += OnCreditsChange;
		MonoSingletonMultiScene<GameManager>.instance.ship.OnFuelChange += OnFuelChange;
		MonoSingletonMultiScene<GameManager>.instance.ship.OnMatterChange += OnMatterChange;
		Singleton<ResearchManager>.instance.OnResearchPointChange += OnResearchPointsChange;
        // An old value of 0 makes the credits and matter handlers snap the display to the current
        // value, with no easing and no colour flash.
        OnCreditsChange(0, MonoSingletonMultiScene<GameManager>.instance.ship.credits);
		OnFuelChange(0, MonoSingletonMultiScene<GameManager>.instance.ship.fuel);
		OnMatterChange(0, MonoSingletonMultiScene<GameManager>.instance.ship.matter);
		OnResearchPointsChange(0, Singleton<ResearchManager>.instance.researchPoints);

		// The coroutine is created and started here, as the first OnEnable comes before Start; later
		// OnEnable calls start it again. A coroutine that has run to the end does not run again
		// when it is restarted.
		enableCloningLabCoroutineInstance = EnableCloningLabButtonSometimeInTheFutureIfNecessaryAndRalneraHasTrousersOn();
		StartCoroutine(enableCloningLabCoroutineInstance);

		marketButton.isActive = false;
		shipyardButton.isActive = false;

		// Clients lose the ship tab here; RefreshMarketAndShipyardButtons gives it back to them
		// only when the inspected market has a shipyard.
		shipButton.isActive = !MonoSingletonMultiScene<NetworkManager>.instance.isClient;
		shipButton.explodeOnActivation = false;

        if (tooltip.gameObject.activeSelf)
        {
            tooltip.gameObject.SetActive(false);
        }

        TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;
		GalaxyMap.instance.OnShipMove += OnShipMove;

		Singleton<MapManager>.instance.OnMarketChange += OnSelectNewMarket;

		cloningLabButton.tooltipText = Language.GetTranslationByOriginal("Cloning Lab is not available for this difficulty mode.");
		marketButton.tooltipText = Language.GetTranslationByOriginal("You must be next to a market station");
		shipyardButton.tooltipText = Language.GetTranslationByOriginal("You must be next to a market station with a shipyard");

        // Runs after the tab states above are set, so the tutorial's disabling is what remains in
        // effect.
        TutorialManager.instance.DisableTabs();
	    
        UpdateVideoSettings();
	}

	/// <summary>
	/// Called from Start and from every Update, so a change of the star or image-effect settings
	/// shows at once without reopening the screen.
	/// </summary>
	private void UpdateVideoSettings()
    {
		if (Singleton<SettingsManager>.instance.UseBackgroundStars)
        {
            Stars.SetActive(true);
            Clouds.SetActive(true);
        }
        else
        {
            Stars.SetActive(false);
            Clouds.SetActive(false);
        }

	    foreach (var effect in AllImageEffects)
	    {
		    effect.enabled = Singleton<SettingsManager>.instance.UseImageEffects;
	    }
    }

	private void OnEnable ()
	{
		if (enableCloningLabCoroutineInstance != null)
		{
			StartCoroutine(enableCloningLabCoroutineInstance);	
		}
	}

	/// <summary>
	/// Waits one frame at a time until the meta game is ready, then activates the cloning lab only
	/// on normal difficulty; any other difficulty leaves it inactive until OnAchieveNewTechnology
	/// enables it.
	/// </summary>
	private IEnumerator EnableCloningLabButtonSometimeInTheFutureIfNecessaryAndRalneraHasTrousersOn ()
	{
		while (!MonoSingleton<MetaGameHandler>.instance.metaGameReady)
		{
			yield return null;
		}

		cloningLabButton.isActive = MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.normal;

		if (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.hard)
		{
			cloningLabButton.tooltipText = Language.GetTranslationByOriginal("Cloning Lab is not available for this difficulty mode.");
		}

		yield break;
	}

	private void OnDestroy ()
	{
		// The ship is reached through GameManager, so when its instance is null none of the
		// unsubscribing below is attempted.
		if (MonoSingletonMultiScene<GameManager>.instance == null) return;

		MonoSingletonMultiScene<GameManager>.instance.ship.OnCreditsChange -= OnCreditsChange;
		MonoSingletonMultiScene<GameManager>.instance.ship.OnFuelChange -= OnFuelChange;
		MonoSingletonMultiScene<GameManager>.instance.ship.OnMatterChange -= OnMatterChange;
		Singleton<ResearchManager>.instance.OnResearchPointChange -= OnResearchPointsChange;

		TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;

		if (GalaxyMap.instance != null)
		{
			GalaxyMap.instance.OnShipMove -= OnShipMove;
		}

		if (Singleton<MapManager>.instance != null)
		{
			Singleton<MapManager>.instance.OnMarketChange -= OnSelectNewMarket;
		}
	}

	protected override void Update ()
	{
        if (MonoSingletonMultiScene<GameManager>.instance == null) return;

        base.Update();

		UpdateCreditsLabel();
		UpdateMatterLabel();

		// The distress button's scale tween is enabled while fuel or matter is low and disabled
		// otherwise.
		if (MonoSingletonMultiScene<GameManager>.instance.ship.lowFuel || MonoSingletonMultiScene<GameManager>.instance.ship.lowMatter)
		{
			QuestScreen.instance.distreassButton.GetComponent<TweenScale>().enabled = true;
			QuestScreen.instance.distreassButton.GetComponent<TweenScale>().ResetToBeginning();
		}
		else
		{		
			QuestScreen.instance.distreassButton.GetComponent<TweenScale>().enabled = false;
			QuestScreen.instance.distreassButton.GetComponent<TweenScale>().ResetToBeginning();
		}
        
	    UpdateVideoSettings();
	}

	/// <summary>
	/// Hides the tooltip, if shown, and the 3D ship model, which Display turns back on.
	/// </summary>
	public override void Hide ()
	{
        if (tooltip.gameObject.activeSelf)
        {
            tooltip.Hide();
        }

		shipModelGO.SetActive(false);
	}

	public override void Display ()
	{
		base.Display();
		shipModelGO.SetActive(true);
	}

	/// <summary>
	/// Each Display*Screen method is a button callback: it takes the pressed button object and
	/// passes its UIMainWindowTab along with the target screen.
	/// </summary>
	public void DisplayQuestScreen (GameObject button)
	{
		MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.worldMap, button.GetComponent<UIMainWindowTab>());
	}

	public void DisplayScienceLabScreen (GameObject button)
	{
		MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.scienceLab, button.GetComponent<UIMainWindowTab>());
	}

	public void DisplayItemResearchScreen (GameObject button)
	{
		MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.itemResearch, button.GetComponent<UIMainWindowTab>());
	}

    public void DisplayCrewScreen(GameObject button)
    {
        MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.crew, button.GetComponent<UIMainWindowTab>());
    }

	public void DisplayMarketScreen (GameObject button)
	{
		MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.market, button.GetComponent<UIMainWindowTab>());
	}

    public void DisplayMainScreen(GameObject button)
    {
        MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.main, button.GetComponent<UIMainWindowTab>());
    }

	public void DisplayCloningLabScreen (GameObject button)
	{
		MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.cloningLab, button.GetComponent<UIMainWindowTab>());
	}

	public void DisplayReplicatorScreen (GameObject button)
	{
		MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.replicator, button.GetComponent<UIMainWindowTab>());
	}

	public void DisplayShipyardScreen (GameObject button)
	{
		MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.shipyard, button.GetComponent<UIMainWindowTab>());
	}

	/// <summary>
	/// The checks run in order and the first one that applies shows a caution box, or redirects,
	/// and returns; only when none applies is the ship scene loaded.
	/// </summary>
	public void OnPressShipButton ()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.shipEventSet)
		{
			// With a ship event set, the press opens the world map screen through the galaxy map
			// button instead of the ship.
			DisplayQuestScreen(galaxyMapButton);
			return;
		}

		if (QuestScreen.instance.readyToTeleport && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO VISIT"), "Can't visit the ship when the team is ready to transport to a planet.", () => { return; }, Language.GetTranslationByOriginal("OK"));
			return;
		}

		if (MonoSingleton<TradeWindow>.instance != null && MonoSingleton<TradeWindow>.instance.visible)
		{
			CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO VISIT"), Language.GetTranslationByOriginal("Can't visit the ship while a trade is active."), () => { return; }, Language.GetTranslationByOriginal("OK"));
			return;
		}

		// True only when the ship is stationary, in trade range and the inspected market offers a
		// shipyard; it is passed to LoadShipScene and lets the visit go ahead despite a blocking
		// trade.
		bool starterStationVisit = GalaxyMap.instance != null && MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary &&  GalaxyMap.instance.ShipInTradeRange() && Singleton<MapManager>.instance.inspectedMarket.ShipyardAvailable();

		// Only a host in multiplayer runs the join and trade checks; clients and single-player
		// games go on to the load.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			//Block visits if players are joining and everyone has not finished loading
			if (!MonoSingletonMultiScene<NetworkManager>.instance.host.HasEveryoneJoinedGame() || !MonoSingletonMultiScene<NetworkManager>.instance.host.HasEveryoneLoadedMetaGame())
			{
				CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO VISIT"), Language.GetTranslationByOriginal("Can't visit the ship while someone is joining the session."), () => { return; }, Language.GetTranslationByOriginal("OK"));
				return;
			}

			var blockingTrade = Singleton<TradeManager>.instance.GetBlockingTrade();

			if (!starterStationVisit && blockingTrade != null)
			{
				CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO VISIT"), string.Format(Language.GetTranslationByOriginal("Can't visit the ship because players {0} and {1} are currently trading."), blockingTrade.player1.name, blockingTrade.player2.name), () => { return; }, Language.GetTranslationByOriginal("OK"));
				return;
			}
		}

		MonoSingletonMultiScene<GameManager>.instance.LoadShipScene(MonoSingletonMultiScene<GameManager>.instance.ship.playerShip, starterStationVisit);
	}

	/// <summary>
	/// Both branches ask for confirmation and call GoToMainMenu on yes; the tutorial text warns
	/// that tutorial progress is lost.
	/// </summary>
	public void OnPressMainMenuButton ()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
		{
			CautionBox.instance.Display("EXIT DURING TUTORIAL", "If you leave the game during the tutorial, all of your progress in the tutorial will be lost. You can still continue your game without the tutorial by loading the save file which will be created after quitting. Are you sure you want to continue?", GoToMainMenu, null, "YES", "OOPS", false);
		}
		else
		{
			CautionBox.instance.Display("EXIT TO MAIN MENU", "Are you sure you want to exit to main menu? Your progress will be saved automatically.", GoToMainMenu, null, "YES", "NO", false);
		}
	}

    public void OnPressOptionsButton()
    {
        OptionsPanel.SetActive(true);
        OptionsPanel.GetComponent<MainMenuOptionsHandler>().SetCurrentValues();
    }

    /// <summary>
    /// Resets the cursor to the blue default, autosaves, then loads the main menu scene.
    /// </summary>
    private void GoToMainMenu (bool lol = false)
	{
		MonoSingletonMultiScene<CursorManager>.instance.ResetOverrideCursor();
		MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);

		MonoSingletonMultiScene<GameManager>.instance.AutoSave();
		MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.mainMenu, false);
	}

	/// <summary>
	/// targetCredits is the latest ship value, displayCredits the eased number on the label, and
	/// creditsChangeSpeed the velocity that SmoothDamp keeps between frames.
	/// </summary>
	private int targetCredits;
	private float displayCredits;
	private float creditsChangeSpeed = 0;
	private void OnCreditsChange (int oldCredits, int newCredits)
	{
		targetCredits = newCredits;

		// A change from 0, which includes the priming call in Start, snaps the display instead of
		// easing.
		if (oldCredits == 0)
		{
			displayCredits = targetCredits;
		}
		else
		{
			TweenColor tween = creditsLabel.GetComponent<TweenColor>();

			// A TweenColor is added on the first change and reused for every later one.
			if (tween == null) tween = AddColorTweener(creditsLabel.gameObject);

			if (tween != null)
			{
				tween.from = creditsLabel.GetComponent<UILabel>().color;
				// Green for a gain and red for a loss, tweened from the label's current colour.
				tween.to = oldCredits < newCredits ? Color.green : Color.red;

				tween.ResetToBeginning();
				tween.enabled = true;
			}
		}
	}

	private TweenColor AddColorTweener (GameObject parentObject)
	{
		TweenColor tween = parentObject.AddComponent<TweenColor>();
		tween.from = parentObject.GetComponent<UILabel>().color;

        // With NGUI's curve sampling this curve runs from 1 to 0, so the label starts at the flash
        // colour and fades back to the colour in from.
        tween.animationCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

		return tween;
	}

	/// <summary>
	/// Eases displayCredits toward the target over about 0.3 s and snaps once within 1; for example
	/// 100 going to 600 climbs over several frames, and 1234.6 is shown as "$1,234" after the int
	/// cast and N0 grouping.
	/// </summary>
	private void UpdateCreditsLabel ()
	{
		if (Mathf.Abs(displayCredits - targetCredits) > 1)
		{
			displayCredits = Mathf.SmoothDamp(displayCredits, targetCredits, ref creditsChangeSpeed, .3f);
		}
		else
		{
			displayCredits = targetCredits;
		}

        creditsLabel.text = "$" + ((int)displayCredits).ToString("N0");
    }

    private void OnFuelChange (float oldFuel, float newFuel)
	{
		// Floored to one decimal, so the readout never shows more fuel than the ship has.
		fuelLabel.text = (Mathf.Floor(newFuel * 10) / 10f).ToString("N1");

		// Low fuel raises the one-time low-resources warning without the matter hint.
		if (MonoSingletonMultiScene<GameManager>.instance.ship.IsLowFuel(newFuel))
		{
			DisplayLowMatterFuelWarning();
		}
	}

	private float targetMatter;
	private float displayMatter;
	private float matterChangeSpeed = 0;
	/// <summary>
	/// Works like OnCreditsChange, and also marks low matter with red text and a scale pulse.
	/// </summary>
	private void OnMatterChange (float oldMatter, float newMatter)
	{
		targetMatter = newMatter;

		if (oldMatter == 0)
		{
			displayMatter = targetMatter;
		}
		else
		{
			TweenColor tween = matterLabel.GetComponent<TweenColor>();

			if (tween == null) tween = AddColorTweener(matterLabel.gameObject);

			if (tween != null)
			{
				tween.from = matterLabel.GetComponent<UILabel>().color;
				tween.to = oldMatter < newMatter ? Color.green : Color.red;

				tween.ResetToBeginning();
				tween.enabled = true;
			}
		}

		if (MonoSingletonMultiScene<GameManager>.instance.ship.IsLowMatter(newMatter))
		{
			matterLabel.color = Color.red;
			matterLabel.GetComponent<TweenScale>().enabled = true;
		}
		else
		{
			// Out of the low state the pulse is reset to its start before it is disabled, so the
			// label returns to its normal size.
			matterLabel.color = labelOriginalColor;
			matterLabel.GetComponent<TweenScale>().ResetToBeginning();
			matterLabel.GetComponent<TweenScale>().enabled = false;
		}

		if (MonoSingletonMultiScene<GameManager>.instance.ship.IsLowMatter(newMatter))
		{
			DisplayLowMatterFuelWarning(true);
		}
	}

	/// <summary>
	/// Uses the same easing as credits; for example 12.34 is shown as "12.3 KG", and the colour is
	/// set again each frame from ship.lowMatter.
	/// </summary>
	private void UpdateMatterLabel ()
	{
		if (Mathf.Abs(displayMatter - targetMatter) > 1)
		{
			displayMatter = Mathf.SmoothDamp(displayMatter, targetMatter, ref matterChangeSpeed, .3f);
		}
		else
		{
			displayMatter = targetMatter;
		}

		matterLabel.text = displayMatter.ToString("N1") + " " + Language.GetTranslationByOriginal("KG");

		if (MonoSingletonMultiScene<GameManager>.instance.ship.lowMatter)
		{
			matterLabel.color = Color.red;
		}
		else
		{
			matterLabel.color = labelOriginalColor;
		}
	}

	private void OnResearchPointsChange (int oldPoints, int newPoints)
	{
		researchPointsLabel.text = newPoints.ToString("N0");
	}

	/// <summary>
	/// Only reaching basicCloCha on the local tech tree activates the cloning lab, whatever the
	/// difficulty.
	/// </summary>
	private void OnAchieveNewTechnology (TechTree tree, Technology tech)
	{
		if (TechTree.local != null && tech == TechTree.local.basicCloCha)
		{
			cloningLabButton.isActive = true;
		}
	}

	private void OnSelectNewMarket(MarketStationTarget market)
	{
		RefreshMarketAndShipyardButtons();
	}

	/// <summary>
	/// Called on every market change; with no inspected market the market-bound tabs are switched
	/// off, and otherwise they follow what that market offers.
	/// </summary>
	public void RefreshMarketAndShipyardButtons()
	{
		if (Singleton<MapManager>.instance == null) return;

		if (Singleton<MapManager>.instance.inspectedMarket == null)
		{
			marketButton.isActive = false;
			shipyardButton.isActive = false;
			shipButton.isActive = !MonoSingletonMultiScene<NetworkManager>.instance.isClient;

			// With no market left, an open market or shipyard screen is replaced by the world map,
			// and the crew screen drops its hiring controls.
			if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == MarketScreen.instance || MonoSingleton<MetaGameHandler>.instance.visibleScreen == ShipyardScreen.instance)
			{
				MonoSingleton<MetaGameHandler>.instance.DisplayScreen(Screen.worldMap, null);
			}
			else if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == CrewScreen.instance)
			{
				CrewScreen.instance.HideAllHireStuff();
			}
		}
		else
		{
			marketButton.isActive = Singleton<MapManager>.instance.inspectedMarket.RegularMarketAvailable();
			shipyardButton.isActive = Singleton<MapManager>.instance.inspectedMarket.ShipyardAvailable();
			// Hosts and single players always get the ship tab here; clients get it only when a
			// shipyard is available.
			shipButton.isActive = !MonoSingletonMultiScene<NetworkManager>.instance.isClient || Singleton<MapManager>.instance.inspectedMarket.ShipyardAvailable();
		}

		// The ship tab reads "SHIP BUILDER" when the shipyard tab is active and "VISIT SHIP"
		// otherwise.
		if (shipButton != null && shipButton.gameObject.activeInHierarchy)
		{
			object postfix = shipyardButton.isActive ? Language.GetTranslationByOriginal("SHIP BUILDER") : Language.GetTranslationByOriginal("VISIT SHIP");
			shipButton.GetComponentInChildren<UILabel>().text = postfix.ToString();
		}
	}

	/// <summary>
	/// Only the start of a move switches the three tabs off; a stop leaves them as they are until
	/// RefreshMarketAndShipyardButtons runs again.
	/// </summary>
	public void OnShipMove (bool move)
	{
		//Sure, ship is still thrusting a few seconds after out-flight has been commited, but keep it disabled during flight
		if (move)
		{
			marketButton.isActive = false;
			shipyardButton.isActive = false;
			shipButton.isActive = false;
		}
	}

	private void DisplayLowMatterFuelWarning(bool lowMatter = false)
	{
        // No warning is shown while the galaxy has a stable wormhole.
        if (Singleton<MapManager>.instance.galaxy.HasStableWormhole()) return;

	    if (!Singleton<SettingsManager>.instance.lowMatterOrFuelWarningDisabled && !MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy &&
            !Singleton<CrewManager>.instance.IsCrewDead)
		{
            string defaultText = Language.GetTranslationByOriginal("Your matter or fuel has reached a critically low amount. If you ever find yourself stuck because of this, use the distress button to call for help.");
            string lowText = "You can always disintegrate items in your inventory to gain more matter.";
			// The setting is switched on before the box is shown, so later low-resource calls fail
			// the check above and the warning appears once.
			Singleton<SettingsManager>.instance.lowMatterOrFuelWarningDisabled = true;
			string message = string.Format("{0}", defaultText);

			// For low matter the disintegration hint is appended after a blank line.
			if (lowMatter)
			{
				message = string.Format("{0}{1}{1}{2}", defaultText, Environment.NewLine, lowText);
			}

			CautionBox.instance.Display(Language.GetTranslationByOriginal("LOW RESOURCES"), message, null, Language.GetTranslationByOriginal("OK"));
		}
	}
}
