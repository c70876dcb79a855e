/*
 * Keeps one networking object alive across scenes that owns the current Steam session peer, which
 * is either a host or a client, and routes Steam callbacks, lobby results and connection outcomes
 * into it. Hosting runs HostGame, then LobbyManager.CreateLobby, then OnHostLobbyCreated, which
 * builds the NetHost; joining runs JoinGame, then JoinLobby, then OnLobbyJoinAttempt, which builds
 * the NetClient, and then ends in OnClientConnectionSucceeded or OnClientConnectionFailed. netPeer
 * aliases whichever of netHost or netClient is set, and DisconnectAll clears all three together.
 * Errors are stored in fields and shown later by FixedUpdate once the main menu's message box and
 * handler exist, and FixedUpdate also pumps the peer on each physics tick.
 */
using Steamworks;
using System;
using System.Linq;
using UnityEngine;

//NetworkManager is a long-lived networking monosingleton - it should be
//guaranteed to exist in all scenes that need it

public class NetworkManager : MonoSingletonMultiScene<NetworkManager>
{
    /// <summary>
    /// Created in Start only when Steam is initialized, so they stay null and no Steam events reach
    /// this object otherwise.
    /// </summary>
    public static Callback<SteamServersConnected_t> onSteamServersConnected;
    public static Callback<SteamServersDisconnected_t> onSteamServersDisconnected;
    public static Callback<GameLobbyJoinRequested_t> onGameLobbyJoinRequested;

    public const int MaxPlayers = 4;
    public const byte InvalidID = 255;

    public const float JoinTimeout = 20f;

    //The max MTU used by every platform
    public const int MtuSize = 1200;

    //high-level interfaces for communicating with the game/lobby
    public NetPeer peer { get { return netPeer; } }
    //peer/host/client will be null when not in an MP game. Concentrate client/lobby code in onJoinSucceeded calbacks,
    //and host/game code in onLobbyStatusChanged callbacks when using Steam Networking
    public NetHost host { get { return netHost; } }
    public NetClient client { get { return netClient; } }
    //Lobby referring to the lobby from which client code should load the game. Not valid unless in client code.
    public Lobby lobbyToBeLoaded { get { return gameToBeConnected; } }

    /// <summary>
    /// Raised through PlayerJoin and PlayerDisconnect, which other code calls with the affected
    /// player.
    /// </summary>
    public event Action<NetPlayer> OnPlayerJoin;
    public event Action<NetPlayer> OnPlayerDisconnect;

    /// <summary>
    /// Static and reassigned in DisconnectAll after shutdown, so the last session's stats stay
    /// readable once the peer is gone.
    /// </summary>
    private static NetStats netStats;
    public static NetStats stats { get { return netStats; } }

    NetPeer netPeer = null;
    NetHost netHost = null;
    NetClient netClient = null;
    /// <summary>
    /// Set by JoinGame and kept after failure, because the failure paths read its steamID for their
    /// log lines.
    /// </summary>
    Lobby gameToBeConnected;
    bool shuttingDown = false;

    /// <summary>
    /// Replaced on every JoinGame call and not cleared by DisconnectAll.
    /// </summary>
    Action OnGameJoinSuccess;
    Action<string> OnGameJoinFailure;

    /// <summary>
    /// Set by HandleNetworkError or HandleGenericError, then consumed and reset by FixedUpdate once
    /// the main menu is present.
    /// </summary>
    private bool errorHasBeenSet = false;
    private string errorMessage = null;
    private bool errorIsNetworkRelated = false;

    public bool isHost { get { return netHost != null; } }
    public bool isClient { get { return netClient != null; } }
    /// <summary>
    /// A host alone in its lobby does not count, while a client always does. For example, a host
    /// with playerCount 2 gives true, and with playerCount 1 gives false.
    /// </summary>
    public bool isInMultiplayer { get { return (isHost && netHost.playerCount > 1) || isClient; } }
    /// <summary>
    /// For a client the joined flag is set in OnClientConnectionSucceeded, so this stays false
    /// while the connection handshake is still pending.
    /// </summary>
    public bool isConnected { get { return netPeer != null && netPeer.localPlayer != null && netPeer.localPlayer.joined; } }

    public bool isShuttingDown { get { return shuttingDown; } }
    public bool errorEncountered { get { return errorHasBeenSet; } }

    public float fps { get { return displayFps; } }

    /// <summary>
    /// Zero means no pending invite. It is set from the +connect_lobby argument or a Steam invite,
    /// and while it is nonzero with the main menu up, FixedUpdate opens the multiplayer screen on
    /// each tick.
    /// </summary>
    private ulong inviteLobbyIdentifier;
    public ulong inviteLobby
    {
        get { return inviteLobbyIdentifier; }
        set { inviteLobbyIdentifier = value; }
    }

    //network stats display
    public GameObject networkStatsPrefab;
    private UINetworkStats networkStatsPanel = null;
    /// <summary>
    /// These fields hold the running FPS average that Update publishes into displayFps about every
    /// half second.
    /// </summary>
    private int fpsCounter = 0;
    private float displayFps;
    private float currentTime = 0;
    private float accumulatedTime = 0;

    public float entityMagicConstant = -0.02015f;
    public int minSyncRate = 1, fullSyncRate = 15;

    /// <summary>
    /// Starts at endCredits so that the first OnLevelWasLoaded call, made from Start, sees a scene
    /// change unless the loaded scene is endCredits itself.
    /// </summary>
    private GameManager.Scene currentScene = GameManager.Scene.endCredits;

    public bool canHost
    {
        get
        {
	        // Hosting needs a network visibility other than offline, no active multiplayer
	        // session, and play outside the tutorial galaxy.
	        return Singleton<SettingsManager>.instance.networkVisibility != NetworkVisibility.offline && !isInMultiplayer && !MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy;
        }
    }

    protected override void Awake()
    {
        // base.Awake decides isInstance, so a duplicate instance returns before logging or
        // creating the LobbyManager.
        base.Awake();
        //early out for gameless scene
        if (!isInstance)
            return;

        Debug.Log(string.Format("Starting Pixel Privateers (build: {0} {1})", PixelPrivateers.BuildDate, PixelPrivateers.Build));
        Debug.Log(string.Format("OS: {0}", SystemInfo.operatingSystem));
        Debug.Log(string.Format("CPU: {0} ({1} logical cores)", SystemInfo.processorType, SystemInfo.processorCount));
        Debug.Log(string.Format("RAM: {0}MB", SystemInfo.systemMemorySize));
        Debug.Log(string.Format("GPU: {0} ({1}MB VRAM)", SystemInfo.graphicsDeviceName, SystemInfo.graphicsMemorySize));
        Debug.Log(string.Format("Graphics device: {0}", SystemInfo.graphicsDeviceVersion));
        Singleton<LobbyManager>.CreateInstance();

        // This scans for "+connect_lobby <id>". For the args ["game", "+connect_lobby", "1234"],
        // the invite becomes 1234. A flag given as the last argument is ignored, and the extra ++i
        // skips the consumed value.
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; ++i)
        {
            if(args[i] == "+connect_lobby")
            {
                ++i;
                if (i < args.Length)
                {
                    // When the id fails to parse, TryParse leaves zero, which means no invite.
                    inviteLobbyIdentifier = 0;
                    ulong.TryParse(args[i], out inviteLobbyIdentifier);
                }
            }
        }
    }

    void Start()
    {
        if (!isInstance)
        {
            return;
        }
        Logger.Initialize();
        if(SteamManager.instance.initialized)
        {
            onSteamServersConnected = Callback<SteamServersConnected_t>.Create(OnSteamServersConnected);
            onSteamServersDisconnected = Callback<SteamServersDisconnected_t>.Create(OnSteamServersDisconnected);
            onGameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        }

        Debug.developerConsoleVisible = false;
        // Unity does not send OnLevelWasLoaded for the first scene, so it is called here by hand
        // to set up the stats panel.
        OnLevelWasLoaded(0);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Logger.Shutdown();
    }

    void OnApplicationQuit()
    {
        Debug.Log("Shutting down");
    }

    void Update()
    {
        // before anything else, we tick to update time.
        NetTime.Update(Time.realtimeSinceStartup);
        // calculate FPS
        float dt = Time.unscaledDeltaTime;
        float mod = 1.0f;
        // A zero delta would divide by zero in mod / dt, so the frame is skipped entirely.
        if (dt == 0) //this can happen, but it isn't known why
            return;
        ++fpsCounter;
        currentTime += dt;
        // This sums per-frame rates and averages them once more than 0.5 s has passed. For
        // example, at dt 0.02 the 26th frame pushes currentTime to 0.52, accumulatedTime is 26 ×
        // 50 = 1300, and displayFps = 1300 / 26 = 50.
        accumulatedTime += mod / dt;
        if(currentTime > 0.5f)
        {
            displayFps = accumulatedTime / fpsCounter;
            fpsCounter = 0;
            accumulatedTime = 0;
            currentTime = 0;
        }
    }

    void FixedUpdate()
    {
        // before anything else, we tick to update time.
        NetTime.FixedUpdate(Time.realtimeSinceStartup);
        //show error prompts
        if (MonoSingleton<MainMenuMessageBox>.instance != null && MonoSingleton<MainMenuHandler>.instance != null)
        {
            if (inviteLobbyIdentifier != 0)
            {
                MonoSingleton<MainMenuHandler>.instance.OnClickMultiplayer();
            }
            if (errorHasBeenSet)
            {
                MonoSingleton<MainMenuMessageBox>.instance.ShowMessage(errorMessage, () => { }, "OK");
                if (errorIsNetworkRelated)
                {
                    MonoSingleton<MainMenuHandler>.instance.OnClickMultiplayer();
                }
                else
                {
                    MonoSingleton<MainMenuHandler>.instance.OnClickLoadGame();
                }
                // Reset here so each stored error is shown only once.
                errorHasBeenSet = false;
                errorIsNetworkRelated = false;
                errorMessage = null;
            }
        }
        // Runs after the UI block on every physics tick, and stops as soon as DisconnectAll nulls
        // the peer.
        if (netPeer != null)
            netPeer.Process();
    }

    //host API

    public void HostGame()
    {
        if (!SteamManager.instance.initialized)
            return;

        // An existing host reopens its current lobby and refreshes the advertised data instead of
        // creating a new lobby.
        if (isHost)
        {
            netHost.SetLocked(false);
            UpdateMultiplayerLobbyData();
        }
        else if(!isInMultiplayer && canHost)
        {
            // Lobby creation is asynchronous, and its result arrives in OnHostLobbyCreated.
            LobbyManager.instance.CreateLobby(OnHostLobbyCreated);
        }
    }

    void OnHostLobbyCreated(Lobby lobby)
    {
        //do not allow hosting during combat
        if (MonoSingletonMultiScene<GameManager>.instance != null
            && (MonoSingletonMultiScene<GameManager>.instance.IsLoadingScene(GameManager.Scene.combatMode)
            || MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode))
        {
            // The lobby can finish while combat is loading or running. In that case the Steam
            // lobby is left at once and no host is created.
            SteamMatchmaking.LeaveLobby(lobby.steamID);
            return;
        }

        netHost = new NetHost(lobby);
        // netPeer aliases the host, and its stats become the static stats.
        netPeer = netHost;
        netStats = netPeer.stats;
        UpdateMultiplayerLobbyData();
    }

    public void LockGame()
    {
        if (!isHost)
            return;

        if (!SteamManager.instance.initialized)
            return;

        // A host alone in its lobby tears the session down completely. With others connected,
        // SetLocked(true) keeps the session running for them.
        if (netHost.playerCount == 1)
        {
            DisconnectAll();
        }
        else
        {
            netHost.SetLocked(true);
        }
    }

    //client API

    //initiate a connection to a (presumably) listening host
    public void JoinGame(Lobby lobby, System.Action successCallback = null, System.Action<string> failureCallback = null)
    {
        // Any current session is torn down first, so only one peer exists at a time.
        if(isInMultiplayer || isHost)
        {
            DisconnectAll();
        }
        // Remembered so that OnLobbyJoinAttempt can build the NetClient from it.
        gameToBeConnected = lobby;
        OnGameJoinSuccess = successCallback;
        OnGameJoinFailure = failureCallback;
        LobbyManager.instance.JoinLobby(lobby, OnLobbyJoinAttempt);
    }

    void OnLobbyJoinAttempt(EChatRoomEnterResponse result)
    {
        // Entering the Steam lobby only creates the NetClient. The join completes later, in
        // OnClientConnectionSucceeded or OnClientConnectionFailed.
        if(result == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            netClient = new NetClient(gameToBeConnected);
            netPeer = netClient;
            netStats = netPeer.stats;
        }
        else
        {
            // Responses not mapped in GetFailureReasonString pass null to the callback. The
            // callback runs before DisconnectAll.
            if(OnGameJoinFailure != null)
                OnGameJoinFailure(GetFailureReasonString(result));
            Logger.Write("Join attempt to lobby " + gameToBeConnected.steamID.m_SteamID + " failed (" + result + ")");
            DisconnectAll();
        }
    }

    public void OnClientConnectionSucceeded()
    {
        // Marking the local player joined is what makes isConnected true.
        if (netClient != null)
            netClient.SetJoined(true);
        if (OnGameJoinSuccess != null)
            OnGameJoinSuccess();
    }

    public void OnClientConnectionFailed(ConnectionFailure reason)
    {
        // Reasons not listed in the switch produce an empty string rather than null. Each message
        // is looked up by its English text.
        string disconnectReason = string.Empty;

        switch (reason)
        {
            case ConnectionFailure.timeout:
                disconnectReason = Language.GetTranslationByOriginal("Connection timed out");
                break;
            case ConnectionFailure.oldNetcode:
                disconnectReason = Language.GetTranslationByOriginal("Disconnected - your game is out of date");
                break;
            case ConnectionFailure.newNetcode:
                disconnectReason = Language.GetTranslationByOriginal("Disconnected - the host is using an older game version");
                break;
            case ConnectionFailure.invalidPassword:
                disconnectReason = Language.GetTranslationByOriginal("Disconnected - password was incorrect");
                break;
            case ConnectionFailure.dataMismatch:
                disconnectReason = Language.GetTranslationByOriginal("Disconnected - game data does not match with the host's");
                break;
            case ConnectionFailure.mismatchingBuild:
                disconnectReason = Language.GetTranslationByOriginal("Disconnected - host is using a different build");
                break;
        }
        if (OnGameJoinFailure != null)
            OnGameJoinFailure(disconnectReason);

        Logger.Write("Connection to lobby " + gameToBeConnected.steamID.m_SteamID + " failed (" + reason + ")");
        DisconnectAll();
    }

    private string GetFailureReasonString(EChatRoomEnterResponse reason)
    {
        switch (reason)
        {
            case EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist:
                return Language.GetTranslationByOriginal("Game no longer available");
            case EChatRoomEnterResponse.k_EChatRoomEnterResponseFull:
                return Language.GetTranslationByOriginal("Game is full");
            case EChatRoomEnterResponse.k_EChatRoomEnterResponseBanned:
            // Both ban responses share one message.
            case EChatRoomEnterResponse.k_EChatRoomEnterResponseCommunityBan:
                return Language.GetTranslationByOriginal("You are banned");
            case EChatRoomEnterResponse.k_EChatRoomEnterResponseMemberBlockedYou:
                return Language.GetTranslationByOriginal("You have been blocked");
            case EChatRoomEnterResponse.k_EChatRoomEnterResponseYouBlockedMember:
                return Language.GetTranslationByOriginal("Blocked member in lobby");
            default:
                return null;
        }
    }

    public void LeaveGame()
    {
        // Only clients leave through here, while a host ends its session through LockGame or
        // DisconnectAll.
        if (!isClient)
            return;
        DisconnectAll();
    }

    //common

    public void HandleNetworkError(string error)
    {
        // The session is torn down first. A null error disconnects without a prompt but still
        // returns to the main menu.
        DisconnectAll();
        if(error != null)
        {
            errorHasBeenSet = true;
            // The network flag makes FixedUpdate open the multiplayer screen instead of the
            // load-game screen.
            errorIsNetworkRelated = true;
            errorMessage = error;
            Logger.Write("NetworkManager: " + error);
        }
        // When the current scene is not the enum's zero value, the game autosaves and then returns
        // to the main menu.
        if (GameManager.instance != null && GameManager.instance.scene != 0)
        {
            //save if we were loading a meta-game
            GameManager.instance.AutoSave();
            GameManager.instance.LoadScene(GameManager.Scene.mainMenu);
        }
    }

    public void HandleGenericError(string error)
    {
        // Unlike HandleNetworkError, no scene change happens here, and the message waits until the
        // main menu is present.
        DisconnectAll();
        if (error != null)
        {
            errorHasBeenSet = true;
            errorIsNetworkRelated = false;
            errorMessage = error;
            Logger.Write("NetworkManager: " + error);
        }
    }

	public void DisconnectAll()
	{
        // isShuttingDown reads true for the whole Shutdown call. Repeat calls do nothing once
        // netPeer is null.
        shuttingDown = true;
        if(netPeer != null)
        {
            netPeer.Shutdown();
            // Stats are copied after Shutdown so that the final numbers are kept.
            netStats = netPeer.stats;
            netPeer = null;
            netHost = null;
            netClient = null;
        }
        shuttingDown = false;
	}

    public string GetPlayerName()
    {
        return SteamFriends.GetPersonaName();
    }

    public void PlayerJoin(NetPlayer player)
    {
        if (OnPlayerJoin != null)
            OnPlayerJoin(player);
    }

    public void PlayerDisconnect(NetPlayer player)
    {
        if (OnPlayerDisconnect != null)
            OnPlayerDisconnect(player);
    }

    public void UpdateMultiplayerLobbyData()
    {
        // Nothing is published until the meta game is ready, and a later call does the publishing.
        if (!isHost || MonoSingleton<MetaGameHandler>.instance == null || !MonoSingleton<MetaGameHandler>.instance.metaGameReady)
            return;
        host.lobby.SetData(MonoSingletonMultiScene<NetworkManager>.instance.GetPlayerName(),
            MonoSingletonMultiScene<StartGameDialogData>.instance.crewName,
            CrewManager.instance.GetCrewLevel(),
            TechTree.local.totalLevel,
            MonoSingletonMultiScene<GameManager>.instance.difficulty,
            MonoSingletonMultiScene<GameManager>.instance.playthrough,
            90,
            SettingsManager.instance.LobbyPasswordEnabled,
            0u);
        // Marks the host's own player as having loaded the meta game.
        host.localPlayer.SetState(NetPlayer.State.loadedMetaGame, true);
    }

    void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t args)
    {
        // An invite to the lobby this peer is already in is ignored.
        if (MonoSingletonMultiScene<NetworkManager>.instance.peer != null && MonoSingletonMultiScene<NetworkManager>.instance.peer.lobby.steamID == args.m_steamIDLobby)
        {
            return;
        }
        // Storing the invite lets FixedUpdate open the multiplayer screen once the main menu is
        // up.
        MonoSingletonMultiScene<NetworkManager>.instance.inviteLobby = args.m_steamIDLobby.m_SteamID;

        // When in a game, it autosaves and loads the main menu. Otherwise it is already in the
        // main menu, so it closes the open panels and opens the multiplayer screen directly.
        if (MonoSingletonMultiScene<GameManager>.instance != null)
        {
            //save if we were loading a meta-game
            MonoSingletonMultiScene<GameManager>.instance.AutoSave();
            MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.mainMenu);
        }
        else
        {
            //already in the main menu: close any open panels
            if (MonoSingleton<NameCrewPanelHandler>.instance != null && MonoSingleton<NameCrewPanelHandler>.instance.gameObject.activeInHierarchy)
            {
                NGUITools.SetActive(MonoSingleton<NameCrewPanelHandler>.instance.gameObject, false);
            }
            //close menus too
            if (MonoSingleton<LoadGameListHandler>.instance != null && MonoSingleton<LoadGameListHandler>.instance.gameObject.activeInHierarchy)
            {
                NGUITools.SetActive(MonoSingleton<LoadGameListHandler>.instance.gameObject, false);
            }
            if (MonoSingleton<JoinGamePanelHandler>.instance != null && MonoSingleton<JoinGamePanelHandler>.instance.gameObject.activeInHierarchy)
            {
                NGUITools.SetActive(MonoSingleton<JoinGamePanelHandler>.instance.gameObject, false);
            }
            if (MainMenuCreditsHandler.instance != null && MainMenuCreditsHandler.instance.gameObject.activeInHierarchy)
            {
                NGUITools.SetActive(MainMenuCreditsHandler.instance.gameObject, false);
            }
            if (MainMenuOptionsHandler.instance != null && MainMenuOptionsHandler.instance.gameObject.activeInHierarchy)
            {
                NGUITools.SetActive(MainMenuOptionsHandler.instance.gameObject, false);
            }

            MonoSingleton<MainMenuHandler>.instance.OnClickMultiplayer();
        }
    }

    void OnSteamServersConnected(SteamServersConnected_t args)
    {
        // When Steam reconnects during the meta game, hosting restarts automatically if it is
        // allowed.
        if (GameManager.instance != null && (GameManager.instance.scene == GameManager.Scene.metaGame) && canHost)
        {
            HostGame();
        }
    }

    void OnSteamServersDisconnected(SteamServersDisconnected_t args)
    {
        if (isHost)
        {
            // playerCount is read before DisconnectAll nulls netHost. The prompt is shown only
            // when other players were connected.
            bool hadPlayer = netHost.playerCount > 1;
            DisconnectAll();
            if (hadPlayer)
            {
                MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage(null, SystemMessageDisplay.Message.LostConnectionToSteam);
            }
        }
        else if(isClient)
        {
            // A client goes through the network error path, which returns it to the main menu with
            // a message.
            HandleNetworkError(Language.GetTranslationByOriginal("Lost connection to Steam servers"));
        }
    }

    void OnLevelWasLoaded(int level)
    {
        if (!isInstance)
            return;
        // The build index is cast directly to GameManager.Scene, so the enum order must match the
        // build scene order.
        GameManager.Scene newScene = (GameManager.Scene)level;
        if (currentScene != newScene)
        {
            // Moving between metaGame and combatMode keeps the existing panel. Entering either one
            // from another scene attaches a new panel under "UI Tutorial".
            if (newScene == GameManager.Scene.metaGame || newScene == GameManager.Scene.combatMode)
            {
                if (currentScene != GameManager.Scene.metaGame && currentScene != GameManager.Scene.combatMode)
                {
                    InstantiateNetworkStats(GameObject.Find("UI Tutorial"));
                }
			}
			else if(newScene == GameManager.Scene.mainMenu)
			{
         		InstantiateNetworkStats(GameObject.Find("UI Root"));
			}
			else
			{
				// Any other scene just removes the panel.
				InstantiateNetworkStats(null);
			}
		}

        currentScene = newScene;
    }

    void InstantiateNetworkStats(GameObject root)
    {
        // The old panel is always destroyed first, so at most one exists. A null root, such as
        // when GameObject.Find finds nothing, leaves no panel.
        if (networkStatsPanel != null)
        {
            NGUITools.Destroy(networkStatsPanel.gameObject);
            networkStatsPanel = null;
        }
        if (root != null)
        {
            GameObject statsObj = NGUITools.AddChild(root.gameObject, networkStatsPrefab);
            networkStatsPanel = statsObj.GetComponent<UINetworkStats>();
            // The panel's layer is matched to its root so that the same UI camera draws it.
            NGUITools.SetLayer(statsObj, root.layer);
        }
    }
}
