/*
 * Finds joinable Steam lobbies, creates and joins lobbies, and reports results through callbacks
 * that each call stores. A refresh either scans friends' games for lobby IDs of this app and
 * requests each lobby's metadata, or asks Steam for a lobby list. The usual refresh paths end in
 * LobbyListComplete, which calls the stored refresh callback. Metadata replies arrive in
 * OnLobbyDataUpdate and count down lobbiesWaitingMetaData, and a two-second coroutine closes the
 * list if replies lag. The filters and queryTime set by a refresh are read later by
 * CreateLobbyData, so they must be set before any request goes out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Extensions;

public class LobbyManager : Singleton<LobbyManager>
{
	/// <summary>
	/// Seconds that a lobby's advertised "time" stays valid. CreateLobbyData keeps a lobby only
	/// while queryTime is below time plus this value: a lobby with time 1000 is kept at queryTime
	/// 4000 and dropped at 4600.
	/// </summary>
	private const uint LobbyTimeout = 60 * 60; // One hour

	/// <summary>
	/// Each of these is overwritten by the next call of the same kind, so only the latest caller is
	/// notified.
	/// </summary>
	private Action OnLobbyListRefresh;
	private Action<Lobby> OnLobbyCreated;
	private Action<EChatRoomEnterResponse> OnLobbyJoinAttempt;

	private List<Lobby> availableLobbyList = new List<Lobby>();

	private Callback<LobbyDataUpdate_t> onLobbyDataUpdate;
	private Callback<LobbyKicked_t> onLobbyKicked;

	/// <summary>
	/// Number of outstanding metadata requests. OnLobbyDataUpdate ignores replies while it is 0,
	/// and the timeout coroutine and CancelLobbyListRefresh reset it to 0 so that late replies are
	/// dropped.
	/// </summary>
	private int lobbiesWaitingMetaData = 0;
	private Difficulty filterDifficulty;
	private bool filterFriendsOnly;
	private bool isDoingQuickRefresh;

	/// <summary>
	/// Steam server time of the last refresh, compared against each lobby's advertised time in
	/// CreateLobbyData.
	/// </summary>
	private uint queryTime;

	/// <summary>
	/// Returns the live list, not a copy, and each full refresh replaces the list.
	/// </summary>
	public List<Lobby> lobbyList
	{
		get { return availableLobbyList; }
	}

	/// <summary>
	/// The Steam callbacks are registered only when Steam is initialized. Otherwise both fields
	/// stay null and the finalizer skips them.
	/// </summary>
	public LobbyManager ()
	{
		if (SteamManager.instance.initialized)
		{
			onLobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
			onLobbyKicked = Callback<LobbyKicked_t>.Create(OnLobbyKicked);
		}
	}

	~LobbyManager ()
	{
		if (onLobbyKicked != null)
		{
			onLobbyKicked.Unregister();
			onLobbyKicked = null;
		}
		if (onLobbyDataUpdate != null)
		{
			onLobbyDataUpdate.Unregister();
			onLobbyDataUpdate = null;
		}
	}

	/// <summary>
	/// Fetches metadata for one lobby ID through the same reply path as a friends refresh, with one
	/// pending request and the difficulty filter cleared. An ID of 0 completes at once with an
	/// empty list.
	/// </summary>
	public void GetLobbyData(ulong lobbyID, Action onLobbyListRefresh = null)
	{
		availableLobbyList = new List<Lobby>();
		OnLobbyListRefresh = onLobbyListRefresh;
		filterDifficulty = Difficulty.any;

		if (lobbyID == 0)
		{
			LobbyListComplete();
			return;
		}

		CSteamID lobby = new CSteamID(lobbyID);

		SteamMatchmaking.RequestLobbyData(lobby);
		lobbiesWaitingMetaData = 1;
		queryTime = SteamUtils.GetServerRealTime();

		NetworkManager.instance.StartCoroutine(LobbyDataUpdateTimeOut());
	}

	public void RefreshLobbyList(Action onLobbyListRefresh = null, bool friendsOnly = true, Difficulty difficulty = Difficulty.any)
	{
		availableLobbyList = new List<Lobby>();
		OnLobbyListRefresh = onLobbyListRefresh;
		filterDifficulty = difficulty;
		filterFriendsOnly = friendsOnly;
		isDoingQuickRefresh = false;
		// Recorded before any request goes out, so lobby expiry is judged against the moment of
		// the refresh.
		queryTime = SteamUtils.GetServerRealTime();

		if (friendsOnly)
		{
			FindFriendsInJoinableGames();
		}
		else
		{
			SteamAPICall_t c = SteamMatchmaking.RequestLobbyList();
			// The list arrives asynchronously in Steam_OnLobbyMatchList. Unlike the friends path,
			// no per-lobby metadata requests or timeout are started here.
			SteamCallbacks.onLobbyMatchList.Set(c, Steam_OnLobbyMatchList);
		}
	}

	public void CancelLobbyListRefresh()
	{
		// Drops a pending list request and zeroes the counter, which makes OnLobbyDataUpdate
		// ignore metadata replies still in flight.
		if (SteamCallbacks.onLobbyMatchList.IsActive())
		{
			SteamCallbacks.onLobbyMatchList.Cancel();
		}
		lobbiesWaitingMetaData = 0;
	}

	// Get the currently running lobbies where a friend is currently in and available to join
	private void FindFriendsInJoinableGames()
	{
		availableLobbyList.Clear();
		isDoingQuickRefresh = false;

		// With no immediate friends, the refresh completes at once with an empty list.
		if (SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate) == 0)
		{
			LobbyListComplete();
			return;
		}

		lobbiesWaitingMetaData = 0;

		// One request is sent per (friend, lobby) pair, so two friends in the same lobby send two
		// requests. Both count toward the pending total, and CreateLobbyData skips the second
		// copy.
		List<Extensions.Tuple<CSteamID, CSteamID>> lobbyIDs = GetFriendsInJoinableGames();

		for (int i = 0; i < lobbyIDs.Count; i++)
		{
			SteamMatchmaking.RequestLobbyData(lobbyIDs[i].Item2);
			lobbiesWaitingMetaData++;
		}

		if (lobbiesWaitingMetaData == 0)
		{
			LobbyListComplete();
		}
		else
		{
			// Ensures completion within about two seconds even if some lobbies never answer.
			NetworkManager.instance.StartCoroutine(LobbyDataUpdateTimeOut());
		}
	}

	/// <summary>
	/// Re-marks friends on lobbies that are already listed instead of rebuilding the list, and only
	/// after a friends-only refresh. Lobbies with no friend left are removed. Lobbies that newly
	/// hold a friend get metadata requests and are added as replies arrive. If nothing new was
	/// requested, the callback fires at once.
	/// </summary>
	public void QuickRefreshLobbyList(Action onRefreshComplete)
	{
		if (!filterFriendsOnly)
			return;

		isDoingQuickRefresh = true;
		OnLobbyListRefresh = onRefreshComplete;

		// Friend names are cleared first so that UpdateFriendsInLobbies rebuilds them from the
		// friends' current state.
		availableLobbyList.ForEach(l => l.ClearFriends());
		lobbiesWaitingMetaData = 0;

		List<Extensions.Tuple<CSteamID, CSteamID>> lobbyIDs = GetFriendsInJoinableGames();

		UpdateFriendsInLobbies(true);
		availableLobbyList.RemoveAll(l => l.friends.Count == 0);

		if (lobbiesWaitingMetaData == 0)
		{
			if (OnLobbyListRefresh != null)
				OnLobbyListRefresh();
		}
		else
			NetworkManager.instance.StartCoroutine(LobbyDataUpdateTimeOut());
	}

	/// <summary>
	/// Returns (friend, lobby) pairs for immediate friends who are in a valid lobby while playing
	/// this game, judged by the app ID of the game they play. Friends in other games or outside a
	/// lobby are skipped.
	/// </summary>
	private List<Extensions.Tuple<CSteamID, CSteamID>> GetFriendsInJoinableGames()
	{
		int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
		List<Extensions.Tuple<CSteamID, CSteamID>> friendsAndLobbies = new List<Extensions.Tuple<CSteamID, CSteamID>>();

		for (int i = 0; i < friendCount; i++)
		{
			CSteamID friendID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
			FriendGameInfo_t friendGameInfo;

			if (SteamFriends.GetFriendGamePlayed(friendID, out friendGameInfo))
			{
				if (friendGameInfo.m_steamIDLobby.IsValid())
				{
					if (friendGameInfo.m_gameID.AppID().m_AppId == PixelPrivateers.SteamAppID)
					{
						friendsAndLobbies.Add(new Extensions.Tuple<CSteamID, CSteamID>(friendID, friendGameInfo.m_steamIDLobby));
					}
				}
			}
		}

		return friendsAndLobbies;
	}

	/// <summary>
	/// Adds each friend's persona name to the listed lobby that friend is in. If addNewLobbies is
	/// set, a lobby that is not yet listed gets a metadata request and raises the pending count
	/// instead.
	/// </summary>
	private void UpdateFriendsInLobbies(bool addNewLobbies)
	{
		if (!filterFriendsOnly)
			return;

		List<Extensions.Tuple<CSteamID, CSteamID>> friends = GetFriendsInJoinableGames();

		for (int i = 0; i < friends.Count; i++)
		{
			Lobby l = availableLobbyList.Find(e => e.steamID == friends[i].Item2);

			if (l != null)
			{
				l.AddFriend(SteamFriends.GetFriendPersonaName(friends[i].Item1));
			}
			else if (addNewLobbies)
			{
				SteamMatchmaking.RequestLobbyData(friends[i].Item2);
				lobbiesWaitingMetaData++;
			}
		}
	}

	// Timout countdown for lobby data updates
	IEnumerator LobbyDataUpdateTimeOut()
	{
		// Waits two seconds, then completes the list with the replies that came in so far.
		float timesOut = Time.time + 2f;
		// Yields one frame at a time until Time.time passes the two-second deadline.
		while (Time.time <= timesOut)
			yield return null;

		if (Time.time > timesOut)
		{
			// Completes only if replies are still pending. When the last reply has already
			// arrived, OnLobbyDataUpdate has completed the list, and this check avoids a second
			// completion.
			if (lobbiesWaitingMetaData != 0)
				LobbyListComplete();
			// Zeroing the counter makes OnLobbyDataUpdate ignore any reply that arrives after the
			// timeout.
			lobbiesWaitingMetaData = 0;
			yield return null;
		}
		yield break;
	}

	// Respond to a metadata refresh
	void OnLobbyDataUpdate(LobbyDataUpdate_t args)
	{
		// Replies outside a pending refresh, or after a timeout or cancel, are ignored.
		if (lobbiesWaitingMetaData == 0)
			return;

		// A failed reply still counts down below, so the list can still complete.
		if (args.m_bSuccess != 0)
		{
			CSteamID lobbyID = new CSteamID(args.m_ulSteamIDLobby);
			Lobby lobbyData = CreateLobbyData(lobbyID);

			if (lobbyData != null)
			{
				if (filterDifficulty == Difficulty.any || filterDifficulty == lobbyData.difficulty)
				{
					availableLobbyList.Add(lobbyData);
				}
			}
		}

		lobbiesWaitingMetaData--;

		// Completes on the last pending reply. With three requests, the list completes on the
		// third reply, whichever lobbies succeeded.
		if (lobbiesWaitingMetaData <= 0)
			LobbyListComplete();
	}

	// Decode the incoming lobby list results
	private void Steam_OnLobbyMatchList(LobbyMatchList_t args, bool ioFailure)
	{
		// Lobby IDs are read by index from the result Steam just delivered. Lobbies rejected by
		// CreateLobbyData or the difficulty filter are left out, and the list completes even when
		// nothing matched.
		availableLobbyList.Clear();

		if (args.m_nLobbiesMatching > 0)
		{
			for (int i = 0; i < args.m_nLobbiesMatching; i++)
			{
				CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);

				Lobby lobbyData = CreateLobbyData(lobbyID);

				if (lobbyData != null)
				{
					if (filterDifficulty == Difficulty.any || filterDifficulty == lobbyData.difficulty)
					{
						availableLobbyList.Add(lobbyData);
					}
				}
			}
		}

		LobbyListComplete();
	}

	// Are we being kicked from our lobby?
	private void OnLobbyKicked(LobbyKicked_t args)
	{
		Debug.LogError("LOST CONNECTION! " + args.m_bKickedDueToDisconnect + " " + NetworkManager.instance.peer.lobby.steamID.m_SteamID);
	}

	// Parse the metadata in this lobby and turn it into a neat bit of info for the join UI
	private Lobby CreateLobbyData(CSteamID lobbyID)
	{
		string nameData = SteamMatchmaking.GetLobbyData(lobbyID, "name");
		string crewData = SteamMatchmaking.GetLobbyData(lobbyID, "crew");
		string levelData = SteamMatchmaking.GetLobbyData(lobbyID, "level");
		string scienceData = SteamMatchmaking.GetLobbyData(lobbyID, "science");
		string difficultyData = SteamMatchmaking.GetLobbyData(lobbyID, "difficulty");
		string playthroughData = SteamMatchmaking.GetLobbyData(lobbyID, "playthrough");
		string timeData = SteamMatchmaking.GetLobbyData(lobbyID, "time");
		string versionDataString = SteamMatchmaking.GetLobbyData(lobbyID, "netversion");
		string passwordDataString = SteamMatchmaking.GetLobbyData(lobbyID, "password");
		int playerCount = SteamMatchmaking.GetNumLobbyMembers(lobbyID);
		int maxPlayers = SteamMatchmaking.GetLobbyMemberLimit(lobbyID);

		int levelValue = 0;
		int scienceValue = 0;
		int difficultyValue = 1;
		int timeValue = 0;
		int versionValue = 0;
		int passwordValue = 0;
		int playthroughValue = 0;
		// int.TryParse sets its output to 0 when parsing fails, so the preset values are
		// overwritten and any missing or non-numeric field becomes 0.
		int.TryParse(levelData, out levelValue);
		int.TryParse(scienceData, out scienceValue);
		int.TryParse(difficultyData, out difficultyValue);
		int.TryParse(timeData, out timeValue);
		int.TryParse(versionDataString, out versionValue);
		int.TryParse(passwordDataString, out passwordValue);
		int.TryParse(playthroughData, out playthroughValue);

		// The parsed number is cast straight to Difficulty without a range check.
		Difficulty difficulty = (Difficulty)difficultyValue;
		uint time = (uint)timeValue;

		// Returns null for a lobby with no name, or whose advertised time is an hour or more older
		// than queryTime.
		if (!string.IsNullOrEmpty(nameData) && queryTime < time + LobbyTimeout) // Make sure the lobby's data is actually set up correctly and isn't expired
		{
			// The duplicate check runs only in friends-only mode, where several friends can point
			// to the same lobby.
			if (!filterFriendsOnly || availableLobbyList.Find(l => l.steamID.m_SteamID == lobbyID.m_SteamID) == null) // Check if this lobby hasn't already been added (Sneaky)
			{
				// Assemble lobby data
				Lobby newLobby = new Lobby(lobbyID, playerCount, maxPlayers, false);
				newLobby.SetData(nameData, crewData, levelValue, scienceValue, difficulty, playthroughValue, versionValue, passwordValue != 0, time);

				if (filterFriendsOnly)
					newLobby.SetAsFriendsOnly();

				return newLobby;
			}
		}

		return null;
	}

	/// <summary>
	/// Maps the visibility setting to a Steam lobby type, falling back to friends-only for any
	/// other value, and requests a lobby with a member limit of 4. The single call handle is bound
	/// to both the creation handler and the enter handler.
	/// </summary>
	public void CreateLobby(Action<Lobby> onLobbyCreated)
	{
		OnLobbyCreated = onLobbyCreated;

		ELobbyType lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
		switch (Singleton<SettingsManager>.instance.networkVisibility)
		{
			case NetworkVisibility.inviteOnly:
				lobbyType = ELobbyType.k_ELobbyTypePrivate;
				break;
			case NetworkVisibility.friendsOnly:
				lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
				break;
			case NetworkVisibility.publicGame:
				lobbyType = ELobbyType.k_ELobbyTypePublic;
				break;
		}

		SteamAPICall_t resultHandle = SteamMatchmaking.CreateLobby(lobbyType, 4);
		SteamCallbacks.onLobbyCreated.Set(resultHandle, Steam_OnLobbyCreated);
		SteamCallbacks.onLobbyEnter.Set(resultHandle, Steam_OnClientLobbyEnter);
	}

	private void Steam_OnLobbyCreated(LobbyCreated_t args, bool ioFailure)
	{
		// On success, builds a Lobby for the new ID and passes it to the stored callback. The
		// password from settings is applied afterwards, so the callback sees the lobby before its
		// password is set.
		if (args.m_eResult == EResult.k_EResultOK)
		{
			CSteamID lobbyId = new CSteamID(args.m_ulSteamIDLobby);
			Lobby lobby = new Lobby(lobbyId, SteamMatchmaking.GetNumLobbyMembers(lobbyId), SteamMatchmaking.GetLobbyMemberLimit(lobbyId), true);

			if (OnLobbyCreated != null)
			{
				OnLobbyCreated(lobby);
			}

			if (Singleton<SettingsManager>.instance.LobbyPasswordEnabled)
			{
				lobby.SetPassword(Singleton<SettingsManager>.instance.MultiplayerLobbyPassword);
			}
		}
		else
			Logger.Write("LobbyManager: Something failed, could not create lobby! (" + args.m_eResult + ")");
	}

	/// <summary>
	/// The join result comes back in Steam_OnClientLobbyEnter, which forwards the chat-room
	/// response to the stored callback.
	/// </summary>
	public void JoinLobby(Lobby lobby, Action<EChatRoomEnterResponse> onLobbyJoinAttempt)
	{
		OnLobbyJoinAttempt = onLobbyJoinAttempt;

		SteamAPICall_t resultHandle = SteamMatchmaking.JoinLobby(lobby.steamID);
		SteamCallbacks.onLobbyEnter.Set(resultHandle, Steam_OnClientLobbyEnter);
	}

	private void Steam_OnClientLobbyEnter(LobbyEnter_t args, bool ioFailure)
	{
		EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseError;
		// On an I/O failure the result struct is not read, and the callback receives the generic
		// error response.
		if (!ioFailure)
		{
			response = (EChatRoomEnterResponse)args.m_EChatRoomEnterResponse;
		}

		if (OnLobbyJoinAttempt != null)
			OnLobbyJoinAttempt(response);
	}

	/// <summary>
	/// Refreshes friend names on the finished list before notifying the caller, without requesting
	/// new lobbies.
	/// </summary>
	private void LobbyListComplete()
	{
		if (filterFriendsOnly)
			UpdateFriendsInLobbies(false);

		if (OnLobbyListRefresh != null)
			OnLobbyListRefresh();
	}
}
