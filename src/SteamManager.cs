using System;
using System.Text;

using UnityEngine;

using Steamworks;

/// <summary>
/// Persistent singleton that starts the Steamworks API, reads the cloud quota and pumps Steam
/// callbacks for the whole session.
/// </summary>
class SteamManager : UnityEngine.MonoBehaviour {
	static SteamManager myInstance = null;
	bool isInitialized = false;
	bool isCloudEnabled = false;
	int totalCloudSpaceAvailable = 0;
	
	private Steamworks.SteamAPIWarningMessageHook_t steamDebugHook = null;
	
	public static SteamManager instance {
		get {
			return myInstance;
		}
	}
	
	public bool initialized {
		get {
			return isInitialized;
		}
	}
	
	public bool cloudEnabled {
		get {
			return isCloudEnabled;
		}
		set {
			isCloudEnabled = value;
		}
	}
	
	public int totalCloudSpace {
		get {
			return totalCloudSpaceAvailable;
		}
	}
	
	void Awake() {
		// A second copy, such as one from reloading the startup scene, destroys itself so only one
		// instance ever owns the Steam API.
		if (myInstance != null) {
			Destroy(gameObject);
			return;
		}
		
		myInstance = this;
		// Survives scene loads so callbacks keep running and Shutdown is called only once, when
		// this object goes away.
		DontDestroyOnLoad(gameObject);

		// Validate Steam dll's
		if (!Packsize.Test()) {
			Debug.LogError("Steamworks.NET Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}
		
		if (!DllCheck.Test()) {
			Debug.LogError("Steamworks.NET DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}
		
		try {
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
            // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			if (SteamAPI.RestartAppIfNecessary((AppId_t)PixelPrivateers.SteamAppID)) {
				Application.Quit();
				return;
			}
		}
		catch (System.DllNotFoundException e) {	// We catch this exception here, as it will be the first occurence of it.
			Debug.LogError("Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
			
			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/documentation/bootstrap_error
		isInitialized = SteamAPI.Init();
		// On failure the object stays alive but every other method returns early, because
		// initialized stays false.
		if (!isInitialized) {
			Debug.LogError("SteamAPI_Init() failed!", this);
			return;
		}
		
		// The second quota value is not used; only the total space decides whether cloud saves are
		// possible.
		int dummy;
		SteamRemoteStorage.GetQuota(out totalCloudSpaceAvailable, out dummy);

		// Cloud saving needs some quota and the player's setting; with no settings object present
		// it stays off.
		isCloudEnabled = totalCloudSpaceAvailable > 0 && SettingsManager.instance != null && SettingsManager.instance.useCloud;

		SteamCallbacks.SetupCallbackListeners();
	}
	
	void OnEnable() {
		if (!isInitialized) {
			return;
		}

		// The delegate is kept in a field so it is not garbage collected while native code still
		// holds it, and it is registered only once across repeated enables.
		if (steamDebugHook == null) {
			steamDebugHook = new Steamworks.SteamAPIWarningMessageHook_t(SteamDebugHook);
			Steamworks.SteamClient.SetWarningMessageHook(steamDebugHook);
		}
	}

	void OnDestroy() {
		if (!isInitialized) {
			return;
		}
				
		// Pending callbacks are cancelled before Shutdown so none fire into a closed API.
		SteamCallbacks.CancelActiveCallbacks();

		Steamworks.SteamAPI.Shutdown();
		isInitialized = false;
	}

	void FixedUpdate() {
		if (!isInitialized) {
			return;
		}
		
		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}
	
	/// <summary>
	/// Severity is ignored; every Steam warning is logged at warning level.
	/// </summary>
	static void SteamDebugHook(int severity, StringBuilder debugText) {
		Debug.LogWarning(debugText);
	}
}
