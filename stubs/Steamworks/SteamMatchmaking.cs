// Stand-in for Steam (the Steamworks API): lobbies and P2P packets between the game processes on
// this machine, through the lobby host (LobbyRelay) on 127.0.0.1:SteamStandIn.LobbyPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks {
	/// <summary>This process's connection to the lobby host, and what it saw of the lobbies.</summary>
	internal static class SteamLink {
		static TcpClient tcp;
		static Stream stream;
		static LobbyRelay relay;
		// The user of the process that runs the lobby host.
		static ulong relayUser;
		static ulong lastCall;
		// Read and changed on the game's thread only (in RunCallbacks and the API calls).
		internal static readonly Dictionary<ulong, LobbyInfo> known = new Dictionary<ulong, LobbyInfo>();
		internal static readonly List<ulong> joined = new List<ulong>();
		internal static List<ulong> listed = new List<ulong>();
		internal static readonly Dictionary<int, Msg> chat = new Dictionary<int, Msg>();
		static readonly Queue<int> chatOrder = new Queue<int>();
		// P2P: under gate, also filled by the reading thread.
		internal static readonly object gate = new object();
		internal static readonly HashSet<ulong> sessions = new HashSet<ulong>();
		// Users with a P2PSessionRequest_t posted and not yet run.
		static readonly HashSet<ulong> asked = new HashSet<ulong>();
		internal static readonly List<Msg> inbox = new List<Msg>();
		internal static readonly List<Msg> held = new List<Msg>();

		/// <summary>Connects once the owner signed in; to create a lobby, it listens itself when no lobby host does.</summary>
		static bool Open(bool host) {
			if (stream != null) return true;
			if (!SteamStandIn.owner) return false;
			tcp = Connect();
			if (tcp == null && host) {
				relay = LobbyRelay.Start(SteamStandIn.LobbyPort);
				tcp = Connect();
			}
			if (tcp == null) return false;
			Stream s = stream = tcp.GetStream();
			new Msg { op = Msg.Hello, a = SteamStandIn.user, s = SteamStandIn.name }.Send(s);
			new Thread(() => Receive(s)) { IsBackground = true }.Start();
			return true;
		}

		static TcpClient Connect() {
			TcpClient client = new TcpClient { NoDelay = true };
			try {
				client.Connect(IPAddress.Loopback, SteamStandIn.LobbyPort);
				return client;
			} catch (SocketException) {
				client.Close();
				return null;
			}
		}

		internal static void Close() {
			if (tcp != null) tcp.Close();
			if (relay != null) relay.Stop();
			tcp = null;
			stream = null;
			relay = null;
			joined.Clear();
			lock (gate) {
				sessions.Clear();
				asked.Clear();
				inbox.Clear();
				held.Clear();
			}
		}

		internal static bool Send(Msg msg, bool host = false) {
			return Open(host) && msg.Send(stream);
		}

		/// <summary>Sends a request whose answer comes to a CallResult; without a lobby host it fails at the next RunCallbacks.</summary>
		internal static SteamAPICall_t Call<T>(Msg msg, bool host = false) {
			ulong call = msg.a = ++lastCall;
			if (!Send(msg, host)) SteamAPI.queue.Enqueue(() => CallResult<T>.Run(call, default(T), true));
			return new SteamAPICall_t { handle = call };
		}

		static void Receive(Stream s) {
			Msg msg;
			while ((msg = Msg.Read(s)) != null) {
				if (msg.op == Msg.P2P) Arrived(msg);
				else {
					Msg m = msg;
					SteamAPI.queue.Enqueue(() => Handle(m));
				}
			}
			SteamAPI.queue.Enqueue(() => Lost(s));
		}

		/// <summary>
		/// A packet from a user with no open session waits for AcceptP2PSessionWithUser; while the user
		/// goes on sending, a request is posted again once the last one was ignored.
		/// </summary>
		static void Arrived(Msg packet) {
			lock (gate) {
				if (sessions.Contains(packet.a)) {
					inbox.Add(packet);
					return;
				}
				if (asked.Add(packet.a)) {
					CSteamID from = new CSteamID(packet.a);
					SteamAPI.queue.Enqueue(() => {
						lock (gate) asked.Remove(from.m_SteamID);
						Callback<P2PSessionRequest_t>.Run(new P2PSessionRequest_t { m_steamIDRemote = from });
					});
				}
				held.Add(packet);
			}
		}

		internal static void OpenSession(ulong user) {
			lock (gate) {
				sessions.Add(user);
				inbox.AddRange(held.FindAll(p => p.a == user));
				held.RemoveAll(p => p.a == user);
			}
		}

		static void Handle(Msg msg) {
			LobbyInfo l = msg.lobby;
			// A lobby this process is not in does not list its user, also where the lobby host's
			// answer was taken before it heard of the leave (a list asked for before LeaveLobby).
			if (l != null && msg.op != Msg.Created && msg.op != Msg.Entered && !joined.Contains(l.id)) l.members.RemoveAll(x => x.id == SteamStandIn.user);
			if (l != null) known[l.id] = l;
			switch (msg.op) {
				case Msg.Hello:
					relayUser = msg.a;
					break;
				case Msg.Listed:
					listed = new List<ulong>();
					for (int i = 0; i < msg.bytes.Length; i += 8) listed.Add(BitConverter.ToUInt64(msg.bytes, i));
					CallResult<LobbyMatchList_t>.Run(msg.a, new LobbyMatchList_t { m_nLobbiesMatching = (uint)listed.Count }, false);
					break;
				case Msg.DataUpdate:
					Callback<LobbyDataUpdate_t>.Run(new LobbyDataUpdate_t { m_ulSteamIDLobby = msg.b, m_bSuccess = (byte)msg.c });
					break;
				case Msg.Created:
					joined.Add(l.id);
					CallResult<LobbyCreated_t>.Run(msg.a, new LobbyCreated_t { m_eResult = (EResult)msg.c, m_ulSteamIDLobby = l.id }, false);
					Callback<LobbyEnter_t>.Run(new LobbyEnter_t { m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
					break;
				case Msg.Entered:
					LobbyEnter_t enter = new LobbyEnter_t { m_EChatRoomEnterResponse = (uint)msg.c };
					if (msg.c == (int)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess && !joined.Contains(l.id)) joined.Add(l.id);
					CallResult<LobbyEnter_t>.Run(msg.a, enter, false);
					Callback<LobbyEnter_t>.Run(enter);
					break;
				case Msg.MemberChange:
					Callback<LobbyChatUpdate_t>.Run(new LobbyChatUpdate_t { m_ulSteamIDUserChanged = msg.a, m_rgfChatMemberStateChange = (uint)msg.c });
					break;
				case Msg.Chat:
					chat[msg.c] = msg;
					chatOrder.Enqueue(msg.c);
					if (chatOrder.Count > 256) chat.Remove(chatOrder.Dequeue());
					Callback<LobbyChatMsg_t>.Run(new LobbyChatMsg_t { m_ulSteamIDUser = msg.a, m_iChatID = (uint)msg.c });
					break;
			}
		}

		/// <summary>
		/// The lobby host is gone with its process: as Steam tells the members that stay, its user
		/// left each lobby it was in; any other lobby this process was in is lost.
		/// </summary>
		static void Lost(Stream s) {
			if (s != stream) return;
			tcp.Close();
			tcp = null;
			stream = null;
			foreach (ulong lobby in joined.ToArray()) {
				LobbyInfo l;
				known.TryGetValue(lobby, out l);
				if (l != null && relayUser != SteamStandIn.user && l.Has(relayUser)) {
					l.members.RemoveAll(x => x.id == relayUser);
					if (l.owner == relayUser && l.members.Count > 0) l.owner = l.members[0].id;
					Callback<LobbyChatUpdate_t>.Run(new LobbyChatUpdate_t { m_ulSteamIDUserChanged = relayUser, m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeDisconnected });
				} else {
					Callback<LobbyKicked_t>.Run(new LobbyKicked_t { m_bKickedDueToDisconnect = 1 });
				}
			}
			joined.Clear();
		}

		internal static LobbyInfo Lobby(CSteamID id) {
			LobbyInfo l;
			known.TryGetValue(id.m_SteamID, out l);
			return l;
		}

		/// <summary>The lobby, when this process is in it and owns it.</summary>
		internal static LobbyInfo Owned(CSteamID id) {
			LobbyInfo l = Lobby(id);
			return l != null && joined.Contains(l.id) && l.owner == SteamStandIn.user ? l : null;
		}

		internal static string NameOf(ulong user) {
			if (SteamStandIn.owner && user == SteamStandIn.user) return SteamStandIn.name;
			foreach (LobbyInfo l in known.Values) {
				foreach (var m in l.members) if (m.id == user) return m.name;
			}
			return "";
		}
	}

	public static class SteamMatchmaking {
		/// <summary>The lobby is made on the lobby host; this process becomes it when there is none.</summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) {
			return SteamLink.Call<LobbyCreated_t>(new Msg { op = Msg.Create, b = (ulong)cMaxMembers, c = (int)eLobbyType }, true);
		}

		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) {
			return SteamLink.Call<LobbyEnter_t>(new Msg { op = Msg.Join, b = steamIDLobby.m_SteamID });
		}

		public static void LeaveLobby(CSteamID steamIDLobby) {
			if (SteamLink.joined.Remove(steamIDLobby.m_SteamID)) SteamLink.Send(new Msg { op = Msg.Leave, b = steamIDLobby.m_SteamID });
		}

		/// <summary>Public joinable lobbies, answered with LobbyMatchList_t.</summary>
		public static SteamAPICall_t RequestLobbyList() {
			return SteamLink.Call<LobbyMatchList_t>(new Msg { op = Msg.List });
		}

		public static CSteamID GetLobbyByIndex(int iLobby) {
			return iLobby >= 0 && iLobby < SteamLink.listed.Count ? new CSteamID(SteamLink.listed[iLobby]) : CSteamID.Nil;
		}

		/// <summary>Answered with LobbyDataUpdate_t.</summary>
		public static bool RequestLobbyData(CSteamID steamIDLobby) {
			return SteamLink.Send(new Msg { op = Msg.Data, b = steamIDLobby.m_SteamID });
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) {
			LobbyInfo l = SteamLink.Lobby(steamIDLobby);
			string value;
			return l != null && l.data.TryGetValue(pchKey, out value) ? value : "";
		}

		/// <summary>Only the owner sets lobby data.</summary>
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) {
			LobbyInfo l = SteamLink.Owned(steamIDLobby);
			if (l == null) return false;
			l.data[pchKey] = pchValue;
			return SteamLink.Send(new Msg { op = Msg.SetData, b = l.id, s = pchKey, t = pchValue });
		}

		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType) {
			LobbyInfo l = SteamLink.Owned(steamIDLobby);
			if (l == null) return false;
			l.type = (int)eLobbyType;
			return SteamLink.Send(new Msg { op = Msg.SetType, b = l.id, c = l.type });
		}

		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable) {
			LobbyInfo l = SteamLink.Owned(steamIDLobby);
			if (l == null) return false;
			l.joinable = bLobbyJoinable;
			return SteamLink.Send(new Msg { op = Msg.SetJoinable, b = l.id, c = bLobbyJoinable ? 1 : 0 });
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby) {
			LobbyInfo l = SteamLink.Lobby(steamIDLobby);
			return l != null ? l.members.Count : 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) {
			LobbyInfo l = SteamLink.Lobby(steamIDLobby);
			return l != null && iMember >= 0 && iMember < l.members.Count ? new CSteamID(l.members[iMember].id) : CSteamID.Nil;
		}

		public static int GetLobbyMemberLimit(CSteamID steamIDLobby) {
			LobbyInfo l = SteamLink.Lobby(steamIDLobby);
			return l != null ? l.limit : 0;
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) {
			LobbyInfo l = SteamLink.Lobby(steamIDLobby);
			return l != null ? new CSteamID(l.owner) : CSteamID.Nil;
		}

		/// <summary>Every member, the sender too, gets LobbyChatMsg_t. At most cubMsgBody bytes of the body are sent.</summary>
		public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody) {
			if (!SteamLink.joined.Contains(steamIDLobby.m_SteamID) || cubMsgBody < 0) return false;
			byte[] body = new byte[Math.Min(cubMsgBody, pvMsgBody.Length)];
			Array.Copy(pvMsgBody, body, body.Length);
			return SteamLink.Send(new Msg { op = Msg.Chat, b = steamIDLobby.m_SteamID, bytes = body });
		}

		/// <summary>One of the last 256 chat lines received; returns its length, 0 for none.</summary>
		public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType) {
			Msg line;
			if (!SteamLink.chat.TryGetValue(iChatID, out line) || line.b != steamIDLobby.m_SteamID) {
				pSteamIDUser = CSteamID.Nil;
				peChatEntryType = 0;
				return 0;
			}
			pSteamIDUser = new CSteamID(line.a);
			peChatEntryType = EChatEntryType.k_EChatEntryTypeChatMsg;
			int count = Math.Min(line.bytes.Length, Math.Min(cubData, pvData.Length));
			Array.Copy(line.bytes, pvData, count);
			return count;
		}
	}

	/// <summary>Packets go whole and in order over the lobby host's TCP connection, whatever the send type.</summary>
	public static class SteamNetworking {
		/// <summary>Sending to a user opens the session with them.</summary>
		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0) {
			if (cubData > pubData.Length) return false;
			SteamLink.OpenSession(steamIDRemote.m_SteamID);
			byte[] data = new byte[cubData];
			Array.Copy(pubData, data, cubData);
			return SteamLink.Send(new Msg { op = Msg.P2P, b = steamIDRemote.m_SteamID, c = nChannel, bytes = data });
		}

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0) {
			lock (SteamLink.gate) {
				Msg packet = SteamLink.inbox.Find(p => p.c == nChannel);
				pcubMsgSize = packet != null ? (uint)packet.bytes.Length : 0;
				return packet != null;
			}
		}

		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0) {
			lock (SteamLink.gate) {
				Msg packet = SteamLink.inbox.Find(p => p.c == nChannel);
				pcubMsgSize = 0;
				psteamIDRemote = CSteamID.Nil;
				if (packet == null) return false;
				SteamLink.inbox.Remove(packet);
				pcubMsgSize = (uint)Math.Min(packet.bytes.Length, Math.Min(cubDest, pubDest.Length));
				psteamIDRemote = new CSteamID(packet.a);
				Array.Copy(packet.bytes, pubDest, pcubMsgSize);
				return true;
			}
		}

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) {
			SteamLink.OpenSession(steamIDRemote.m_SteamID);
			return true;
		}

		/// <summary>Packets from the user wait again for an accept; those still held are dropped.</summary>
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote) {
			lock (SteamLink.gate) {
				SteamLink.held.RemoveAll(p => p.a == steamIDRemote.m_SteamID);
				return SteamLink.sessions.Remove(steamIDRemote.m_SteamID);
			}
		}
	}
}
