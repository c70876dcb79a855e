// Stand-in for Steam (the Steamworks API): the lobby host. The first process that creates a lobby
// listens on 127.0.0.1:SteamStandIn.LobbyPort and relays lobbies, chat and P2P packets for the
// game processes on this machine, over TCP with length-prefixed frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks {
	/// <summary>One frame. b is the lobby or the user a request is about, a a call handle or a sender.</summary>
	internal sealed class Msg {
		public const byte Hello = 1, List = 2, Data = 3, Create = 4, Join = 5, Leave = 6, SetData = 7, SetType = 8,
			SetJoinable = 9, Chat = 10, P2P = 11, Known = 12, Listed = 13, DataUpdate = 14, Created = 15, Entered = 16,
			MemberChange = 17;
		public byte op;
		public ulong a, b;
		public int c;
		public string s = "", t = "";
		public byte[] bytes = new byte[0];
		public LobbyInfo lobby;

		public bool Send(Stream stream) {
			MemoryStream frame = new MemoryStream();
			BinaryWriter w = new BinaryWriter(frame);
			w.Write(0);
			w.Write(op); w.Write(a); w.Write(b); w.Write(c); w.Write(s); w.Write(t);
			w.Write(bytes.Length); w.Write(bytes);
			w.Write(lobby != null);
			if (lobby != null) lobby.Write(w);
			w.Seek(0, SeekOrigin.Begin);
			w.Write((int)frame.Length - 4);
			try {
				lock (stream) stream.Write(frame.ToArray());
				return true;
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
				return false;
			}
		}

		/// <summary>The next frame, or null once the connection is closed.</summary>
		public static Msg Read(Stream stream) {
			try {
				byte[] head = new byte[4];
				stream.ReadExactly(head);
				byte[] body = new byte[BitConverter.ToInt32(head)];
				stream.ReadExactly(body);
				BinaryReader r = new BinaryReader(new MemoryStream(body));
				Msg m = new Msg { op = r.ReadByte(), a = r.ReadUInt64(), b = r.ReadUInt64(), c = r.ReadInt32(), s = r.ReadString(), t = r.ReadString() };
				m.bytes = r.ReadBytes(r.ReadInt32());
				if (r.ReadBoolean()) m.lobby = LobbyInfo.Read(r);
				return m;
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
				return null;
			}
		}
	}

	internal sealed class LobbyInfo {
		public ulong id, owner;
		public int type, limit;
		public bool joinable = true;
		public List<(ulong id, string name)> members = new List<(ulong id, string name)>();
		public Dictionary<string, string> data = new Dictionary<string, string>();

		public bool Has(ulong user) { return members.Exists(m => m.id == user); }

		public void Write(BinaryWriter w) {
			w.Write(id); w.Write(owner); w.Write(type); w.Write(limit); w.Write(joinable);
			w.Write(members.Count);
			foreach (var m in members) { w.Write(m.id); w.Write(m.name); }
			w.Write(data.Count);
			foreach (var d in data) { w.Write(d.Key); w.Write(d.Value); }
		}

		public static LobbyInfo Read(BinaryReader r) {
			LobbyInfo l = new LobbyInfo { id = r.ReadUInt64(), owner = r.ReadUInt64(), type = r.ReadInt32(), limit = r.ReadInt32(), joinable = r.ReadBoolean() };
			for (int n = r.ReadInt32(); n > 0; n--) l.members.Add((r.ReadUInt64(), r.ReadString()));
			for (int n = r.ReadInt32(); n > 0; n--) l.data[r.ReadString()] = r.ReadString();
			return l;
		}
	}

	internal sealed class LobbyRelay {
		sealed class Member { public TcpClient tcp; public Stream stream; public ulong user; public string name = ""; }

		readonly TcpListener listener;
		readonly List<Member> members = new List<Member>();
		readonly Dictionary<ulong, LobbyInfo> lobbies = new Dictionary<ulong, LobbyInfo>();
		ulong lastLobby = (1UL << 62) + (ulong)DateTime.UtcNow.Ticks;
		int lastChat;

		LobbyRelay(TcpListener listener) { this.listener = listener; }

		/// <summary>Listens on 127.0.0.1:port, or returns null where another process already does.</summary>
		internal static LobbyRelay Start(int port) {
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			try {
				listener.Start();
			} catch (SocketException) {
				return null;
			}
			LobbyRelay relay = new LobbyRelay(listener);
			new Thread(relay.Accept) { IsBackground = true }.Start();
			return relay;
		}

		internal void Stop() {
			listener.Stop();
			lock (this) members.ForEach(m => m.tcp.Close());
		}

		void Accept() {
			try {
				while (true) {
					Member m = new Member { tcp = listener.AcceptTcpClient() };
					m.tcp.NoDelay = true;
					m.stream = m.tcp.GetStream();
					lock (this) members.Add(m);
					new Thread(() => Serve(m)) { IsBackground = true }.Start();
				}
			} catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
			}
		}

		void Serve(Member m) {
			Msg msg;
			while ((msg = Msg.Read(m.stream)) != null) {
				lock (this) Handle(m, msg);
			}
			lock (this) {
				members.Remove(m);
				foreach (LobbyInfo l in new List<LobbyInfo>(lobbies.Values)) Leave(l, m.user, EChatMemberStateChange.k_EChatMemberStateChangeDisconnected);
			}
			m.tcp.Close();
		}

		void Handle(Member m, Msg msg) {
			LobbyInfo l;
			lobbies.TryGetValue(msg.b, out l);
			bool owned = l != null && l.owner == m.user;
			switch (msg.op) {
				case Msg.Hello:
					m.user = msg.a;
					m.name = msg.s;
					// Answered with the user of this process, whose lobbies go with it.
					new Msg { op = Msg.Hello, a = SteamStandIn.user }.Send(m.stream);
					break;
				case Msg.List:
					// Public joinable lobbies only; each is sent before the list of their ids.
					MemoryStream ids = new MemoryStream();
					foreach (LobbyInfo x in lobbies.Values) {
						if (x.type != (int)ELobbyType.k_ELobbyTypePublic || !x.joinable) continue;
						new Msg { op = Msg.Known, lobby = x }.Send(m.stream);
						ids.Write(BitConverter.GetBytes(x.id));
					}
					new Msg { op = Msg.Listed, a = msg.a, bytes = ids.ToArray() }.Send(m.stream);
					break;
				case Msg.Data:
					new Msg { op = Msg.DataUpdate, b = msg.b, c = l != null ? 1 : 0, lobby = l }.Send(m.stream);
					break;
				case Msg.Create:
					l = new LobbyInfo { id = ++lastLobby, owner = m.user, type = msg.c, limit = (int)msg.b };
					l.members.Add((m.user, m.name));
					lobbies[l.id] = l;
					new Msg { op = Msg.Created, a = msg.a, c = (int)EResult.k_EResultOK, lobby = l }.Send(m.stream);
					break;
				case Msg.Join:
					EChatRoomEnterResponse answer = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
					if (l == null) answer = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
					else if (!l.Has(m.user) && !l.joinable) answer = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
					else if (!l.Has(m.user) && l.members.Count >= l.limit) answer = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
					else if (!l.Has(m.user)) {
						l.members.Add((m.user, m.name));
						Tell(l, m.user, new Msg { op = Msg.MemberChange, a = m.user, c = (int)EChatMemberStateChange.k_EChatMemberStateChangeEntered, lobby = l });
					}
					new Msg { op = Msg.Entered, a = msg.a, c = (int)answer, lobby = l }.Send(m.stream);
					break;
				case Msg.Leave:
					if (l != null) Leave(l, m.user, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
					break;
				case Msg.SetData:
					if (!owned) break;
					l.data[msg.s] = msg.t;
					Tell(l, 0, new Msg { op = Msg.DataUpdate, b = l.id, c = 1, lobby = l });
					break;
				case Msg.SetType:
					if (owned) l.type = msg.c;
					break;
				case Msg.SetJoinable:
					if (owned) l.joinable = msg.c != 0;
					break;
				case Msg.Chat:
					if (l != null && l.Has(m.user)) Tell(l, 0, new Msg { op = Msg.Chat, a = m.user, b = l.id, c = ++lastChat, bytes = msg.bytes });
					break;
				case Msg.P2P:
					Member to = members.Find(x => x.user == msg.b);
					if (to != null) new Msg { op = Msg.P2P, a = m.user, c = msg.c, bytes = msg.bytes }.Send(to.stream);
					break;
			}
		}

		/// <summary>The last member out closes the lobby; an owner who leaves hands it to the next member.</summary>
		void Leave(LobbyInfo l, ulong user, EChatMemberStateChange how) {
			if (l.members.RemoveAll(x => x.id == user) == 0) return;
			if (l.members.Count == 0) {
				lobbies.Remove(l.id);
				return;
			}
			if (l.owner == user) l.owner = l.members[0].id;
			Tell(l, 0, new Msg { op = Msg.MemberChange, a = user, b = l.id, c = (int)how, lobby = l });
		}

		/// <summary>Sends to each member of the lobby but one (0: to all).</summary>
		void Tell(LobbyInfo l, ulong except, Msg msg) {
			foreach (Member m in members) {
				if (m.user != except && l.Has(m.user)) msg.Send(m.stream);
			}
		}
	}
}
