using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

/// <summary>
/// Host of the scene.
/// </summary>
public class NetHost : NetPeer
{
	bool isListening;
	bool isLocked;

	NetPlayer.State waitForState;
	Action waitDoneHandler;

	public NetHost(Lobby lobby) : base(lobby)
	{
		// The lobby owner's Steam ID becomes the local player and receives its network ID before
		// anything else runs.
		isListening = true;

		CSteamID id = SteamMatchmaking.GetLobbyOwner(gameLobby.steamID);
		localPlayerInstance = AddPlayer(id.m_SteamID, true, false);
		AssignID(localPlayer);
		Singleton<TradeManager>.CreateInstance();

		Logger.Write("NetHost: Created a new multiplayer host");
	}

	public bool listening
	{
		get { return isListening; }
	}

	public bool locked
	{
		get { return isLocked; }
	}

	/// <summary>
	/// Returns early when the lock state is unchanged. Locking sets the Steam lobby to
	/// non-joinable, and unlocking makes it joinable again.
	/// </summary>
	public void SetLocked(bool locked)
	{
		if (isLocked == locked)
			return;

		isLocked = locked;
		SteamMatchmaking.SetLobbyJoinable(gameLobby.steamID, !locked);
		Logger.Write("NetHost: Setting lobby lock: " + locked);
	}

	public override void Shutdown()
	{
		base.Shutdown();
		isListening = false;
		Singleton<TradeManager>.DestroyInstance();
		Logger.Write("NetHost: Shutting down nethost");

		// Only the first four slots of playerArray are visited. Empty slots, the local player and
		// players who never finished joining are skipped.
		for (int i = 0; i < 4; i++)
		{
			NetPlayer player = playerArray[i];
			if (player != null && !player.local && player.joined)
				NetworkManager.instance.PlayerDisconnect(player);
		}
	}

	public override void Process()
	{
		base.Process();

		if (Singleton<TradeManager>.instance != null)
			Singleton<TradeManager>.instance.Process();

		// Players still joining are dropped when HasTimedOut reports true. Joined remote players
		// are dropped as soon as Ping returns false, after their ping history has been logged.
		foreach (NetPlayer player in connectedPlayerList)
		{
			if (!player.joined && !player.disconnected)
			{
				if (player.HasTimedOut())
					DisconnectPlayer(player, ConnectionFailure.timeout);
			}
			else if (player.joined && !player.disconnected && !player.local && !player.Ping())
			{
				Debug.Log("Player " + player.name + " timed out, disconnecting (time without response: " + player.pingTimer + ")");
				player.DumpPings();
				DisconnectPlayer(player, ConnectionFailure.timeout);
			}
		}

		// waitForState is cleared before the handler runs, so a handler that calls
		// WaitForPlayersToReachState again keeps its new wait. The check itself also clears the
		// reached state on every player.
		if (waitForState != NetPlayer.State.none && HasEveryoneReachedState(waitForState))
		{
			waitForState = NetPlayer.State.none;
			if (waitDoneHandler != null)
				waitDoneHandler();
		}
	}

	/// <summary>
	/// Tells the player why, marks them disconnected, and sends the disconnect. It then schedules
	/// ForcePlayerDisconnect and a lobby disconnect command whose P2P session closes after a one
	/// second wait.
	/// </summary>
	public void DisconnectPlayer(NetPlayer player, ConnectionFailure reason)
	{
		Debug.Log("Disconnecting player " + player.name + ", reason: " + reason);
		HostSend.Core.ConnectionFailed(player, reason);

		player.SetDisconnected(true);
		HostSend.Core.DisconnectPlayer(player);

		Utils.ExecuteAfter(() => ForcePlayerDisconnect(player), 1);

		player.SetDisconnected(true);
		NetworkManager.instance.StartCoroutine(DisconnectPlayer(player, Lobby.Command.disconnect, 1f));
	}

	public void KickPlayer(NetPlayer player)
	{
		HostSend.Misc.SystemMessage(player, true, 
			SystemMessageDisplay.Message.PlayerWasKicked, true);

		// A kick waits zero seconds, so the P2P session closes on the coroutine's next step after
		// the message and lobby command go out.
		NetworkManager.instance.StartCoroutine(DisconnectPlayer(player, Lobby.Command.kick, 0f));
	}

	IEnumerator DisconnectPlayer(NetPlayer player, Lobby.Command command, float time)
    {
        Lobby.CommandData data = new Lobby.CommandData();
        {
            data.header = 4919;
            data.command = (int)command;
            data.targetID = player.numericSteamID;
            data.data = 0;
        }

        // The command is broadcast as raw lobby data addressed by the player's numeric Steam ID.
        // The player is marked disconnected at once, so SendPacket and SendPacketToAll stop
        // sending to them during the wait.
        lobby.SendRawMessage(Utils.StructureToByteArray<Lobby.CommandData>(data));
        player.SetDisconnected(true);

        yield return new WaitForSeconds(time);
        if (player.p2pActive)
            player.CloseP2PSession();

		yield return null;
    }

	public override void OnPlayerJoin(NetPlayer player)
	{
		// The ID is assigned before any packet is sent, so every following message refers to it.
		// LoadMultiplayerGame is sent only after the galaxy map, ship state and technology tree.
		NetworkManager.instance.host.AssignID(player);
		player.SetJoined(true);
		HostSend.Core.ConnectionAccepted(player);
		HostSend.Core.PlayerJoined(player);
		HostSend.WorldSync.GalaxyMap(player, MapManager.instance.galaxy);
		HostSend.WorldSync.ShipState(player);
		HostSend.GameState.TechnologyTreeList(player);
		HostSend.Core.LoadMultiplayerGame(player);

		string obj = string.Empty;

		base.OnPlayerJoin(player);
		Logger.Write("Player joined: [" + player.id + "] " + player.name + obj);
	}

	protected override void OnPlayerDisconnect(NetPlayer player, DisconnectReason reason)
	{
		base.OnPlayerDisconnect(player, reason);
		if (player == localPlayerInstance)
			NetworkManager.instance.HandleNetworkError("You were disconnected");

		Logger.Write("Player disconnected: [" + player.id + "] " + player.name);
	}

	protected override void OnP2PSessionRequest(P2PSessionRequest_t args)
	{
		base.OnP2PSessionRequest(args);
		NetPlayer player = FindPlayer(args.m_steamIDRemote);
		// Session requests are accepted only from players already known to the host. Requests from
		// unknown Steam IDs are left unaccepted.
		if (player != null && !player.local)
			player.AcceptP2PSession();
	}

	public void SetStateForAll(NetPlayer.State state, bool enabled)
	{
		foreach (NetPlayer player in playerList)
			player.SetState(state, enabled);
	}

	public void WaitForPlayersToReachState(NetPlayer.State state, Action handler)
	{
		waitForState = state;
		waitDoneHandler = handler;
	}

	/// <summary>
	/// With no connected players the result is vacuously true. excludeHost only skips the local
	/// player in the check, while resetState still clears the state on every connected player, the
	/// host included.
	/// </summary>
	public bool HasEveryoneReachedState(NetPlayer.State state, bool excludeHost = false, bool resetState = true)
	{
		foreach (NetPlayer player in connectedPlayerList)
		{
			if (player.local && excludeHost)
				continue;

			if (!player.HasReachedState(state))
				return false;
		}

		if (resetState)
		{
			foreach (NetPlayer player in connectedPlayerList)
				player.SetState(state, false);
		}

		return true;
	}

	public bool IsSomeoneInShipBuilder()
	{
		foreach (NetPlayer player in connectedPlayerList)
		{
			if (player.HasReachedState(NetPlayer.State.inShipBuildMode))
				return true;
		}

		return false;
	}

	public bool HasEveryoneLoadedMetaGame()
	{
		foreach (NetPlayer player in connectedPlayerList)
		{
			if (!player.HasReachedState(NetPlayer.State.loadedMetaGame))
				return false;
		}

		return true;
	}

	/// <summary>
	/// The packet is destroyed after sending. When the player is disconnected, nothing is sent and
	/// the packet is not destroyed.
	/// </summary>
	public void SendPacket(NetPlayer player, NetPacket p)
	{
		if (!player.disconnected)
		{
			HandleOutgoingPacket(p, player);
			p.Destroy();
		}
	}

	/// <summary>
	/// The packet is destroyed once after the loop, even if no player passed the condition, so
	/// callers must not reuse it afterwards.
	/// </summary>
	public void SendPacketToAll(NetPacket p, Predicate<NetPlayer> sendCondition = null)
	{
		foreach (NetPlayer player in connectedPlayerList)
		{
			if (sendCondition != null && !sendCondition(player))
				continue;

			if (player.joined && !player.disconnected)
				HandleOutgoingPacket(p, player);
		}

		p.Destroy();
	}

	public void SendPacketToAllExceptLocal(NetPacket p)
	{
		SendPacketToAll(p, plr => !plr.local);
	}

	public override void HandleIncomingPacket(NetPlayer sender, NetPacket p)
	{
		HostRecv.Packets.Parse(sender, p);
	}
}
