using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Steamworks;

//**************************************************************************************
//**************************************************************************************
//**************************************************************************************
// Class for encapsulating all network data related to a single player. This includes
// an id, name, user defined stats, and options for external programs.
//
// You can freely add custom functions or data to this class to suit your uses, such as
// storing a player rank or any other useful information
//**************************************************************************************
//**************************************************************************************
//**************************************************************************************
public class NetPlayer
{
	//**************************************************************************************
	//   PROPERTIES
	//**************************************************************************************


	const float PingInterval = 1f;
	const float PingTimeout = 15f;
	/// <summary>
	/// 256 slots so that a byte index wraps around the ring on its own: pingIndex 255 plus one
	/// becomes 0 and reuses slot 0.
	/// </summary>
	const int PingBuffer = (byte.MaxValue + 1);
	/// <summary>
	/// Only the last 10 ring slots, counting back from the slot just answered, go into the average.
	/// </summary>
	const int AveragePingBuffer = 10;


	//the player's unique steam id
	CSteamID playerSteamID;

	//the player's unique steam id expressed as an unsigned long
	ulong playerNumericSteamID;

	//the player's name read from steam
	string playerName;

	//the id of this player for the current game only
	byte playerID;

	//set to true for the player instance that represents the local player
	bool isLocal = false;

	//set to true for the player instance that represents a remote player that is currently a client in our game.
	//note that if we are the server, then this should always be true.
	//also note that with a 2-player game, this does NOT represent whether this player is the host or not.
	bool isClient = true;

	//will always be true unless we're the server and this is a player instance for a remote computer.
	//in that case, we won't have a "p2p session" with any computers, as the server shouldn't have to send p2p
	//packets directly to other clients.
	bool p2pSessionActive;

	//used to keep track of how long it's taken us to join a game
	float joinTimeoutTimer;

	//set to true when the player has successfully joined and been accepted by the peer's game
	bool hasJoined;

	//set to true for remote players if that player has requested permission to begin
	//loading a level
	bool isLoadingSession;

	//set to true once we receive a disconnect packet from a player, true by default for local players
	bool hasDisconnected;

	List<CrewMember> crewList;
	string multiplayerTeamName;
	Color multiplayerTeamColor;
	Texture2D avatarTexture = null;

	State playerState;
	ShipData playerShip = null;

	bool hasChosenHitRatingBonusStartQuestion = false;

	float previousPing = 0f;
	PingRequest firstPingWithoutResponse = null;
	float avgPing = 0f;
	float nextPing = 0f;
	byte pingIndex = 0;
	PingRequest[] pingRequests;

	int researchPointGainedThisCycle = 0;

	//every player instance gets its own packet buffer that controls
	//the sending of reliable packets
	NetPacketBuffer packetBuffer;

	//allow each client to choose the formation the AI will use when it is commanding
	//their fleets automatically. can also control how tightly or loosely they will stick
	//to the formation.
	Formation playerFormation;
	float playerFormationTightness;



	//**************************************************************************************
	//   CONSTRUCTOR / DESTRUCTOR
	//**************************************************************************************


	//Create a new player based on the given steam id. Flags can be used to determine whether
	//this player instance represents the local player, and the side of the connection that this
	//peer is on.
	public NetPlayer(ulong steamID, bool local = false, bool client = true)
	{
		playerNumericSteamID = steamID;
		playerSteamID = new CSteamID(steamID);
		playerID = 255;
		isLocal = local;
		isClient = client;
		hasJoined = false;
		// The join deadline is 20 seconds from now. SetJoined sets it back to 0, so for a joined
		// player HasTimedOut reports true as soon as the clock passes zero.
		joinTimeoutTimer = NetTime.localFixedTime + 20f;
		pingRequests = new PingRequest[PingBuffer];

		//is this the player instance that represents the local player?
		if(local)
		{
			// A local player counts as joined from the start. Remote players begin in the
			// loading-session state instead, which keeps them out of pinging until that state is
			// cleared.
			SetJoined(true);
			if(NetworkManager.instance.isClient)
			{
				multiplayerTeamName = JoinGamePanelHandler.instance.crew.saveFile.header.saveName;
			}	
			else
			{
				multiplayerTeamName = StartGameDialogData.instance.crewName;
			}
			multiplayerTeamColor = SettingsManager.instance.teamColor;
		}
		else
		{
			SetLoadingSession(true);
		}

		//load this player's steam avatar
		LoadAvatar();

		crewList = new List<CrewMember>();

		packetBuffer = new NetPacketBuffer();
	}



	//**************************************************************************************
	//   INTERFACE
	//**************************************************************************************


	//returns the steam id of this player
	public CSteamID steamID
	{
		get{return playerSteamID;}
	}

	//returns the numeric steam id of this player as an unsigned long integer
	public ulong numericSteamID
	{
		get{return playerNumericSteamID;}
	}

	//returns this player's steam name
	public string name
	{
		get{return playerName;}
	}

	//returns this player's id in the current game
	public byte id
	{
		get{return playerID;}
	}

	//returns whether or not this is the player instance for the local player
	public bool local
	{
		get{return isLocal;}
	}

	//returns whether or not this player instance is a remote player that is currently
	//a client within our game
	public bool client
	{
		get{return isClient;}
	}

	//returns true if a p2p session is current established between the server and this peer
	public bool p2pActive
	{
		get{return p2pSessionActive;}
	}

	//returns whether or not this player has officially joined and been accepted by the peer's game
	public bool joined
	{
		get{return hasJoined;}
	}

	//returns whether or not a remote player has requested permission to begin loading a level
	//this only matters for remote players.
	public bool loadingSession
	{
		get{return isLoadingSession;}
	}

	public bool disconnected
	{
		get{return hasDisconnected;}
	}

	public List<CrewMember> crew
	{
		get{return crewList;}
	}

	public string teamName
	{
		get{return multiplayerTeamName;}
	}

	public Color teamColor
	{
		get{return multiplayerTeamColor;}
	}

	public Texture avatar
	{
		get{return avatarTexture;}
	}

	public bool buildingShip
	{
		get{return (playerState & State.inShipBuildMode) != 0;}
	}

	public ShipData ship
	{
		get
		{
			//if we're running on the client, always send over
			//the most up-to-date version of the player's ship, taken
			//from within the game manager
			if(isLocal && GameManager.instance != null)
			{
				return GameManager.instance.ship.playerShip;
			}
			else
			{
				return playerShip;
			}
		}
	}

	public bool hitRatingBonusFromStartQuestion
	{
		get{return hasChosenHitRatingBonusStartQuestion;}
	}

	public float ping
	{
		get{return previousPing;}
	}

	public float pingTimer
	{
		get
		{
			// This is the time since the oldest ping that still has no reply, or 0 when every ping
			// has been answered. Ping() compares it with PingTimeout to decide on a timeout.
			return firstPingWithoutResponse != null ? (NetTime.localFixedTime - firstPingWithoutResponse.sent) : 0f;
		}
	}

	public float averagePing
	{
		get{return avgPing;}
	}

	public float latency
	{
		get{return avgPing / 2f;}
	}

	public int researchPointsPerCycle
	{
		get{return researchPointGainedThisCycle;}
	}

	public NetPacketBuffer buffer
	{
		get{return packetBuffer;}
	}

	public Formation formation
	{
		get{return playerFormation;}
	}

	public int connectionQuality
	{
		get
		{
			int counter = 0;
			if(avgPing >= 0.5f) ++counter;
			if(avgPing >= 1f) ++counter;
			if(pingTimer >= 1f) ++counter;
			if(pingTimer >= 3f) ++counter;
			if(pingTimer >= 6f) ++counter;

			return counter;
		}
	}

	public float formationTightness
	{
		get{return playerFormationTightness;}
	}

	//**************************************************************************************
	public void ProcessPacketBuffers()
	{
		//pass each packet along to the network peer to handle
		while(packetBuffer.IsDataAvailable())
		{
			// Each packet is destroyed only after the peer has handled it. The handler therefore
			// must not keep the packet past this call.
			NetPacket packet = packetBuffer.ReadPacket();
			NetworkManager.instance.peer.HandleIncomingPacket(this, packet);
			packet.Destroy();
		}

		//process any data that needs to go out
		if(packetBuffer.IsWaitingToSendData())
		{
			packetBuffer.SendOutgoingPackets(this);
		}
	}

	//**************************************************************************************
	//sets the name of the player, and triggers other events if necessary
	public void SetName(string name)
	{
		playerName = name;
	}

	//**************************************************************************************
	//sets the id of this player in the current game
	public void SetID(byte id)
	{
		playerID = id;
	}

	//**************************************************************************************
	// Accepts an open p2p session with this player. This is required prior to sending or
	// receiving UDP packets on most networks
	public void AcceptP2PSession()
	{
		SteamNetworking.AcceptP2PSessionWithUser(playerSteamID);
		p2pSessionActive = true;
	}

	//**************************************************************************************
	// Close a p2p session with this player. Once sessions are accepted on either end of a UDP
	// connection, they remain open. This function can be used to close the session when it is
	// no longer needed. Steamworks will automatically close sessions connected to players when
	// appropriate though, such as when a DisconnectPeer() call is made.
	public void CloseP2PSession()
	{
		if(p2pSessionActive == false) return;

		SteamNetworking.CloseP2PSessionWithUser(playerSteamID);
		p2pSessionActive = false;
	}

	//**************************************************************************************
	// Sends a p2p packet to this player. The function will prepare 'size' bytes starting at
	// 'data' for transmission unreliably over a p2p session. Packets should generally not
	// exceed 1200 bytes. The 'channel' allows you to attach a channel to the packet so you
	// can use different channels for different types of packets
	public bool SendP2PData(byte[] data, uint size, int channel, bool forceReliable = false, bool isResend = false, bool isAckOrRequest = false)
	{
		// The session is marked active on every send, even when the player never accepted it.
		// CloseP2PSession depends on this flag to close the session at all.
		p2pSessionActive = true;
		if(!SteamNetworking.SendP2PPacket(playerSteamID, data, size, forceReliable ? EP2PSend.k_EP2PSendReliable : EP2PSend.k_EP2PSendUnreliableNoDelay, channel))
		{
			Debug.Log("[NETWORK ERROR] Unable to send " + size + " bytes of data to player " + playerName + " on channel " + channel);
			return false;
		}
		// Only channel 1 is counted as reliable in the stats. This counts even when forceReliable
		// picked the Steam reliable send mode on another channel.
		NetworkManager.instance.peer.stats.Send(size, channel == 1, isResend, isAckOrRequest);
		return true;
	}

	//**************************************************************************************
	//send a complete data copy that we need to guarantee arrives fully to the client
	//we use our own reliable protocol on top of the regular UDP steamworks packets for
	//these bundles. 
	public bool SendReliableData(byte[] data, uint size)
	{
		packetBuffer.SendData(data, size);
		return true;
	}

	//**************************************************************************************
	//receive a complete reliable data bundle that our peer guarantees is a complete and legitimate,
	//uncorrupted copy of what they originally sent us.  we've reassembled these packets and done error
	//checking already at this point, so the client doesn't have to worry about that.
	public bool ReceiveReliableData(byte[] data, uint size)
	{
		packetBuffer.ReceiveData(this, data, size);
		return true;
	}

	//**************************************************************************************
	public void SetJoined(bool joined)
	{
		hasJoined = joined;
		// Clearing the timer here makes HasTimedOut true whenever the clock is above 0. Callers
		// are expected to check HasTimedOut only for players that have not yet joined.
		joinTimeoutTimer = 0f;
	}
	//**************************************************************************************
	public void SetLoadingSession(bool loading)
	{
		isLoadingSession = loading;
	}
	//**************************************************************************************
	public void SetDisconnected(bool disconnected)
	{
		hasDisconnected = disconnected;
	}
	//**************************************************************************************
	public bool HasTimedOut()
	{
		return NetTime.localFixedTime > joinTimeoutTimer;
	}

	//**************************************************************************************
	public bool Ping()
	{
		//pinging is skipped while a level is loading, for players that haven't joined,
		//or that are still loading into the game or meta game
		if(LoadingScreenHandler.instance.LevelLoadInProgress || !hasJoined || isLoadingSession || 
			(InitGame.instance == null && !HasReachedState(State.loadedMetaGame)) ||
			(InitGame.instance != null && !InitGame.instance.gameReady))
		{
			// The unanswered marker is dropped while pinging is paused, so time spent loading
			// never counts toward the timeout or the connection quality.
			firstPingWithoutResponse = null;
			return true;
		}

		float t = NetTime.localFixedTime;

		//time to update our ping?
		if(t >= nextPing)
		{
			// The post-increment wraps from 255 to 0. The slot it lands on is overwritten, which
			// drops the oldest request once 256 have been sent.
			byte index = pingIndex++;
			pingRequests[index] = new PingRequest(index, t);
			nextPing = t + PingInterval;

			// Only the earliest outstanding request is tracked. Later unanswered pings leave this
			// marker alone.
			if(firstPingWithoutResponse == null) firstPingWithoutResponse = pingRequests[index];

			if(NetworkManager.instance.isHost)
			{
				HostSend.Core.Ping(this, index);
			}
			else
			{
				ClientSend.Core.Ping(index);
			}
		}

		//inform peer whether or not they've timed out
		return pingTimer <= PingTimeout;
	}

	//**************************************************************************************
	public void HandlePingResponse(byte ping)
	{
		// The reply carries the ring slot it was sent with. A stale reply, one from before the
		// slot was overwritten, is matched to the newer request and gives a wrong round-trip time.
		PingRequest req = pingRequests[ping];
		if(req != null)
		{
			req.received = NetTime.localFixedTime;
			previousPing = req.received - req.sent;

			//update our average ping
			float sum = 0f;
			int counter = 0;
			byte index = ping;
			// The byte index counts down and wraps. A reply to slot 3 averages slots 3, 2, 1, 0,
			// 255 … 250, skipping empty slots and unanswered ones (ping 0).
			for(int i = 0; i < AveragePingBuffer; ++i, --index)
			{
				PingRequest r = pingRequests[index];
				if(r == null || r.ping == 0f) continue;
				sum += r.ping;
				++counter;
			}
			avgPing = counter != 0 ? (sum / counter) : 0f;

			//piggyback on ping requests to determine packet loss
			//we don't need a faster interval than the ping interval
			if(firstPingWithoutResponse != null && firstPingWithoutResponse.sent <= req.sent)
			{
				firstPingWithoutResponse = null;
			}

			//have we found a ping request that has not received a response?
			if(firstPingWithoutResponse == null)
			{
				float latest = req.sent;

				//find earliest ping without response
				index = ping = (byte)(ping + 1);
				for(int i = 0; i < PingBuffer; ++i)
				{
					PingRequest r = pingRequests[index];
					if(r == null || r.sent < latest) break;

					latest = r.sent;
					if(r.received == 0f)
					{
						firstPingWithoutResponse = r;
						break;
					}

					++index;
				}
			}
		}
	}

	//**************************************************************************************
	public void DumpPings()
	{
		StringBuilder sb = new StringBuilder("Pings (" + pingIndex + "): " + NetTime.localFixedTime);
		for(int i = 0; i < (byte.MaxValue + 1); ++i)
		{
			if(pingRequests[i] != null)
			{
				sb.Append(i + " (" + pingRequests[i].sent + ", " + pingRequests[i].ping + ") - ");
			}
			else
			{
				sb.Append(i + " null - ");
			}
		}
		Debug.Log(sb.ToString());
		Debug.Log("First without response: " + (firstPingWithoutResponse != null ? firstPingWithoutResponse.index + " " + firstPingWithoutResponse.sent : "null"));
	}

	//**************************************************************************************
	public bool HasReachedState(State state)
	{
		return (playerState & state) != 0;
	}

	//**************************************************************************************
	public void SetState(State state, bool enabled)
	{
		if(enabled)
		{
			playerState |= state;
		}
		else
		{
			playerState &= ~state;
		}
	}

	//**************************************************************************************
	public void SetTeamName(string name)
	{
		multiplayerTeamName = name;
	}

	//**************************************************************************************
	public void SetTeamColor(Color color)
	{
		multiplayerTeamColor = color;
	}

	//**************************************************************************************
	//initialize a texture to display this player's steam avatar
	private void LoadAvatar()
	{
		int avi = SteamFriends.GetMediumFriendAvatar(playerSteamID);
		uint width, height;
		SteamUtils.GetImageSize(avi, out width, out height);
		uint numPixels = width * height;
		byte[] rgba = new byte[numPixels * 4];
		Color32[] pixels = new Color32[numPixels];
		// If reading the image fails, the pixels stay at all zero. A texture of the reported size
		// is still created.
		if(SteamUtils.GetImageRGBA(avi, rgba, rgba.Length))
		{
			for(int y = 0; y < height; ++y)
			{
				for(int x = 0; x < width; ++x)
				{
					// Steam rows are stored top-first, while Unity textures are bottom-first, so
					// the rows are flipped. Example: with height 64, source row 0 goes to
					// destination row 63.
					int dest = (int)(width * (height - y - 1) + x);
					int src = (int)(width * y + x) * 4;
					pixels[dest].r = rgba[src];
					pixels[dest].g = rgba[src+1];
					pixels[dest].b = rgba[src+2];
					pixels[dest].a = rgba[src+3];
				}
			}
		}

		avatarTexture = new Texture2D((int)width, (int)height, TextureFormat.ARGB32, false);
		avatarTexture.SetPixels32(pixels);
		avatarTexture.Apply();
	}

	//**************************************************************************************
	//call this function to clean up data related to this player instance that is stored in memory
	public void Destroy()
	{
		if(avatarTexture != null)
		{
			Object.Destroy(avatarTexture);
			avatarTexture = null;
		}
	}

	public void SetShip(ShipData ship)
	{
		playerShip = ship;
	}

	//this happens when the player chooses the correct answer to the
	//"this battle is easy" start game quesiton
	public void ActivateHitRatingBonus()
	{
		hasChosenHitRatingBonusStartQuestion = true;
	}

	public void SetResearchPointsPerCycle(int rp)
	{
		researchPointGainedThisCycle = rp;
	}

	public void SetInitialFormation(Formation formation, float tightness)
	{
		playerFormation = formation;
		playerFormationTightness = tightness;
	}
	
	class PingRequest
	{
		public float sent;
		public float received;
		public byte index;
		
		public PingRequest(byte i, float t)
		{
			index = i;
			sent = t;
		}

		public float ping
		{
			// A received time of 0 means no reply has come yet, so ping reads as 0 and the
			// averaging skips it.
			get{return received == 0f ? 0f : received - sent;}
		}
	}

	/// <summary>
	/// These are bit flags, so a player can hold several states at once. New values must each use
	/// their own unused bit.
	/// </summary>
	public enum State
	{
		none = 0,
		sentTeamList = (1 << 0),
		readyForCombat = (1 << 1),
		loadedMetaGame = (1 << 2),
		readyForTeleport = (1 << 3),
		loadedMap = (1 << 4),
		inShipBuildMode = (1 << 5),
		choosingReward = (1 << 6)
	}
}
