// Stand-in for Steam (the Steamworks API): the switch that only a test calls, and the stand-in's settings.
using System;
using System.IO;

namespace Steamworks {
	public static class SteamStandIn {
		internal static bool owner;
		internal static ulong user;
		internal static string name = "";

		/// <summary>Port on 127.0.0.1 where the lobby host process listens for its members.</summary>
		public static int LobbyPort { get; set; } = 27100;

		/// <summary>Folder of the RemoteStorage (cloud) files: SteamCloud/&lt;SteamID&gt; beside the running program.</summary>
		internal static string RemoteStorageFolder {
			get { return Path.Combine(AppContext.BaseDirectory, "SteamCloud", user.ToString()); }
		}

		/// <summary>
		/// Until this is called the game counts as not started through Steam and not owned. A test's
		/// own call makes it started through Steam by the signed-in owner steamID, named personaName.
		/// </summary>
		public static void SignInOwner(ulong steamID, string personaName) {
			user = steamID;
			name = personaName ?? "";
			owner = true;
		}

		/// <summary>Back to a game not started through Steam, as before SignInOwner.</summary>
		public static void SignOut() {
			owner = false;
		}
	}
}
