using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Steamworks;

public abstract class NetPeer {
	// Multiple channels can be configured for various quality.
	// First channel is for highly reliable packets (have to make sure every packet arrives in order, must be data processed correctly),
	// this channel should be used to modify game state and indicate any necessary action from other players.
	// It's the most reliable and thus it's slower than the custom (unreliable) channel and has to be processed first.
	// Second, unreliable packet, is supposed to be used for data individual machines need to process in real time, but isn't critical data
	public const int UnreliableChannel = 0;	// everything sent fast but without reliability checks (for entity update, chat response, signal broadcasting, i.e. stuff we can ignore)
	public const int ReliableChannel = 1;		// everything sent reliable (will halt on fail, retry and won't accept new data without ACK), server response only

	// Every peer can have one lobby
	protected Lobby gameLobby = null;

	// Members
	protected NetPlayer localPlayerInstance = null;
	protected NetPlayer[] playerArray = null;
	protected List<NetPlayer> connectedPlayerList = null;
	NetStats netStats;

	// Lobby / SteamNetworking callbacks
	protected Callback<LobbyEnter_t> onLobbyEnter = null;
	protected Callback<LobbyChatUpdate_t> onLobbyChatUpdate = null;
	protected Callback<LobbyChatMsg_t> onLobbyChatMsg = null;
	protected Callback<P2PSessionRequest_t> onP2PSessionRequest = null;
	// according to current documentation there should be an onP2PSessionConnectFail method, but it doesn't work
	// with missing method, Steam sends frequent attempts to establish connection to players spamming the log (and probably clients),
	// this method effectively resolves that issue
	protected Callback<P2PSessionConnectFail_t> onP2PSessionConnectFail = null;

	public NetPeer(Lobby lobby)
	{
		if (lobby == null)
			Debug.LogError("NetPeer lobby is invalid!");

		gameLobby = lobby;
		connectedPlayerList = new List<NetPlayer>();
		playerArray = new NetPlayer[4];
		netStats = new NetStats();

		onLobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
		onLobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
		onLobbyChatMsg = Callback<LobbyChatMsg_t>.Create(OnLobbyChatMsg);
		onP2PSessionRequest = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);
		onP2PSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(OnP2PSessionConnectFail);

		Singleton<NetDebug>.CreateInstance();
	}

	public Lobby lobby
	{
		get	{ return gameLobby; }
	}
	public NetPlayer localPlayer
	{
		get { return localPlayerInstance; }
	}
	public NetPlayer[] players
	{
		get { return playerArray; }
	}
	public List<NetPlayer> playerList
	{
		get { return connectedPlayerList; }
	}
	public int playerCount
	{
		get { return connectedPlayerList.Count; }
	}
	public NetStats stats
	{
		get { return netStats; }
	}


	///////////////////////////////////////////////////////////////////////////
	// Shutdown()
	///////////////////////////////////////////////////////////////////////////
	public virtual void Shutdown()
	{
		// Unregister Steam callbacks
		if (gameLobby != null && SteamManager.instance.initialized == true)
		{
			onLobbyEnter.Unregister();
			onLobbyChatUpdate.Unregister();
			onLobbyChatMsg.Unregister();
			onP2PSessionRequest.Unregister();
			onP2PSessionConnectFail.Unregister();
		
			SteamMatchmaking.LeaveLobby(gameLobby.steamID);
			gameLobby = null;
		}

		// Destroy NetPlayer instances
		connectedPlayerList.ForEach((p) => { p.Destroy(); } );
		connectedPlayerList.Clear();

		// Shutdown NetDebug
		Singleton<NetDebug>.DestroyInstance();
	}


	///////////////////////////////////////////////////////////////////////////
	// Process()
	///////////////////////////////////////////////////////////////////////////
	public virtual void Process()
	{
		netStats.Process();
		// The unreliable channel is read before the reliable one on every tick. Reliable frames
		// are then released through each player's packet buffers afterwards.
		ProcessNetworkChannel(UnreliableChannel);
		ProcessNetworkChannel(ReliableChannel);

		// The list is copied first, so processing packet buffers may add or remove players without
		// breaking the iteration.
		NetPlayer[] players = playerList.ToArray();
		for (int i = 0; i < players.Length; ++i)
			players[i].ProcessPacketBuffers();

		if (NetDebug.instance != null)
			NetDebug.instance.Process();
	}


	///////////////////////////////////////////////////////////////////////////
	// ProcessNetworkChannel(int)
	///////////////////////////////////////////////////////////////////////////
	void ProcessNetworkChannel(int channel)
	{
		uint size;
		uint bytesRead;
		CSteamID remoteID;

		while (SteamNetworking.IsP2PPacketAvailable(out size, channel))
		{
			// A buffer sized to the reported packet is allocated per packet. Only bytesRead bytes
			// are passed on.
			byte[] data = new byte[size];
			if (SteamNetworking.ReadP2PPacket(data, size, out bytesRead, out remoteID, channel))
			{
				// Packets from senders not in the player list give a null source.
				// HandleIncomingData then drops the data, but still counts it in the stats.
				NetPlayer source = FindPlayer(remoteID);
				HandleIncomingData(source, data, bytesRead, channel);
			}
		}
	}


	//
	// Callbacks
	//

	///////////////////////////////////////////////////////////////////////////
	// OnLobbyEnter(LobbyEnter_t)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnLobbyEnter(LobbyEnter_t args)
	{

	}


	///////////////////////////////////////////////////////////////////////////
	// OnLobbyChatUpdate(LobbyChatUpdate_t)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnLobbyChatUpdate(LobbyChatUpdate_t args)
	{
		// Enter is checked first. Any other state change of a known member is treated as a
		// departure, with ban taking precedence over kick, then left, then disconnected.
		EChatMemberStateChange state = (EChatMemberStateChange)args.m_rgfChatMemberStateChange;
		CSteamID target = new CSteamID(args.m_ulSteamIDUserChanged);

		if ((state & EChatMemberStateChange.k_EChatMemberStateChangeEntered) != 0)
		{
			NetPlayer player = AddPlayer(target.m_SteamID);
			if (player != null)
				OnPlayerConnect(player);
		}
		else
		{
			NetPlayer player = FindPlayer(target);
			if (player != null)
			{
				DisconnectReason reason = DisconnectReason.disconnected;

				if ((state & EChatMemberStateChange.k_EChatMemberStateChangeBanned) != 0)
				{
					reason = DisconnectReason.banned;
				}
				else if ((state & EChatMemberStateChange.k_EChatMemberStateChangeKicked) != 0)
				{
					reason = DisconnectReason.kicked;
				}
				else if ((state & EChatMemberStateChange.k_EChatMemberStateChangeLeft) != 0)
				{
					reason = DisconnectReason.left;
				}
				else if ((state & EChatMemberStateChange.k_EChatMemberStateChangeDisconnected) != 0)
				{
					reason = DisconnectReason.disconnected;
				}

				// The P2P session is closed before the player is removed, because RemovePlayer
				// destroys the NetPlayer.
				if (player.p2pActive == true)
					player.CloseP2PSession();

				RemovePlayer(player);

				OnPlayerDisconnect(player, reason);
			}
		}
	}


	///////////////////////////////////////////////////////////////////////////
	// OnLobbyChatMsg(LobbyChatMsg_t)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnLobbyChatMsg(LobbyChatMsg_t args)
	{
		if (ChatWindow.instance == null)
			return;

		NetPlayer player = FindPlayer(args.m_ulSteamIDUser);
		if (player != null)
		{
			// Get the actual data
			byte[] data = new byte[512];
			CSteamID sender;
			EChatEntryType type;

			int size = SteamMatchmaking.GetLobbyChatEntry(gameLobby.steamID, (int)args.m_iChatID, out sender, data, data.Length, out type);

			if (size > 0 && type == EChatEntryType.k_EChatEntryTypeChatMsg)
			{
				// process command
				Lobby.CommandData command = Utils.ByteArrayToStructure<Lobby.CommandData>(data);
				// Only chat messages whose decoded header equals 0x1337 are handled as lobby
				// commands. Any other chat text is ignored here.
				if (command.header == 0x1337)
				{
					OnLobbyCommand(player, command);
				}
			}
		}
	}


	///////////////////////////////////////////////////////////////////////////
	// OnP2PSessionRequest(P2PSessionRequest_t)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnP2PSessionRequest(P2PSessionRequest_t args)
	{

	}


	///////////////////////////////////////////////////////////////////////////
	// OnP2PSessionConnectFail(P2PSessionConnectFail_t)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnP2PSessionConnectFail(P2PSessionConnectFail_t args)
	{

	}


	///////////////////////////////////////////////////////////////////////////
	// OnP2PSessionState(P2PSessionState_t)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnP2PSessionState(P2PSessionState_t args)
	{

	}


	///////////////////////////////////////////////////////////////////////////
	// OnPlayerConnect(NetPlayer)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnPlayerConnect(NetPlayer player)
	{
	}


	///////////////////////////////////////////////////////////////////////////
	// OnPlayerJoin(NetPlayer)
	///////////////////////////////////////////////////////////////////////////
	public virtual void OnPlayerJoin(NetPlayer player)
	{
		NetworkManager.instance.PlayerJoin(player);

		if (ChatWindow.instance != null)
			ChatWindow.instance.AddChatMessage(null, string.Format(Language.GetTranslationByOriginal("{0} joined the game"), player.name));
	}


	///////////////////////////////////////////////////////////////////////////
	// OnPlayerDisconnect(NetPlayer)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnPlayerDisconnect(NetPlayer player, DisconnectReason reason)
	{
		// only official players will get callback that they joined
		if (player.joined == false)
			return;

		NetworkManager.instance.PlayerDisconnect(player);

		if (ChatWindow.instance != null)
			ChatWindow.instance.AddChatMessage(null, string.Format(Language.GetTranslationByOriginal("{0} disconnected"), player.name));

		player.SetJoined(false);
	}


	///////////////////////////////////////////////////////////////////////////
	// OnLobbyCommand(NetPlayer, Lobby.CommandData)
	///////////////////////////////////////////////////////////////////////////
	protected virtual void OnLobbyCommand(NetPlayer player, Lobby.CommandData command)
	{
		// override to process commands
	}

	public void ForcePlayerDisconnect(NetPlayer player)
	{
		if (player.p2pActive == true)
			player.CloseP2PSession();

		RemovePlayer(player);

		OnPlayerDisconnect(player, DisconnectReason.disconnected);
	}


	public NetPlayer AddPlayer(ulong steamID, bool local = false, bool client = true)
	{
		// AddPlayer is idempotent. A second enter event for the same ID returns the existing
		// player, and the caller still fires OnPlayerConnect for it.
		NetPlayer player = FindPlayer(steamID);
		if (player != null)
			return player;

		player = new NetPlayer(steamID, local, client);

		connectedPlayerList.Add(player);

		string playerName = SteamFriends.GetFriendPersonaName(player.steamID);
		player.SetName(playerName);

		return player;
	}


	public void RemovePlayer(NetPlayer player)
	{
		if (connectedPlayerList.Contains(player))
		{
			connectedPlayerList.Remove(player);
		}
		// 0xFF means no network slot was assigned, so there is no entry in playerArray to clear.
		if (player.id != 0xFF)
		{
			playerArray[player.id] = null;
		}

		player.Destroy();
	}

	public NetPlayer FindPlayer(ulong steamID)
	{
		foreach (NetPlayer p in connectedPlayerList)
		{
			if (p.numericSteamID == steamID)
				return p;
		}

		return null;
	}

	public NetPlayer FindPlayer(CSteamID steamID)
	{
		return FindPlayer(steamID.m_SteamID);
	}

	public NetPlayer FindPlayerByID(byte id)
	{
		if (id < 4)
		{
			return playerArray[id];
		}

		return null;
	}

	public void AssignID(NetPlayer player)
	{
		// With all four slots taken, 0xFF is passed on, SetNetworkID ignores it, and the player
		// keeps no slot.
		byte freeIndex = 0xFF;

		for (byte i = 0; i < 4; i++)
		{
			if (playerArray[i] == null)
			{
				freeIndex = i;
				break;
			}
		}

		SetNetworkID(player, freeIndex);
	}

	public void SetNetworkID(NetPlayer player, byte networkID)
	{
		if (networkID < 4)
		{
			playerArray[networkID] = player;
			player.SetID(networkID);
		}
	}

	// used for secondary player actions (select level to play with lag, government to play, random map etc)
	public NetPlayer GetRandomPlayer()
	{
		if (playerCount <= 1)
			return localPlayer;

		// The random pick may return the local player, since it is part of connectedPlayerList.
		return connectedPlayerList[UnityEngine.Random.Range(0, connectedPlayerList.Count)];
	}

	// for state (every single player must've joined in order to move to VS)
	public bool HasEveryoneJoinedGame()
	{
		foreach (NetPlayer p in playerList)
		{
			if (p.joined == false)
				return false;
		}

		return true;
	}

	public void ResetStateFromEveryone(NetPlayer.State state)
	{
		playerList.ForEach((p) => { p.SetState(state, false); } );
	}

	private void HandleIncomingData(NetPlayer player, byte[] data, uint size, int channel)
	{
		netStats.Receive(size);

		switch(channel)
		{
			case 0:		// unreliable packet, can parse directly
				NetPacket p = new NetPacket(data);
				if (player != null)
				{
					HandleIncomingPacket(player, p);
				}
				p.Destroy();
				break;

			case 1:		// reliable packet, have to wait for ACK, add to player buffer
				if (player != null)
					player.ReceiveReliableData(data, size);
				break;
		}
	}


	///////////////////////////////////////////////////////////////////////////
	// HandleIncomingPacket(NetPlayer, NetPacket)
	// Do not parse packets in the base class, handle them in the MP controller
	///////////////////////////////////////////////////////////////////////////
	public virtual void HandleIncomingPacket(NetPlayer sender, NetPacket p)
	{
	}


	protected void HandleOutgoingPacket(NetPacket p, NetPlayer player)
	{
		if (player.local == true)
		{
			// Local player doesn't exist so route game data right to the client packet parser

			NetPacket clone = new NetPacket(p);
			ClientRecv.Packets.Parse(clone);
			clone.Destroy();
		}
		else
		{
			uint size;
			byte[] data = p.GetBuffer(out size);

			switch (p.reliability)
			{
				case NetPacket.Reliability.unreliable:
				case NetPacket.Reliability.unreliableImmediate:
					player.SendP2PData(data, size, UnreliableChannel, false);
					break;

				default:
					// We have either forgotten to set the packet type correctly or decided to make big packets required to be reliable.
					// In this case send it to Steam's networking API, as it intelligently cuts packets and checks for MTU.
					if (size > 1200)
					{
						// This message reads data[0] and data[1], which exist here because size
						// exceeds 1200.
						Debug.LogWarning("WARNING: trying to send a bigger than MTU size reliable packet ("+size+" bytes) to player " + player.name + ", falling back to Steam's default networking (packet identifier " + data[0] + ", " + data[1] +")");
						player.SendP2PData(data, size, 0, true);
					}
					else
					{
						player.SendReliableData(data, size);
					}
					break;
			}
		}
	}
}
