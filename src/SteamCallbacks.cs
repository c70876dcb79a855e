/*
 * Creates four Steamworks CallResult handles for lobby creation, entry, kick and match-list
 * results, and can cancel whichever ones are waiting on a call. The initialized flag makes
 * repeated setup calls do nothing. It also makes cancelling a no-op before setup, so the static
 * fields are not read while unset.
 */
using Steamworks;

class SteamCallbacks {
	public static CallResult<LobbyCreated_t> onLobbyCreated;
	public static CallResult<LobbyEnter_t> onLobbyEnter;
	public static CallResult<LobbyKicked_t> onLobbyKicked;
	public static CallResult<LobbyMatchList_t> onLobbyMatchList;
	private static bool initialized;

	public static void SetupCallbackListeners() {
		if (initialized) {
			return;
		}
		// Each handle is created with a null callback.
		onLobbyCreated = CallResult<LobbyCreated_t>.Create(null);
		onLobbyKicked = CallResult<LobbyKicked_t>.Create(null);
		onLobbyEnter = CallResult<LobbyEnter_t>.Create(null);
		onLobbyMatchList = CallResult<LobbyMatchList_t>.Create(null);
		initialized = true;
	}

	public static void CancelActiveCallbacks() {
		if (!initialized) {
			return;
		}
		// IsActive is true only while the handle is bound to a pending API call, so each handle is
		// cancelled only if it has something to cancel.
		if (onLobbyCreated.IsActive()) {
			onLobbyCreated.Cancel();
		}
		if (onLobbyKicked.IsActive()) {
			onLobbyKicked.Cancel();
		}
		if (onLobbyEnter.IsActive()) {
			onLobbyEnter.Cancel();
		}
		if (onLobbyMatchList.IsActive()) {
			onLobbyMatchList.Cancel();
		}
	}
}
