/*
 * Runs the meta-game scene. Awake maps each screen enum value to its panel. Update waits until
 * every assigned panel has run Start, then runs a single load pass: it loads the game, makes sure
 * a ship market exists, opens the world map, reports load state over the network and shows at most
 * one startup message. DisplayScreen swaps the visible panel and the highlighted tab. Initialize
 * reopens the world map and, on normal difficulty, starts emergency cloning when the whole crew is
 * dead.
 */
using UnityEngine;
using System;
using System.Collections;

public class MetaGameHandler : MonoSingleton<MetaGameHandler> {
	public bool metaGameReady {
		get { return metaGameLoaded; }
	}
	/// <summary>
	/// Set once by Update after the load pass; metaGameReady reports it.
	/// </summary>
	private bool metaGameLoaded = false;
	
	private MetaGameScreen currentScreen;
	/// <summary>
	/// Indexed by MetaGameScreen.Screen values. Unassigned panels stay null and are skipped by
	/// Update and DisplayScreen.
	/// </summary>
	private MetaGameScreen[] screens;
	private UIMainWindowTab currentTab;

	public MetaGameScreen mainScreenPanel;
	public MetaGameScreen questScreenPanel;
	public MetaGameScreen crewScreenPanel;
	public MetaGameScreen scienceLabScreenPanel;
	public MetaGameScreen itemResearchScreenPanel;
	public MetaGameScreen marketScreenPanel;
	public MetaGameScreen cloningLabScreenPanel;
	public MetaGameScreen replicatorScreenPanel;
	public MetaGameScreen shipyardScreenPanel;

	public GameObject marketFlashParticleEffectPrefab;

	public GameObject uiRoot;
	public Camera viewCamera3D;

	public UILabel loadingLabel1;
	public UILabel loadingLabel2;
	public UILabel titleLabel;

	public MetaGameScreen visibleScreen{ get{ return currentScreen; } }

    public GameObject tradeWindowPrefab;
    private GameObject tradeWindowObject;

    public GameObject UIBlocker;
    public GameObject startGameQuestions;

    protected override void Awake() {
		base.Awake();
		// The array is sized by the numScreens sentinel, so every real enum value has a slot.
		screens = new MetaGameScreen[(int)MetaGameScreen.Screen.numScreens];
		screens[(int)MetaGameScreen.Screen.main] = mainScreenPanel;
		screens[(int)MetaGameScreen.Screen.worldMap] = questScreenPanel;
		screens[(int)MetaGameScreen.Screen.crew] = crewScreenPanel;
		screens[(int)MetaGameScreen.Screen.scienceLab] = scienceLabScreenPanel;
		screens[(int)MetaGameScreen.Screen.itemResearch] = itemResearchScreenPanel;
		screens[(int)MetaGameScreen.Screen.market] = marketScreenPanel;
		screens[(int)MetaGameScreen.Screen.cloningLab] = cloningLabScreenPanel;
		screens[(int)MetaGameScreen.Screen.replicator] = replicatorScreenPanel;
		screens[(int)MetaGameScreen.Screen.shipyard] = shipyardScreenPanel;
	}

	private void Start() {
		currentScreen = screens[(int)MetaGameScreen.Screen.main];
		// Galaxy music plays unless this is a new game whose fifth start question has an answer
		// other than 0 or 1.
		if (MonoSingletonMultiScene<StartGameDialogData>.instance == null || !MonoSingletonMultiScene<StartGameDialogData>.instance.newGame || MonoSingletonMultiScene<StartGameDialogData>.instance.questions[4].answer == 0 || MonoSingletonMultiScene<StartGameDialogData>.instance.questions[4].answer == 1) {
			AudioHandler.instance.PlayMusic(MusicPiece.galaxyScreen, 0);
		}

		if (MonoSingletonMultiScene<StartGameDialogData>.instance != null) {
			titleLabel.text = MonoSingletonMultiScene<StartGameDialogData>.instance.crewName.ToUpper();
		}
        // The trade window is created under uiRoot and moved to the UIMetagame layer; OnDestroy
        // removes it.
        tradeWindowObject = NGUITools.AddChild(uiRoot, tradeWindowPrefab);
        NGUITools.SetLayer(tradeWindowObject, LayerMask.NameToLayer("UIMetagame"));
    }

	protected override void OnDestroy() {
		base.OnDestroy();
		if (tradeWindowObject != null) {
			NGUITools.Destroy(tradeWindowObject);
		}
	}

    /// <summary>
    /// Spawns a copy of the prefab at the target's position, keeping the prefab's rotation, and
    /// destroys it after 4 seconds.
    /// </summary>
    public void SpawnParticleEffect(GameObject particleEffectPrefab, Transform targetTransform) {
	    GameObject particleEffect = (GameObject) Instantiate(particleEffectPrefab, targetTransform.position, particleEffectPrefab.transform.rotation);

	    int marketParticlesLayer = LayerMask.NameToLayer("MetagameParticles");
	    Transform particleTransform = particleEffect.transform;
	    particleEffect.layer = marketParticlesLayer;
	    // Only the root and its direct children are moved to the particle layer; deeper
	    // descendants keep their own layer.
	    for (int i = 0; i < particleTransform.childCount; i++) {
		    particleTransform.GetChild(i).gameObject.layer = marketParticlesLayer;
	    }

	    Destroy(particleEffect, 4f);
    }

    private void Update() {
		// Each frame returns early while any assigned panel has not run Start, so LoadGame only
		// runs after every panel has initialised.
		if (!metaGameLoaded) {
			foreach (var screen in screens) {
				if (screen != null && !screen.hasStarted) {
					return;
				}
			}
			
			MonoSingletonMultiScene<LandingPartyInstantiator>.instance.Clear();
			
			MonoSingletonMultiScene<GameManager>.instance.LoadGame();
			// Once this is set, later frames skip the whole block, so the load pass runs a single
			// time.
			metaGameLoaded = true;

			// If the original galaxy has no ship market, one is created at coordinates 0, 0, 0 and
			// registered as the ship market.
			if (MapManager.instance.originalGalaxy.shipMarket == null) {
				MapManager.instance.originalGalaxy.SetShipMarket((MarketStationTarget)MapTarget.Create(0, 0, 0, MapTargetType.marketStation));
				MapManager.instance.originalGalaxy.shipMarket.GenerateValues(Vector2.zero, MapTargetType.marketStation, false);
				MapManager.instance.originalGalaxy.shipMarket.SetAsShipMarket();
			}

			DisplayScreen(MetaGameScreen.Screen.worldMap, MainScreenHandler.instance.galaxyMapTab);

			MonoSingletonMultiScene<NetworkManager>.instance.UpdateMultiplayerLobbyData();

			// A client reports that loading is finished and sends its tech tree; a host marks its
			// local player as no longer in ship build mode.
			if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				ClientSend.GameState.MetaGameLoadReady();
				ClientSend.GameState.TechnologyTree();
			} else if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
				MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer.SetState(NetPlayer.State.inShipBuildMode, false);
			}

			MonoSingletonMultiScene<LootTableHandler>.instance.ParseLootTables(CrewManager.instance.GetCrewLevel());

            ProgressManager.Event availableEvent = ProgressManager.instance.GetAvailableEvent();
            
            // This else-if chain shows at most one startup item, in this priority: game over, New
            // Game Plus loading, stable wormhole tutorial, pending event tutorial, then the start
            // questions.
            if(MonoSingletonMultiScene<GameManager>.instance.IsGameOver()) {
				CautionBox.instance.Display(Language.GetTranslationByOriginal("GAME OVER"), Language.GetTranslationByOriginal("The entire crew is dead. There is no one left to continue."), ()=>{
					// Confirming the game-over box deletes the save if one is known, then returns
					// to the main menu.
					if(MonoSingletonMultiScene<StartGameDialogData>.instance != null && MonoSingletonMultiScene<StartGameDialogData>.instance.saveFile != null) {
						Debug.Log("Game is over - deleting save file '" + MonoSingletonMultiScene<StartGameDialogData>.instance.saveFile.header.saveName + "'");
						SaveManager.instance.DeleteSave(MonoSingletonMultiScene<StartGameDialogData>.instance.saveFile.header.saveName);
					}
					MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.mainMenu);
				}, Language.GetTranslationByOriginal("RETURN TO MAIN MENU"));
			} else if (MonoSingletonMultiScene<GameManager>.instance.loadingNGPlus) {
				MonoSingletonMultiScene<GameManager>.instance.OnNewGamePlusLoaded();
			} else if (MapManager.instance.galaxy.HasStableWormhole()) {
				TutorialManager.instance.AddTutorialMessage(TutorialMessage.stableWormhole);
			} else if (availableEvent != null && availableEvent.tutorialMessage != TutorialMessage.noMessage) {
                TutorialManager.instance.AddTutorialMessage(availableEvent.tutorialMessage);

                // Only a host or single-player game marks the event as completed.
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                    ProgressManager.instance.SetEventCompleted(availableEvent.eventType, true);
                }
            } else if (!MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && !MonoSingletonMultiScene<GameManager>.instance.answeredStartQuestions) {
                NGUITools.SetActive(mainScreenPanel.gameObject, false);
                NGUITools.SetActive(startGameQuestions, true, false);
            }

            // Called in single player, or by a host once every player has loaded; a client never
            // calls it from here.
            if(!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer || (MonoSingletonMultiScene<NetworkManager>.instance.isHost && MonoSingletonMultiScene<NetworkManager>.instance.host.HasEveryoneLoadedMetaGame())) {
				MonoSingletonMultiScene<GameManager>.instance.OnAllPlayersLoadedMetaGame();
			}
			if(MonoSingletonMultiScene<UIPlayerListPanel>.instance != null) {
				MonoSingletonMultiScene<UIPlayerListPanel>.instance.UpdatePlayerList();
			}

			// Market auto-selection is only scheduled on a host or in single player.
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				StartCoroutine(SelectNearestMarketSometimeInTheFuture());
			}
		}
	}

    private IEnumerator SelectNearestMarketSometimeInTheFuture() {
        // Waits frame by frame until the galaxy map is ready and the current galaxy has a ship
        // market.
        while (!GalaxyMap.instance.galaxyMapReady || MapManager.instance.galaxy.shipMarket == null) {
            yield return null;
        }
        MonoSingletonMultiScene<GameManager>.instance.ship.AutoSelectMarket();
    }

	public void Initialize() {
		DisplayScreen(MetaGameScreen.Screen.worldMap, MainScreenHandler.instance.galaxyMapTab);

		// Only normal difficulty with a fully dead crew starts emergency cloning. Confirming the
		// box opens the cloning lab, clones a member and then schedules the difficulty hint.
		if(MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.normal && CrewManager.instance.IsCrewDead) {
			System.Action callback = delegate() {
				DisplayScreen(MetaGameScreen.Screen.cloningLab);
				CloningLabScreen.instance.SelectCharacter();
				CloningLabScreen.instance.CloneCrewMember(true);
				StartCoroutine(ShowLowerDifficultyWarning());
			};
			CautionBox.instance.Display(Language.GetTranslationByOriginal("ENTIRE CREW IS DEAD"), Language.GetTranslationByOriginal("The ship's computer has detected there is nobody alive, starting the emergency cloning procedure to resume operations."), callback, "OK");
		}

		// The deferred check confirms GameManager still exists, no scene is loading and the
		// meta-game is still current before touching the cloning-lab button.
		Utils.ExecuteAfter(delegate() {
			if (MonoSingletonMultiScene<GameManager>.instance == null) {
				return;
			}
			if (!MonoSingletonMultiScene<GameManager>.instance.IsCurrentlyLoadingScene && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame) {
				// The cloning lab button is active only on normal difficulty; hard difficulty also
				// gets a tooltip explaining this.
				MainScreenHandler.instance.cloningLabButton.isActive = MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.normal;
				if (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.hard) {
					MainScreenHandler.instance.cloningLabButton.tooltipText = Language.GetTranslationByOriginal("Cloning Lab is not available for this difficulty mode.");
				}
			}
		}, 5);
	}

	private IEnumerator ShowLowerDifficultyWarning() {
		yield return new WaitForSeconds(2);
		if (!SettingsManager.instance.lowerDifficultyNotificationDisabled && !MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy) {
			// The setting is switched off before the box is shown, so this hint appears at most
			// once.
			SettingsManager.instance.lowerDifficultyNotificationDisabled = true;
			CautionBox.instance.Display(Language.GetTranslationByOriginal("LOWER DIFFICULTY"), Language.GetTranslationByOriginal("If you find an encounter too difficult, you can use the dropdown menu in Galaxy Map to lower the difficulty at any time."), null, Language.GetTranslationByOriginal("OK"));
		}
	}

	/// <summary>
	/// Un-toggles the previous tab before toggling the new one; passing no tab leaves none
	/// highlighted.
	/// </summary>
	public void DisplayScreen(MetaGameScreen.Screen screen, UIMainWindowTab tab = null) {
		if (currentTab != null) {
			currentTab.toggled = false;
		}
		currentTab = tab;
		if (tab != null) {
			tab.toggled = true;
		}

		if (currentScreen != null) {
			currentScreen.Hide();
		}

		// The new screen is looked up by enum index and may be null, in which case nothing is
		// shown and the title keeps its old text.
		currentScreen = screens[(int)screen];

		if (currentScreen != null) {
			currentScreen.Display();
			titleLabel.text = currentScreen.title;

			// The main panel shows the crew name in upper case instead of its own title.
			if (currentScreen == mainScreenPanel && MonoSingletonMultiScene<StartGameDialogData>.instance != null) {
				titleLabel.text = MonoSingletonMultiScene<StartGameDialogData>.instance.crewName.ToUpper();
			}
		}
	}

	public void DisableMetaGame() {
		mainScreenPanel.gameObject.SetActive(false);
	}
}
