/*
 * Runs an options screen whose widgets write each change straight into the shared SettingsManager,
 * and which tracks those changes against a snapshot. Start fills the dropdowns, copies the stored
 * settings into the widgets through SetCurrentValues, shows only the default tab and builds one
 * keybind row per input action. OnEnable captures a snapshot of the settings. Update shows the
 * Apply button whenever the settings differ from that snapshot. Apply commits the settings and
 * takes a new snapshot, while Back restores the snapshot after a confirmation. For half a second
 * after the screen opens or a tab changes, the change callbacks ignore widget events. Key
 * rebinding starts in StartBind and finishes in OnGUI, or in Update for the Shift keys.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Extensions;

public class MainMenuOptionsHandler : MonoBehaviour {
    /// <summary>
    /// Set in Awake and read through the static instance property; if several copies wake, the last
    /// one to wake is the one kept.
    /// </summary>
    private static MainMenuOptionsHandler myInstance;

    public List<GameObject> AllTabPages = new List<GameObject>();
    public List<UIButton> AllTabButtons = new List<UIButton>();
    [HideInInspector]
    public string currentTabName = "GeneralTab";

    public GameObject mainPanelGO;

    public UIPopupList resolutionDropDownList;
    public UILabel resolutionLabel;

    public UIPopupList windowMode;
    public UILabel windowModeLabel;
    /// <summary>
    /// Indexed by (int)WindowMode in SetCurrentValues and OnWindowModeChange, so the order of the
    /// names must match the enum order.
    /// </summary>
    static readonly string[] windowModeNames = new string[] { "Full screen", "Windowed", "Windowed borderless" };

    public UISlider musicSlider;
    public UILabel musicSliderPercentLabel;

    public UISlider soundSlider;
    public UILabel soundSliderPercentLabel;

    public UIToggle cloudCheckbox;

    public UIToggle rtsCameraCheckbox;
    public UIToggle mouseScrollCameraCheckbox;

    public UIPopupList networkOptions;
    public UILabel networkOptionsLabel;
    /// <summary>
    /// Indexed by (int)NetworkVisibility in both directions, so the order must match that enum;
    /// OnEnable lists these in reverse and may drop the first entry.
    /// </summary>
    static readonly string[] networkOptionNames = new string[] { "Offline", "Online (Invite only)", "Online (Friends only)", "Online (Public)" };

    public UIPopupList itemTagMode;
    public UILabel itemTagModeLabel;
    /// <summary>
    /// Indexed by (int)ItemTagMode when the widget is filled and when a choice is read back, so the
    /// order must follow the enum.
    /// </summary>
    static readonly string[] itemTagModeNames = new string[] { "Push To Toggle", "Hold To Show", "Push To Show For 10s" };

    public UIPopupList multiplayerDialogueMode;
    public UILabel multiplayerDialogueModeLabel;
    /// <summary>
    /// Indexed by (int)MultiplayerDialogueMode in SetCurrentValues and OnDialogueModeChange, so the
    /// order must follow the enum.
    /// </summary>
    static readonly string[] multiplayerDialogueModeNames = new string[] { "Host Decides", "Vote", "Vote (Ignore slow players)" };

    public UILabel keyBindPromptLabel;
    public UIGrid keyBindObjectsGrid;
    public GameObject keyBindObjectPrefab;

    public UISlider LowHPWarningSlider;
    public UILabel LowHPWarningSliderPercentLabel;

    public UIToggle damageCheckbox;
    public UIToggle healCheckbox;
    public UIToggle specialDmgFormattingCheckbox;
    public UIToggle autoPauseCheckbox;
    public UIToggle autoRunCheckbox;

    public UIToggle showRemainingCooldownLabelsCheckbox;

    public UIButton scrollKeyBindsUpButton;
    public UIButton scrollKeyBindsDownButton;
    public UIScrollView keybindScrollView;

    public GameObject DefaultTab;
    public UIButton DefaultTabButton;

    public UIToggle passwordCheckbox;
    public UIInput passwordInput;
    public UILabel passwordLabel;

    public UIToggle netStatsCheckbox;
    public UIToggle useBloodAndGoreCheckbox; // on stats page now, but can be put elsewhere
    public UIToggle atmosphericEffectsCheckbox;

    public UISlider screenShakeIntensitySlider;  // for the funny 'equalizer satbar' like seesaw, YaY!! FUNGUI!! :)
    public UILabel screenShakeIntensityPercentLabel;  // the actual number in % type

    public UIToggle screenShakeCheckbox;  // even though we have a slider, we need the bool value too

    public UIToggle showCrewHealthWhenFullCheckbox;
    public UIToggle showTaskIconsCheckbox;

    public UILabel saveReminderLabel;
    public UIButton applyButton;

    public OptionsMessageBox messageBox;
    public UIPanel messageBoxPanel;

    public UIColourPicker multiplayerColorPicker;

    public UILabel versionLabel;

    /// <summary>
    /// Guard flag set by OnEnable and OnClickTabButton and cleared by Update after 0.5 seconds;
    /// while it is true, every change callback ignores its event and writes nothing to
    /// SettingsManager.
    /// </summary>
    private bool optionsScreenEnabledRecently;
    /// <summary>
    /// Unscaled time at which the guard was last raised; Update compares against it.
    /// </summary>
    private float enableTime = 0;

    /// <summary>
    /// True between StartBind and the moment OnGUI or Update records a key or mouse button for
    /// bindAction.
    /// </summary>
    private bool isBinding;
    /// <summary>
    /// Set when a bind finishes and cleared at the start of the next Update, so StartBind refuses
    /// to begin another bind until then.
    /// </summary>
    private bool bindCompleted;
    private InputAction bindAction;

    public UIToggle UseImageEffectsCheckbox;
    public UIToggle BackgroundStarsCheckbox;

    public static MainMenuOptionsHandler instance { get { return myInstance; } }

    public bool optionsEnabledRecently { get { return optionsScreenEnabledRecently; } }

    /// <summary>
    /// The instance is published in Awake so other scripts can reach it through instance even
    /// before Start has filled the widgets.
    /// </summary>
    private void Awake() {
        myInstance = this;
    }

    // Use this for initialization
    private void Start() {

        // fill resolution list
        resolutionDropDownList.items.Clear();

        // Only sizes of at least 1024x768 are offered, each written as "WxH" (for example
        // "1920x1080"), which is the form ParseResolution splits back apart.
        Resolution[] resolutions = Screen.resolutions;
        foreach(Resolution res in resolutions) {
            if(res.width >= 1024 && res.height >= 768) {
                resolutionDropDownList.items.Add(res.width.ToString() + "x" + res.height.ToString());
            }
        }

        // The largest listed entry is selected as a starting point; SetCurrentValues below
        // replaces it with the stored resolution.
        if(resolutionDropDownList.items.Count > 0) {
            resolutionDropDownList.value = resolutionDropDownList.items[resolutionDropDownList.items.Count - 1];
        }

        // fill item tag list
        itemTagMode.items.Clear();
        // Fills the list from the last name to the first: i=3 adds "Push To Show For 10s", then
        // "Hold To Show", then "Push To Toggle"; lookups later match by text, so this display
        // order does not affect which mode is chosen.
        for (int i = 3; i > 0; i--) {
            itemTagMode.items.Add(itemTagModeNames[i - 1]);
        }

        // fil lwindow list
        windowMode.items.Clear();
        // Same reverse fill as above, so "Windowed borderless" appears first and "Full screen"
        // last.
        for (int i = 3; i > 0; i--) {
            windowMode.items.Add(windowModeNames[i - 1]);
        }

        // Reverse fill again, putting "Vote (Ignore slow players)" at the top of the list.
        multiplayerDialogueMode.items.Clear();
        for (int i = 3; i > 0; i--) {
            multiplayerDialogueMode.items.Add(multiplayerDialogueModeNames[i - 1]);
        }

        // set values
        SetCurrentValues();

        // Moves this object and its whole hierarchy onto the layer of the NGUI root that contains
        // it.
        int levelForGUI = NGUITools.GetRoot(this.gameObject).layer;
        gameObject.SetLayerRecursively(levelForGUI);

        // Hides every page and then shows only DefaultTab; the matching button is disabled so that
        // it marks the active tab, as OnClickTabButton does later.
        foreach (GameObject tabPage in AllTabPages) {
            tabPage.SetActive(false);
        }
        DefaultTab.SetActive(true);

        foreach (UIButton buttonTab in AllTabButtons) {
            buttonTab.isEnabled = true;
        }
        DefaultTabButton.isEnabled = false;

        // keybind populating
        var allActions = Enum.GetValues(typeof(InputAction)).Cast<InputAction>().ToList();
        // These three actions are removed from the list, so no keybind rows are created for them.
        allActions.Remove(InputAction.numActions);
        allActions.Remove(InputAction.move);
        allActions.Remove(InputAction.interact);

        foreach (var action in allActions) {
            // Each row is a prefab instance under the grid, told which action it shows;
            // RefreshKeybindObjects later finds these rows by their UIKeyBindLabel component.
            GameObject child = NGUITools.AddChild(keyBindObjectsGrid.gameObject, keyBindObjectPrefab);
            var lblComponent = child.GetComponent<UIKeyBindLabel>();
            lblComponent.action = action;
        }
        // Asks the grid to lay out the rows it has just received.
        keyBindObjectsGrid.repositionNow = true;

        passwordCheckbox.value = Singleton<SettingsManager>.instance.LobbyPasswordEnabled;
        passwordInput.value = Singleton<SettingsManager>.instance.MultiplayerLobbyPassword;

        netStatsCheckbox.value = Singleton<SettingsManager>.instance.networkStats;

        useBloodAndGoreCheckbox.value = Singleton<SettingsManager>.instance.UseBloodAndGoreEffects;

        atmosphericEffectsCheckbox.value = Singleton<SettingsManager>.instance.AtmosphericEffects;

        messageBox.HideMessage();

        // Fills the version label as "version (build date)".
        versionLabel.text = string.Format("{0} ({1})", PixelPrivateers.Version, PixelPrivateers.BuildDate);

    }

    void OnEnable() {
        // Raises the guard so that widget events raised while the screen opens are ignored for the
        // next 0.5 seconds.
        optionsScreenEnabledRecently = true;
        enableTime = Time.unscaledTime;

        networkOptions.items.Clear();
        // Rebuilt on every enable because it depends on the network state: it is filled in reverse
        // (Public, Friends only, Invite only, Offline), and "Offline" (index 0) is left out when
        // this player is host of a running multiplayer session.
        for (int i = 4; i > 0; i--) {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && (i - 1) == 0)  // Settings should not be available when already online
                continue;

            networkOptions.items.Add(networkOptionNames[i - 1]);
        }

        // The snapshot taken here is the baseline that Update compares against and that
        // RestoreSnapshot returns to when changes are discarded.
        Singleton<SettingsManager>.instance.CaptureSettingsSnapshot();

        // The options screen is now higher in depth, which makes
        // the crew control panel buttons interfere with the dialog box
        messageBoxPanel.depth = GetComponent<UIPanel>().depth + 2;
    }

    /// <summary>
    /// Makes every keybind row re-read its binding; it is called after the defaults are restored,
    /// because the rows do not update themselves.
    /// </summary>
    private void RefreshKeybindObjects() {
        // Walks the direct children of the grid and skips any child that lacks a UIKeyBindLabel.
        foreach (Transform grandchild in keyBindObjectsGrid.transform) {
            if (grandchild != null && grandchild.GetComponent<UIKeyBindLabel>() != null) {
                var lblComponent = grandchild.GetComponent<UIKeyBindLabel>();
                lblComponent.Refresh();
            }
        }
    }

    // Update is called once per frame
    private void Update () {

        // Checked every frame, so the Apply button and the reminder appear as soon as any callback
        // changes a setting, and they vanish again after Apply, a reset or a restore takes a new
        // snapshot.
        if (Singleton<SettingsManager>.instance.HasSnapshotChanged()) {
            applyButton.gameObject.SetActive(true);
            saveReminderLabel.enabled = true;
        } else {
            applyButton.gameObject.SetActive(false);
            saveReminderLabel.enabled = false;
        }

        // Cleared once per frame; a bind that OnGUI finishes later in this frame keeps StartBind
        // blocked until the next Update.
        bindCompleted = false;
        // Uses unscaled time, so the guard still runs out while the game is paused through the
        // time scale.
        if (optionsEnabledRecently && (Time.unscaledTime - enableTime > 0.5f)) {
            optionsScreenEnabledRecently = false;
        }
        if (isBinding) {

            // The Shift keys are read here through Input.GetKeyDown, separately from the OnGUI
            // path, and bound as their KeyCode value cast to int.
            KeyCode keyPressed = KeyCode.None;
            if (Input.GetKeyDown(KeyCode.LeftShift)) {
                keyPressed = KeyCode.LeftShift;
            } else if (Input.GetKeyDown(KeyCode.RightShift)) {
                keyPressed = KeyCode.RightShift;
            }


            if (keyPressed != KeyCode.None) {
                Singleton<InputManager>.instance.SetBind(bindAction, (int)keyPressed);
                isBinding = false;
                bindCompleted = true;
                keyBindPromptLabel.enabled = false;
            }

        } else if (Input.GetKeyUp(KeyCode.Escape) && !messageBox.gameObject.activeInHierarchy) {
            OnClickBack();
        }
    }

    /// <summary>
    /// Called by a keybind row to begin capturing input for its action; it is ignored while a bind
    /// is running or while one finished this frame.
    /// </summary>
    public void StartBind(InputAction action) {
        if (isBinding || bindCompleted)
            return;

        keyBindPromptLabel.enabled = true;

        // Wraps the action name in quotes and NGUI colour tags, then inserts it into the
        // translated prompt.
        string actionName = "'[229922]" + Singleton<InputManager>.instance.GetActionName(action) + "[ffffff]'";
        keyBindPromptLabel.text = string.Format(Language.GetTranslationByOriginal("Press any key for {0}..."), actionName);

        isBinding = true;
        bindAction = action;
    }

    /// <summary>
    /// Finishes a bind that StartBind began, using the IMGUI event stream.
    /// </summary>
    void OnGUI() {
        if (isBinding) {
            Event e = Event.current;

            // check that we are serving the correct event
            if (e.type != EventType.MouseUp && e.type != EventType.KeyDown) {
                return;
            }

            if (e.isKey) {

                // fast invalid checks
                if (e.keyCode == KeyCode.None) {
                    return;
                }

                // Escape ends binding mode and hides the prompt.
                if (e.keyCode == KeyCode.Escape) {
                    isBinding = false;
                    bindCompleted = true;
                    keyBindPromptLabel.enabled = false;
                }

                // The KeyCode is passed as an int; InputManager decides whether it may be bound,
                // and an invalid key leaves binding mode active so that the player can press
                // another key.
                int button = (int)e.keyCode;
                if (Singleton<InputManager>.instance.IsValidButton(button)) {
                    Singleton<InputManager>.instance.SetBind(bindAction, button);
                    isBinding = false;
                    bindCompleted = true;
                    keyBindPromptLabel.enabled = false;
                }
            } else if (e.isMouse) {

                // For mouse events the button index (for example 0 for the left button) is passed
                // to the same validity check and SetBind, in the same int form as a key code.
                int button = e.button;
                if (Singleton<InputManager>.instance.IsValidButton(button)) {
                    Singleton<InputManager>.instance.SetBind(bindAction, button);
                    isBinding = false;
                    bindCompleted = true;
                    keyBindPromptLabel.enabled = false;
                }
            }

        }
    }


    /// <summary>
    /// Turns "1920x1080" into width 1920 and height 1080; the text must be in the form built in
    /// Start, otherwise int.Parse throws or parts[1] does not exist.
    /// </summary>
    private Resolution ParseResolution(string text) {
        string[] parts = text.Split('x');
        Resolution result = new Resolution();
        result.width = int.Parse(parts[0]);
        result.height = int.Parse(parts[1]);
        return result;
    }

    /// <summary>
    /// Copies every stored setting into its widget; it is called at start and after each reset, so
    /// that the screen matches SettingsManager again.
    /// </summary>
    public void SetCurrentValues() {
        resolutionDropDownList.value = Singleton<SettingsManager>.instance.screenWidth.ToString() + "x" + Singleton<SettingsManager>.instance.screenHeight.ToString();
        windowMode.value = windowModeNames[(int)Singleton<SettingsManager>.instance.windowMode];

        // Stored volumes are on the curved scale of GetExp, so GetNormal turns them back into a
        // slider position: a stored 0.5 gives a position of about 0.62, and the label reads "62%".
        musicSlider.value = GetNormal(Singleton<SettingsManager>.instance.musicLevel);
        musicSliderPercentLabel.text = string.Format("{0:0.#}%", musicSlider.value * 100);

        soundSlider.value = GetNormal(Singleton<SettingsManager>.instance.soundLevel);
        soundSliderPercentLabel.text = string.Format("{0:0.#}%", soundSlider.value * 100);

        // The checkbox is the inverse of useCloud, so a ticked box means cloud saving is off;
        // OnCloudSaveChanged inverts it back.
        cloudCheckbox.value = !Singleton<SettingsManager>.instance.useCloud;

        rtsCameraCheckbox.value = Singleton<SettingsManager>.instance.RTSCamera;
        mouseScrollCameraCheckbox.value = Singleton<SettingsManager>.instance.ScrollCameraWidhMouse;

        networkOptions.value = networkOptionNames[(int)Singleton<SettingsManager>.instance.networkVisibility];

        itemTagMode.value = itemTagModeNames[(int)Singleton<SettingsManager>.instance.itemTagMode];

        multiplayerDialogueMode.value = multiplayerDialogueModeNames[(int)Singleton<SettingsManager>.instance.dialogueMode];
        multiplayerColorPicker.SetSelectedColor(Singleton<SettingsManager>.instance.teamColor);

        BackgroundStarsCheckbox.value = Singleton<SettingsManager>.instance.UseBackgroundStars;
        UseImageEffectsCheckbox.value = Singleton<SettingsManager>.instance.UseImageEffects;

        // The stored limit is remapped from the [Min, Max] range onto 0..1 for the slider, while
        // the label shows the limit itself, so a limit of 0.25 reads "HP < 25%".
        LowHPWarningSlider.value = Utils.RemapValue(Singleton<SettingsManager>.instance.LowHPWarningLimit, SettingsManager.LowHPWarningMinLimit, SettingsManager.LowHPWarningMaxLimit, 0, 1);
        LowHPWarningSliderPercentLabel.text = string.Format(Language.GetTranslationByOriginal("HP < {0:0.#}%"), Singleton<SettingsManager>.instance.LowHPWarningLimit * 100);

        damageCheckbox.value = Singleton<SettingsManager>.instance.showDamageTexts;
        specialDmgFormattingCheckbox.value = Singleton<SettingsManager>.instance.showSpecialDamageTexts;
        healCheckbox.value = Singleton<SettingsManager>.instance.showHealTexts;
        autoPauseCheckbox.value = Singleton<SettingsManager>.instance.autoPause;
        autoRunCheckbox.value = Singleton<SettingsManager>.instance.autoRun;

        showRemainingCooldownLabelsCheckbox.value = Singleton<SettingsManager>.instance.ShowCooldownNumbers;

        // The shake intensity is used directly as the slider value, so 0.75 shows as "75%".
        screenShakeIntensitySlider.value = Singleton<SettingsManager>.instance.ScreenShakeIntensity;
        screenShakeIntensityPercentLabel.text = string.Format("{0:0.#}%", Singleton<SettingsManager>.instance.ScreenShakeIntensity * 100);
        screenShakeCheckbox.value = Singleton<SettingsManager>.instance.ScreenShakeEnabled;

        showCrewHealthWhenFullCheckbox.value = Singleton<SettingsManager>.instance.ShowCrewHealthBarsWhenFull;
        showTaskIconsCheckbox.value = Singleton<SettingsManager>.instance.ShowTaskIcons;

        passwordCheckbox.value = Singleton<SettingsManager>.instance.LobbyPasswordEnabled;
        passwordInput.value = Singleton<SettingsManager>.instance.MultiplayerLobbyPassword;

        netStatsCheckbox.value = Singleton<SettingsManager>.instance.networkStats;

        useBloodAndGoreCheckbox.value = Singleton<SettingsManager>.instance.UseBloodAndGoreEffects;

        atmosphericEffectsCheckbox.value = Singleton<SettingsManager>.instance.AtmosphericEffects;

    }

    /// <summary>
    /// With unsaved changes this asks for confirmation: YES restores the snapshot and leaves, NO
    /// only logs and keeps the screen open. Without changes it leaves at once.
    /// </summary>
    public void OnClickBack() {
        if (Singleton<SettingsManager>.instance.HasSnapshotChanged()) {
            messageBox.ShowMessage("Are you sure you want to discard all changes?", delegate {
                RestoreSnapshot();
            }, delegate () {
                Debug.Log("lol pressed no!");
                return;
            }, "YES", "NO");
        } else {
            GoBack();
        }
    }

    /// <summary>
    /// Restores the settings before GoBack, so that the volume levels GoBack reapplies are the
    /// restored ones.
    /// </summary>
    private void RestoreSnapshot() {
        Singleton<SettingsManager>.instance.RestoreSettingSnapshot();
        GoBack();
    }

    /// <summary>
    /// Hands control back to the main panel: it shows the combat menu and turns off screenshot mode
    /// when those exist, then deactivates this screen.
    /// </summary>
    private void GoBack() {
        passwordInput.RemoveFocus();
        if(CombatMenuPanel.instance != null) {
            CombatMenuPanel.instance.Show();
        }
        if(MonoSingleton<CombatUI>.instance != null) {
            MonoSingleton<CombatUI>.instance.SetScreenshotMode(false);
        }
        NGUITools.SetActive(mainPanelGO, true);
        NGUITools.SetActive(gameObject, false);
        // The sliders change audio levels live, so the stored levels are reapplied on exit to undo
        // any previewed volume that was discarded.
        AudioHandler.instance.SetMusicVolumeLevel(Singleton<SettingsManager>.instance.musicLevel);
        AudioHandler.instance.SetSoundFXVolumeLevel(Singleton<SettingsManager>.instance.soundLevel);
    }

    public void OnClickApply() {
        AudioHandler.instance.MainMenuPlayClickSound();
        Singleton<SettingsManager>.instance.ValidateSettings();
        // The second argument tells ApplySettings whether the window mode has changed; the new
        // snapshot taken afterwards hides the Apply button on the next Update.
        Singleton<SettingsManager>.instance.ApplySettings(true, Singleton<SettingsManager>.instance.HasWindowModeChanged());
        Singleton<SettingsManager>.instance.CaptureSettingsSnapshot();
    }


    /// <summary>
    /// UIProgressBar.current is the slider raising the event; its position is curved by GetExp,
    /// applied to the audio at once and stored, while the label shows the slider position itself.
    /// </summary>
    public void OnMusicVolumeChange() {
        if (!optionsEnabledRecently) {
            float inexp = GetExp(UIProgressBar.current.value);
            AudioHandler.instance.SetMusicVolumeLevel(inexp);
            musicSliderPercentLabel.text = string.Format("{0:0.#}%", UIProgressBar.current.value * 100);
            Singleton<SettingsManager>.instance.SetMusicVolume(inexp);
        }
    }

    /// <summary>
    /// Maps a slider position of 0..1 onto a volume of 0..1 along an exponential curve, with 0
    /// giving 0 and 1 giving 1; a position of 0.5 gives (e^0.5 − 1)/(e − 1) ≈ 0.378.
    /// </summary>
    private float GetExp(float original) {
        float soundLevel = (Mathf.Exp(original) - 1) / (Mathf.Exp(1) - 1);
        return soundLevel;
    }
    /// <summary>
    /// Inverse of GetExp: ln(v·(e − 1) + 1), so 0.378 maps back to about 0.5.
    /// </summary>
    private float GetNormal(float exp) {
        float soundLevel = Mathf.Log(exp * (Mathf.Exp(1) - 1) + 1, Mathf.Exp(1));
        return soundLevel;
    }

    /// <summary>
    /// Same curve and flow as the music slider, applied to sound effects.
    /// </summary>
    public void OnSoundVolumeChange() {
        if (!optionsEnabledRecently) {
            float inexp = GetExp(UIProgressBar.current.value);
            AudioHandler.instance.SetSoundFXVolumeLevel(inexp);
            soundSliderPercentLabel.text = string.Format("{0:0.#}%", UIProgressBar.current.value * 100);
            Singleton<SettingsManager>.instance.SetSoundVolume(inexp);
        }
    }

    public void OnLowHPWarningLimitChange() {
        if (!optionsEnabledRecently) {
            // The slider position is remapped onto the [Min, Max] limit range; the same remap is
            // computed again below for the label.
            Singleton<SettingsManager>.instance.SetLowHPWarningLimit(
                Utils.RemapValue(LowHPWarningSlider.value, 0, 1, SettingsManager.LowHPWarningMinLimit, SettingsManager.LowHPWarningMaxLimit)
            );
            LowHPWarningSliderPercentLabel.text = string.Format(Language.GetTranslationByOriginal("HP < {0:0.#}%"),
                Utils.RemapValue(LowHPWarningSlider.value, 0, 1, SettingsManager.LowHPWarningMinLimit, SettingsManager.LowHPWarningMaxLimit) * 100);
        }
    }

    /// <summary>
    /// The slider value is stored unchanged as the intensity, and the label shows it as a
    /// percentage.
    /// </summary>
    public void OnScreenShakeIntensityChange() {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetScreenShakeIntensity(screenShakeIntensitySlider.value);
            screenShakeIntensityPercentLabel.text = string.Format("{0:0.#}%", screenShakeIntensitySlider.value * 100);
        }
    }

    public void OnScrollKeybindsUp() {
        keybindScrollView.Scroll(0.25f);
    }

    public void OnScrollKeybindsDown() {
        keybindScrollView.Scroll(-0.25f);
    }

    /// <summary>
    /// The label follows the dropdown even during the guard, but the setting is written only
    /// afterwards. The chosen text is matched against the names in enum order; if no name matches,
    /// friendsOnly is used.
    /// </summary>
    public void OnNetworkVisibilityChange() {
        networkOptionsLabel.text = networkOptions.value;
        if (!optionsEnabledRecently) {
            NetworkVisibility visibility = NetworkVisibility.friendsOnly;
            for (NetworkVisibility it = NetworkVisibility.offline; it < NetworkVisibility.numNetworkOptions; it++) {
                if (networkOptions.value == networkOptionNames[(int)it]) {
                    visibility = it;
                    break;
                }
            }
            Singleton<SettingsManager>.instance.SetNetworkVisibility(visibility);

            AudioHandler.instance.PlayUISound(MetagameSound.hoverSmall);
        }
    }

    /// <summary>
    /// The item tag label is updated first; the chosen text is then matched against
    /// itemTagModeNames, with pushToToggle used when nothing matches.
    /// </summary>
    public void OnItemTagModeChange() {
        itemTagModeLabel.text = itemTagMode.value;
        if (!optionsEnabledRecently) {
            ItemTagMode visibility = ItemTagMode.pushToToggle;
            for (ItemTagMode it = ItemTagMode.pushToToggle; it < ItemTagMode.numModes; it++) {
                if (itemTagMode.value == itemTagModeNames[(int)it]) {
                    visibility = it;
                    break;
                }
            }
            Singleton<SettingsManager>.instance.SetItemTagMode(visibility);
            
            AudioHandler.instance.PlayUISound(MetagameSound.hoverSmall);
        }
    }

    /// <summary>
    /// The dialogue mode label is updated first; the chosen text is then matched against the names,
    /// with voteIgnoreSlow used when nothing matches.
    /// </summary>
    public void OnDialogueModeChange() {
        multiplayerDialogueModeLabel.text = multiplayerDialogueMode.value;
        if (!optionsEnabledRecently) {
            MultiplayerDialogueMode mode = MultiplayerDialogueMode.voteIgnoreSlow;
            for (MultiplayerDialogueMode it = MultiplayerDialogueMode.hostDecides; it < MultiplayerDialogueMode.numModes; it++) {
                if (multiplayerDialogueMode.value == multiplayerDialogueModeNames[(int)it]) {
                    mode = it;
                    break;
                }
            }
            Singleton<SettingsManager>.instance.SetMultiplayerDialogueMode(mode);

            AudioHandler.instance.PlayUISound(MetagameSound.hoverSmall);
        }
    }

    /// <summary>
    /// Matches the chosen text against windowModeNames, falling back to fullScreen; this method
    /// does not update windowModeLabel.
    /// </summary>
    public void OnWindowModeChange() {
        if (!optionsEnabledRecently) {
            WindowMode selectedMode = WindowMode.fullScreen;
            for (WindowMode it = WindowMode.fullScreen; it < WindowMode.numWindowModes; it++) {
                if (windowMode.value == windowModeNames[(int)it]) {
                    selectedMode = it;
                    break;
                }
            }
            Singleton<SettingsManager>.instance.SetWindowMode(selectedMode);

            AudioHandler.instance.PlayUISound(MetagameSound.hoverSmall);
        }
    }

    /// <summary>
    /// Parses the "WxH" text of the chosen entry and stores its width and height.
    /// </summary>
    public void OnResolutionChange() {
        if (!optionsEnabledRecently) {
            Resolution newRes = ParseResolution(resolutionDropDownList.value);
            Singleton<SettingsManager>.instance.SetResolution(newRes.width, newRes.height);

            AudioHandler.instance.PlayUISound(MetagameSound.hoverSmall);
        }
    }

    public void OnClickResetKeybindsButton() {
        messageBox.ShowMessage("Are you sure you want to reset ALL keybinds to their default values?", delegate {
            ResetKeybinds();
        }, delegate () {
            Debug.Log("lol pressed no!");
            return;
        }, "YES", "NO");
    }

    /// <summary>
    /// After the defaults are restored, the rows are refreshed so that they show the new keys, and
    /// a new snapshot makes the reset the new baseline, so Apply stays hidden.
    /// </summary>
    private void ResetKeybinds() {
        Singleton<InputManager>.instance.SetDefaultKeybinds();
        RefreshKeybindObjects();
        Singleton<SettingsManager>.instance.CaptureSettingsSnapshot();
    }

    public void OnClickResetGeneralSettingsButton() {
        messageBox.ShowMessage("Are you sure you want reset general settings to their default values?", delegate {
            ResetGeneralSettings();
        }, delegate () {
            Debug.Log("lol pressed no!");
            return;
        }, "YES", "NO");
    }

    /// <summary>
    /// Each category reset follows the same order: restore the defaults, validate, apply, push the
    /// values back into the widgets, then take a new snapshot so that nothing counts as unsaved.
    /// </summary>
    private void ResetGeneralSettings() {
        Singleton<SettingsManager>.instance.InitializeDefaultSettings(SettingCategory.General);
        Singleton<SettingsManager>.instance.ValidateSettings();
        Singleton<SettingsManager>.instance.ApplySettings(true, Singleton<SettingsManager>.instance.HasWindowModeChanged());
        SetCurrentValues();
        Singleton<SettingsManager>.instance.CaptureSettingsSnapshot();
    }

    public void OnClickResetAllSettingsButton() {
        messageBox.ShowMessage("Are you sure you want reset ALL settings and keybinds to their default values?", delegate {
            ResetAllSettings();
        }, delegate () {
            Debug.Log("lol pressed no!");
            return;
        }, "YES", "NO");
    }

    /// <summary>
    /// Also restores the default keybinds and refreshes their rows before validating and applying,
    /// so one confirmation resets both settings and bindings.
    /// </summary>
    private void ResetAllSettings() {
        Singleton<SettingsManager>.instance.InitializeDefaultSettings(SettingCategory.All);
        Singleton<InputManager>.instance.SetDefaultKeybinds();
        RefreshKeybindObjects();
        Singleton<SettingsManager>.instance.ValidateSettings();
        Singleton<SettingsManager>.instance.ApplySettings(true, Singleton<SettingsManager>.instance.HasWindowModeChanged());
        SetCurrentValues();
        Singleton<SettingsManager>.instance.CaptureSettingsSnapshot();
    }

    public void OnClickResetVideoSettingsButton() {
        messageBox.ShowMessage("Are you sure you want reset video settings to their default values?", delegate {
            ResetVideoSettings();
        }, delegate () {
            Debug.Log("lol pressed no!");
            return;
        }, "YES", "NO");
    }

    private void ResetVideoSettings() {
        Singleton<SettingsManager>.instance.InitializeDefaultSettings(SettingCategory.Video);
        Singleton<SettingsManager>.instance.ValidateSettings();
        Singleton<SettingsManager>.instance.ApplySettings(true, Singleton<SettingsManager>.instance.HasWindowModeChanged());
        SetCurrentValues();
        Singleton<SettingsManager>.instance.CaptureSettingsSnapshot();
    }

    public void OnClickResetMultiplayerSettingsButton() {
        messageBox.ShowMessage("Are you sure you want reset multiplayer settings to their default values?", delegate {
            ResetMultiplayerSettings();
        }, delegate () {
            Debug.Log("lol pressed no!");
            return;
        }, "YES", "NO");
    }

    private void ResetMultiplayerSettings() {
        Singleton<SettingsManager>.instance.InitializeDefaultSettings(SettingCategory.Multiplayer);
        Singleton<SettingsManager>.instance.ValidateSettings();
        Singleton<SettingsManager>.instance.ApplySettings(true, Singleton<SettingsManager>.instance.HasWindowModeChanged());
        SetCurrentValues();
        Singleton<SettingsManager>.instance.CaptureSettingsSnapshot();
    }

    /// <summary>
    /// Restarts the guard, so widget events during the next 0.5 seconds are ignored, then hides
    /// every page. Only the page whose name matches the clicked button's GameObject name is shown
    /// again. For an unknown button name every page stays hidden and currentTabName keeps its old
    /// value.
    /// </summary>
    public void OnClickTabButton(GameObject buttonObject) {
        optionsScreenEnabledRecently = true;
        enableTime = Time.unscaledTime;

        foreach (GameObject tabPage in AllTabPages) {
            tabPage.SetActive(false);
        }
        foreach (UIButton buttonTab in AllTabButtons) {
            buttonTab.isEnabled = true;
        }

        // The clicked button is disabled, which marks it as the active tab; all the others were
        // re-enabled just above.
        buttonObject.GetComponent<UIButton>().isEnabled = false;

        switch (buttonObject.name) {
            case "KeyBindsTabButton":
                foreach (GameObject tabPage in AllTabPages) {
                    if (tabPage.name == "KeyBindsTab") {
                        tabPage.SetActive(true);
                    }
                }
                currentTabName = "KeyBindsTab";
                break;

            case "GeneralTabButton":
                foreach (GameObject tabPage in AllTabPages) {
                    if (tabPage.name == "GeneralTab") {
                        tabPage.SetActive(true);
                    }
                }
                currentTabName = "GeneralTab";
                break;

            case "VideoTabButton":
                foreach (GameObject tabPage in AllTabPages) {
                    if (tabPage.name == "VideoTab") {
                        tabPage.SetActive(true);
                    }
                }
                currentTabName = "VideoTab";
                break;

            case "MultiplayerTabButton":
                foreach (GameObject tabPage in AllTabPages) {
                    if (tabPage.name == "MultiplayerTab") {
                        tabPage.SetActive(true);
                    }
                }
                currentTabName = "MultiplayerTab";
                break;
        }
    }

    public void OnClickOpenSaveFileLocationButton() {
        // The checkbox holds the inverse of useCloud, so this branch runs when cloud saving is in
        // use and Steam cloud is enabled; it opens the remote save folder under the Steam userdata
        // directory for the current account.
        if (SteamManager.instance.cloudEnabled && !cloudCheckbox.value) {
            string steamInstallDir = GetSteamInstallDir();
            string steamUserIDPath, gameIDPath, targetFilePath;

            // The folder segment under userdata is the numeric account ID of the signed-in Steam
            // user.
            steamUserIDPath = Steamworks.SteamUser.GetSteamID().GetAccountID().m_AccountID.ToString();
            gameIDPath = "YOUR_STEAM_APP_ID";

            targetFilePath = System.IO.Path.Combine(steamInstallDir, "userdata/" + steamUserIDPath + "/" + gameIDPath + "/remote/Save/");
            OpenFolderInExplorer(targetFilePath);
        } else {
            // Otherwise the local save path kept by SettingsManager is opened.
            OpenFolderInExplorer(SettingsManager.savePath);
        }
    }

    /// <summary>
    /// Reads the SteamPath value from the current user's registry key; it returns null when that
    /// key does not exist.
    /// </summary>
    string GetSteamInstallDir() {
        Microsoft.Win32.RegistryKey key;
        key = Microsoft.Win32.Registry.CurrentUser;
        key = key.OpenSubKey("Software\\Valve\\Steam");
        if (key != null) {
            String installLocation = key.GetValue("SteamPath").ToString(); ;
            return installLocation;
        }

        return null;
    }

    public void OpenFolderInExplorer(string itemPath) {
        // Converts every forward slash to a backslash before Explorer is started on the path.
        itemPath = itemPath.Replace(@"/", @"\");   // explorer doesn't like front slashes
        System.Diagnostics.Process.Start("explorer.exe", itemPath);
        Debug.Log(itemPath);
    }

    /// <summary>
    /// This and the toggle handlers below share one pattern: each writes its new value into
    /// SettingsManager only after the guard has expired.
    /// </summary>
    public void OnAutoPauseInCombatChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetAutoPause(newValue);
        }
    }

    public void OnAutorunChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetAutoRun(newValue);
        }
    }

    public void OnCooldownNumbersChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetShowCooldownNumbers(newValue);
        }
    }

    public void OnShowCrewTaskIconsChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetShowCrewTaskIcons(newValue);
        }
    }

    public void OnShowDamageNumbersChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetDamageText(newValue);
        }
    }

    public void OnShowHealingNumbersChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetHealText(newValue);
        }
    }

    public void OnShowSpecialDamageTextChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetSpecialDamageText(newValue);
        }
    }

    public void OnShowCrewHealthBarsWhenFullChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetShowCrewHealthBarsWhenFull(newValue);
        }
    }

    public void OnRTSCameraChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetRTSCamera(newValue);
        }
    }

    public void OnMouseScrollCameraChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetMouseScrollCamera(newValue);
        }
    }

    /// <summary>
    /// The checkbox is inverted relative to the setting, so ticking it stores useCloud = false.
    /// </summary>
    public void OnCloudSaveChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetCloud(!newValue);
        }
    }


    public void OnUseImageEffectsChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.UseImageEffects = newValue;
        }
    }

    public void OnUseBackgroundStarsChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.UseBackgroundStars = newValue;
        }
    }

    public void OnUseBloodAndGoreChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.UseBloodAndGoreEffects = newValue;
        }
    }

    /// <summary>
    /// Besides storing the flag, this switches the effects on or off at once using the stored
    /// value.
    /// </summary>
    public void OnUseAtmosphericEffectsChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.AtmosphericEffects = newValue;
            AtmosphericEffect.ToggleEffects(Singleton<SettingsManager>.instance.AtmosphericEffects);
        }
    }

    public void OnRequireMultiplayerPasswordChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.LobbyPasswordEnabled = newValue;
        }
    }

    /// <summary>
    /// An empty password box is stored as null rather than as an empty string.
    /// </summary>
    public void OnMultiplayerPasswordChanged(string newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.MultiplayerLobbyPassword = !string.IsNullOrEmpty(newValue) ? newValue : null;
        }
    }

    public void OnShowNetworkStatsChanged(bool newValue) {
        if (!optionsEnabledRecently) {
            Singleton<SettingsManager>.instance.SetNetworkStats(newValue);
        }
    }

}
