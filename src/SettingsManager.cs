/*
 * Holds the player's preferences as private fields, creates them with defaults on construction,
 * overlays values read from an XML config file in a per-user folder, and writes that file back
 * out. Callers change fields through setters, then ApplySettings pushes resolution, cloud, lobby
 * and team-colour state to the engine and network singletons and can save. A snapshot taken with
 * CaptureSettingsSnapshot lets a caller detect pending edits with HasSnapshotChanged or roll them
 * back with RestoreSettingSnapshot, pairing fields by name through reflection. The selected
 * difficulty level shifts the content level and picks a quality table through GetContentLevel and
 * GetQualityTableModifier.
 */
using UnityEngine;

using System;
using System.Xml;
using System.Reflection;
using System.IO;

using Extensions;
using Steamworks;

/// <summary>
/// Handles loading/storing player preferences
/// </summary>
public class SettingsManager : Singleton<SettingsManager>
{
    #region Constants
    // relative to game folder
    public const string resourcesPath = "./Assets/Resources";

    // relative to resources folder
    public const string dataPath = "Data/";
    public const string languagePath = "./Language/";
    
    // relative to steam cloud data path
    public const string publicDataPath = "./Data/";

    #endregion

    #region Members
    /// <summary>
    /// Copy of the settings made by CaptureSettingsSnapshot, null until the first capture.
    /// HasSnapshotChanged and RestoreSettingSnapshot pair its fields with this class's fields by
    /// exact name, so renaming a field on only one side drops it from both the comparison and the
    /// rollback without any error.
    /// </summary>
    SettingSnapshot snapshot;
    /// <summary>
    /// Key bindings captured alongside snapshot from InputManager; while null, neither the change
    /// check nor the restore touches bindings.
    /// </summary>
    int[] keybindsSnapshot;

    // graphics settings
    int screenResWidth;
    int screenResHeight;
    bool bloomEnabled;
    WindowMode screenWindowMode;

    /// <summary>
    /// These four start true here, but InitializeDefaultSettings sets them again for the Video
    /// category, so the initializers only matter when the constructor returns early.
    /// </summary>
    bool useImageEffects = true;
    bool useBackgroundStars = true;
    bool useBloodAndGoreEffects = true;
    bool atmosphericEffects = true;

    // sound settings
    float musicVolumeLevel;
    float soundVolumeLevel;

    // game settings
    float textScrollSpeed;
    /// <summary>
    /// Persisted as cloudEnabled. ApplySettings derives SteamManager.cloudEnabled from it together
    /// with the available cloud space, and SetCloud copies it straight across.
    /// </summary>
    bool useCloudSaves;
    bool enableDamageTexts;
    bool enableHealTexts;
    bool enableSpecialDamageTexts;
    bool enableAutoPause;
    bool enableAutoRun;
    bool useRTSCamera;
    bool scrollCameraWithMouse;
    bool showCooldownNumbers;

    /// <summary>
    /// Persisted as splashScreenDisplayed and reset to false with the General defaults.
    /// </summary>
    bool hasSplashScreenBeenDisplayed;

    // multiplayer settings
    NetworkVisibility networkVisibilitySetting;
    /// <summary>
    /// InitializeDefaultSettings never assigns this, so it keeps the enum's default value unless
    /// the config file supplies itemTagMode.
    /// </summary>
    ItemTagMode itemTagModeSetting;
    MultiplayerDialogueMode multiplayerDialogueModeSetting;
    /// <summary>
    /// The true initializer is overwritten by the Multiplayer defaults, which set false.
    /// </summary>
    bool networkStatsEnabled = true;
    bool autoResDeadCrewMembers;

    /// <summary>
    /// Assigning through the teamColor property also raises multiplayerTeamColorChanged, while
    /// loading from file and applying defaults write this field directly and leave the flag unset,
    /// so those colours are not sent by ApplySettings.
    /// </summary>
    Color multiplayerTeamColor = Color.cyan;
    /// <summary>
    /// Dirty flag read and cleared by ApplySettings, which sends the colour to the session only
    /// while it is set.
    /// </summary>
    bool multiplayerTeamColorChanged;

    // ship stat settings
    int storedCrewLevel;

    // warning disabling settings
    bool disintegrateWarning;
    /// <summary>
    /// None of these warning flags are read or written by LoadConfigFile or SaveConfigFile; they
    /// are reached only through the matching ...Disabled properties.
    /// </summary>
    bool loadFuelWarning;
    bool dismissCrewMemberWarning;
    bool sellAllWarning;
    bool sellReplicasWarning;
    bool lowMatterOrFuelWarning;
    bool lowerDifficultyNotification;
    bool fuelConversionWarning;

    /// <summary>
    /// Starts true, but the General defaults set it to false; it is saved and loaded under the
    /// graphics section.
    /// </summary>
    bool tutorialsEnabled = true;

    // landing party settings
    Formation partyFormation = Formation.triangle;
    /// <summary>
    /// Spacing per formation. The constructor fills five slots with 0.25 and a formation's slot is
    /// its enum value minus one. It is not written to the config file.
    /// </summary>
    float[] partyFormationTightness;

    /// <summary>
    /// The first is the difficulty used single-player or when hosting, the second the one used as a
    /// client; actualASSLevel picks between them. Neither is stored in the config file.
    /// </summary>
    ASSLevel   gameASSLevel = ASSLevel.radioSilence;
    ASSLevel   multiplayerGameASSLevel = ASSLevel.radioSilence;

    /// <summary>
    /// Inventory sorting choices, kept in memory only and not part of the config file.
    /// </summary>
    SortTypeFlags invSortFlags = SortTypeFlags.weapon;
    SortType      invSortType = SortType.primaryStat;

    /// <summary>
    /// Bounds used by ValidateSettings to clamp lowHPWarningLimit after a config load; the General
    /// default of 0.33 lies between them.
    /// </summary>
    public static readonly float LowHPWarningMinLimit = 0.05f;
    public static readonly float LowHPWarningMaxLimit = 0.5f; // UI 50%

    float lowHPWarningLimit;

    float screenShakeIntensity;
    bool screenShakeEnabled;

    bool showCrewHealthBarsWhenFull;
    bool showTaskIcons;

    // hosted lobby settings
    string multiplayerLobbyPassword;
    /// <summary>
    /// ApplySettings passes multiplayerLobbyPassword to the hosted lobby, turning an empty or null
    /// string into null. lobbyPasswordEnabled is exposed only through its property and is not read
    /// by ApplySettings.
    /// </summary>
    bool lobbyPasswordEnabled;

    #endregion

    #region Properties
    /// <summary>
    /// Returns the stored setting, which can differ from Screen.width after SetResolution until
    /// ApplySettings runs.
    /// </summary>
    public int screenWidth
    {
        get { return screenResWidth; }
    }

    public int screenHeight
    {
        get { return screenResHeight; }
    }

    public WindowMode windowMode
    {
        get { return screenWindowMode; }
    }

    public bool bloom
    {
        get { return bloomEnabled; }
    }

    /// <summary>
    /// Stays within 0..1 after a load because ValidateSettings clamps it; the volume setters store
    /// whatever they are given.
    /// </summary>
    public float musicLevel
    {
        get { return musicVolumeLevel; }
    }

    public float soundLevel
    {
        get { return soundVolumeLevel; }
    }

    /// <summary>
    /// Defaults to 43 with the General settings, but the config methods neither load nor save it.
    /// </summary>
    public float textSpeed
    {
        get { return textScrollSpeed; }
    }

    public bool useCloud
    {
        get { return useCloudSaves; }
    }

    public bool showDamageTexts
    {
        get { return enableDamageTexts; }
    }

    public bool showHealTexts
    {
        get { return enableHealTexts; }
    }

    public bool showSpecialDamageTexts
    {
        get { return enableSpecialDamageTexts; }
    }

    public bool autoPause
    {
        get { return enableAutoPause; }
    }

    public bool autoRun
    {
        get { return enableAutoRun; }
    }

    public bool RTSCamera
    {
        get { return useRTSCamera; }
    }

    public bool ScrollCameraWidhMouse
    {
        get { return scrollCameraWithMouse; }
    }

    public bool ShowCooldownNumbers
    {
        get { return showCooldownNumbers; }
    }

    /// <summary>
    /// Loaded and saved as splashScreenDisplayed; the setter only stores the value, so it is
    /// persisted on the next Save.
    /// </summary>
    public bool splashScreenDisplayed { get { return hasSplashScreenBeenDisplayed; } set { hasSplashScreenBeenDisplayed = value;  } }

    public NetworkVisibility networkVisibility
    {
        get { return networkVisibilitySetting; }
    }

    public ItemTagMode itemTagMode
    {
        get { return itemTagModeSetting; }
    }

    public MultiplayerDialogueMode dialogueMode
    {
        get { return multiplayerDialogueModeSetting; }
    }

    public bool networkStats
    {
        get { return networkStatsEnabled; }
    }

    public bool tutorials
    {
        get { return tutorialsEnabled; }
    }

    public bool AutomaticallyResurrectDeadCrewMembers
    {
        get { return autoResDeadCrewMembers; }
        set { autoResDeadCrewMembers = value; }
    }
    
    /// <summary>
    /// The setter marks the colour as changed so the next ApplySettings sends it to the host or
    /// clients.
    /// </summary>
    public Color teamColor
    {
        get { return multiplayerTeamColor; }
        set { multiplayerTeamColor = value; multiplayerTeamColorChanged = true; }
    }

    /// <summary>
    /// Not part of the config file; it comes from StoreCrewLevel or SetCrewLevel and is the base
    /// value for GetContentLevel.
    /// </summary>
    public int crewLevel
    {
        get { return storedCrewLevel; }
    }

    public bool disintegrateWarningDisabled
    {
        get { return disintegrateWarning; }
        set { disintegrateWarning = value; }
    }

    public bool loadFuelWarningDisabled
    {
        get { return loadFuelWarning; }
        set { loadFuelWarning = value; }
    }

    public bool dismissCrewMemberWarningDisabled
    {
        get { return dismissCrewMemberWarning; }
        set { dismissCrewMemberWarning = value; }
    }

    public bool sellAllWarningDisabled
    {
        get { return sellAllWarning; }
        set { sellAllWarning = value; }
    }

    public bool sellReplicasWarningDisabled
    {
        get { return sellReplicasWarning; }
        set { sellReplicasWarning = value; }
    }

    public bool lowMatterOrFuelWarningDisabled
    {
        get { return lowMatterOrFuelWarning; }
        set { lowMatterOrFuelWarning = value; }
    }

    public bool lowerDifficultyNotificationDisabled
    {
        get { return lowerDifficultyNotification; }
        set { lowerDifficultyNotification = value; }
    }

    public bool fuelConversionWarningDisabled
    {
        get { return fuelConversionWarning; }
        set { fuelConversionWarning = value; }
    }

    /// <summary>
    /// Saved and loaded as 1 or 0 in the graphics section; these properties store without applying
    /// anything.
    /// </summary>
    public bool UseImageEffects { get { return useImageEffects; } set { useImageEffects = value; } }
    public bool UseBackgroundStars { get { return useBackgroundStars;  } set { useBackgroundStars = value;  } }
    public bool UseBloodAndGoreEffects { get { return useBloodAndGoreEffects; } set { useBloodAndGoreEffects = value;  } }
    public bool AtmosphericEffects { get { return atmosphericEffects;  } set {  atmosphericEffects = value; } }

    /// <summary>
    /// Kept only in memory; the config file has no entry for it.
    /// </summary>
    public Formation landingPartyFormation { get { return partyFormation; } set { partyFormation = value; } }

    public ASSLevel actualASSLevel
    {
        // Picks the multiplayer difficulty only while this machine is a client, so a host or a
        // single player gets gameASSLevel. GetContentLevel and GetQualityTableModifier both read
        // difficulty through here.
        get {
            return MonoSingletonMultiScene<NetworkManager>.instance.isClient ? 
                multiplayerGameASSLevel : gameASSLevel; }
    }

    // use this for the settings tab
    public ASSLevel ASSLevel
    { get { return gameASSLevel;} set { gameASSLevel = value; } }

    /// <summary>
    /// Used for this machine only while it is a client; the settings tab is served by the ASSLevel
    /// property.
    /// </summary>
    public ASSLevel multiplayerASSLevel
    { get { return multiplayerGameASSLevel; } set { multiplayerGameASSLevel = value; } }

    public SortTypeFlags inventorySortFlags
    { get { return invSortFlags; } set { invSortFlags = value; } }

    public SortType inventorySortType
    { get { return invSortType; } set { invSortType = value; } }

    public float LowHPWarningLimit { get { return lowHPWarningLimit; } }
    public float ScreenShakeIntensity { get { return screenShakeIntensity; } }
    public bool ScreenShakeEnabled { get { return screenShakeEnabled; } }

    public bool ShowCrewHealthBarsWhenFull { get { return showCrewHealthBarsWhenFull; } }
    public bool ShowTaskIcons { get { return showTaskIcons; } }

    public string MultiplayerLobbyPassword { get { return multiplayerLobbyPassword; } set { multiplayerLobbyPassword = value; } }
    public bool LobbyPasswordEnabled { get { return lobbyPasswordEnabled; } set { lobbyPasswordEnabled = value; } }
    #endregion

    #region Static Methods
    // path to My Games\\Pixel Privateers
    static string localGamePath
    {
        get
        {
            // Stays Nil when the SteamManager is absent or not initialized, so such runs share one
            // folder named after the Nil id rather than a per-account one.
            CSteamID id = CSteamID.Nil;

            if (SteamManager.instance != null && SteamManager.instance.initialized)
            {
                id = SteamUser.GetSteamID();

            }

            // Builds Documents, then My Games, then the game's folder, then the numeric Steam id,
            // recomputed on every access; userPath and the non-cloud savePath both hang off this.
            String myGamesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Games");
            myGamesFolder = Path.Combine(myGamesFolder, "Pixel Privateers");
            myGamesFolder = Path.Combine(myGamesFolder, id.m_SteamID.ToString());

            return myGamesFolder;
        }
    }


    /// <summary>
    /// config.xml lives here; Initialize creates the folder before the first load or save.
    /// </summary>
    public static string userPath
    {
        // A trailing separator is appended, so "config.xml" can be concatenated onto this path.
        get { return Path.Combine(localGamePath, "User") + Path.DirectorySeparatorChar; }
    }

    /// <summary>
    /// Decided by SteamManager.cloudEnabled on every call, so the result switches after
    /// ApplySettings or SetCloud changes that flag; in cloud mode it is a relative path rather than
    /// one under localGamePath.
    /// </summary>
    public static string savePath
    {
        get
        {
            if (SteamManager.instance != null && SteamManager.instance.cloudEnabled)
            {
                return "./Save/";
            }
            else
            {
                return Path.Combine(localGamePath, "Save") + Path.DirectorySeparatorChar;
            }
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Returns early when the inherited isInstance flag is false, leaving partyFormationTightness
    /// null and skipping Initialize with its disk, screen and singleton access.
    /// </summary>
    public SettingsManager()
    {
        if (!isInstance)
        {
            return;
        }

        // GetFormationTightness and SetFormationTightness index this array with the formation's
        // enum value minus one.
        partyFormationTightness = new float[5];
        for (int i = 0; i < 5; i++)
        {
            partyFormationTightness[i] = 0.25f;
        }

        Initialize();
    }
    
    /// <summary>
    /// False until a snapshot exists, then compares only the window mode against the captured one.
    /// </summary>
    public bool HasWindowModeChanged()
    {
        if (snapshot == null)
        {
            return false;
        }

        return snapshot.ScreenWindowMode != screenWindowMode;
    }

    /// <summary>
    /// Bindings are checked first through InputManager. Then each instance field of
    /// SettingSnapshot, public or private, is paired with the same-named field here; pairs with no
    /// counterpart or with differing declared types are skipped, and the first pair whose values
    /// differ returns true. With no snapshot only bindings can report a change.
    /// </summary>
    public bool HasSnapshotChanged()
    {
        if (keybindsSnapshot != null && Singleton<InputManager>.instance.DoesSnapshotMatchCurrent(keybindsSnapshot) == false) {
            return true;
        }

        if (snapshot != null)
        {            
            FieldInfo[] snapshotFieldInfo = typeof(SettingSnapshot).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo info in snapshotFieldInfo)
            {
                Type t = typeof(SettingsManager);
                FieldInfo infoBase = t.GetField(info.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (infoBase != null && info.FieldType == infoBase.FieldType)
                {
                    // GetValue boxes value types into new objects, so v1 != v2 on two boxed values
                    // holds even when they are equal; it only rules out both being null, and
                    // Equals then compares the values. Example: two boxed 0.6f volumes are
                    // different objects, but Equals is true, so no change is reported.
                    object v1 = info.GetValue(snapshot);
                    object v2 = infoBase.GetValue(this);
                    // the two fields are the same and don't match
                    if (v1 != v2 && (v1 == null || !v1.Equals(v2) ))
                    {
                        return true;
                    }
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Replaces any earlier snapshot; SettingSnapshot is built from this instance, and the current
    /// bindings are taken from InputManager.
    /// </summary>
    public void CaptureSettingsSnapshot()
    {
        snapshot = new SettingSnapshot(this);
        keybindsSnapshot = Singleton<InputManager>.instance.GetKeybindSnapshot();
    }

    /// <summary>
    /// Bindings go back first, then every snapshot field with a same-named field here is written
    /// back. Unlike HasSnapshotChanged there is no type check, so same-named fields on the two
    /// classes must keep assignable types for SetValue to succeed. Restored values are not pushed
    /// to the display or network; that needs ApplySettings.
    /// </summary>
    public void RestoreSettingSnapshot()
    {
        if (keybindsSnapshot != null)
        {
            Singleton<InputManager>.instance.ResetToSnapshot(keybindsSnapshot);
        }

        if (snapshot != null)
        {
            FieldInfo[] snapshotFieldInfo = snapshot.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo info in snapshotFieldInfo)
            {
                Type t = typeof(SettingsManager);
                FieldInfo infoBase = t.GetField(info.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (infoBase != null)
                {
                    infoBase.SetValue(this, info.GetValue(snapshot));
                }
            }
        }
    }

    public float GetFormationTightness(Formation formation)
    {
        // Formation.none has no slot and reads as 0; any other formation reads slot value minus
        // one, so with the constructor's data every other formation starts at 0.25.
        return formation == Formation.none ? 0 : partyFormationTightness[(int)formation - 1];
    }

    public void SetFormationTightness(Formation formation, float tightness)
    {
        // Writes the slot that GetFormationTightness reads; the value lasts only for the running
        // session.
        partyFormationTightness[(int)formation - 1] = tightness;
    }

    /// <summary>
    /// Order matters: InputManager must exist before LoadConfigFile applies saved bindings, and the
    /// user folder must exist before Save writes config.xml.
    /// </summary>
    void Initialize()
    {
        if (Singleton<InputManager>.instance == null)
        {
            Singleton<InputManager>.CreateInstance();
        }

        // create the user folder if it doesn't already exist
        if (Directory.Exists(userPath) == false)
        {
            Directory.CreateDirectory(userPath);
        }

        // Defaults go in first so any setting missing from the file keeps its default value.
        InitializeDefaultSettings();

        // A loaded file is validated and then applied with forceSettings true, so the stored
        // resolution and window mode are set even when the size equals the current screen; nothing
        // is saved back.
        if (LoadConfigFile(userPath+"config.xml"))
        {
            ValidateSettings();
            ApplySettings(false, true);
            return;
        }

        // this will just create the config file with the default settings set above
        Save();
        // Reached when the file is absent or failed to parse, in which case Save has just
        // overwritten it with defaults. Example: non-numeric text in screenWidth makes int.Parse
        // throw, defaults are restored and rewritten. The Video defaults came from the current
        // Screen, so applying without force normally leaves the display as it is.
        ApplySettings(false, false);

    }

    /// <summary>
    /// Resets one settings tab or, with All, all three categories handled here; keybindings,
    /// difficulty, formations, warnings, item tag mode and the lobby password are not touched.
    /// Nothing is applied or saved.
    /// </summary>
    public void InitializeDefaultSettings(SettingCategory settingTab = SettingCategory.All)
    {
        if(settingTab == SettingCategory.All || settingTab == SettingCategory.General)
        {
            musicVolumeLevel = 0.6f;
            soundVolumeLevel = 0.6f;

            textScrollSpeed = 43;
            useCloudSaves = true;
            enableDamageTexts = true;
            enableHealTexts = true;
            enableSpecialDamageTexts = true;
            // Tutorials default to off here even though the field initializer is true.
            tutorialsEnabled = false;
            enableAutoPause = false;
            enableAutoRun = true;
            showCooldownNumbers = true;

            useRTSCamera = true;
            scrollCameraWithMouse = true;

            showCrewHealthBarsWhenFull = false;
            showTaskIcons = false;
            lowHPWarningLimit = 0.33f;

            screenShakeIntensity = 1f;
            screenShakeEnabled = true;

            // The splash flag is in the General group, so resetting that tab makes the splash read
            // as not yet shown.
            AutomaticallyResurrectDeadCrewMembers = false;
            hasSplashScreenBeenDisplayed = false;
        }
        if(settingTab == SettingCategory.All || settingTab == SettingCategory.Video)
        {
            // Video defaults copy the size and full-screen state the engine reports right now
            // instead of fixed numbers; windowedBorderless is never chosen here.
            screenResWidth = Screen.width;
            screenResHeight = Screen.height;
            screenWindowMode = Screen.fullScreen ? WindowMode.fullScreen : WindowMode.windowed;
            bloomEnabled = true;

            useBackgroundStars = true;
            useImageEffects = true;
            useBloodAndGoreEffects = true;
            atmosphericEffects = true;
        }
        if(settingTab == SettingCategory.All || settingTab == SettingCategory.Multiplayer)
        {
            networkVisibilitySetting = NetworkVisibility.friendsOnly;
            multiplayerDialogueModeSetting = MultiplayerDialogueMode.hostDecides;
            networkStatsEnabled = false;

            // default to random color

            Color[] colors = new Color[]
            {
                new Color(1f, 1f, 1f),
                new Color(1f, 0f, 0f),
                new Color(0f, 1f, 0f),
                new Color(0f, 0f, 1f),
                new Color(1f, 1f, 0f),
                new Color(1f, 0f, 1f),
                new Color(0f, 1f, 1f)
            };

            // Random.Range with int bounds excludes the upper bound, so each of the seven entries
            // can be picked.
            Color initialColor = colors[UnityEngine.Random.Range(0, colors.Length)];
            // Each channel is kept or halved according to its own Utils.FlipCoin(.5f) result; for
            // example picking (1, 0, 1) and halving only red gives (0.5, 0, 1). Zero channels stay
            // zero either way.
            initialColor.r *= Utils.FlipCoin(.5f) ? 1 : .5f;
            initialColor.g *= Utils.FlipCoin(.5f) ? 1 : .5f;
            initialColor.b *= Utils.FlipCoin(.5f) ? 1 : .5f;

            multiplayerTeamColor = initialColor;
        }
    }

    /// <summary>
    /// Runs only after a successful load. It snaps the stored resolution to the nearest one the
    /// display lists and clamps the volumes to 0..1 and the HP warning limit to its bounds; other
    /// loaded values, including enums parsed from integers and screen shake intensity, pass through
    /// unchanged.
    /// </summary>
    public void ValidateSettings()
    {
        Resolution bestResolution = GetClosestMatchingResolution(screenResWidth, screenResHeight);

        screenResWidth = bestResolution.width;
        screenResHeight = bestResolution.height;

        musicVolumeLevel = Mathf.Clamp(musicVolumeLevel, 0, 1);
        soundVolumeLevel = Mathf.Clamp(soundVolumeLevel, 0, 1);
        lowHPWarningLimit = Mathf.Clamp(lowHPWarningLimit, LowHPWarningMinLimit, LowHPWarningMaxLimit);
    }

    public void ApplySettings(bool saveToFile = true, bool forceSettings = false)
    {
        // inCombat is taken once up front and gates both the dialogue-mode broadcast and the local
        // conversation update below; a missing GameManager counts as not in combat.
        bool inCombat = MonoSingletonMultiScene<GameManager>.instance != null &&
            MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;

        // The display is only reset when the stored size differs from the current screen or the
        // caller forces it, so a change of window mode alone at the same size is not applied
        // unless forced.
        if (screenResWidth != Screen.width || screenResHeight != Screen.height || forceSettings)
        {
            Screen.SetResolution(screenResWidth, screenResHeight, screenWindowMode == WindowMode.fullScreen);

            // In windowed and borderless modes the OS window is also placed at the origin with the
            // stored size; the second argument is true for plain windowed and false for
            // borderless.
            if (screenWindowMode != WindowMode.fullScreen)
            {
                Rect sizeAndPos = new Rect(0, 0, screenResWidth, screenResHeight);
                OS.SetWindowParams(sizeAndPos, screenWindowMode != WindowMode.windowedBorderless);
            }
        }

        // Cloud saving is on only when Steam reports nonzero cloud space and the player wants it,
        // which also decides the folder savePath returns.
        SteamManager.instance.cloudEnabled = SteamManager.instance.totalCloudSpace != 0 && useCloudSaves;

        // Host branch: pushes the password and visibility to the hosted lobby. Choosing offline
        // outside a multiplayer session disconnects everyone, and offline itself is never passed
        // to SetVisibility.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            MonoSingletonMultiScene<NetworkManager>.instance.host.lobby.SetPassword(!string.IsNullOrEmpty(multiplayerLobbyPassword)  ? multiplayerLobbyPassword : null);

            if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && networkVisibilitySetting == NetworkVisibility.offline)
            {
                MonoSingletonMultiScene<NetworkManager>.instance.DisconnectAll();
            }

            if (networkVisibilitySetting != NetworkVisibility.offline)
            {
                MonoSingletonMultiScene<NetworkManager>.instance.host.lobby.SetVisibility(networkVisibilitySetting);
            }

            // During a multiplayer combat scene the current dialogue mode is announced to clients.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && inCombat)
            {
                HostSend.GameState.DialogueModeChanged();
            }
        }
        else
        {
            // When not hosting, not in multiplayer and in the meta-game scene, applying settings
            // starts hosting a game.
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame)
            {
                MonoSingletonMultiScene<NetworkManager>.instance.HostGame();
            }
        }

        // The conversation system gets the dialogue mode in combat whatever the network role.
        if (inCombat) { MonoSingleton<ConversationManager>.instance.SetMultiplayerDialogueMode(multiplayerDialogueModeSetting); }

        // The host sends the colour for its local player and a client sends its own; the flag is
        // cleared even when neither role applies, so the change is not sent later.
        if (multiplayerTeamColorChanged)
        {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.GameState.UpdateTeamColor(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, multiplayerTeamColor);
            }
            else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                ClientSend.GameState.UpdateTeamColor(multiplayerTeamColor);
            }

            multiplayerTeamColorChanged = false;
        }
        
        // Initialize passes false, so startup never rewrites a file it has just read.
        if (saveToFile)
        {
            Save();
        }

    }

    /// <summary>
    /// Stores only. The display changes when ApplySettings runs, and the size is not snapped to a
    /// supported resolution until a later load runs ValidateSettings.
    /// </summary>
    public void SetResolution(int screenWidth, int screenHeight)
    {
        screenResWidth = screenWidth;
        screenResHeight = screenHeight;
    }

    public void SetWindowMode(WindowMode mode)
    {        
        screenWindowMode = mode;
    }

    /// <summary>
    /// Stores all four values at once; nothing reaches the screen until ApplySettings.
    /// </summary>
    public void SetGraphicsOptions(int screenWidth, int screenHeight, WindowMode mode, bool bloom)
    {
        screenResWidth = screenWidth;
        screenResHeight = screenHeight;
        screenWindowMode = mode;
        bloomEnabled = bloom;
    }

    /// <summary>
    /// No clamping here; ValidateSettings clamps volumes only after a load.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        musicVolumeLevel = volume;
    }

    public void SetSoundVolume(float volume)
    {
        soundVolumeLevel = volume;
    }

    public void SetSoundOptions(float music, float sound)
    {
        musicVolumeLevel = music;
        soundVolumeLevel = sound;
    }

    /// <summary>
    /// Reaches the lobby on the next ApplySettings while hosting, where an empty string clears the
    /// password.
    /// </summary>
    public void SetMultiplayerLobbyPassword(string password)
    {
        multiplayerLobbyPassword = password;
    }
    

    /// <summary>
    /// Picks the listed resolution with the smallest sum of width and height differences; ties keep
    /// the earlier entry because the test is strict. Example: target 1366x768 against 1280x720 and
    /// 1920x1080 gives 86+48=134 and 554+312=866, so 1280x720 wins. An empty list returns a
    /// default-constructed Resolution.
    /// </summary>
    Resolution GetClosestMatchingResolution(int targetWidth, int targetHeight)
    {
        var resolutions = Screen.resolutions;
        Resolution bestResolution = new Resolution();
        int bestResolutionDelta = int.MaxValue;
        for (int i = 0; i < resolutions.Length; i++)
        {
            int majorDimensionDelta = Mathf.Abs(resolutions[i].width - targetWidth) + Mathf.Abs(resolutions[i].height - targetHeight);
            if (majorDimensionDelta < bestResolutionDelta)
            {
                bestResolutionDelta = majorDimensionDelta;
                bestResolution = resolutions[i];
            }
        }

        return bestResolution;
    }

    

    /// <summary>
    /// Returns false without touching any field when the file is absent or is not well-formed XML.
    /// Otherwise it walks the graphics, sound, controls and game sections, matching element names
    /// exactly; unknown elements and sections are ignored, and missing ones keep the value set
    /// before the call.
    /// </summary>
    bool LoadConfigFile(string fileName)
    {
        XmlDocument xmlConfig = new XmlDocument();

        if (File.Exists(fileName) == false)
        {
            return false;
        }

        try
        {
            using (XmlTextReader textReader = new XmlTextReader(fileName))
            {
                // A null resolver keeps the reader from fetching external DTDs or entities while
                // loading.
                textReader.XmlResolver = null;
                xmlConfig.Load(textReader);
                textReader.Close();
            }
        }
        catch (System.SystemException e)
        {
            Debug.Log("Failed to load '" + fileName + "', exception: " + e);

            return false;
        }

        // A bad number anywhere below makes int.Parse or float.Parse throw and aborts the walk;
        // the catch then resets all default categories, but bindings already passed to
        // InputManager before the failure stay in place.
        try
        {
        XmlNode rootNode = xmlConfig.DocumentElement;
        if (rootNode != null && rootNode.ChildNodes != null)
        {
            XmlNodeList baseList = rootNode.ChildNodes;
            foreach (XmlNode baseNode in baseList)
            {
                if (baseNode.Name == "graphics" && baseNode.ChildNodes != null)
                {
                    XmlNodeList groupNodeList = baseNode.ChildNodes;
                    foreach (XmlNode groupNode in groupNodeList)
                    {
                        if (groupNode.Name == "screenWidth")
                        {
                            screenResWidth = int.Parse(groupNode.InnerText);
                        }
                        if (groupNode.Name == "screenHeight")
                        {
                            screenResHeight = int.Parse(groupNode.InnerText);
                        }
                        if (groupNode.Name == "windowMode")
                        {
                            // Enums are stored as integers, so reordering the members of
                            // WindowMode, NetworkVisibility, ItemTagMode or
                            // MultiplayerDialogueMode changes what existing files mean.
                            screenWindowMode = (WindowMode)int.Parse(groupNode.InnerText);
                        }
                        if (groupNode.Name == "tutorials")
                        {
                            // tutorials sits in the graphics section here and in SaveConfigFile;
                            // moving it means changing both.
                            tutorialsEnabled = int.Parse(groupNode.InnerText) != 0;
                        }
                        if (groupNode.Name == "bloom")
                        {
                            bloomEnabled = int.Parse(groupNode.InnerText) != 0;
                        }
                        if (groupNode.Name == "useImageEffects")
                        {
                            useImageEffects = int.Parse(groupNode.InnerText) != 0;
                        }
                        if (groupNode.Name == "useBackgroundStars")
                        {
                            useBackgroundStars = int.Parse(groupNode.InnerText) != 0;
                        }
                        if (groupNode.Name == "useBloodAndGoreEffects")
                        {
                            useBloodAndGoreEffects = int.Parse(groupNode.InnerText) != 0;
                        }
                        if (groupNode.Name == "atmosphericEffects")
                        {
                            atmosphericEffects = int.Parse(groupNode.InnerText) != 0;
                        }

                    }
                }
                else if (baseNode.Name == "sound" && baseNode.ChildNodes != null)
                {
                    XmlNodeList groupNodeList = baseNode.ChildNodes;

                    foreach (XmlNode groupNode in groupNodeList)
                    {
                        if (groupNode.Name == "musicLevel")
                        {
                            // float.Parse uses the current culture, as does the float ToString
                            // used when writing, so these values read back correctly only while
                            // the decimal separator stays the same.
                            musicVolumeLevel = float.Parse(groupNode.InnerText);
                        }
                        if (groupNode.Name == "soundLevel")
                        {
                            soundVolumeLevel = float.Parse(groupNode.InnerText);
                        }
                    }
                }
                else if (baseNode.Name == "controls" && baseNode.ChildNodes != null)
                {
                    XmlNodeList groupNodeList = baseNode.ChildNodes;
                    foreach (XmlNode groupNode in groupNodeList)
                    {
                        // Each binding carries its action's short name in the action attribute and
                        // the button number as text. The matching action is found by scanning from
                        // move up to numActions; an unknown name or a button InputManager rejects
                        // leaves that binding as it was.
                        if (groupNode.Name == "binding")
                        {
                            foreach (XmlAttribute attribute in groupNode.Attributes)
                            {
                                if (attribute.Name == "action")
                                {
                                    // The text is parsed before the name lookup, so a non-numeric
                                    // button aborts the whole load even for an action name that
                                    // matches nothing.
                                    int button = int.Parse(groupNode.InnerText);

                                    for (InputAction i = InputAction.move; i < InputAction.numActions; i++)
                                    {
                                        if (attribute.InnerText == Singleton<InputManager>.instance.GetActionShortName(i))
                                        {
                                            if (Singleton<InputManager>.instance.IsValidButton(button))
                                            {
                                                Singleton<InputManager>.instance.SetBind(i, button);
                                            }
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                else if (baseNode.Name == "game" && baseNode.ChildNodes != null)
                {
                    XmlNodeList groupNodeList = baseNode.ChildNodes;

                    foreach (XmlNode groupNode in groupNodeList)
                    {
                        if (groupNode.Name == "cloudEnabled")
                        {
                            useCloudSaves = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if (groupNode.Name == "whiteDamageTextEnabled")
                        {
                            enableDamageTexts = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if (groupNode.Name == "healTextEnabled")
                        {
                            enableHealTexts = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if (groupNode.Name == "specialDamageTextEnabled")
                        {
                            enableSpecialDamageTexts = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if (groupNode.Name == "networkVisibility")
                        {
                            networkVisibilitySetting = (NetworkVisibility)int.Parse(groupNode.InnerText);
                        }
                        else if (groupNode.Name == "itemTagMode")
                        {
                            itemTagModeSetting = (ItemTagMode)int.Parse(groupNode.InnerText);
                        }
                        else if (groupNode.Name == "multiplayerDialogue")
                        {
                            multiplayerDialogueModeSetting = (MultiplayerDialogueMode)int.Parse(groupNode.InnerText);
                        }
                        else if (groupNode.Name == "networkStats")
                        {
                            networkStatsEnabled = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if(groupNode.Name == "autoPause")
                        {
                            enableAutoPause = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if (groupNode.Name == "autoRun")
                        {
                            enableAutoRun = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if (groupNode.Name == "showCooldownNumbers")
                        {
                            showCooldownNumbers = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if (groupNode.Name == "teamColor")
                        {
                            // Reads the hex text that SaveConfigFile writes with ToHex, with cyan
                            // passed as ParseHex's first argument.
                            multiplayerTeamColor = Extensions.Extensions.ParseHex(Color.cyan, groupNode.InnerText);
                        }
                        else if(groupNode.Name == "RTSCamera")
                        {
                            useRTSCamera = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if(groupNode.Name == "LowHPWarningLimit")
                        {
                            // Loaded unclamped; ValidateSettings brings it into the
                            // LowHPWarningMinLimit..LowHPWarningMaxLimit range right after.
                            lowHPWarningLimit = float.Parse(groupNode.InnerText);
                        }
                        else if(groupNode.Name == "ScrollCameraWithMouse")
                        {
                            scrollCameraWithMouse = int.Parse(groupNode.InnerText) != 0;
                        }
                        else if(groupNode.Name == "AutomaticallyResurrectDeadCrewMembers")
                        {
                            AutomaticallyResurrectDeadCrewMembers = int.Parse(groupNode.InnerText) != 0;
                        }
                        // These last checks are plain ifs outside the else-if chain; element names
                        // are distinct, so the outcome is the same.
                        if(groupNode.Name == "screenShakeIntensity")
                        {
                            screenShakeIntensity = float.Parse(groupNode.InnerText);
                        }
                        if(groupNode.Name == "screenShakeEnabled")
                        {
                            screenShakeEnabled = int.Parse(groupNode.InnerText) != 0;
                        }
                        if(groupNode.Name == "showTaskIcons")
                        {
                            showTaskIcons = int.Parse(groupNode.InnerText) != 0;
                        }
                        if(groupNode.Name == "showCrewHealthBarsWhenFull")
                        {
                            showCrewHealthBarsWhenFull = int.Parse(groupNode.InnerText) != 0;
                        }
                        if (groupNode.Name == "splashScreenDisplayed")
                        {
                            splashScreenDisplayed = int.Parse(groupNode.InnerText) != 0;
                        }
                    }
                }
            }
        }
        }
        catch (System.SystemException e)
        {
            Debug.Log("Failed to read '" + fileName + "', exception: " + e);
            InitializeDefaultSettings();
            return false;
        }

        return true;
    }

    public void SetTutorial(bool active)
    {
        tutorialsEnabled = active;
    }

    public void SetNetworkStats(bool active)
    {
        networkStatsEnabled = active;
    }

    /// <summary>
    /// Unlike ApplySettings, this sets SteamManager's flag straight from the argument without
    /// checking cloud space, so savePath switches at once.
    /// </summary>
    public void SetCloud(bool active)
    {
        useCloudSaves = active;
        SteamManager.instance.cloudEnabled = active;
    }

    public void SetDamageText(bool active)
    {
        enableDamageTexts = active;
    }

    public void SetHealText(bool active)
    {
        enableHealTexts = active;
    }

    public void SetSpecialDamageText(bool active)
    {
        enableSpecialDamageTexts = active;
    }

    public void SetAutoPause(bool active)
    {
        enableAutoPause = active;
    }

    public void SetAutoRun(bool active)
    {
        enableAutoRun = active;
    }

    public void SetShowCrewHealthBarsWhenFull(bool active)
    {
        showCrewHealthBarsWhenFull = active;
    }

    public void SetShowCrewTaskIcons(bool active)
    {
        showTaskIcons = active;
    }

    public void SetShowCooldownNumbers(bool enabled)
    {
        showCooldownNumbers = enabled;
    }

    public void SetRTSCamera(bool active)
    {
        useRTSCamera = active;
    }

    public void SetMouseScrollCamera(bool active)
    {
        scrollCameraWithMouse = active;
    }

    /// <summary>
    /// Stored unclamped; the bounds are enforced only by ValidateSettings after a load.
    /// </summary>
    public void SetLowHPWarningLimit(float newValue)
    {
        lowHPWarningLimit = newValue;
    }

    public void SetScreenShakeIntensity(float newValue)
    {
        // Clamped to 0..1 on entry, whereas a value read from the file keeps whatever the file
        // held.
        screenShakeIntensity = Mathf.Clamp01(newValue);
    }

    public void SetScreenShakeEnabled(bool newValue)
    {
        screenShakeEnabled = newValue;
    }

    public void SetNetworkVisibility(NetworkVisibility visibility)
    {
        // Outside a multiplayer session offline is stored as given, and the next ApplySettings
        // then disconnects everyone.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && visibility == NetworkVisibility.offline)
        {
            // host CANNOT be invisible during multiplayer
            visibility = NetworkVisibility.inviteOnly;
        }
        networkVisibilitySetting = visibility;
    }

    public void SetItemTagMode(ItemTagMode mode)
    {
        itemTagModeSetting = mode;
    }


    public void SetMultiplayerDialogueMode(MultiplayerDialogueMode mode)
    {
        multiplayerDialogueModeSetting = mode;
    }

    /// <summary>
    /// Always writes userPath plus config.xml, so the user folder must already exist; Initialize
    /// creates it at startup.
    /// </summary>
    public void Save()
    {
        SaveConfigFile(userPath+"config.xml");
    }

    /// <summary>
    /// Rebuilds the whole document from the current fields and overwrites the file; the sections
    /// mirror what LoadConfigFile reads, so a key renamed here must be renamed there too. Every
    /// return yields true, and a write failure surfaces as an exception from XmlDocument.Save.
    /// </summary>
    bool SaveConfigFile(string fileName)
    {
        XmlDocument xmlConfig = new XmlDocument();

        XmlNode rootNode = xmlConfig.CreateNode(XmlNodeType.Element, "config", string.Empty);

        if (rootNode != null)
        {
            xmlConfig.AppendChild(rootNode);

            //////////////////////////////////////////////////////////////////
            // graphics

            XmlNode graphicsNode = xmlConfig.CreateNode(XmlNodeType.Element, "graphics", string.Empty);
            if (graphicsNode != null)
            {
                rootNode.AppendChild(graphicsNode);

                WriteConfigInt(xmlConfig, graphicsNode, "screenWidth", screenResWidth);
                WriteConfigInt(xmlConfig, graphicsNode, "screenHeight", screenResHeight);
                WriteConfigInt(xmlConfig, graphicsNode, "windowMode", (int) screenWindowMode);
                WriteConfigBool(xmlConfig, graphicsNode, "tutorials", tutorialsEnabled);
                WriteConfigBool(xmlConfig, graphicsNode, "bloom", bloomEnabled);
                WriteConfigBool(xmlConfig, graphicsNode, "useImageEffects", useImageEffects);
                WriteConfigBool(xmlConfig, graphicsNode, "useBackgroundStars", useBackgroundStars);
                WriteConfigBool(xmlConfig, graphicsNode, "useBloodAndGoreEffects", useBloodAndGoreEffects);
                WriteConfigBool(xmlConfig, graphicsNode, "atmosphericEffects", atmosphericEffects);
            }

            //////////////////////////////////////////////////////////////////
            // sound

            XmlNode soundNode = xmlConfig.CreateNode(XmlNodeType.Element, "sound", string.Empty);
            if (soundNode != null)
            {
                rootNode.AppendChild(soundNode);

                WriteConfigFloat(xmlConfig, soundNode, "musicLevel", musicVolumeLevel);
                WriteConfigFloat(xmlConfig, soundNode, "soundLevel", soundVolumeLevel);

            }

            //////////////////////////////////////////////////////////////////
            // controls

            XmlNode controlsNode = xmlConfig.CreateNode(XmlNodeType.Element, "controls", string.Empty);
            if (controlsNode != null)
            {
                rootNode.AppendChild(controlsNode);

                // One binding per action up to numActions, keyed by the action's short name, which is
                // the name the loader matches against.
                for (InputAction i = InputAction.move; i < InputAction.numActions; i++)
                {
                    WriteConfigKeyBind(xmlConfig, controlsNode, Singleton<InputManager>.instance.GetActionShortName(i), Singleton<InputManager>.instance.GetKeyBind(i));
                }
            }

            XmlNode gameNode = xmlConfig.CreateNode(XmlNodeType.Element, "game", string.Empty);
            if (gameNode != null)
            {
                rootNode.AppendChild(gameNode);

                // Booleans are written as 1 or 0 both through WriteConfigBool and through explicit
                // ternaries; the loader treats any nonzero integer as true.
                WriteConfigInt(xmlConfig, gameNode, "cloudEnabled", useCloudSaves ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "whiteDamageTextEnabled", enableDamageTexts ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "healTextEnabled", enableHealTexts ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "specialDamageTextEnabled", enableSpecialDamageTexts ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "networkVisibility", (int)networkVisibilitySetting);
                WriteConfigInt(xmlConfig, gameNode, "itemTagMode", (int)itemTagModeSetting);
                WriteConfigInt(xmlConfig, gameNode, "multiplayerDialogue", (int)multiplayerDialogueModeSetting);
                WriteConfigBool(xmlConfig, gameNode, "networkStats", networkStatsEnabled);
                WriteConfigInt(xmlConfig, gameNode, "autoPause", enableAutoPause ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "autoRun", enableAutoRun ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "showCooldownNumbers", showCooldownNumbers ? 1 : 0);
                // Stored as a hex string so LoadConfigFile can turn it back with ParseHex.
                WriteConfigString(xmlConfig, gameNode, "teamColor", multiplayerTeamColor.ToHex());
                WriteConfigInt(xmlConfig, gameNode, "RTSCamera", useRTSCamera ? 1 : 0);
                WriteConfigFloat(xmlConfig, gameNode, "LowHPWarningLimit", LowHPWarningLimit);
                WriteConfigInt(xmlConfig, gameNode, "ScrollCameraWithMouse", scrollCameraWithMouse ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "AutomaticallyResurrectDeadCrewMembers", AutomaticallyResurrectDeadCrewMembers ? 1 : 0);
                WriteConfigFloat(xmlConfig, gameNode, "screenShakeIntensity", screenShakeIntensity);
                WriteConfigInt(xmlConfig, gameNode, "screenShakeEnabled", screenShakeEnabled ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "showCrewHealthBarsWhenFull", showCrewHealthBarsWhenFull ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "showTaskIcons", showTaskIcons ? 1 : 0);
                WriteConfigInt(xmlConfig, gameNode, "splashScreenDisplayed", hasSplashScreenBeenDisplayed ? 1 : 0);
                // crewLevel is excluded here because it serves mid-game stats, and should be completely reset in the UI if quit
                // because the UI doesn't store the value on entry
            }
        }

        //////////////////////////////////////////////////////////////////
        // save to disk
        xmlConfig.Save(fileName);

        return true;
    }

    /// <summary>
    /// Appends one element holding the number as text under parent; its name is the key
    /// LoadConfigFile matches.
    /// </summary>
    void WriteConfigInt(XmlDocument xmlDoc, XmlNode parent, string name, int value)
    {
        XmlNode writeNode = xmlDoc.CreateNode(XmlNodeType.Element, name, string.Empty);
        if (writeNode != null)
        {
            writeNode.InnerText = value.ToString();
            parent.AppendChild(writeNode);
        }
    }

    void WriteConfigBool(XmlDocument xmlDoc, XmlNode parent, string name, bool value)
    {
        XmlNode writeNode = xmlDoc.CreateNode(XmlNodeType.Element, name, string.Empty);
        if (writeNode != null)
        {
            writeNode.InnerText = (value == true ? 1 : 0).ToString();
            parent.AppendChild(writeNode);
        }
    }

    void WriteConfigFloat(XmlDocument xmlDoc, XmlNode parent, string name, float value)
    {
        XmlNode writeNode = xmlDoc.CreateNode(XmlNodeType.Element, name, string.Empty);
        if (writeNode != null)
        {
            writeNode.InnerText = value.ToString();
            parent.AppendChild(writeNode);
        }
    }

    void WriteConfigString(XmlDocument xmlDoc, XmlNode parent, string name, string value)
    {
        XmlNode writeNode = xmlDoc.CreateNode(XmlNodeType.Element, name, string.Empty);
        if (writeNode != null)
        {
            writeNode.InnerText = value;
            parent.AppendChild(writeNode);
        }
    }


    /// <summary>
    /// Produces a binding element with the action's short name as its action attribute and the
    /// button as text, the shape the controls section of LoadConfigFile expects.
    /// </summary>
    void WriteConfigKeyBind(XmlDocument xmlDoc, XmlNode parent, string bindName, int value)
    {
        XmlNode writeNode = xmlDoc.CreateNode(XmlNodeType.Element, "binding", string.Empty);
        if (writeNode != null)
        {
            XmlAttribute attribute = xmlDoc.CreateAttribute("action");
            attribute.InnerText = bindName;

            writeNode.InnerText = value.ToString();
            writeNode.Attributes.Append(attribute);
            parent.AppendChild(writeNode);
        }
    }
    
    // used to store the max crew level at the beginning of the game for use in determining difficulty adjustments
    public void StoreCrewLevel()
    {
        // Overwritten by SetCrewLevel and never saved, so it lasts only for the running session.
        storedCrewLevel = Singleton<CrewManager>.instance.GetCrewLevel();
    }

    public void SetCrewLevel(int level)
    {
        storedCrewLevel = level;
    }

    /// <summary>
    /// Uses the current map target, or the inspected one when there is none. With a ship event set
    /// the target's danger level is returned as is. Otherwise the result is the largest of 1, the
    /// target's danger level, and the stored crew level shifted by GetContentLevelDifficulyAddition
    /// for the active difficulty.
    /// </summary>
    public int GetContentLevel()
    {
        MapTarget target = Singleton<MapManager>.instance.map;

        if (target == null)
        {
            target = Singleton<MapManager>.instance.inspected;

        }

        if(MonoSingletonMultiScene<GameManager>.instance.shipEventSet)
        {
            return target.dangerLevel;
        }

        // Every case but radioSilence and yourMamaJokes adds the shift; those two have a base
        // addition of 0, so skipping it gives the same number. Example: crew level 20 at
        // vuvuzelaOrchestra with danger 8 has a shift of 6, giving max(1, 26, 8) = 26.
        switch (actualASSLevel)
        {
            case ASSLevel.omChant:
                return Mathf.Max(1, storedCrewLevel + GetContentLevelDifficulyAddition(actualASSLevel, storedCrewLevel), target.dangerLevel);
            case ASSLevel.whalesong:
                return Mathf.Max(1, storedCrewLevel + GetContentLevelDifficulyAddition(actualASSLevel, storedCrewLevel), target.dangerLevel);
            case ASSLevel.smoothJazz:
                return Mathf.Max(1, storedCrewLevel + GetContentLevelDifficulyAddition(actualASSLevel, storedCrewLevel), target.dangerLevel);
            case ASSLevel.radioSilence:
            case ASSLevel.yourMamaJokes:
                return Mathf.Max(1, storedCrewLevel, target.dangerLevel);
            case ASSLevel.profanities:
                return Mathf.Max(1, storedCrewLevel + GetContentLevelDifficulyAddition(actualASSLevel, storedCrewLevel), target.dangerLevel);
            case ASSLevel.racialInsults:
                return Mathf.Max(1, storedCrewLevel + GetContentLevelDifficulyAddition(actualASSLevel, storedCrewLevel), target.dangerLevel);
            case ASSLevel.blasphemy:
                return Mathf.Max(1, storedCrewLevel + GetContentLevelDifficulyAddition(actualASSLevel, storedCrewLevel), target.dangerLevel);
            case ASSLevel.vuvuzelaOrchestra:
                return Mathf.Max(1, storedCrewLevel + GetContentLevelDifficulyAddition(actualASSLevel, storedCrewLevel), target.dangerLevel);
        }

        // A difficulty not listed above gets no shift.
        return Mathf.Max(1, storedCrewLevel, target.dangerLevel);
    }

    /// <summary>
    /// Integer step per difficulty before scaling by crew level, from -3 up to +4; radioSilence,
    /// yourMamaJokes and any unlisted value give 0.
    /// </summary>
    public int GetAssLevelBaseAddition(ASSLevel ass)
    {
        switch (ass)
        {
            case ASSLevel.omChant:
                return -3;
            case ASSLevel.whalesong:
                return -2;
            case ASSLevel.smoothJazz:
                return -1;
            case ASSLevel.radioSilence:
            case ASSLevel.yourMamaJokes:
                return 0;
            case ASSLevel.profanities:
                return 1;
            case ASSLevel.racialInsults:
                return 2;
            case ASSLevel.blasphemy:
                return 3;
            case ASSLevel.vuvuzelaOrchestra:
                return 4;
        }

        return 0;
    }

    public int GetContentLevelDifficulyAddition(ASSLevel ass, int crewLevel)
    {
        int baseAdd = GetAssLevelBaseAddition(ass);

        // The factor (crewLevel + 3) / 15 is clamped to 0.5..1.75, hitting 0.5 at crew level 4.5
        // or below and 1.75 at 23.25 or above, and the int cast truncates toward zero. Examples:
        // crew 10 at +1 gives 0.867, truncated to 0; crew 30 at -3 gives -5.25, truncated to -5.
        int add = (int)(baseAdd * Mathf.Clamp((crewLevel + 3.0f) / 15.0f, 0.5f, 1.75f));

        return add;
    }

    public QualityTable GetQualityTableModifier()
    {
        // Returns fixed nine-value multiplier tables per difficulty, not scaled by crew level;
        // radioSilence and any unlisted level get QualityTable.oneTable.
        switch (actualASSLevel)
        {
            case ASSLevel.omChant:
                return new QualityTable(1.25f, 1.25f, 1.25f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1);
            case ASSLevel.whalesong:
                return new QualityTable(1.15f, 1.15f, 1.15f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1);
            case ASSLevel.smoothJazz:
                return new QualityTable(1.05f, 1.05f, 1.05f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1);
            case ASSLevel.radioSilence:
                return QualityTable.oneTable;
            case ASSLevel.yourMamaJokes:
                return new QualityTable(0.9f, 0.9f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1);
            case ASSLevel.profanities:
                return new QualityTable(0.8f, 0.85f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1);
            case ASSLevel.racialInsults:
                return new QualityTable(0.75f, 0.8f, 1.15f, 1.10f, 1.0f, 1.0f, 1.0f, 1.0f, 1);
            case ASSLevel.blasphemy:
                return new QualityTable(0.65f, 0.75f, 1.25f, 1.5f, 1.4f, 1.3f, 1.3f, 1.2f, 1.1f);
            case ASSLevel.vuvuzelaOrchestra:
                return new QualityTable(0.55f, 0.7f, 0.9f, 1.4f, 1.4f, 1.4f, 1.3f, 1.2f, 1.1f);
        }

        return QualityTable.oneTable;
    }
    #endregion
}
