/*
 * Holds one Steam matchmaking lobby as the game sees it: player counts, the host's crew details,
 * password state and the names of friends inside. The fields keep their defaults until SetData
 * fills them. Only a lobby built with local set to true writes its changes back to Steam as lobby
 * metadata, through SetData and SetPassword. SetVisibility, SendRawMessage and Ping act on the
 * Steam lobby whatever that flag is. Two Lobby instances are == when their Steam IDs match.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Steamworks;

public class Lobby
{
	// Commands
	public enum Command
	{
		disconnect,
		kick,
		ping
	}

	// Variables
	private CSteamID lobbySteamID;
	private string lobbyHostName;
	private string lobbyCrewName;
	private int lobbyCrewLevel;
	private int lobbyScienceLevel;
	/// <summary>
	/// Starts at 1, so a lobby whose data was never set still reports the first playthrough.
	/// </summary>
	private int lobbyPlaythrough = 1;
	private int lobbyPlayerCount;
	private int lobbyMaxPlayerCount;
	private Difficulty lobbyDifficulty;
	private bool isLocal;
	private int lobbyNetVersion;
	private uint lobbyTimestamp;
	private bool lobbyHasPassword;
	private string lobbyPassword;
	private bool isFriendLobby;
	private List<string> friendsInLobby;

	// Structs
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct CommandData
	{
		public int header;
		public int command;
		public ulong targetID;
		public int data;
	}

	// Constructor
	public Lobby(CSteamID steamID, int players, int maxPlayers, bool local = false)
	{
		lobbySteamID = steamID;
		lobbyPlayerCount = players;
		lobbyMaxPlayerCount = maxPlayers;

		isLocal = local;

		friendsInLobby = new List<string>();
	}

	// Properties
	public CSteamID steamID { get { return lobbySteamID; } }
	public string hostName { get { return lobbyHostName; } }
	public string crewName { get { return lobbyCrewName; } }
	public int crewLevel { get { return lobbyCrewLevel; } }
	public int scienceLevel { get { return lobbyScienceLevel; } }
	public int playthrough { get { return lobbyPlaythrough; } }
	public int players { get { return lobbyPlayerCount; } }
	public int maxPlayers { get { return lobbyMaxPlayerCount; } }
	public Difficulty difficulty { get { return lobbyDifficulty; } }
	public bool local { get { return isLocal; } }
	public int netVersion { get { return lobbyNetVersion; } }
	public uint timestamp { get { return lobbyTimestamp; } }
	/// <summary>
	/// Only a lobby whose stored net version equals the same constant that a local lobby publishes
	/// as "netversion" can be joined, so the default of 0 makes an unfilled lobby unjoinable.
	/// </summary>
	public bool joinable { get { return lobbyNetVersion == 90; } }
	public bool hasPassword { get { return lobbyHasPassword; } }
	public string password { get { return lobbyPassword; } }
	public bool friendLobby { get { return isFriendLobby; } }

	/// <summary>
	/// AsReadOnly wraps the live list, so later AddFriend or ClearFriends calls show through a
	/// wrapper fetched earlier.
	/// </summary>
	public ReadOnlyCollection<string> friends { get { return friendsInLobby.AsReadOnly(); } }

	/// <summary>
	/// Equals uses reference identity, while == compares Steam IDs, so two instances for the same
	/// lobby are == but not Equals.
	/// </summary>
	public override bool Equals(object obj)
	{
		return (object)this == obj;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	// Methods
	public void SetData(string hostName, string crewName, int level, int scienceLevel, Difficulty difficulty,
		int playthrough, int netVersion = 0, bool password = false, uint timestamp = 0)
	{
		lobbyHostName = hostName;
		lobbyCrewName = crewName;
		lobbyCrewLevel = level;
		lobbyScienceLevel = scienceLevel;
		lobbyDifficulty = difficulty;
		lobbyPlaythrough = playthrough;
		lobbyNetVersion = netVersion;
		lobbyTimestamp = timestamp;
		lobbyHasPassword = password;

		// The "time" key gets Steam's server time rather than the timestamp argument, and
		// "netversion" gets the constant rather than the netVersion argument.
		if (isLocal)
		{
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "name", hostName);
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "crew", crewName);
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "level", level.ToString());
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "science", scienceLevel.ToString());
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "difficulty", ((int)difficulty).ToString());
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "playthrough", playthrough.ToString());
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "time", ((int)SteamUtils.GetServerRealTime()).ToString());
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "netversion", 90.ToString());
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "password", (password ? 1 : 0).ToString());
		}
	}

	public void SetPassword(string password)
	{
		// Empty or null password means no password
		if (!string.IsNullOrEmpty(password))
		{
			lobbyPassword = password;
			lobbyHasPassword = true;
		}
		else
		{
			lobbyPassword = null;
			lobbyHasPassword = false;
		}

		// Broadcast to remote lobby
		if (isLocal)
		{
			// The password text itself stays in this object; only a 1 or 0 flag goes to the lobby
			// metadata.
			SteamMatchmaking.SetLobbyData(this.lobbySteamID, "password", (lobbyHasPassword ? 1 : 0).ToString());
		}
	}

	public void SendRawMessage(byte[] data)
	{
		// Send to lobby members
		SteamMatchmaking.SendLobbyChatMsg(lobbySteamID, data, data.Length);
	}

	public bool Ping()
	{
		var command = new CommandData();
		// The fixed header value and the ping command go out as the packed bytes of CommandData;
		// the result is whatever SendLobbyChatMsg returns.
		command.header = 4919;
		command.command = (int)Command.ping;
		command.targetID = 0;
		command.data = 0;

		var rawData = Utils.StructureToByteArray(command);

		// Send command to the steam lobby, shouldn't send to anyone in lobby since command.targetID is 0
		return SteamMatchmaking.SendLobbyChatMsg(steamID, rawData, rawData.Length);
	}

	public void SetVisibility(NetworkVisibility visibility)
	{
		// Starts as private, so a visibility value matching no case leaves the lobby invite-only.
		var lobbyType = ELobbyType.k_ELobbyTypePrivate;
		switch (visibility)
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

		SteamMatchmaking.SetLobbyType(steamID, lobbyType);
	}

	public void SetAsFriendsOnly()
	{
		isFriendLobby = true;
	}

	public void AddFriend(string friendName)
	{
		// Skipping names already present keeps each friend listed once when the same name is
		// reported again.
		if (!friendsInLobby.Contains(friendName))
			friendsInLobby.Add(friendName);
	}

	public void ClearFriends()
	{
		friendsInLobby.Clear();
	}

	// Operators
	public static bool operator ==(Lobby a, Lobby b)
	{
		if (object.ReferenceEquals(a, b))
			return true;

		// The casts to object keep these null checks from calling this operator again and
		// recursing.
		if ((object)a == null || (object)b == null)
			return false;

		return a.lobbySteamID.CompareTo(b.lobbySteamID) == 0;
	}

	public static bool operator !=(Lobby a, Lobby b)
	{
		return !(a == b);
	}
}
