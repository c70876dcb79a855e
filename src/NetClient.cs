/*
 * Runs the client side of a Steam lobby session. The constructor sets a 22-second connection
 * deadline, and Process checks it each tick until SetJoined marks the client as joined. After
 * that, Process checks that the host still answers pings. OnLobbyEnter creates a player for each
 * lobby member, records which one is local and which is the host, and then sends the client's join
 * data. Outgoing packets go only to the host, and incoming ones go to the client packet parser.
 */
using UnityEngine;
using Steamworks;

public class NetClient : NetPeer
{
	NetPlayer hostPlayerInstance;
	bool hasJoined;
	float connectionTimeout;

	public NetPlayer hostPlayer
	{
		get { return hostPlayerInstance; }
	}

	public bool joined
	{
		get { return hasJoined; }
	}

	public NetClient (Lobby lobby) : base(lobby)
	{
		Debug.Log("[NetClient] Created a new connection to a multiplayer game");
		connectionTimeout = NetTime.localFixedTime + 20f + 2f; // 20 seconds for the connection, +2 seconds for Steam to ping out in the event of failing to connect
	}

	public override void Shutdown()
	{
		base.Shutdown();

		Debug.Log("[NetClient] Closing connection to a multiplayer game");
	}

	/// <summary>
	/// Both failure branches report through HandleNetworkError. The pre-join branch also cancels
	/// the join panel's attempt if the panel exists.
	/// </summary>
	public override void Process()
	{
		base.Process();

		if (hasJoined)
		{
			// Ping out check
			if (!hostPlayerInstance.Ping())
			{
				Debug.Log("Host player timed out, disconnecting (time without response: " + hostPlayerInstance.pingTimer + ")");
				hostPlayerInstance.DumpPings();
				NetworkManager.instance.HandleNetworkError("Connection timed out");
			}
		}
		else
		{
			// Attempt to join, but time out if we don't get a response after a certain amount of time
			if (NetTime.localFixedTime > connectionTimeout)
			{
				if (JoinGamePanelHandler.instance != null)
					JoinGamePanelHandler.instance.CancelConnectionAttempt();
				NetworkManager.instance.HandleNetworkError("Connection timed out");
			}
		}
	}

	public void SetJoined(bool joined)
	{
		hasJoined = joined;
	}

	public override void OnPlayerJoin(NetPlayer player)
	{
		base.OnPlayerJoin(player);

		if (player.local)
		{
			string pwTxt = string.Empty;

			Logger.Write("Connected to " + hostPlayerInstance.name + "'s game" + pwTxt);
		}
	}

	protected override void OnPlayerDisconnect(NetPlayer player, DisconnectReason reason)
	{
		base.OnPlayerDisconnect(player, reason);

		// Only the loss of the host or of the local player ends the session. Other members leaving
		// are handled by the base class alone.
		if (player == hostPlayerInstance)
		{
			NetworkManager.instance.HandleNetworkError("Host disconnected");
		}
		else if (player == localPlayerInstance)
		{
			NetworkManager.instance.HandleNetworkError("You were disconnected");
		}
	}

	protected override void OnLobbyCommand(NetPlayer player, Lobby.CommandData command)
	{
		NetPlayer target = FindPlayer(command.targetID);

		// A command counts only when the host sends it and it targets this client. Any other
		// command is ignored here.
		if (player == hostPlayerInstance && target == localPlayerInstance)
		{
			// CLIENT-SIDE
			Lobby.Command c = (Lobby.Command)command.command;

			// Command with a client target being run by the host, recieved by the client being commanded by the host
			switch (c)
			{
				case Lobby.Command.disconnect:
					NetworkManager.instance.HandleNetworkError(null);
					break;
				case Lobby.Command.kick:
					NetworkManager.instance.HandleNetworkError("You were kicked from the game");
					break;
			}
		}
	}

	protected override void OnLobbyEnter(LobbyEnter_t args)
	{
		base.OnLobbyEnter(args);

		if (gameLobby == null)
		{
			NetworkManager.instance.HandleNetworkError("Invalid lobby");
			return;
		}

		// Walks the lobby's member list by index, tagging each member as local or host by
		// comparing against this user's ID and the lobby owner.
		int numPlayers = SteamMatchmaking.GetNumLobbyMembers(gameLobby.steamID);
		CSteamID localID = SteamUser.GetSteamID();
		CSteamID hostID = SteamMatchmaking.GetLobbyOwner(gameLobby.steamID);

		for (int i = 0; i < numPlayers; i++)
		{
			CSteamID playerID = SteamMatchmaking.GetLobbyMemberByIndex(gameLobby.steamID, i);
			bool local = playerID == localID;
			bool host = playerID == hostID;

			NetPlayer addedPlayer = AddPlayer(playerID.m_SteamID, local, !host);

			if (local)
				localPlayerInstance = addedPlayer;
			if (host)
				hostPlayerInstance = addedPlayer;
		}

		// Both the host and the local user must appear among the members before the join packet is
		// sent.
		if (hostPlayerInstance == null || localPlayerInstance == null)
		{
			NetworkManager.instance.HandleNetworkError("There was a problem communicating with the host");
			return;
		}

		// Send join packet
		ClientSend.Core.ClientData();
	}

	protected override void OnP2PSessionRequest(P2PSessionRequest_t args)
	{
		base.OnP2PSessionRequest(args);

		NetPlayer p = FindPlayer(args.m_steamIDRemote);

		// Only a session request from the host player is accepted.
		if (p == hostPlayerInstance)
			p.AcceptP2PSession();
	}

	/// <summary>
	/// The packet is destroyed after the send attempt, even when no host is known, so callers must
	/// not reuse it.
	/// </summary>
	public void SendPacket(NetPacket p)
	{
		if (hostPlayerInstance != null)
			HandleOutgoingPacket(p, hostPlayerInstance);

		p.Destroy();
	}

	public override void HandleIncomingPacket(NetPlayer sender, NetPacket p)
	{
		ClientRecv.Packets.Parse(p);
	}
}
