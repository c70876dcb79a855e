// Stand-in for Steam (the Steamworks API): start, callbacks, the local user, friends, utils.
// Until a test calls SteamStandIn.SignInOwner it answers as Steam does for a game not started
// through Steam by a signed-in owner.
using System;
using System.Collections.Concurrent;

namespace Steamworks {
	public static class SteamAPI {
		/// <summary>Work for the game's thread: what arrived from the lobby host, run by RunCallbacks.</summary>
		internal static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

		/// <summary>True means the game must quit: Steam starts it again itself.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) {
			return !SteamStandIn.owner;
		}

		public static bool Init() {
			return SteamStandIn.owner;
		}

		public static void RunCallbacks() {
			Action work;
			while (queue.TryDequeue(out work)) work();
		}

		public static void Shutdown() {
			SteamLink.Close();
		}
	}

	public static class SteamClient {
		/// <summary>The stand-in has no warnings to give.</summary>
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) {
		}
	}

	/// <summary>No native Steam library is loaded, so its struct layout and version always match.</summary>
	public static class Packsize {
		public static bool Test() { return true; }
	}

	public static class DllCheck {
		public static bool Test() { return true; }
	}

	public static class SteamUser {
		public static CSteamID GetSteamID() {
			return new CSteamID(SteamStandIn.owner ? SteamStandIn.user : 0);
		}
	}

	/// <summary>The local user has no friends, avatars or overlay here.</summary>
	public static class SteamFriends {
		public static string GetPersonaName() {
			return SteamStandIn.owner ? SteamStandIn.name : "";
		}

		/// <summary>Names are known of the local user and of members of the lobbies seen.</summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend) {
			return SteamLink.NameOf(steamIDFriend.m_SteamID);
		}

		public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return CSteamID.Nil; }

		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo) {
			pFriendGameInfo = new FriendGameInfo_t();
			return false;
		}

		/// <summary>0 means no avatar.</summary>
		public static int GetMediumFriendAvatar(CSteamID steamIDFriend) { return 0; }

		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) {
		}
	}

	public static class SteamUtils {
		/// <summary>Seconds since 1970 (UTC).</summary>
		public static uint GetServerRealTime() {
			return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight) {
			pnWidth = 0;
			pnHeight = 0;
			return false;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) { return false; }
	}
}
