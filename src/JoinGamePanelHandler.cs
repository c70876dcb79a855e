/*
 * Drives the multiplayer join screen: the player picks a saved crew from up to 50 slots and a
 * lobby from a 20-slot paged list, then joins. On enable, the crew list is loaded and then lobbies
 * are requested from the LobbyManager. Results land in currentResults, are narrowed into
 * filteredResults by the visibility, difficulty, password and level filters, and are drawn one
 * page at a time. Join checks the crew's save against the lobby, may ask for a password, and hands
 * off to the NetworkManager. Update then retries timed-out connections, and auto-refreshes the
 * list every few seconds while idle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using System;
using Steamworks;

/// <summary>
/// Inspector fields must all be assigned, because Awake, Start and the refresh methods use them
/// without null checks.
/// </summary>
public class JoinGamePanelHandler : MonoSingleton<JoinGamePanelHandler> {
	public UIGrid crewGrid;
	public UIGrid lobbyGrid;
	public GameObject crewSlotPrefab;
	public GameObject lobbySlotPrefab;
	public GameObject mainPanelGO;
	public UIScrollView crewListScrollView;
	public UIScrollView lobbyListScrollView;
    public UIButton joinGameButton;
    public UIPopupList visibilityList;
    public UIPopupList difficultyList;
    public UIPopupList levelRangeList;
    public UIToggle noPasswordCheckbox;
    public UILabel NoTeamSelectedLabel;
    public UILabel resultCountLabel;
    public UIButton previousPageButton;
    public UIButton nextPageButton;
	public MainMenuMessageBox messageBox;

	/// <summary>
	/// Slot pools are created once by InstantiateSlots and reused. Refreshes only rebind or empty
	/// them and never destroy them.
	/// </summary>
	private UICrewSlot[] crewSlotInstances;
	private UILobbySlot[] lobbySlotInstances;

	/// <summary>
	/// Currently selected crew slot and lobby slot, or null. Together they gate joinGameButton, and
	/// a match between the crew's and the lobby's difficulty is also required.
	/// </summary>
	private UICrewSlot crewSlot;
    private UILobbySlot lobbySlot;
	/// <summary>
	/// True while a full list request sent by RequestLobbyList is pending. A new request cancels
	/// the pending one first, and DisplayResultPage clears the flag.
	/// </summary>
	private bool lobbyListRequested = false;

    const int MaxVisibleLobbySlots = 20;
    const float ConnectionAttemptTime = 13f;
    const int MaxConnectionAttempts = 3;
    const float AutoRefreshInterval = 5;

    bool listFriendsOnlyGames = true;
    bool hidePassworded = false;
    Difficulty difficulty = Difficulty.any;
    LevelRange levelRange = LevelRange.within3Levels;

    /// <summary>
    /// Unscaled time at which the current connection attempt began. Zero is the sentinel for "not
    /// connecting", which isConnecting reads.
    /// </summary>
    float connectionAttemptStarted;
    int connectionAttemptCounter;

    /// <summary>
    /// Steam lobby ID of a pending invite, captured from the NetworkManager. It is non-zero only
    /// until the next DisplayResultPage consumes it.
    /// </summary>
    ulong inviteLobbyID = 0;

    int currentResultPage;
    /// <summary>
    /// currentResults is the raw lobby list from the LobbyManager. filteredResults is the subset
    /// that is paged and displayed, or currentResults itself in invite mode.
    /// </summary>
    List<Lobby> currentResults;
    List<Lobby> filteredResults;

    /// <summary>
    /// Scaled-time deadline for the next quick refresh. It is pushed forward whenever a full
    /// request or display happens.
    /// </summary>
    float nextAutoRefresh;

    /// <summary>
    /// numLevelRanges is a count sentinel, not a selectable range. Each real value's integer equals
    /// the largest allowed level difference, so within3Levels (3) accepts a crew level gap of up to
    /// 3. levelRangeNames must stay in the same order as the enum.
    /// </summary>
    enum LevelRange { equalLevel, within1Level, within2Levels, within3Levels, within4Levels, within5Levels, anyLevel, numLevelRanges }
    private static readonly string[] levelRangeNames = new string[] { "Equal level", "Within 1 level", "Within 2 levels", "Within 3 levels", "Within 4 levels", "Within 5 levels", "All levels" };

    public UICrewSlot crew
    {
        get
        {
            return this.crewSlot;
        }
    }

    bool isConnecting
    {
        get
        {
            return connectionAttemptStarted != 0;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        visibilityList.value = Language.GetTranslationByOriginal("Friends only");

        difficultyList.Clear();
        // The loop runs through every Difficulty from normal up to and including any. This relies
        // on those enum values being contiguous, and OnSetDifficulty walks the same range to map a
        // chosen name back to a value.
        for (Difficulty d = Difficulty.normal; (int)d <= (int)Difficulty.any; d++)
        {
            difficultyList.AddItem(GameManager.GetDifficultyName(d));
        }
        difficultyList.value = Language.GetTranslationByOriginal("Any difficulty");

        levelRangeList.Clear();
        for (LevelRange lr = LevelRange.equalLevel; lr < LevelRange.numLevelRanges; lr++)
        {
            levelRangeList.AddItem(levelRangeNames[(int)lr]);
        }
        levelRangeList.value = levelRangeNames[(int)levelRange];
        // The popup's child label is written by hand so that the shown text matches the default
        // selection. Each OnSet handler repeats this after a change.
        levelRangeList.GetComponentInChildren<UILabel>().text = levelRangeList.value;

        noPasswordCheckbox.value = hidePassworded;
    }

	// Use this for initialization
	void Start() {
		joinGameButton.isEnabled = false;
		NoTeamSelectedLabel.enabled = true;
	}

	// Update is called once per frame
	void Update() {
        // While connecting, the auto-refresh is suppressed. The timeout uses unscaled time, but
        // the refresh deadline uses scaled Time.time.
        if (isConnecting)
        {
            float timeElapsed = Time.unscaledTime - connectionAttemptStarted;
            if (timeElapsed >= ConnectionAttemptTime)
            {
                // Trace: ConnectToLobby starts attempt #1 with the counter at 0. After 13 s the
                // counter becomes 1 and attempt #2 starts, and after another 13 s it becomes 2 and
                // attempt #3 starts. After a third 13 s the counter is 3, which is not below 3, so
                // the failure path runs. That gives three attempts in about 39 s.
                if (++connectionAttemptCounter < MaxConnectionAttempts)
                {
                    // The retry rejoins the lobby that the NetworkManager recorded, not lobbySlot.
                    // Any earlier connection is dropped first so that two attempts never overlap.
                    Lobby lobbyToJoin = MonoSingletonMultiScene<NetworkManager>.instance.lobbyToBeLoaded;
                    MonoSingletonMultiScene<NetworkManager>.instance.DisconnectAll();
                    MonoSingletonMultiScene<NetworkManager>.instance.JoinGame(lobbyToJoin, OnConnectionAttemptSucceeded, OnConnectionAttemptFailed);

                    messageBox.ShowMessage(string.Format("Connecting... (attempt #{0})", connectionAttemptCounter + 1), CancelConnectionAttempt, Language.GetTranslationByOriginal("CANCEL"));
                    connectionAttemptStarted = Time.unscaledTime;
                }
                else
                {
                    // A null message makes OnConnectionAttemptFailed show plain "Connection
                    // failed", and it also resets the counters and requests a fresh list.
                    OnConnectionAttemptFailed(null);
                }
            }
        }
        else if (Time.time > nextAutoRefresh && lobbySlotInstances != null)
        {
            Singleton<LobbyManager>.instance.QuickRefreshLobbyList(ProcessQuickRefresh);
            nextAutoRefresh = Time.time + AutoRefreshInterval;
        }
	}
	
	void OnEnable()
	{
		StartCoroutine(RefreshListsSometimeInTheFuture());
	}
	
	void OnDisable()
	{
		// Both selections are cleared, so reopening the panel starts with nothing chosen and the
		// join button disabled.
		joinGameButton.isEnabled = false;

        if (crewSlot != null)
        {
            crewSlot.button.toggled = false;
            crewSlot = null;
        }
        
        if (lobbySlot != null)
	    {
	        lobbySlot.button.toggled = false;
	        lobbySlot = null;
	    }
	}

	/// <summary>
	/// Each step waits one frame. RefreshCrewList must run first, because it builds the lobby slot
	/// pool; DisplayResultPage returns early while lobbySlotInstances is null.
	/// </summary>
	IEnumerator RefreshListsSometimeInTheFuture()
	{
		yield return null;
		RefreshCrewList();
		yield return null;
		RequestLobbyList();
	}

	void RefreshCrewList()
	{
		InstantiateSlots();
		
		// The previous selection is remembered and then cleared, so that it can be re-selected
		// after the slots are rebound.
		List<SaveFile<PrivateersSaveHeader>> list = Singleton<SaveManager>.instance.GetListOfSavedGames();
        SaveFile<PrivateersSaveHeader> previousSave = null;
        if (crewSlot != null)
        {
            previousSave = crewSlot.saveFile;
            crewSlot.button.toggled = false;
            crewSlot = null;
        }

		// The comparison orders saves newest first. Only the first 50 fill slots, so older saves
		// beyond 50 are not shown, and slots past list.Count are emptied.
		list.Sort((SaveFile<PrivateersSaveHeader> x, SaveFile<PrivateersSaveHeader> y) => {
			if (x.header.saveDate < y.header.saveDate)
			{
				return 1;
			}
			if (x.header.saveDate > y.header.saveDate)
			{
				return -1;
			}
			return 0;
		});
		
		for (int i = 0; i < 50; i++)
		{
			if (i < list.Count)
			{
				crewSlotInstances[i].SetFile(list[i]);
			}
			else
			{
				crewSlotInstances[i].SetEmpty();
			}
		}
		
		crewGrid.Reposition();
        crewListScrollView.ResetPosition();
		crewListScrollView.UpdateScrollbars();
		crewListScrollView.panel.Refresh();

        if (previousSave != null)
        {
            // The crew is re-selected only if a slot holds the very same saveFile object, since
            // Find compares by reference. Otherwise the selection stays cleared.
            crewSlot = crewSlotInstances.Find(x => x.saveFile == previousSave);
            if (crewSlot != null)
            {
                crewSlot.button.toggled = true;
            }
        }

        UpdateButtonsAndLabels();
	}

	void InstantiateSlots()
	{
		if (crewSlotInstances == null)
		{
			crewSlotInstances = new UICrewSlot[50];
			for (int i = 0; i < 50; i++)
			{
                GameObject go = NGUITools.AddChild(crewGrid.gameObject, crewSlotPrefab);
                crewSlotInstances[i] = go.GetComponent<UICrewSlot>();
			}
		}
		
		if (lobbySlotInstances == null)
		{
			lobbySlotInstances = new UILobbySlot[MaxVisibleLobbySlots];
            for (int i = 0; i < MaxVisibleLobbySlots; i++)
			{
                GameObject go = NGUITools.AddChild(lobbyGrid.gameObject, lobbySlotPrefab);
                lobbySlotInstances[i] = go.GetComponent<UILobbySlot>();
			}
		}
	}

	public void RequestLobbyList()
	{
		// Stale results are dropped right away, so the page buttons hide until the new list
		// arrives.
		currentResults = null;
        filteredResults = null;
        UpdatePageButtons();

		if (lobbyListRequested)
		{
			Singleton<LobbyManager>.instance.CancelLobbyListRefresh();
			lobbyListRequested = false;
		}
		if (SteamManager.instance.initialized)
		{
		    lobbyListRequested = true;
            // A pending invite takes priority over a normal refresh. Only that lobby's data is
            // fetched, and the invite is shown unfiltered through FindInviteGame.
            if (MonoSingletonMultiScene<NetworkManager>.instance.inviteLobby != 0)
            {
                inviteLobbyID = MonoSingletonMultiScene<NetworkManager>.instance.inviteLobby;
                Singleton<LobbyManager>.instance.GetLobbyData(inviteLobbyID, FindInviteGame);
            } else {
			    // The difficulty passed to the LobbyManager is always any. The difficulty,
			    // password and level filters are applied locally in FilterResults.
			    Singleton<LobbyManager>.instance.RefreshLobbyList(RefreshLobbyList, listFriendsOnlyGames, Difficulty.any);
            }
		}
		else
		{
			messageBox.ShowMessage(Language.GetTranslationByOriginal("Could not refresh game list. Make sure you are connected to Steam."), delegate {}, "OK");
		}

        // The invite is consumed whether or not Steam is available, so it is handled at most once.
        MonoSingletonMultiScene<NetworkManager>.instance.inviteLobby = 0;
        nextAutoRefresh = Time.time + AutoRefreshInterval;
	}

    void FindInviteGame()
    {
        ProcessLobbyList(true);
    }

    void RefreshLobbyList()
	{
        ProcessLobbyList(false);
	}

	/// <summary>
	/// Refills slots with the current page of the filtered list, skipping lobbies that are not
	/// joinable as DisplayResultPage does, and keeps the current selection when the same lobby
	/// object is still present.
	/// </summary>
	void ProcessQuickRefresh()
	{
		// Store the selected lobby
		Lobby selectedLobby = (lobbySlot != null ? lobbySlot.lobby : null);
		// Clearing lobbySlot before rebinding means a stale reference cannot survive if the lobby
		// disappeared. The selection is restored below only by finding the same Lobby object
		// again.
		lobbySlot = null;

        currentResults = Singleton<LobbyManager>.instance.lobbyList;
        FilterResults();
        // The slot index i advances only when a slot is filled or emptied. Lobbies that are not
        // joinable are skipped without using a slot, so a page can draw from more than 20 entries
        // of filteredResults.
        for (int i = 0, j = currentResultPage * MaxVisibleLobbySlots; i < lobbySlotInstances.Length; j++)
		{
            if (j < filteredResults.Count)
			{
                if (!filteredResults[j].joinable) { continue; }
                lobbySlotInstances[i].SetLobby(filteredResults[j]);
			}
			else
			{
                lobbySlotInstances[i].SetEmpty();
			}
            i++;
		}

        lobbyGrid.Reposition();
        lobbyListScrollView.UpdateScrollbars();
        lobbyListScrollView.panel.Refresh();
        UpdatePageButtons();
	    
	    if (selectedLobby != null)
	    {
            UILobbySlot slot = lobbySlotInstances.Find(x => x.lobby == selectedLobby);
	        if (slot != null)
	        {
	            lobbySlot = slot;
	            lobbySlot.button.toggled = true;
	        }
	    }
        // The join button is re-evaluated here because the selected lobby may have become
        // unjoinable or may have vanished since the last refresh.
        joinGameButton.isEnabled = (crewSlot != null && lobbySlot != null 
                                    && lobbySlot.lobby != null && lobbySlot.lobby.joinable 
                                    && crewSlot.saveFile.header.difficulty == lobbySlot.lobby.difficulty);
	}

    void ProcessLobbyList(bool invite)
    {
        currentResults = Singleton<LobbyManager>.instance.lobbyList;
        if (!invite)
        {
            FilterResults();
        }
        else
        {
            // An invite bypasses all filters, so the invited lobby is found even if it would
            // normally be hidden.
            filteredResults = currentResults;
        }

        DisplayResultPage(0, invite);
        nextAutoRefresh = Time.time + AutoRefreshInterval;
    }

    void FilterResults()
    {
        // Returning early leaves filteredResults as it was. RequestLobbyList sets it to null
        // beforehand, so nothing is displayed until results arrive.
        if (currentResults == null) { return; }

        // Level 0 means "no crew selected" and turns off the level test. Example: crew level 10
        // with within2Levels keeps lobbies of level 8 to 12, and equalLevel keeps only level 10.
        int crewLevel = (crewSlot != null && crewSlot.saveFile != null ? crewSlot.saveFile.header.crewLevel : 0);
        if (listFriendsOnlyGames)
        {
            // In friends-only mode every lobby passes. The filter controls are disabled in that
            // mode by OnSetGameVisibility.
            filteredResults = currentResults.FindAll(x => true);
        }
        else
        {
            filteredResults = currentResults.FindAll(x =>
                (difficulty == Difficulty.any || x.difficulty == difficulty) &&
                (!hidePassworded || !x.hasPassword) &&
                (levelRange == LevelRange.anyLevel || crewLevel == 0 || Mathf.Abs(crewLevel - x.crewLevel) <= (int)levelRange));
        }
    }
    void DisplayResultPage(int page, bool invite)
	{
		if (lobbySlotInstances == null || filteredResults == null) { return; }
        
        currentResultPage = page;

        // When there is no invite, inviteLobbyID is 0, and the invite checks below compare against
        // that ID.
        CSteamID inviteLobby = new CSteamID(inviteLobbyID);
        bool foundInviteLobby = false;

        lobbySlot = null;
        joinGameButton.isEnabled = false;

        // As in ProcessQuickRefresh, i counts filled slots and j walks filteredResults from the
        // page start. Page 2 starts at j = 40, and skipped entries do not use up slots. In invite
        // mode every lobby except the invited one is skipped, so only that one is shown.
        for (int i = 0, j = currentResultPage * MaxVisibleLobbySlots; i < MaxVisibleLobbySlots; j++)
        {
            UILobbySlot slot = lobbySlotInstances[i];

            if (j < filteredResults.Count)
		    {
                Lobby lobby = filteredResults[j];

                if (invite && lobby.steamID != inviteLobby) { continue; }
                if (!invite && !lobby.joinable) { continue; }

                slot.SetLobby(lobby);

                // The invited lobby is only auto-selected when it is joinable. foundInviteLobby is
                // still set when it isn't, so the "no longer available" message is suppressed even
                // though the lobby can't be joined.
                if (lobby.steamID == inviteLobby)
                {
                    if (lobby.joinable)
                    {
                        lobbySlot = lobbySlotInstances[i];
                        lobbySlot.button.toggled = true;
                    }
                    joinGameButton.isEnabled = (lobby.joinable && crewSlot != null && lobbySlot != null 
                                                && crewSlot.saveFile.header.difficulty == lobbySlot.lobby.difficulty);
                    foundInviteLobby = true;
                }
            }
            else
            {
                slot.SetEmpty();
            }
            i++;
		}

        lobbyGrid.Reposition();
        lobbyListScrollView.ResetPosition();
        lobbyListScrollView.UpdateScrollbars();
        lobbyListScrollView.panel.Refresh();

        lobbyListRequested = false;

        // The invite ID is cleared after one display, so later pages and refreshes run in normal
        // mode.
        if (inviteLobbyID != 0)
        {
            inviteLobbyID = 0;
            if (!foundInviteLobby)
            {
                MonoSingleton<MainMenuMessageBox>.instance.ShowMessage(Language.GetTranslationByOriginal("Game is no longer available"), delegate { }, "OK");
            }
        }
        UpdatePageButtons();
    }

    void UpdatePageButtons()
    {
        // With 20 or fewer results everything fits on one page, so the counter and the paging
        // buttons are hidden.
        if (filteredResults == null || filteredResults.Count <= MaxVisibleLobbySlots)
        {
            NGUITools.SetActive(resultCountLabel.gameObject, false);
            NGUITools.SetActive(previousPageButton.gameObject, false);
            NGUITools.SetActive(nextPageButton.gameObject, false);
            return;
        }
        NGUITools.SetActive(resultCountLabel.gameObject, true);
        NGUITools.SetActive(previousPageButton.gameObject, true);
        NGUITools.SetActive(nextPageButton.gameObject, true);

        // Example with 45 results on page 1: the label reads "21-40 / 45". The last page index is
        // (45 - 1) / 20 = 2, so Next stays enabled on pages 0 and 1.
        resultCountLabel.text = string.Format("{0}-{1} / {2}", 1 + currentResultPage * MaxVisibleLobbySlots, Mathf.Min((currentResultPage + 1) * MaxVisibleLobbySlots, filteredResults.Count), filteredResults.Count);
        previousPageButton.isEnabled = currentResultPage != 0;
        nextPageButton.isEnabled = currentResultPage < (filteredResults.Count - 1) / MaxVisibleLobbySlots;
    }

    public void OnClickNextPage()
    {
        // The page index is clamped the same way as in UpdatePageButtons. The page is redrawn even
        // when it doesn't change, and that also clears the lobby selection.
        if (currentResultPage < (filteredResults.Count - 1) / MaxVisibleLobbySlots) { currentResultPage++; }

        DisplayResultPage(currentResultPage, false);
    }

    public void OnClickPreviousPage()
    {
        if (currentResultPage > 0) { currentResultPage--; }
        
        DisplayResultPage(currentResultPage, false);
    }

	public void OnClickBack()
	{		
		AudioHandler.instance.MainMenuPlayClickSound();
		NGUITools.SetActive(mainPanelGO, true);
		NGUITools.SetActive(base.gameObject, false);
	}

	public void OnClickJoinGame()
    {
        // The checks run in a fixed order: supported save version, then matching difficulty, then
        // chosen starting perks. Only the first failure is reported, and the connection is not
        // started.
        if (crewSlot == null || crewSlot.saveFile == null || lobbySlot == null || lobbySlot.lobby == null) { return; }
		AudioHandler.instance.MainMenuPlayClickSound();
		Lobby lobby = lobbySlot.lobby;
		if (!Singleton<SaveManager>.instance.IsFileSupportedByGame(crewSlot.saveFile))
		{
			messageBox.ShowMessage(Language.GetTranslationByOriginal("Crew save is not supported by this version of the game"), delegate { }, "OK");
			return;
		}
		if (crewSlot.saveFile.header.difficulty != lobby.difficulty)
		{
			messageBox.ShowMessage(Language.GetTranslationByOriginal("Game difficulty does not match!"), delegate { }, "OK");
			return;
		}
		if (!crewSlot.saveFile.header.hasAnsweredStartQuestions)
		{
			messageBox.ShowMessage("You have not chosen starting perks for the selected crew yet", delegate { }, "OK");
			return;
		}
        if (lobby.hasPassword)
        {
            MonoSingleton<MainMenuPasswordBox>.instance.RequestPassword("Enter the password to join this game:", (string passwd) => {
                // An empty password entry is passed on as null. The connection starts only from
                // this callback, after the password box returns.
                lobby.SetPassword(string.IsNullOrEmpty(passwd) ? null : passwd);
                ConnectToLobby(lobby);
            });
        } 
        else
        {
            ConnectToLobby(lobby);
        }
    }

	void ConnectToLobby(Lobby lobby)
	{
		MonoSingletonMultiScene<NetworkManager>.instance.JoinGame(lobby, OnConnectionAttemptSucceeded, OnConnectionAttemptFailed);
        
        messageBox.ShowMessage(Language.GetTranslationByOriginal("Connecting..."), CancelConnectionAttempt, Language.GetTranslationByOriginal("CANCEL"));
        // Starting the timer here turns on the timeout and retry logic in Update. The counter
        // reset makes the next retry report attempt #2.
        connectionAttemptStarted = Time.unscaledTime;
        connectionAttemptCounter = 0;
	}

	public void OnSelectCrewSlot(UICrewSlot slot)
	{
		// Clicking the selected crew again deselects it, so each slot works as a toggle.
		if (slot == crewSlot)
		{
			slot.button.toggled = false;
			joinGameButton.isEnabled = false;
			crewSlot = null;
			NoTeamSelectedLabel.enabled = true;
			return;
		}

		if (crewSlot != null)
		{
			crewSlot.button.toggled = false;
		}
		crewSlot = slot;
		if (crewSlot != null)
		{
			crewSlot.button.toggled = true;
		}

        UpdateButtonsAndLabels();
	}

    void UpdateButtonsAndLabels()
    {
        NoTeamSelectedLabel.enabled = (crewSlot == null);
        // This check assumes that a selected crew slot has a non-null saveFile and that a selected
        // lobby slot has a non-null lobby.
        joinGameButton.isEnabled = (crewSlot != null && lobbySlot != null && crewSlot.saveFile.header.difficulty == lobbySlot.lobby.difficulty);
    }

	/// <summary>
	/// A lobby slot works as a toggle in the same way as a crew slot. Unlike ProcessQuickRefresh,
	/// the lobby's joinable flag is not checked here.
	/// </summary>
	public void OnSelectLobbySlot(UILobbySlot slot)
	{
		if (slot == lobbySlot)
		{
			slot.button.toggled = false;
			joinGameButton.isEnabled = false;
			lobbySlot = null;
			return;
		}
		if (lobbySlot != null)
		{
			lobbySlot.button.toggled = false;
		}
		lobbySlot = slot;
		lobbySlot.button.toggled = true;
		joinGameButton.isEnabled = (crewSlot != null && lobbySlot != null
		                            && crewSlot.saveFile.header.difficulty == lobbySlot.lobby.difficulty);
	}

    void OnConnectionAttemptSucceeded()
    {
        messageBox.ShowMessage(Language.GetTranslationByOriginal("Receiving game state..."));
        // Zeroing connectionAttemptStarted stops the timeout in Update. The message box stays up
        // until LoadMultiplayerGameAfterGalaxyMapHasBeenReceived hides it.
        connectionAttemptStarted = 0;
        connectionAttemptCounter = 0;
    }

    void OnConnectionAttemptFailed(string message)
    {
        string errorMessage = Language.GetTranslationByOriginal("Connection failed");
        if (message != null) { errorMessage += " ("+message+")"; }
        messageBox.ShowMessage(errorMessage, delegate { }, "OK");
        connectionAttemptStarted = 0;
        connectionAttemptCounter = 0;

        // A new list is requested after any failure, so the user picks from fresh data.
        RequestLobbyList();
    }

    public void CancelConnectionAttempt()
    {
        // The state is reset after disconnecting, so Update will neither retry nor time out a
        // cancelled attempt.
        MonoSingletonMultiScene<NetworkManager>.instance.DisconnectAll();
        connectionAttemptStarted = 0;
        connectionAttemptCounter = 0;
    }
	
	public void LoadMultiplayerGame()
	{
		// The coroutine runs on the NetworkManager rather than on this panel, so it keeps running
		// if this GameObject is deactivated. The save is captured at call time, so crewSlot must
		// be set when this is called.
		MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(LoadMultiplayerGameAfterGalaxyMapHasBeenReceived(crewSlot.saveFile));
	}

	IEnumerator LoadMultiplayerGameAfterGalaxyMapHasBeenReceived(SaveFile<PrivateersSaveHeader> save)
	{
		// The loop polls once per frame until the network state supplies the galaxy map. It has no
		// timeout.
		while (MapManager.NetState.overrideGalaxy == null)
		{
			yield return null;
		}
        messageBox.HideMessage();
        
        MonoSingletonMultiScene<StartGameDialogData>.instance.SetCrewName(save.header.saveName);
        MonoSingletonMultiScene<StartGameDialogData>.instance.SetSaveFile(save);
        LoadingScreenHandler.instance.StartLoading("testmetagame", false);
	}

    public void OnSetGameVisibility()
    {
        bool friendOrPublic = listFriendsOnlyGames;
        // Only the exact value "Public" switches to public listing. Any other value means friends
        // only.
        if (visibilityList.value == "Public")
        {
            listFriendsOnlyGames = false;
        }
        else
        {
            listFriendsOnlyGames = true;
        }
        visibilityList.GetComponentInChildren<UILabel>().text = visibilityList.value;
        // A new request goes out only when the mode actually changed, because the mode is sent to
        // RefreshLobbyList.
        if (listFriendsOnlyGames != friendOrPublic)
        {
            RequestLobbyList();
        }

        // The filter controls are greyed out and disabled in friends-only mode, matching
        // FilterResults, which ignores them there.
        Color c = listFriendsOnlyGames ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
        difficultyList.GetComponentInChildren<UILabel>().color = c;
        levelRangeList.GetComponentInChildren<UILabel>().color = c;
        noPasswordCheckbox.GetComponentInChildren<UILabel>().color = c;

        difficultyList.enabled = !listFriendsOnlyGames;
        levelRangeList.enabled = !listFriendsOnlyGames;
        noPasswordCheckbox.enabled = !listFriendsOnlyGames;
    }

    public void OnSetDifficulty()
    {
        Difficulty previousDifficulty = difficulty;
        // If no difficulty name matches the popup value, the filter falls back to any.
        difficulty = Difficulty.any;
        for (Difficulty d = Difficulty.normal; (int)d <= (int)Difficulty.any; d++)
        {
            if (difficultyList.value == GameManager.GetDifficultyName(d))
            {
                difficulty = d;
                break;
            }
        }
        difficultyList.GetComponentInChildren<UILabel>().text = difficultyList.value;

        if (difficulty != previousDifficulty)
        {
            // The already fetched currentResults are re-filtered without a new request, and the
            // view returns to page 0.
            FilterResults();
            DisplayResultPage(0, false);
        }
    }

    public void OnSetLevelRange()
    {
        LevelRange prevRange = levelRange;
        // If no name matches the popup value, the range falls back to within3Levels, the same
        // value set at startup.
        levelRange = LevelRange.within3Levels;
        for (LevelRange lr = LevelRange.equalLevel; lr < LevelRange.numLevelRanges; lr++)
        {
            if (levelRangeList.value == levelRangeNames[(int)lr])
            {
                levelRange = lr;
                break;
            }
        }
        levelRangeList.GetComponentInChildren<UILabel>().text = levelRangeList.value;

        if (levelRange != prevRange)
        {
            FilterResults();
            DisplayResultPage(0, false);
        }
    }

    public void OnSetShowPassworded()
    {
        bool prev = hidePassworded;
        // When the checkbox is set, lobbies that have a password are filtered out. Like the other
        // filters, this applies only in public mode.
        hidePassworded = noPasswordCheckbox.value;

        if (hidePassworded != prev)
        {
            FilterResults();
            DisplayResultPage(0, false);
        }
    }
}
