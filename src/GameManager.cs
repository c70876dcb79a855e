/*
 * Acts as the persistent game controller across scenes. Awake creates the manager singletons, and
 * Update drives their per-frame processing, map target updates, input, and the blocking events
 * that only run in combat. LoadGame takes one of three paths: it builds a fresh game from the
 * start dialog answers, re-broadcasts a game that is already loaded, or restores a save and
 * possibly resumes straight into a saved combat map. LoadScene records sceneToBeLoaded and starts
 * the loading screen; OnLevelWasLoaded then sets up the scene that arrived and updates
 * currentScene, so the two fields differ while a load is in flight. Local and multiplayer copies
 * of playthrough, difficulty, gems and unique-event records sit side by side, and client status on
 * NetworkManager picks which copy readers see.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;

/// <summary>
/// Derives from MonoSingletonMultiScene, so other code reaches it through
/// MonoSingletonMultiScene&lt;GameManager&gt;.instance. The isInstance checks in Awake, OnDestroy
/// and OnLevelWasLoaded keep duplicate copies from creating or tearing down the shared managers.
/// </summary>
public class GameManager : MonoSingletonMultiScene<GameManager> {
  
  /// <summary>
  /// OnLevelWasLoaded casts the loaded build index straight to this enum, so the member order is
  /// read as build order: index 0 is mainMenu, 1 is metaGame and 2 is combatMode.
  /// </summary>
  public enum Scene {
    mainMenu,
    metaGame,
    combatMode,
    endCredits,
    empty
  }

  /// <summary>
  /// combat is the default. Both idle and builder count as map view mode, and builder alone also
  /// makes shipBuilder true.
  /// </summary>
  public enum ShipMode {
    combat,
    idle,
    builder
  }
  
  public delegate void OnPauseCB(bool paused);
  /// <summary>
  /// Raised by SetPaused with the new state. OnLevelWasLoaded sets this event to null, so
  /// subscribers must register again after every scene load.
  /// </summary>
  public event GameManager.OnPauseCB OnPause;
  public delegate void OnSceneChangeCB(GameManager.Scene scene);
  /// <summary>
  /// Raised at the end of OnLevelWasLoaded with the scene that just became current. Unlike OnPause,
  /// this event is not cleared on scene load.
  /// </summary>
  public event GameManager.OnSceneChangeCB OnSceneChange;

  [HideInInspector] public bool ApplicationHasFocus = true;

  /// <summary>
  /// Set true for a non-tutorial new game, by LeaveTutorialGalaxy, and when a non-client generates
  /// a fresh galaxy during a galaxy change. Nothing in this class sets it back to false.
  /// </summary>
  private bool currentlyNewGame = false;
  public bool wasNewGame { get { return currentlyNewGame; } }
	/// <summary>
	/// Backing field for gameCurrentlyInTutorialGalaxy. Writes go through that property so that
	/// each change is logged.
	/// </summary>
	bool lol = false;
	bool gameCurrentlyInTutorialGalaxy
	{
		get {
			return this.lol;
		}
		set {
			this.lol = value;
			Debug.Log ("gameCurrentlyInTutorialGalaxy value set: " + value);
		}
	}

	/// <summary>
	/// Read-only public view of the tutorial flag. It is set in StartNewGame from the tutorial
	/// setting and cleared by LeaveTutorialGalaxy.
	/// </summary>
	public bool currentlyInTutorialGalaxy { get {	return gameCurrentlyInTutorialGalaxy; } }

  /// <summary>
  /// Set by LeaveTutorialGalaxy and StartNewGamePlus before they load metaGame. While it is set,
  /// OnLevelWasLoaded processes metaGame even if metaGame is already current, rebuilds the galaxy,
  /// and then clears the flag.
  /// </summary>
  bool changingGalaxy = false;
  public bool galaxyIsBeingChanged { get { return changingGalaxy; } }
  
  /// <summary>
  /// True from StartNewGamePlus until OnNewGamePlusLoaded is called.
  /// </summary>
  bool isLoadingNGPlus = false;
  public bool loadingNGPlus { get { return isLoadingNGPlus; } }
  
  bool hasAnsweredStartQuestions = false;
  public bool answeredStartQuestions { get { return hasAnsweredStartQuestions; } }
  
	public GameObject[] mapPrefabs;
	/// <summary>
	/// True until the first OnLevelWasLoaded call that gets past its early returns. While it is
	/// true, InitMetaGameData adds the science lab technologies. Afterwards the metaGame branch of
	/// OnLevelWasLoaded adds them instead, and also instantiates the galaxy map.
	/// </summary>
	private bool startedFromThisScene = true;

	/// <summary>
	/// Fetched with GetComponent in Awake, so the Ship component must sit on the same GameObject as
	/// this manager.
	/// </summary>
	private Ship shipInstance;
	public Ship ship { get { return shipInstance; } }
  
  /// <summary>
  /// Assigned only when Awake finds no AstarPath in the loaded scenes; otherwise the field keeps
  /// whatever reference it already had.
  /// </summary>
  public AstarPath aStar;
  
  private CrewManager crewManager;
  private InventoryManager inventoryManager;
  private SaveManager saveManager;
  private ResearchManager researchManager;
  private CloningLabManager cloningLabManager;
  private ReplicatorManager replicatorManager;
  private InputManager inputManager;

  public GameObject miniMapPrefab;
	private GameObject miniMapObject;
	/// <summary>
	/// Set when saveManager.LoadGame succeeds. If it is still false at the end of the save branch,
	/// LoadGame falls back to StartNewGame.
	/// </summary>
	private bool saveFileLoaded = false;
	
  public void OnApplicationFocus(bool focusStatus)
  {
      ApplicationHasFocus = focusStatus;
  }

	/// <summary>
	/// Awake sets sceneToBeLoaded to metaGame while currentScene keeps its default of mainMenu, so
	/// a load counts as pending until the first OnLevelWasLoaded call sets currentScene.
	/// </summary>
	private Scene currentScene;
	private Scene sceneToBeLoaded;
  public Scene scene { get { return currentScene; } }
  /// <summary>
  /// True while the scene requested by LoadScene differs from the scene OnLevelWasLoaded last
  /// recorded.
  /// </summary>
  public bool IsCurrentlyLoadingScene { get { return currentScene == sceneToBeLoaded ? false : true; } }
  
  private bool gameLoaded = false;
  public bool loaded { get { return gameLoaded; } }
  
  /// <summary>
  /// Set from outside through SetErrorOccuredDuringLoading. Once set, a failed save load in
  /// LoadGame goes back to the main menu, and AutoSave returns before writing anything.
  /// </summary>
  private bool hasErrorOccuredDuringLoading = false;
  
  private bool isPaused = false;
  public bool paused { get { return isPaused; } }
  /// <summary>
  /// Returns the same field as paused.
  /// </summary>
  public bool actuallyPaused { get { return isPaused; } }
  
  /// <summary>
  /// AutoSave adds whole seconds elapsed since gameSessionStarted to this value. For example, 3600
  /// stored plus 90.7 seconds this session gives 3690.
  /// </summary>
  private long gamePlaytimeBeforeThisSession = 0;
  /// <summary>
  /// A realtimeSinceStartup timestamp, reset whenever a game is started or loaded, so time spent in
  /// earlier sessions is counted only through playtimeBeforeThisSession.
  /// </summary>
  private float gameSessionStarted = 0.0f;
  public long playtimeBeforeThisSession { get { return gamePlaytimeBeforeThisSession; } }
  public float sessionStarted { get { return gameSessionStarted; } }
  
  private ShipMode shipMode = ShipMode.combat;
  public bool mapViewMode { get { return shipMode != ShipMode.combat; } }
  public bool shipBuilder { get { return shipMode == ShipMode.builder; } }
  
  /// <summary>
  /// Cleared by OnUnloadScene whenever combatMode is unloaded.
  /// </summary>
  private ShipEvent eventForShip = null;
  public ShipEvent shipEvent { get { return eventForShip; } }
  public bool shipEventSet { get { return shipEvent != null; } }
  
  private ShipData currentlyVisitedShip = null;
  public ShipData currentShip { get { return currentlyVisitedShip; } }

	/// <summary>
	/// The target counts as set when either the id is not -1 or an object is stored.
	/// LoadSavedMapTarget prefers the object over the id, and it resets the target, the id and the
	/// landing party list whether it succeeds or fails.
	/// </summary>
	private MapTarget loadedMapTarget = null;
	private int loadedMapTargetID = -1;
	private byte[] loadedLandingParty = null;
	public byte[] loadedLandingPartyList { get { return loadedLandingParty; } }
	public bool isLoadedMapTargetSet { get { return loadedMapTargetID != -1 || loadedMapTarget != null; } }
	
  /// <summary>
  /// Each dictionary maps an event identifier to the map target id where the event was completed.
  /// The multiplayer copy is written by AddCompletedMultiplayerUniqueEvent and cleared for clients
  /// by StartNewGamePlus.
  /// </summary>
  private Dictionary<int, ushort> uniqueEventsCompleted = null;
  private Dictionary<int, ushort> multiplayerUniqueEventsCompleted = null;
  public Dictionary<int, ushort> uniqueEvents { get { return uniqueEventsCompleted; } }
  public Dictionary<int, ushort> multiplayerUniqueEvents { get { return multiplayerUniqueEventsCompleted; } }
  /// <summary>
  /// Clients read and write the multiplayer dictionary; everyone else uses the local one. The
  /// unique-event methods below go through this property, except
  /// AddCompletedMultiplayerUniqueEvent.
  /// </summary>
  private Dictionary<int, ushort> completedEvents {
    get {
      if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        return multiplayerUniqueEventsCompleted;
      else
        return uniqueEventsCompleted;
    }
  }
  
  public List<EnemyEncounterGroup> firstEncountersHad = null;
  
  bool isFinalBossActive = false;
  /// <summary>
  /// Set in LoadGame from the local gems and cleared by StartNewGamePlus; other code may also set
  /// it through this property.
  /// </summary>
  public bool finalBossActive { get { return isFinalBossActive; } set { isFinalBossActive = value; } }
  
  private byte currentPlaythrough = 1;
  /// <summary>
  /// Starts at 1 and is increased by StartNewGamePlus on non-clients. Clients see the multiplayer
  /// value instead.
  /// </summary>
  public byte playthrough { get { return MonoSingletonMultiScene<NetworkManager>.instance.isClient ? multiplayerCurrentPlaythrough : currentPlaythrough; } }
  public byte localPlaythrough { get { return currentPlaythrough; } }
  private byte multiplayerCurrentPlaythrough = 1;
  
  private byte currentPlaythroughStartLevel = 1;
  /// <summary>
  /// Holds the crew level at the start of the current playthrough, captured in StartNewGamePlus.
  /// Clients read the multiplayer value.
  /// </summary>
  public byte playthroughStartLevel
  {
    get {
      return MonoSingletonMultiScene<NetworkManager>.instance.isClient ?
        multiplayerCurrentPlaythroughStartLevel : currentPlaythroughStartLevel;
    }
  }
  public byte localPlaythroughStartLevel { get { return currentPlaythroughStartLevel; } }
  private byte multiplayerCurrentPlaythroughStartLevel = 1;
  /// <summary>
  /// Stores both values as given, with no range checks.
  /// </summary>
  public void SetCurrentPlaythrough(byte playthrough, byte startLevel) {
    this.currentPlaythrough = playthrough;
    this.currentPlaythroughStartLevel = startLevel;
  }
  public void SetCurrentMultiplayerPlaythrough(byte playthrough, byte startLevel) {
    this.multiplayerCurrentPlaythrough = playthrough;
    this.multiplayerCurrentPlaythroughStartLevel = startLevel;
  }
  
  /// <summary>
  /// gameDifficulty drives the rules: the cloning lab, hard-mode removal of dead crew on save, and
  /// IsGameOver. localGameDifficulty keeps this player's own choice. A client loading a save
  /// updates only the local value, so the two can differ.
  /// </summary>
  private Difficulty gameDifficulty = 0;
  private Difficulty localGameDifficulty = 0;
  public Difficulty difficulty { get { return gameDifficulty; } }
  public Difficulty actualDifficulty { get { return localGameDifficulty; } }
  /// <summary>
  /// Indexed by the numeric Difficulty value.
  /// </summary>
  private static readonly string[] difficultyNames =
  {
    "Normal",
    "Hard",
    "Any difficulty"
  };
  public int CarePackagesCollected = 0;
  public bool DistressKentVisited = false; // did the player go interact with the Kent distress scene
  private DistressType distressEventType = DistressType.none;
  public DistressType distressType { get { return distressEventType; } }
  /// <summary>
  /// Also refreshes the cloning tech and the cloning lab button, so TechTree.local and
  /// MainScreenHandler must already exist when this is called. Pass setActualDifficulty to
  /// overwrite the local choice as well.
  /// </summary>
  public void SetDifficulty(Difficulty difficulty, bool setActualDifficulty = false) {
    this.gameDifficulty = difficulty;
    
    // Lets cloning lab use the cloning cost techs for free, but only if on a normal difficulty
    TechTree.local.basicCloCha.SetAchieved(gameDifficulty == Difficulty.normal, true);
    // Can't use the cloning lab in hard mode
    MainScreenHandler.instance.cloningLabButton.isActive = gameDifficulty == Difficulty.normal;
    
    if (setActualDifficulty)
      this.localGameDifficulty = difficulty;
  }

  /// <summary>
  /// A value of 1 returns "Hard" and 2 returns "Any difficulty". Any value above 2 returns an empty
  /// string.
  /// </summary>
  public static string GetDifficultyName(Difficulty difficulty) {
    if ((int)difficulty <= 2) {
      return difficultyNames[(int)difficulty];
    }
    return string.Empty;
  }

  /// <summary>
  /// Awake creates localAbyssGems with (0, 0). abyssGems is set only through
  /// SetMultiplayerAbyssGems, and while it is non-null it takes precedence in gems.
  /// </summary>
  AbyssGemHandler localAbyssGems;
  AbyssGemHandler abyssGems;
  public AbyssGemHandler gems { get { return abyssGems ?? localAbyssGems; } }
  public AbyssGemHandler localGems { get { return localAbyssGems; } }
  
  public void SetAbyssGems(AbyssGemHandler gems) {
    this.localAbyssGems = gems;
  }
  
  public void SetMultiplayerAbyssGems(AbyssGemHandler gems) {
    this.abyssGems = gems;
  }
  
  /// <summary>
  /// A timeScale of 0 stops all scaled time. In the tutorial, a pause counts toward the tutorial
  /// step only once tactical mode has been taught.
  /// </summary>
  public void SetPaused(bool paused) {
    isPaused = paused;
    Time.timeScale = this.paused ? 0.0f : 1.0f;
    
    if (paused && currentlyInTutorialGalaxy) {
      if (TutorialManager.instance.hasLearnedAboutTacticalMode)
        TutorialManager.instance.hasPausedTheGame = true;
    }
    if (OnPause != null) {
      OnPause(this.paused);
    }
  }
  
  /// <summary>
  /// With no NetworkManager present, the method loads the main menu, destroys this object and
  /// restores the time scale, then returns before base.Awake runs. Otherwise base.Awake decides
  /// whether this is the singleton copy, and only that copy creates the managers.
  /// </summary>
  protected override void Awake() {
    if (MonoSingletonMultiScene<NetworkManager>.instance == null) {
      Application.LoadLevel("TestMainMenu");
      Destroy(gameObject);
      Time.timeScale = 1f;
      return;
    }
    
    base.Awake();
    if (!isInstance) return;
    
    crewManager = Singleton<CrewManager>.CreateInstance();
    inventoryManager = Singleton<InventoryManager>.CreateInstance();
    Singleton<MapManager>.CreateInstance();
    saveManager = Singleton<SaveManager>.CreateInstance();
    researchManager = Singleton<ResearchManager>.CreateInstance();
    cloningLabManager = Singleton<CloningLabManager>.CreateInstance();
    replicatorManager = Singleton<ReplicatorManager>.CreateInstance();
    inputManager = Singleton<InputManager>.CreateInstance();
    // SettingsManager is created only when missing, whereas the managers above are created on
    // every Awake of the singleton copy.
    if (Singleton<SettingsManager>.instance == null) Singleton<SettingsManager>.CreateInstance();
    shipInstance = (Ship)GetComponent<Ship>();
    QualityTable.InitializeDefaultTables();
    uniqueEventsCompleted = new Dictionary<int, ushort>();
    multiplayerUniqueEventsCompleted = new Dictionary<int, ushort>();
    
    // Adds a pathfinding component to this object only when no AstarPath exists yet, and limits
    // its logging to errors.
    if (FindObjectsOfType(typeof(AstarPath)).Length < 1) {
      aStar = gameObject.AddComponent<AstarPath>();
      aStar.logPathResults = PathLog.OnlyErrors;
    }
    
    blockingEvents = new List<RandomEvent>();
    blockingEventArrows = new Dictionary<RandomEvent, PointyArrow>();
    localAbyssGems = new AbyssGemHandler(0, 0);
    sceneToBeLoaded = Scene.metaGame;
  }
	
	/// <summary>
	/// Gives the ship a default layout from template -1 with a random name before any save is
	/// loaded. The minimap is marked DontDestroyOnLoad so it survives scene changes.
	/// </summary>
	private void Start() {
    ship.SetShipData(new ShipData(MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplate(-1), Utils.GetRandomShipName()), false);
    MonoSingletonMultiScene<LootTableHandler>.instance.ParseLootTables(100);
		GalaxyMap.instance.Initialize();
		
		miniMapObject = (GameObject)Instantiate(miniMapPrefab, Vector3.zero, Quaternion.identity);
		DontDestroyOnLoad(miniMapObject);
	}

  /// <summary>
  /// Copies that are not the singleton return at once, so they leave the shared managers alone.
  /// SaveManager, InputManager and SettingsManager are not destroyed here.
  /// </summary>
  protected override void OnDestroy() {
    if (!isInstance) return;
    base.OnDestroy();
    
    if (MonoSingletonMultiScene<ChatWindow>.instance != null)
      MonoSingletonMultiScene<ChatWindow>.DestroyInstance();
    MonoSingletonMultiScene<UIPlayerListPanel>.DestroyInstance();
    Singleton<CrewManager>.DestroyInstance();
    Singleton<InventoryManager>.DestroyInstance();
    Singleton<MapManager>.DestroyInstance();
    Singleton<ResearchManager>.DestroyInstance();
    Singleton<CloningLabManager>.DestroyInstance();
    Singleton<ReplicatorManager>.DestroyInstance();
    TechTree.DestroyAll();
    
    // Drops every network connection when the game manager goes away, including when
    // LoadScene(mainMenu) destroys it.
    if (MonoSingletonMultiScene<NetworkManager>.instance != null)
      MonoSingletonMultiScene<NetworkManager>.instance.DisconnectAll();
  }
  
	/// <summary>
	/// Runs each frame in this order: research, cloning, replicator, map targets, then input.
	/// Blocking events are processed only while combatMode is current.
	/// </summary>
	private void Update() {
    researchManager.Process();
    cloningLabManager.Process();
    replicatorManager.Process();
    UpdateMapTargets();
    inputManager.Process();
		
		if (currentScene == Scene.combatMode) {
			ProcessBlockingEvents();
		}
    
    // The player list toggles only in multiplayer or when hosting, and only if the panel exists in
    // the current scene.
    if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer ||
        MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
      if (Singleton<InputManager>.instance.GetButton(InputAction.playerList) &&
          MonoSingletonMultiScene<UIPlayerListPanel>.instance != null)
        MonoSingletonMultiScene<UIPlayerListPanel>.instance.Toggle();
    }
	}
	
	/// <summary>
	/// There are three paths. The start dialog flags a new game, the game is already loaded so crew
	/// and items are just broadcast again, or a save is restored. The save path can resume directly
	/// into a saved combat map, or fall back to starting a new game.
	/// </summary>
	public void LoadGame() {
    if (MonoSingletonMultiScene<StartGameDialogData>.instance != null &&
        MonoSingletonMultiScene<StartGameDialogData>.instance.newGame)
    {
      StartNewGame();
      Singleton<InventoryManager>.instance.OnPostLoadGameData();
			
			Debug.Log(currentlyInTutorialGalaxy);

      if (currentlyInTutorialGalaxy)
      {
        MonoSingleton<MetaGameHandler>.instance.DisableMetaGame();
        // The tutorial uses an ad-hoc map target with id -1 as the current map, with every crew
        // member selected for the landing party.
        MapTarget target = new MapTarget(0, 0, 0);
	      target.SetID(-1);
  	    target.SetValues("Company Training Facility", UnityEngine.Random.Range(0, int.MaxValue), 0, 1, false, MapTargetType.tutorialZone, 2, 0.0f);
        Singleton<MapManager>.instance.SetCurrentMap(target);
        MonoSingletonMultiScene<LandingPartyInstantiator>.instance.SelectAll();
      }
			else
			{
				Debug.Log("settasin tän paskakasan");
				currentlyNewGame = true;
			}
			
      // gameLoaded is set and the start dialog's new-game flag is cleared before InitMetaGameData,
      // so a second LoadGame call takes the broadcast path instead.
      gameLoaded = true;
      MonoSingletonMultiScene<StartGameDialogData>.instance.SetAsNewGame(false);
      InitMetaGameData();
      // Only the tutorial goes straight into combat. A regular new game stays in the metagame
      // scene that is already loading.
      if (currentlyInTutorialGalaxy) {
        SetShipMode(ShipMode.combat);
        LoadScene(Scene.combatMode, true);
      }
      gameSessionStarted = Time.realtimeSinceStartup;
      return;
    }
    
    // The game is already in memory, for example after returning to metaGame. Crew and items are
    // broadcast again and nothing else is reloaded.
    if (gameLoaded) {
      crewManager.BroadcastCrewMembers();
      inventoryManager.BroadcastItems();
      return;
    }
    
		// The save chosen in the start dialog is used when the dialog exists; otherwise
		// SaveManager supplies one when called with null.
		SaveFile<PrivateersSaveHeader> saveFile = null;
    if (MonoSingletonMultiScene<StartGameDialogData>.instance != null)
      saveFile = MonoSingletonMultiScene<StartGameDialogData>.instance.saveFile;
    else
      saveFile = Singleton<SaveManager>.instance.GetSaveFile(null);
		if (saveFile != null) {
			Debug.Log("Attempting to load game '" + saveFile.header.saveName + "'");
			if (saveManager.LoadGame(saveFile)) {
				saveFileLoaded = true;
				localGameDifficulty = saveFile.header.difficulty;
        // A client takes only its local difficulty from the header, keeps gameDifficulty as the
        // host's, and sends its start question answers.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				  gameDifficulty = saveFile.header.difficulty;
        } else {
          ClientSend.GameState.StartQuestionAnswers();
        }
				
				// A save with no planets gets a fresh random galaxy. The seed is clock ticks cast
				// from long to int, which in the default unchecked context keeps the low 32 bits,
				// so the seed can be negative.
				if (Singleton<MapManager>.instance.galaxy.planets.Count == 0) {
					Debug.Log("Attempting to instantiate a galaxy with no planets, creating new galaxy");
					GalaxyMap.instance.Initialize();
					int seed = (int)System.DateTime.Now.Ticks;
					GalaxyMap.instance.CreateRandomGalaxyMap(seed);
					GalaxyMap.instance.RefreshAStarGrid();
				} else {
					GalaxyMap.instance.InstantiateGalaxyMap();
				}
			} else if (hasErrorOccuredDuringLoading) {
        string errString = string.Format(Language.GetTranslationByOriginal("Detected an error while trying to load {0}."), saveFile.name);
        string detailString = Language.GetTranslationByOriginal("Please report this to Mantis and attach your save and output_log.txt to the issue.");
				Debug.LogError("Detected an error while trying to load save '" + saveFile.header.saveName + "', returning to main menu to avoid corruption");
        MonoSingletonMultiScene<NetworkManager>.instance.HandleGenericError(string.Format("{0}\n\n{1}", errString, detailString));
        saveFile.Close();
        Application.LoadLevel("testmainmenu");
        return;
			}
			gamePlaytimeBeforeThisSession = saveFile.header.playTime;
			gameSessionStarted = Time.realtimeSinceStartup;
      saveFile.Close();
			
			// A ship event restored from the save gets its distress scene rebuilt. When the event
			// has no ship data of its own, the player's ship is used.
			if (shipEvent != null) {
				currentlyVisitedShip = shipEvent.shipData ?? ship.playerShip;
				MonoSingleton<DistressHandler>.instance.SetDistressEvent(
          shipEvent,
          shipEvent.shipData ?? ship.playerShip,
          UnityEngine.Random.Range(0, int.MaxValue),
          Singleton<CrewManager>.instance.GetCrewLevel()
        );
			}
			
      finalBossActive = localGems.IsFinalBossActive();
			// Only non-clients resume directly into a saved map. On success, SetDifficulty
			// reapplies the difficulty rules and the method returns, since LoadSavedMapTarget has
			// already run InitMetaGameData and started the combat load.
			if (isLoadedMapTargetSet && !MonoSingletonMultiScene<NetworkManager>.instance.isClient && LoadSavedMapTarget()) {
				SetDifficulty(difficulty);
				return;
			}
		}
		
		// Reached when there was no save, or when the save failed to load without the error flag.
		if (!saveFileLoaded) {
			Debug.Log("Starting a new game");
			gamePlaytimeBeforeThisSession = 0;
			gameSessionStarted = Time.realtimeSinceStartup;
			StartNewGame();
		}
    
    // Reapplies the current difficulty so the cloning tech and button match a loaded save.
    SetDifficulty(difficulty);
    InitMetaGameData();
		gameLoaded = true;
	}
	
	/// <summary>
	/// Resolves the saved target from the stored object, or else through MapManager by id. An
	/// unknown target logs an error, clears the saved state and returns false, so LoadGame
	/// continues into the metagame. This method expects the landing party list to have been set
	/// along with the target.
	/// </summary>
	private bool LoadSavedMapTarget() {
		MapTarget target = loadedMapTarget;
		if (target == null) {
			target = Singleton<MapManager>.instance.GetMapTarget(loadedMapTargetID, true);
		}
		if (target == null) {
			Debug.LogError("Saved map target does not exist and it can't be loaded! " + loadedMapTargetID);
			loadedMapTargetID = -1;
			loadedMapTarget = null;
      loadedLandingParty = null;
			return false;
    }
    
    MonoSingleton<MetaGameHandler>.instance.DisableMetaGame();
    
    Singleton<SettingsManager>.instance.StoreCrewLevel();
    target.RefreshMapTargetLevel();
    Singleton<MapManager>.instance.SetCurrentMap(target);
    
    // Each saved byte is matched against crew member ids. Ids with no matching crew member are
    // skipped.
    foreach (byte id in loadedLandingParty) {
      byte dudeIndex = id;
      CrewMember member = crewManager.crew.Find(delegate(CrewMember c) {
        return c.id == dudeIndex;
      });
      if (member != null)
        MonoSingletonMultiScene<LandingPartyInstantiator>.instance.AddMember(member);
    }

		// Mirrors the completion steps of the tutorial new-game path: mark the game loaded, clear
		// the new-game flag, init meta data, then go straight to combat.
		gameLoaded = true;
		MonoSingletonMultiScene<StartGameDialogData>.instance.SetAsNewGame(false);
    InitMetaGameData();
    SetShipMode(ShipMode.combat);
    LoadScene(Scene.combatMode, true);
    gameSessionStarted = Time.realtimeSinceStartup;
    
    // Cleared after use so the saved map is not resumed a second time.
    loadedMapTargetID = -1;
    loadedMapTarget = null;
    loadedLandingParty = null;
    return true;
	}
	
	/// <summary>
	/// Start dialog answers drive the setup: question 4 answer 0 turns tutorials on, and question 0
	/// answer 0 picks normal difficulty, with any other answer picking hard. The tutorial flag then
	/// decides the starting crew, the extra items and which galaxy is built.
	/// </summary>
	private void StartNewGame() {
    if (MonoSingletonMultiScene<StartGameDialogData>.instance.questions[4].answer == 0) {
      Singleton<SettingsManager>.instance.SetTutorial(true);
    } else {
      Singleton<SettingsManager>.instance.SetTutorial(false);
    }
    
    gameDifficulty = MonoSingletonMultiScene<StartGameDialogData>.instance.questions[0].answer == 0 ?
      Difficulty.normal : Difficulty.hard;
    localGameDifficulty = gameDifficulty;
    
    // The tech tree must exist before basicCloCha is touched on the next line.
    TechTree.Create(UnityEngine.Random.seed);
    
    // Lets cloning lab use the cloning cost techs for free, but only if on a normal difficulty
    TechTree.local.basicCloCha.SetAchieved(gameDifficulty == Difficulty.normal, true);
    // Can't use the cloning lab in hard mode
    MainScreenHandler.instance.cloningLabButton.isActive = gameDifficulty == Difficulty.normal;

		if (Singleton<SettingsManager>.instance.tutorials) {
      gameCurrentlyInTutorialGalaxy = true;
    } else {
      gameCurrentlyInTutorialGalaxy = false;
		}

    // The tutorial gets one fixed medic and one fixed vanguard; a regular game gets two random
    // crew members.
    if (currentlyInTutorialGalaxy) {
      Singleton<CrewManager>.instance.CreateRandom(1, true, CrewManager.CrewMemberTypes.TutorialMedic);
      Singleton<CrewManager>.instance.CreateRandom(1, true, CrewManager.CrewMemberTypes.TutorialVanguard);
    } else {
      Singleton<CrewManager>.instance.CreateRandom(1, true);
      Singleton<CrewManager>.instance.CreateRandom(1, true);
    }

    // Two exceptional and two poor research reports go straight into the crafting cube.
    InventoryItem qdtItem1 = Singleton<InventoryManager>.instance.CreateRandomFromModel(
      "QDT Research Report #1", 1, new QualityTable(ItemQuality.exceptional), true, true, true, true);
    InventoryItem qdtItem2 = Singleton<InventoryManager>.instance.CreateRandomFromModel(
      "QDT Research Report #2", 1, new QualityTable(ItemQuality.exceptional), true, true, true, true);
    InventoryItem qdtItem3 = Singleton<InventoryManager>.instance.CreateRandomFromModel(
      "QDT Research Report #3", 1, new QualityTable(ItemQuality.poor), true, true, true, true);
    InventoryItem qdtItem4 = Singleton<InventoryManager>.instance.CreateRandomFromModel(
      "QDT Research Report #4", 1, new QualityTable(ItemQuality.poor), true, true, true, true);
    Singleton<InventoryManager>.instance.CraftingCube.AddInventoryItem(qdtItem1);
    Singleton<InventoryManager>.instance.CraftingCube.AddInventoryItem(qdtItem2);
    Singleton<InventoryManager>.instance.CraftingCube.AddInventoryItem(qdtItem3);
    Singleton<InventoryManager>.instance.CraftingCube.AddInventoryItem(qdtItem4);

		// ship combat tools									Nanobot injector										Automatic reloader									Kinetic shield													Target marker											Weapon jammer
		Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.tool, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1 && x.lootName == "Nanobot Injector"; }, null, QualityTable.startItem, true, true, true, true);
		Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.tool, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1 && x.lootName == "Automatic Reloader"; }, null, QualityTable.startItem, true, true, true, true);
		Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.tool, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1 && x.lootName == "Kinetic Shield"; }, null, QualityTable.startItem, true, true, true, true);
		Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.tool, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1 && x.lootName == "Target Marker"; }, null, QualityTable.startItem, true, true, true, true);
		Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.tool, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1 && x.lootName == "Weapon Jammer"; }, null, QualityTable.startItem, true, true, true, true);

    // One melee and one ranged starting weapon. The filter casts every candidate to WeaponItem, so
    // it relies on weapon-type loot being WeaponItem.
    Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.weapon, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1 && ((WeaponItem)x).isMelee; }, null, QualityTable.startItem, true, true, true, true);
    Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.weapon, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1 && !((WeaponItem)x).isMelee; }, null, QualityTable.startItem, true, true, true, true);

    Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.armour, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1; }, null, QualityTable.startItem, true, true, true, true);
    Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.helmet, 1, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1; }, null, QualityTable.startItem, true, true, true, true);
    
    // Five extra items from the premium start quality table, each with numTypes as the type
    // argument and the same equippable, item-level-1 filter.
    Predicate<Loot> lootPred = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1; };
    for (int i = 0; i < 5; i++) {
      Singleton<InventoryManager>.instance.CreateRandom(
        InventoryItem.Type.numTypes, 1, lootPred, null, QualityTable.startItemPremium, true, true, true, true
      );
    }
		
		// The tutorial adds one more Target Marker on top of the one already granted above.
		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy) {
			Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.numTypes, 1, delegate(Loot x) {
				return x.lootName == "Target Marker"
			;}, null, QualityTable.startItem, true, true, true, true);
		}
    
    // The crew level is stored before any galaxy is built. The tutorial uses a fixed override
    // galaxy, and other games get a random map seeded from the clock.
    Singleton<SettingsManager>.instance.StoreCrewLevel();
    int seed2 = (int)System.DateTime.Now.Ticks;
		if (gameCurrentlyInTutorialGalaxy) {
			Singleton<MapManager>.instance.SetOverrideGalaxy(GalaxyMap.GenerateTutorialGalaxy());
		} else {
    	GalaxyMap.instance.CreateRandomGalaxyMap(seed2);
		}
	}
	
	/// <summary>
	/// Meaningful only before the first scene load. After that, OnLevelWasLoaded adds the
	/// technologies for metaGame itself.
	/// </summary>
	private void InitMetaGameData() {
		if (startedFromThisScene)
			ScienceLabScreen.instance.AddTechnologies();
	}
	
	/// <summary>
	/// Runs after each Unity scene load on the singleton copy. It resets the pause state, performs
	/// per-scene setup, records the new current scene, and raises OnSceneChange.
	/// </summary>
	public void OnLevelWasLoaded(int level) {

    if (!isInstance) return;

    OnPause = null;

    var scene = (Scene)level;
    // Loading the scene that is already current is ignored, unless a galaxy change forces a
    // rebuild.
    if (!changingGalaxy && currentScene == scene) return;
    
    Debug.Log("[GameManager] Scene " + scene + " was loaded.");
    isPaused = false;
    switch (scene) {
    // Map prefab resources are released, and the metagame handler is initialised when arriving
    // from another scene or when changing galaxy.
    case Scene.metaGame:
      if (MonoSingletonMultiScene<MapPrefabManager>.instance != null)
        MonoSingletonMultiScene<MapPrefabManager>.instance.UnloadResources();
      if (currentScene != Scene.metaGame || changingGalaxy) {
        MonoSingleton<MetaGameHandler>.instance.Initialize();
      }
      // Non-clients generate a new random galaxy and mark the game as new; clients instantiate the
      // galaxy data they already hold. Either way, the A* grid is refreshed afterwards.
      if (changingGalaxy) {
        GalaxyMap.instance.Initialize();
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				  int seed3 = (int)System.DateTime.Now.Ticks;
				  GalaxyMap.instance.CreateRandomGalaxyMap(seed3);
					Debug.Log("settasin tän paskakasan uudelleen");
					currentlyNewGame = true;
        } else {
          GalaxyMap.instance.InstantiateGalaxyMap();
        }
        GalaxyMap.instance.RefreshAStarGrid();
      }
      if (!startedFromThisScene && !changingGalaxy) {
        GalaxyMap.instance.InstantiateGalaxyMap();
      }
      ScienceLabScreen.instance.AddTechnologies();
			if (changingGalaxy)
				changingGalaxy = false;

      // Called on every arrival in metaGame. The teleport flag on the crew manager is also reset
      // here.
      MonoSingletonMultiScene<NetworkManager>.instance.HostGame();
      Singleton<CrewManager>.instance.hasTeleported = false;
      break;
    // The galaxy map is cleaned up. In multiplayer, every player's readyForTeleport state is reset
    // and open trades are cancelled.
    case Scene.combatMode:
      if (GalaxyMap.instance != null)
        GalaxyMap.instance.CleanUp();
      if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer) {
        MonoSingletonMultiScene<NetworkManager>.instance.peer.ResetStateFromEveryone(NetPlayer.State.readyForTeleport);
        if (Singleton<TradeManager>.instance != null)
          Singleton<TradeManager>.instance.CleanupAllTrades();
      }
      researchManager.CleanupOldResearches();
      break;
    default:
      break;
    }
    // From here currentScene matches sceneToBeLoaded, so IsCurrentlyLoadingScene turns false.
    currentScene = scene;
    if (OnSceneChange != null) OnSceneChange(scene);
    startedFromThisScene = false;
    // Blocking events survive only a combatMode load in idle or builder mode; every other scene
    // arrival clears them and their arrows.
    if (scene != Scene.combatMode || !mapViewMode)
      ClearBlockingEvents();
  }
  
  /// <summary>
  /// Locks the networked game, resets the cursor and clears network debug state before asking the
  /// loading screen for the Unity scene that matches each enum value. sceneToBeLoaded is recorded
  /// last, and OnLevelWasLoaded then finishes the switch.
  /// </summary>
  public void LoadScene(Scene scene, bool loadingStraightToCombat = false) {
    Debug.Log("[GameManager] Loading scene " + scene);
    MonoSingletonMultiScene<NetworkManager>.instance.LockGame();
    MonoSingletonMultiScene<CursorManager>.instance.ResetOverrideCursor();
    MonoSingletonMultiScene<CursorManager>.instance.ResetObjectCursor();
    MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
    if (Singleton<NetDebug>.instance != null)
      Singleton<NetDebug>.instance.MapLoadClear();
    switch (scene) {
    case Scene.empty:
      if (currentScene == Scene.metaGame) {
        OnUnloadScene(Scene.metaGame);
      } else if (currentScene == Scene.combatMode) {
        OnUnloadScene(Scene.combatMode);
      }
      LoadingScreenHandler.instance.StartLoading("Empty", loadingStraightToCombat);
      break;
    case Scene.mainMenu:
      // Destroying this object first runs OnDestroy, which tears down the managers and disconnects
      // the network before the main menu loads.
      Destroy(gameObject);
      LoadingScreenHandler.instance.StartLoading("testmainmenu", loadingStraightToCombat);
      break;
    case Scene.metaGame:
      if (currentScene == Scene.metaGame) {
        OnUnloadScene(Scene.metaGame);
      } else if (currentScene == Scene.combatMode) {
        OnUnloadScene(Scene.combatMode);
      }
      LoadingScreenHandler.instance.StartLoading("testmetagame", loadingStraightToCombat);
      break;
    case Scene.combatMode:
      OnUnloadScene(Scene.metaGame);
      // The mission start sound plays only for normal entry into combat, not when a load or
      // tutorial jumps straight in.
      if (!loadingStraightToCombat)
        AudioHandler.instance.PlayUISound(MetagameSound.missionStart);
      LoadingScreenHandler.instance.StartLoading("testscene", loadingStraightToCombat);
      break;
    case Scene.endCredits:
      OnUnloadScene(Scene.metaGame);
      LoadingScreenHandler.instance.StartLoading("EndCredits", loadingStraightToCombat);
      break;
    default:
      break;
    }
    sceneToBeLoaded = scene;
  }
  
  /// <summary>
  /// Only combatMode does anything here: the landing party's formation is kept in settings, and the
  /// ship event is cleared.
  /// </summary>
  private void OnUnloadScene(Scene scene)
  {
    if (scene == Scene.combatMode) {
      Singleton<SettingsManager>.instance.landingPartyFormation
        = MonoSingleton<LandingPartyHandler>.instance.party.formation.formation;
      eventForShip = null;
    }
  }
  
  /// <summary>
  /// Saves on exit through the same path as any other autosave.
  /// </summary>
  private void OnApplicationQuit() {
    Debug.Log("Program is exiting, triggering auto-save...");
    AutoSave();
  }

  /// <summary>
  /// Skipped entirely after a loading error. The rest cancels any drag in progress, checks that the
  /// player holds all gems, does scene-specific saving work, then writes the save under the crew
  /// name with the total playtime.
  /// </summary>
  public void AutoSave() {
    if (hasErrorOccuredDuringLoading)
      return;

    // If cancelling the drag throws, the dragged item is put back into inventory so that it is
    // included in the save.
    try {
      if (UIInventoryItem.CurrentlyDraggedItem != null) {
        UIInventoryItem.CurrentlyDraggedItem.CancelDragDrop();
      }
    } catch (Exception) {
      if (UIInventoryItem.CurrentlyDraggedItem != null && UIInventoryItem.CurrentlyDraggedItem.item != null) {
        inventoryManager.AddToInventory(UIInventoryItem.CurrentlyDraggedItem.item);
        Debug.LogError("[AutoSave] CancelDragDrop failed, moving currently dragged item '" +
                       UIInventoryItem.CurrentlyDraggedItem.item + "' to an inventory storage");
      }
    }

		// in case of a bug, make sure that players always have all of the gems
    if (localAbyssGems == gems) {
      gems.EnsurePlayerHasAllTheGems();
    }

    // The main menu never saves. metaGame saves directly.
    switch (scene) {
    case Scene.mainMenu: return;
    case Scene.metaGame:
      break;
    case Scene.combatMode:
      // Combat saves wait until InitGame reports the map as initialised. After that, map state is
      // stored, lootable items are cleared, and the landing party order is copied into the crew
      // manager.
      if (MonoSingleton<InitGame>.instance == null || !MonoSingleton<InitGame>.instance.gameInitialized) {
        return;
      }
      
      ((GameMap)MonoSingleton<IMap>.instance).SaveMapState();
      MonoSingletonMultiScene<LootHandler>.instance.lootableItems.Clear();
      MonoSingleton<LandingPartyGrid>.instance.SaveLandingPartyOrderToCrewManager();

			// clear crew members that are dead (should only happen in hard mode)
			if (Singleton<CrewManager>.instance != null && difficulty == Difficulty.hard) {
				// Only on hard difficulty are dead landing party characters removed from the crew
				// before saving.
				foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew) {
					if (character.dead) {
						Singleton<CrewManager>.instance.RemoveMemberFromCrew(character.crewMember);
					}
				}
			}
		break;
    default: break;
    }
		
		// The cast truncates the session seconds before they are added. For example, 120.9 seconds
		// this session on top of 500 stored gives 620.
		long totalPlaytime = gamePlaytimeBeforeThisSession + (long)(Time.realtimeSinceStartup - gameSessionStarted);
		saveManager.SaveGame(MonoSingletonMultiScene<StartGameDialogData>.instance.crewName, totalPlaytime);
		Debug.Log("Saved game '" + MonoSingletonMultiScene<StartGameDialogData>.instance.crewName + "'.");
	}
	
	/// <summary>
	/// Called every frame from Update. Each planet, ship, stronghold and market target is updated
	/// first. Ships flagged toBeRemoved are gathered into a separate list and removed in a second
	/// pass, so galaxy.ships is not changed while it is being enumerated.
	/// </summary>
	private void UpdateMapTargets() {
    foreach (MapTarget planet in Singleton<MapManager>.instance.galaxy.planets)
      planet.UpdateTarget();
    foreach (MapTarget ship in Singleton<MapManager>.instance.galaxy.ships)
      ship.UpdateTarget();
    foreach (MapTarget base1 in Singleton<MapManager>.instance.galaxy.strongholds)
      base1.UpdateTarget();
    foreach (MapTarget shop in Singleton<MapManager>.instance.galaxy.marketStations)
      shop.UpdateTarget();    
    List<MapTarget> shipsToBeRemoved = new List<MapTarget>();
    foreach (MapTarget t in Singleton<MapManager>.instance.galaxy.ships) {
      if (t.toBeRemoved)
        shipsToBeRemoved.Add(t);
    }
    foreach (MapTarget t in shipsToBeRemoved) {
      // The visual enemy ship is removed only while the galaxy map scene is current; the data is
      // removed from the galaxy in every scene.
      if (MonoSingletonMultiScene<GameManager>.instance.scene == Scene.metaGame)
        GalaxyMap.instance.RemoveEnemyShip((EnemyShipTarget)t);
      RemoveShipFromMap(t);
    }
    // Only a non-client updates the ship market, and only while that market is the one being
    // inspected.
    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient &&
        Singleton<MapManager>.instance.galaxy.shipMarket != null) {
      if (Singleton<MapManager>.instance.galaxy.shipMarket ==
          Singleton<MapManager>.instance.inspectedMarket) {
        Singleton<MapManager>.instance.galaxy.shipMarket.UpdateTarget();
      }
    }
	}
	
	private void RemoveShipFromMap(MapTarget target) {
		Singleton<MapManager>.instance.galaxy.RemoveTarget(target);
	}
	
	/// <summary>
	/// The first completion is kept. A later completion of the same event on another target leaves
	/// the stored target id unchanged.
	/// </summary>
	public void AddCompletedUniqueEvent(EventData data, ushort targetID) {
    if (!completedEvents.ContainsKey(data.identifier))
      completedEvents.Add(data.identifier, targetID);
	}
  /// <summary>
  /// Writes the multiplayer dictionary directly, whatever this peer's client status is, and also
  /// keeps the first target id.
  /// </summary>
  public void AddCompletedMultiplayerUniqueEvent(int identifier, ushort targetID) {
    if (!multiplayerUniqueEventsCompleted.ContainsKey(identifier))
      multiplayerUniqueEventsCompleted.Add(identifier, targetID);
  }
	public bool IsUniqueEventCompleted(EventData data) {
    return completedEvents.ContainsKey(data.identifier);
	}
  /// <summary>
  /// With event 7 stored under target 3, asking about target 3 returns true, target 4 returns
  /// false, and an event that was never stored returns false.
  /// </summary>
  public bool IsUniqueEventCompletedOnPlanet(EventData data, ushort targetID) {
    if (!completedEvents.ContainsKey(data.identifier))
      return false;
    return completedEvents[data.identifier] == targetID;
  }
	/// <summary>
	/// Removing an event that is not recorded does nothing.
	/// </summary>
	public void ResetUniqueEvent(EventData data) {
    if (completedEvents.ContainsKey(data.identifier))
      completedEvents.Remove(data.identifier);
	}

	// checks if all the prerequisites are completed
  public bool UniqueEventMeetsPrerequisites(EventData data) {
    // A null or empty prerequisite list always passes. Otherwise every prerequisite must appear in
    // the dictionary chosen by completedEvents.
    if (data.prerequisites == null || data.prerequisites.Count == 0) return true;
    foreach (EventData prerequisite in data.prerequisites) {
      if (!IsUniqueEventCompleted(prerequisite)) {
        return false;
      }
    }
    return true;
  }
	
	public void SetShipMode(ShipMode mode) {
		this.shipMode = mode;
	}
	
	/// <summary>
	/// Sets the ship event and the visited ship together. OnUnloadScene clears the event when
	/// leaving combat, but not the ship.
	/// </summary>
	public void SetShipEvent(ShipEvent e, ShipData ship) {
		this.eventForShip = e;
		this.currentlyVisitedShip = ship;
	}
	
	public void SetCurrentShip(ShipData ship) {
		this.currentlyVisitedShip = ship;
	}
	
	/// <summary>
	/// Either argument may be the empty value (null or -1); LoadSavedMapTarget uses the object when
	/// it is present and the id otherwise.
	/// </summary>
	public void SetLoadedMapTarget(MapTarget target, int id) {
		this.loadedMapTarget = target;
		this.loadedMapTargetID = id;
	}
	
	public void SetLandingPartyList(byte[] list) {
		this.loadedLandingParty = list;
	}
  
  public void OnCombatModeLoaded() {
    if (MonoSingletonMultiScene<UIPlayerListPanel>.instance != null)
      MonoSingletonMultiScene<UIPlayerListPanel>.instance.UpdatePlayerList();
  }
  
  /// <summary>
  /// Builds an ad-hoc map target for the ship, autosaves, makes the target the current map and sets
  /// the ship mode. A host that is not in build mode first collects crew lists from every player
  /// and loads through OnCrewListsReceived; every other case loads combatMode directly.
  /// </summary>
  public void LoadShipScene(ShipData ship, bool buildMode = false)
	{
    currentlyVisitedShip = ship;
    MapTarget playerShip = new MapTarget(0, 0, 0);
    playerShip.SetID(-1);
    if (playerShip == null)
      Debug.Log("playeshippi nulli");
    if (crewManager == null)
      Debug.Log("crewmanager nulli");
    if (ship == null)
      Debug.Log("ship nulli");
    playerShip.SetValues(ship.name, UnityEngine.Random.Range(0, int.MaxValue), 0, Singleton<CrewManager>.instance.GetCrewLevel(), true, MapTargetType.tutorialZone, 6, 1);
    playerShip.mapRevealed = true;
    // The save happens before the current map switches to the ship.
    MonoSingletonMultiScene<GameManager>.instance.AutoSave();
    Singleton<MapManager>.instance.SetCurrentMap(playerShip);
    MonoSingletonMultiScene<GameManager>.instance.SetShipMode(buildMode ? ShipMode.builder : ShipMode.idle);
    // The host fills its own player's crew list and marks itself sentTeamList, so the wait also
    // counts the host and completes once every other player has reported.
    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && !buildMode) {
      HostSend.GameState.RequestTeamList();
      MonoSingletonMultiScene<NetworkManager>.instance.host.WaitForPlayersToReachState(
        NetPlayer.State.sentTeamList, () => OnCrewListsReceived(playerShip)
      );
      NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer;
      player.crew.Clear();
      foreach (CrewMember member in Singleton<CrewManager>.instance.crew)
        player.crew.Add(member);
      player.SetState(NetPlayer.State.sentTeamList, true);
    } else {
      // A client announces that it is entering the ship builder. A host in build mode marks its
      // own state and notifies the trade manager. In single player, only the scene load runs.
      if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        ClientSend.Misc.EnterShipBuilder();
      else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
        MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer.SetState(NetPlayer.State.inShipBuildMode, true);
        if (Singleton<TradeManager>.instance != null)
          Singleton<TradeManager>.instance.OnPlayerEnterShipBuilder(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer);
      }
      MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.combatMode);
    }
	}
  
  /// <summary>
  /// Once every player has sent a crew list, the host resets the sentTeamList and loadedMetaGame
  /// states, broadcasts the team list and the map target with the stored crew level, and waits for
  /// loadedMap before starting the game. It starts its own combat load immediately.
  /// </summary>
  private void OnCrewListsReceived(MapTarget target) {
    MonoSingletonMultiScene<NetworkManager>.instance.host.SetStateForAll(NetPlayer.State.sentTeamList, false);
    MonoSingletonMultiScene<NetworkManager>.instance.host.SetStateForAll(NetPlayer.State.loadedMetaGame, false);
    HostSend.GameState.TeamList();
    Singleton<SettingsManager>.instance.StoreCrewLevel();
    HostSend.GameState.LoadMapTarget(target, Singleton<SettingsManager>.instance.crewLevel, currentShip);
    MonoSingletonMultiScene<NetworkManager>.instance.host.SetStateForAll(NetPlayer.State.loadedMap, false);
    MonoSingletonMultiScene<NetworkManager>.instance.host.WaitForPlayersToReachState(NetPlayer.State.loadedMap,
      () => HostSend.GameState.StartGame()
    );
    MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.combatMode);
  }

	/// <summary>
	/// Tops up the ship's resources to minimums before the real galaxy. For example, 20 matter
	/// becomes 50, while 80 matter stays 80; fuel is raised to 30 and credits to 1000 in the same
	/// way.
	/// </summary>
	public void LeaveTutorialGalaxy() {
		Debug.Log("LeaveTutorialGalaxy()");
		if (MonoSingletonMultiScene<GameManager>.instance.ship.matter < 50) {
			MonoSingletonMultiScene<GameManager>.instance.ship.SetMatter(50);
		}
		if (MonoSingletonMultiScene<GameManager>.instance.ship.fuel < 30) {
			MonoSingletonMultiScene<GameManager>.instance.ship.SetFuel(30);
		}
		if(MonoSingletonMultiScene<GameManager>.instance.ship.credits < 1000) {
			MonoSingletonMultiScene<GameManager>.instance.ship.SetCredits(1000);
		}
		gameCurrentlyInTutorialGalaxy = false;
		Singleton<MapManager>.instance.SetOverrideGalaxy(null);
		changingGalaxy = true; // otherwise it doesn't load the galaxy we just created
		
		TutorialManager.instance.shipManagementTutorial.tutorialFinished = true;
		currentlyNewGame = true; // and also otherwise it does not... set to true for some reason...
		MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.metaGame);
	}
	
  /// <summary>
  /// The host tells the other players to start the credits after beginning its own load.
  /// </summary>
  public void DisplayEndCredits() {
    MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.endCredits);
    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
      HostSend.GameState.StartCredits();
    }
  }
  
  /// <summary>
  /// Non-clients raise the playthrough, record the crew level as its start level, remove bar
  /// patrons, reset gems and progress, and prune unique events; clients only clear their
  /// multiplayer event records. Both then clear the final boss and load metaGame with
  /// changingGalaxy set.
  /// </summary>
  public void StartNewGamePlus() {
    bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
    // Hosting counts only while actually in multiplayer, so a single-player game sends no network
    // message.
    bool isHost = MonoSingletonMultiScene<NetworkManager>.instance.isHost && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer;
    isLoadingNGPlus = true;
    changingGalaxy = true;
    if (!isClient) {
      currentPlaythrough++;
      currentPlaythroughStartLevel = (byte)Singleton<CrewManager>.instance.GetCrewLevel();
      ship.playerShip.RemoveNPC(ShipNPC.numBarPatrons);
      MonoSingletonMultiScene<GameManager>.instance.gems.ResetAllGems();
      // Events marked actuallyUnique stay completed, stored under target id 9999. All other
      // events, and any identifier that FindEvent no longer knows, are dropped.
      List<int> unrepeatableEvents = new List<int>();
      foreach (KeyValuePair<int, ushort> e in uniqueEventsCompleted) {
        EventData eData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(e.Key);
        if (eData == null)
          continue;
        if (eData.actuallyUnique) { // won't reset prologue events
          unrepeatableEvents.Add(e.Key);
        }
      }
      uniqueEventsCompleted.Clear();
      foreach (int eventID in unrepeatableEvents) {
        uniqueEventsCompleted.Add(eventID, 9999);
      }
      MonoSingleton<ProgressManager>.instance.ResetProgress();
    } else {
      multiplayerUniqueEventsCompleted.Clear();
    }
    isFinalBossActive = false;
    
    // An empty galaxy data object is set here; OnLevelWasLoaded generates the new random galaxy
    // because changingGalaxy is set.
    if (!isClient)
      Singleton<MapManager>.instance.SetCurrentGalaxy(new GalaxyMapData());
		
    if (isHost) {
      HostSend.GameState.StartLoadingNewGamePlus();
    }

		MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.metaGame);
  }
  
  /// <summary>
  /// Clears the loading flag, schedules a minimap refresh and queues the tutorial message. Only a
  /// host in multiplayer then sends the galaxy, ship state and new-game-plus notice to the other
  /// players.
  /// </summary>
  public void OnNewGamePlusLoaded() {
    isLoadingNGPlus = false;
		base.StartCoroutine(RefreshMinimapSometimeInTheFuture());
		TutorialManager.instance.AddTutorialMessage(TutorialMessage.newGamePlus, false);
    if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer || !MonoSingletonMultiScene<NetworkManager>.instance.isHost)
      return;
    HostSend.WorldSync.GalaxyMap(null, Singleton<MapManager>.instance.galaxy);
    HostSend.WorldSync.ShipState(null);
    HostSend.GameState.NewGamePlus();
  }

	/// <summary>
	/// Waits one frame at a time until a MiniMap exists, then flags it to refresh once.
	/// </summary>
	private IEnumerator RefreshMinimapSometimeInTheFuture() {
		while (MonoSingletonMultiScene<MiniMap>.instance == null)
			yield return null;
		MonoSingletonMultiScene<MiniMap>.instance.refreshThis = true;
	}
  
  /// <summary>
  /// With no blocking events, the popup is hidden once and the method returns. Otherwise the
  /// controlled character, or the party leader if none is controlled, is checked against each event
  /// room. Standing in one of those rooms shows the waiting-for-players text; standing anywhere
  /// else shows the text asking the player to move.
  /// </summary>
  private void ProcessBlockingEvents() {
    if (blockingEvents.Count == 0) {
      if (eventBlocking) {
        MonoSingleton<CombatPopupWindow>.instance.Hide();
        eventBlocking = false;
      }
      return;
    }
    Character actualLandingPartyLeader = MonoSingleton<LandingPartyHandler>.instance.party.GetControlledCharacter() ?? MonoSingleton<LandingPartyHandler>.instance.party.leader;
    bool areWeNotAtOk = true;
    eventBlocking = true;
    foreach (RandomEvent e in blockingEvents) {
      if (e.eventRoom == actualLandingPartyLeader.currentRoom) {
        areWeNotAtOk = false;
        break;
      }
    }
    string labelText = areWeNotAtOk ? Language.GetTranslationByOriginal("Your presence is required elsewhere") : Language.GetTranslationByOriginal("All players must be present to continue");
    MonoSingleton<CombatPopupWindow>.instance.Display(labelText, 0, false);
  }

  /// <summary>
  /// Events that hold up play until players gather in the event room. Each event has a pointing
  /// arrow in blockingEventArrows.
  /// </summary>
  private List<RandomEvent> blockingEvents;
  private bool eventBlocking;
  private Dictionary<RandomEvent, PointyArrow> blockingEventArrows;

  /// <summary>
  /// Duplicate events are ignored. The host forwards the addition to the other players. The arrow
  /// is sized from half the room's width.
  /// </summary>
  public void AddBlockingEvent(RandomEvent e) {
    if (blockingEvents.Contains(e)) return;
    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
      HostSend.WorldSync.AddBlockingEvent(e);
    blockingEvents.Add(e);
    if (!blockingEventArrows.ContainsKey(e)) {
      PointyArrow arrow = PointyArrowSystem.instance.PointAt(e.eventRoom.gameObject, null,
        PointyArrow.RotationModes.FromScreenCenter, 0.5f * e.eventRoom.boundaries.width, 0.25f);
      blockingEventArrows.Add(e, arrow);
    }
  }
  /// <summary>
  /// Unknown events are ignored. The host forwards the removal, and the arrow is flagged for
  /// deletion before its entry is dropped.
  /// </summary>
  public void RemoveBlockingEvent(RandomEvent e) {
    if (!blockingEvents.Contains(e)) return;
    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
      HostSend.WorldSync.RemoveBlockingEvent(e);
    if (blockingEventArrows.ContainsKey(e)) {
      blockingEventArrows[e].DeleteMe = true;
      blockingEventArrows.Remove(e);
    }
    blockingEvents.Remove(e);
  }
  /// <summary>
  /// Removes every event and arrow locally without sending anything over the network; it is called
  /// from OnLevelWasLoaded.
  /// </summary>
  private void ClearBlockingEvents() {
    foreach (KeyValuePair<RandomEvent, PointyArrow> kv in blockingEventArrows) {
      kv.Value.DeleteMe = true;
    }
    blockingEvents.Clear();
    blockingEventArrows.Clear();
    eventBlocking = false;
  }

  /// <summary>
  /// True if any of the three item grids that currently exist reports special click mode.
  /// </summary>
  public bool IsSpecialClickModeActive {
    get {
      if (CrewScreen.instance != null && CrewScreen.instance.itemGrid.IsSpecialClickModeActive())
        return true;
      if (ItemResearchScreen.instance != null && ItemResearchScreen.instance.itemGrid.IsSpecialClickModeActive())
        return true;
      if (InGameInventoryHandler.instance != null && InGameInventoryHandler.instance.itemGrid.IsSpecialClickModeActive())
        return true;
      return false;
    }
  }

  /// <summary>
  /// True if any of the three item grids that currently exist is disintegrating items.
  /// </summary>
  public bool IsDisintegrateActive {
    get {
      if (CrewScreen.instance != null && CrewScreen.instance.itemGrid.isDisintegrating)
        return true;
      if (ItemResearchScreen.instance != null && ItemResearchScreen.instance.itemGrid.isDisintegrating)
        return true;
      if (InGameInventoryHandler.instance != null && InGameInventoryHandler.instance.itemGrid.isDisintegrating)
        return true;
      return false;
    }
  }

  /// <summary>
  /// Requesting combatMode from metaGame makes IsLoadingScene(combatMode) true and
  /// IsLoadingScene(metaGame) false until the load finishes.
  /// </summary>
  public bool IsLoadingScene(Scene scene) {
    return sceneToBeLoaded != currentScene && sceneToBeLoaded == scene;
  }

  public void SetErrorOccuredDuringLoading() {
    hasErrorOccuredDuringLoading = true;
  }

  /// <summary>
  /// Normal difficulty never ends the game. On hard, the game is over when no crew member is alive,
  /// and an empty crew also counts as game over.
  /// </summary>
  public bool IsGameOver() {
    if (gameDifficulty == Difficulty.normal) return false;
    List<CrewMember> aliveMembers = crewManager.crew.FindAll(delegate(CrewMember c) {
      return !c.dead;
    });
    return aliveMembers.Count == 0;
  }

  /// <summary>
  /// Clients do nothing. A host re-sends the map target and market currently inspected. Then a
  /// pending final-boss story event resolves the distress, unless a ship event is already set.
  /// </summary>
  public void OnAllPlayersLoadedMetaGame() {
    if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) return;
    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
      if (Singleton<MapManager>.instance.inspected != null)
        HostSend.GameState.SelectMapTarget(null, Singleton<MapManager>.instance.inspected, false);
      if (Singleton<MapManager>.instance.inspectedMarket != null)
        HostSend.GameState.SelectMapTarget(null, Singleton<MapManager>.instance.inspectedMarket, true);
    }
    ProgressManager.Event availableEvent = MonoSingleton<ProgressManager>.instance.GetAvailableEvent();
    if (availableEvent == null) return;
    if (availableEvent.eventType == StoryLineEvent.finalBossActive && !MonoSingletonMultiScene<GameManager>.instance.shipEventSet) {
      MonoSingleton<DistressHandler>.instance.ResolveDistress(true);
    }
  }

  /// <summary>
  /// Rebuilt from scratch on each call. A flag is added only when the ship is low on a resource and
  /// no matching item is in inventory, so low fuel with no fuel items plus low matter with no
  /// matter items gives fuel and matter together.
  /// </summary>
  public void ResolveDistressType() {
    distressEventType = DistressType.none;
    if (ship.lowFuel && inventoryManager.NumFuelItems == 0)
      distressEventType |= DistressType.fuel;
    if (ship.lowMatter && inventoryManager.NumMatterItems == 0)
      distressEventType |= DistressType.matter;
  }

  public void SetDistressType(DistressType type) {
    distressEventType = type;
  }

  /// <summary>
  /// True if any bit of the given type is set. Passing fuel together with matter is true when
  /// either distress is active.
  /// </summary>
  public bool IsDistressInProgress(DistressType type) {
    return (distressEventType & type) != 0;
  }

  /// <summary>
  /// Shows the main screen and applies the start question bonuses. Question 3 picks a different
  /// ship, an extra crew member, or ship defences. Question 1 picks exactly one of research points,
  /// matter, fuel, weapons or consumables. Question 2 answer 4 adds training codices.
  /// </summary>
  public void ApplyStartQuestionBonuses() {
    SetHasAnsweredStartQuestions();
    NGUITools.SetActive(MonoSingleton<MetaGameHandler>.instance.mainScreenPanel.gameObject, true);
    // The first hint comes 2 s later, unless the game has been left for the main menu meanwhile.
    Utils.ExecuteAfter(() => { if (MonoSingletonMultiScene<GameManager>.instance != null) TutorialManager.instance.AddTutorialMessage(TutorialMessage.startOfNewGame1, false); }, 2f);

    var questions = MonoSingletonMultiScene<StartGameDialogData>.instance.questions;

    // Answer 4 replaces the default ship from Start with template 1 and a new random name.
    if (questions[3].answer == 4) {
      ship.SetShipData(new ShipData(MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplate(1), Utils.GetRandomShipName()), false);
    }

    // These branches are exclusive: answer 3 gives 1500 research points, answer 2 gives 250
    // matter, and answer 1 gives 35 fuel. Answers 0 and 4 are handled further down.
    if (questions[1].answer == 3) {
      Singleton<ResearchManager>.instance.AddResearchPoints(1500);
    } else if (questions[1].answer == 2) {
      ship.AddMatter(250f);
    } else if (questions[1].answer == 1) {
      ship.AddFuel(35f);
    }

    if (questions[3].answer == 1) {
      Singleton<CrewManager>.instance.CreateRandom(1, true);
    }

    if (questions[1].answer == 0) {
      // All the weight sits on a single quality slot, so every weapon rolls at that one quality.
      QualityTable weaponTable = new QualityTable(0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f);
      for (int i = 0; i < 10; i++) {
        // The integer division gives levels 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 for i from 0 to 9: two
        // weapons at each level from 1 to 5.
        Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.weapon, (i + 2) / 2, delegate(Loot x) { return x.canBeEquipped && x.minILvl <= 1; }, null, weaponTable, true, true, true, true);
      }
    }

    if (questions[1].answer == 4) {
      for (int i = 0; i < 10; i++) {
        Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.misc, 1, delegate(Loot x) { return x.lootName == "Hyper Wound Gel"; }, null, QualityTable.defaultTable, true, true, true, true);
        Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.misc, 1, delegate(Loot x) { return x.lootName == "Unimag Turbo"; }, null, QualityTable.defaultTable, true, true, true, true);
        // Ten gels and ten turbos are added, plus a Skipget only on even passes: five in all,
        // followed by one training dummy.
        if (i % 2 == 0)
          Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.misc, 1, delegate(Loot x) { return x.lootName == "Pan-Temporal Skipget"; }, null, QualityTable.defaultTable, true, true, true, true);
      }
      Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.misc, 1, delegate(Loot x) { return x.lootName == "Training Dummy"; }, null, QualityTable.defaultTable, true, true, true, true);
    }

    if (questions[2].answer == 4) {
      for (int i = 0; i < 4; i++) {
        Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.misc, 1, delegate(Loot x) { return x.lootName == "Training Codex"; }, null, QualityTable.defaultTable, true, true, true, true);
      }
    }

    // Answer 0 gives four traps and four wall objects. The filters cast every misc candidate to
    // MiscItem and then to ShipDefenceMiscItem.
    if (questions[3].answer == 0) {
      QualityTable defenceTable = new QualityTable(0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f);
      for (int i = 0; i < 4; i++) {
        Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.misc, 1, delegate(Loot x) {
          return ((MiscItem)x).miscType == MiscItemType.shipDefence && ((ShipDefenceMiscItem)x).defenceObject.type == ShipDefenceObject.Type.trap;
        }, null, defenceTable, true, true, true, true);
        Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.misc, 1, delegate(Loot x) {
          return ((MiscItem)x).miscType == MiscItemType.shipDefence && ((ShipDefenceMiscItem)x).defenceObject.type == ShipDefenceObject.Type.wallObject;
        }, null, defenceTable, true, true, true, true);
      }
    }
  }

  public void SetHasAnsweredStartQuestions() {
    hasAnsweredStartQuestions = true;
  }
}
