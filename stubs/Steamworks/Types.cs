// Stand-in for Steam (the Steamworks API): the ids, enums, callback structs and delegates the game uses.
using System.Text;

namespace Steamworks {
	public struct CSteamID {
		public static readonly CSteamID Nil = new CSteamID();
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }
		/// <summary>
		/// Any nonzero id counts as valid in this stub. Steamworks.NET's IsValid also checks the
		/// id's account type and universe bits, so some ids it rejects pass here.
		/// </summary>
		public bool IsValid() { return m_SteamID != 0; }
		public AccountID_t GetAccountID() { return new AccountID_t { m_AccountID = (uint)m_SteamID }; }
		public int CompareTo(CSteamID other) { return m_SteamID.CompareTo(other.m_SteamID); }
		public override bool Equals(object other) { return other is CSteamID && ((CSteamID)other).m_SteamID == m_SteamID; }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
	}

	public struct AccountID_t { public uint m_AccountID; }

	public struct AppId_t {
		public uint m_AppId;
		public AppId_t(uint id) { m_AppId = id; }
		public static explicit operator AppId_t(uint id) { return new AppId_t(id); }
	}

	/// <summary>The app id is the low 24 bits of the game id.</summary>
	public struct CGameID {
		public ulong m_GameID;
		public AppId_t AppID() { return new AppId_t((uint)(m_GameID & 0xFFFFFF)); }
	}

	public struct SteamAPICall_t { internal ulong handle; }

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public enum EResult { k_EResultOK = 1 }
	public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic }
	public enum EP2PSend { k_EP2PSendUnreliable, k_EP2PSendUnreliableNoDelay, k_EP2PSendReliable, k_EP2PSendReliableWithBuffering }
	public enum EChatEntryType { k_EChatEntryTypeChatMsg = 1 }
	public enum EFriendFlags { k_EFriendFlagImmediate }

	[System.Flags]
	public enum EChatMemberStateChange {
		k_EChatMemberStateChangeEntered = 1, k_EChatMemberStateChangeLeft = 2, k_EChatMemberStateChangeDisconnected = 4,
		k_EChatMemberStateChangeKicked = 8, k_EChatMemberStateChangeBanned = 16
	}

	public enum EChatRoomEnterResponse {
		k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist, k_EChatRoomEnterResponseNotAllowed,
		k_EChatRoomEnterResponseFull, k_EChatRoomEnterResponseError, k_EChatRoomEnterResponseBanned,
		k_EChatRoomEnterResponseCommunityBan,
		k_EChatRoomEnterResponseMemberBlockedYou, k_EChatRoomEnterResponseYouBlockedMember
	}

	public struct FriendGameInfo_t { public CGameID m_gameID; public CSteamID m_steamIDLobby; }
	public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }
	public struct LobbyChatMsg_t { public uint m_iChatID; public ulong m_ulSteamIDUser; }
	public struct LobbyChatUpdate_t { public uint m_rgfChatMemberStateChange; public ulong m_ulSteamIDUserChanged; }
	public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
	public struct LobbyDataUpdate_t { public byte m_bSuccess; public ulong m_ulSteamIDLobby; }
	public struct LobbyEnter_t { public uint m_EChatRoomEnterResponse; }
	public struct LobbyKicked_t { public byte m_bKickedDueToDisconnect; }
	public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
	public struct P2PSessionRequest_t { public CSteamID m_steamIDRemote; }
	public struct P2PSessionConnectFail_t { }
	public struct P2PSessionState_t { }
	public struct SteamServersConnected_t { }
	public struct SteamServersDisconnected_t { }
}
