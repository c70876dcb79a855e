/*
 * Shows a loading screen while a scene loads in the background and hides it once the new scene is
 * ready. StartLoading picks a tip, shows the screen and starts the Load coroutine, which feeds
 * async progress into the bar shader each frame. When loading finishes, ActivateScene starts Hide,
 * which waits on scene-specific readiness and then opens a fade window. OnGUI draws the tip and
 * bar every GUI pass, and when that window ends it deactivates the screen and raises OnHide.
 * levelLoadInProgress is the shared flag that refuses or queues overlapping load requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingScreenHandler : MonoBehaviour
{
	/// <summary>
	/// The first handler to reach Awake; any later copy destroys itself, so this stays the one that
	/// survives scene changes.
	/// </summary>
	private static LoadingScreenHandler myInstance;
	/// <summary>
	/// Raised with no arguments through OnHide when the screen has finished hiding.
	/// </summary>
	public delegate void OnHideCB();

	public Texture loadingBackground;
	public Texture[] loadingTextures;
	public GameObject LoadingScreenBG;
	public GameObject LoadingScreenObjects;
	public Camera loadingScreenUnityCamera;
	public SpriteRenderer barRenderer;
	public Font tipFont;

	public event OnHideCB OnHide;

	/// <summary>
	/// Null until the first handler's Awake has run.
	/// </summary>
	public static LoadingScreenHandler instance
	{
		get
		{
			return myInstance;
		}
	}

	/// <summary>
	/// visible gates all OnGUI work; fading marks the period between Hide finishing its waits and
	/// the screen being turned off.
	/// </summary>
	bool visible = false;
	bool fading = false;
	float fadeTime;
	float fadeStarted;
	/// <summary>
	/// Both fade times use Time.realtimeSinceStartup, so the fade still ends while Time.timeScale
	/// is zero.
	/// </summary>
	float fadeEnds;
	/// <summary>
	/// Load copies this from AsyncOperation.progress, so it normally runs from 0 to 1.
	/// </summary>
	float progress;
	string levelName;
	AsyncOperation async;

	/// <summary>
	/// Set by StartLoading and cleared by Load once the async load is done, before Hide has run.
	/// </summary>
	bool levelLoadInProgress = false;
	string currentTip;

	/// <summary>
	/// Refilled on every GetRandomTip call.
	/// </summary>
	WeightedList<string> tips= new WeightedList<string>();

	public bool LevelLoadInProgress
	{
		get
		{
			return levelLoadInProgress;
		}
	}

	void Awake ()
	{
		if (myInstance != null) {
			Destroy (gameObject);
			return;
		}
		
		myInstance = this;

		// Each referenced part of the screen is marked as well, so background, overlay objects and
		// camera all survive the scene switch they cover.
		DontDestroyOnLoad (gameObject);
		DontDestroyOnLoad (LoadingScreenObjects);
		DontDestroyOnLoad (LoadingScreenBG);
		DontDestroyOnLoad (loadingScreenUnityCamera.gameObject);
	}

	void Start ()
	{
		// Passes the sprite's world size (twice its extents) and its texture size scaled by 0.01
		// to the bar shader; a 256 by 64 texture gives 2.56 and 0.64.
		barRenderer.material.SetVector ("_Size", new Vector4 (barRenderer.sprite.bounds.extents.x * 2,
		                                              barRenderer.sprite.bounds.extents.y * 2,
		                                              barRenderer.sprite.texture.width * 0.01f,
		                                              barRenderer.sprite.texture.height * 0.01f));
	}

	/// <summary>
	/// The parameter only sets fadeTime, the delay between Hide's end and the screen turning off;
	/// nothing shown here changes opacity.
	/// </summary>
	public void ShowLoadingScreen(float fadeOutTime = 0.25f)
	{
		progress = 0;
		fadeTime = fadeOutTime;
		visible = true;
		// With progress at 0 the cut x equals -extents.x, so the bar starts empty; at progress 1
		// it reaches +extents.x. For extents.x = 2, progress 0.5 gives 0.
		barRenderer.material.SetVector ("_CutRect", new Vector4 (-6, -6, 
		                                                 -barRenderer.sprite.bounds.extents.x + barRenderer.sprite.bounds.extents.x * 2 * progress, 
		                                                 6));
		NGUITools.SetActive (LoadingScreenBG, true);
		LoadingScreenObjects.SetActive (true);
	}
	
	/// <summary>
	/// Keeps the screen up until the new scene is usable, then opens the fade window that OnGUI
	/// turns into the final hide.
	/// </summary>
	IEnumerator Hide ()
	{
		if (levelName == "testmetagame")
		{
			// Managers of the newly loaded scene may not exist on the first frames, so this polls
			// once per frame until both are there.
			while(GalaxyMap.instance == null || GameManager.instance == null)
			{
				yield return null;
			}

			// Keeps waiting only while the galaxy map isn't ready, it isn't a new game and the
			// start questions were answered; any one of those conditions changing releases it.
			while(GalaxyMap.instance != null && GameManager.instance != null
			      && (!GalaxyMap.instance.galaxyMapReady && (!GameManager.instance.wasNewGame && GameManager.instance.answeredStartQuestions)))
			{
				yield return null;
			}
		}
		
		// A "testmetagame" load fails this test and takes the 1.5 second wait below.
		if(levelName == "testscene" && !GameManager.instance.mapViewMode)
		{
			bool hasStarted = false;
			// Polls each frame until the landing party leader reports hasStarted, then waits a
			// further 0.4 seconds.
			do
			{
				if(LandingPartyHandler.instance != null && LandingPartyHandler.instance.leader != null && LandingPartyHandler.instance.leader.hasStarted)
				{
					hasStarted = true;
					
				}

				yield return null;
			}
			while(!hasStarted);
			
			yield return new WaitForSeconds(0.4f);
		}
		else
		{
			yield return new WaitForSeconds (1.5f);
		}

		// From here OnGUI checks the clock; with the default 0.25 fadeTime the screen turns off a
		// quarter second later.
		fading = true;
		fadeStarted = Time.realtimeSinceStartup;
		fadeEnds = fadeStarted + fadeTime;
		
		yield break;
	}
	
	void OnGUI ()
	{
		if (!visible)
		{
			return;
		}

		if(fading)
		{
			float t = Time.realtimeSinceStartup;
			// Once past fadeEnds the screen is deactivated and OnHide fires; visible is then
			// false, so later GUI passes return early and the event fires once per fade.
			if(t > fadeEnds)
			{
				fading = false;
				visible = false;
			}

			if(!visible)
			{
				NGUITools.SetActive(LoadingScreenBG, false);
				LoadingScreenObjects.SetActive(false);

				if(OnHide != null)
				{
					OnHide();
				}
				return;
			}
		}
		
		// A new style is built on every GUI pass.
		GUIStyle s = new GUIStyle ();
		s.normal.textColor = Color.white;
		s.fontSize = 26;
		s.font = tipFont;
		s.alignment = TextAnchor.MiddleCenter;
		s.wordWrap = true;

		// Keeps the bar in step with progress using the same mapping as ShowLoadingScreen.
		barRenderer.material.SetVector ("_CutRect", new Vector4 (-6, -6, 
		                                                           -barRenderer.sprite.bounds.extents.x + barRenderer.sprite.bounds.extents.x * 2 * progress, 
		                                                           6));
		
		// The tip sits at three and a half quarters of screen height with 50 pixel side margins;
		// at 1920 by 1080 that is y = 945 and width 1820.
		GUI.Label(new Rect(50, 3.5f * Screen.height / 4, Screen.width - 100, 50), currentTip, s);
	}

	/// <summary>
	/// Ignores a second request while a load is running, unless the load goes straight to combat,
	/// which starts once the running load has finished.
	/// </summary>
	public void StartLoading(string level, bool loadingStraightToCombat = false)
	{
		if(loadingStraightToCombat)
		{
			if (levelLoadInProgress)
			{
				StartCoroutine(LoadAfterMetagameLoaded(level));
				return;
			}
		}
		else if (levelLoadInProgress)
		{
			return;
		}

		// When Haxx.LoadEmptyScene is set, the scene named "Empty" loads instead of the requested
		// one.
		levelName = Haxx.LoadEmptyScene? "Empty" : level;
		currentTip = GetRandomTip ();
		ShowLoadingScreen ();
		levelLoadInProgress = true;
		// Started by name, like Hide, to match the string-based coroutine calls in ActivateScene.
		StartCoroutine("Load");
	}

	/// <summary>
	/// Rebuilds the whole list each call, so tip texts follow the current language and key
	/// bindings, and the multiplayer-only tip is present only while in multiplayer.
	/// </summary>
	string GetRandomTip()
	{
		tips.Clear ();
		tips.Add (Language.GetTranslationByOriginal("Musicians in the cantina band are not immortal. (only their music is)"), 1f);
		tips.Add (Language.GetTranslationByOriginal("In Multiplayer, you can shift-click items in your inventory to link them to the chat window."), 1f);
		tips.Add (Language.GetTranslationByOriginal("Some market stations have a black market that offers bigger risks and rewards when shopping for new gear."), 1f);
		tips.Add (string.Format(Language.GetTranslationByOriginal("You can sprint when out of combat by holding '{0}'"), InputManager.instance.GetButtonName(InputAction.sprint)), 1f);
		tips.Add (Language.GetTranslationByOriginal("Locked doors can be hacked open by engineers and blown open by marines with grenades."), 1f);
		tips.Add (string.Format(Language.GetTranslationByOriginal("You can tag inventory items as favourites with '{0}'. This prevents you from accidentally destroying or selling them."), InputManager.instance.GetButtonName(InputAction.favoriteItem)), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can disintegrate items for matter in the inventory. Click the disintegrate icon to begin."), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can buy fuel and matter from market stations."), 1f);
		tips.Add (Language.GetTranslationByOriginal("If you run out of matter or fuel, try broadcasting the distress signal."), 1f);
		tips.Add (Language.GetTranslationByOriginal("Marines can dual-wield one-handed weapons."), 1f);
		tips.Add ("Hitting a (non-boss) character will interrupt or interfere with reloading and using tools.", 1f);
		tips.Add (Language.GetTranslationByOriginal("Items which are of epic (purple) or higher quality cannot be replicated."), 1f);
		tips.Add (string.Format("You can select all crew members by pressing '{0}', or by clicking the select all button in the top-left corner of the screen.", InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.selectWholeCrew))), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can select the active consumable items from a list by right-clicking the consumable slots, or by using the arrow button above each slot."), 1f);
		tips.Add (Language.GetTranslationByOriginal("If you prefer to have the camera follow your crew, toggle off the RTS-style camera in the options menu."), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can re-bind most key commands in the options menu."), 1f);
		tips.Add (Language.GetTranslationByOriginal("If you find the game too difficult or too easy, you can adjust the difficulty level of a planet in the landing party selection screen."), 1f);
		tips.Add (Language.GetTranslationByOriginal("Remember to take frequent breaks and spend time with the important people in your life."), 0.5f);
		tips.Add (Language.GetTranslationByOriginal("Left-click to select privateers, right-click to interact / attack / move."), 1f);
		tips.Add (Language.GetTranslationByOriginal("Click and drag to box-select one or more crew members."), 1f);
		tips.Add (Language.GetTranslationByOriginal("What are birds?"), 0.5f);
		tips.Add (string.Format(Language.GetTranslationByOriginal("Press '{0}' to cycle the focused character (yellow outline) among the selected ones."), InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.toggleCombatPanel))), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can request missions from the company in the galaxy map screen."), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can disintegrate unidentified items to make room and gain matter while down on a planet."), 1f);
		tips.Add (string.Format(Language.GetTranslationByOriginal("In multiplayer, open the chat window by pressing '{0}'"), InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.chat))), 1f);
		tips.Add (Language.GetTranslationByOriginal("The bigger a character's level is, the more matter it costs to clone or transport them."), 1f);
		tips.Add (Language.GetTranslationByOriginal("Sell excess items at a market station to get money, or disintegrate them to get matter. Both are useful!"), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can change the marching order of your landing party by click-dragging their portraits."), 1f);
		tips.Add (Language.GetTranslationByOriginal("When an alien artifact finishes yielding research points, it is automatically disintegrated into matter."), 1f);
		tips.Add (Language.GetTranslationByOriginal("Planets containing boss enemies have a skull icon in the galaxy map."), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can disintegrate unidentified items."), 1f);
		tips.Add (Language.GetTranslationByOriginal("According to legends, a race older than any other exists within the darkest corners of the galaxy."), 1f);
		tips.Add (Language.GetTranslationByOriginal("You can never have enough cabbage hats."), 0.5f);
		tips.Add (Language.GetTranslationByOriginal("Use the Vanguard's tractor beam ability to grab slippery enemies."), 0.5f);
		tips.Add ("Dead crew members won't gain experience.", 1f);
		tips.Add ("You can make enemy heals less effective by using Mutagenic Stream medic ability when the medic is wielding a nanobot injector.", 1f);
		tips.Add ("Kent won't be available to help you on hardcore difficulty when broadcasting distress signal.", 1f);
		tips.Add ("Use left ctrl to temporarily hold position while attacking different targets.", 1f);
		tips.Add (string.Format("You can switch the active crew member (the one on the skill bar) by pressing '{0}' or by using the mouse wheel.", InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.toggleCombatPanel))), 1f);
		
		// Only this entry depends on network state.
		if (NetworkManager.instance != null && NetworkManager.instance.isInMultiplayer)
		{
			tips.Add ("In multiplayer, consuming fuel items adds the fuel to the host's ship.", 1f);
		}

		tips.Add ("You can trade matter in trade window.", 1f);

		// Called after the last Add so every entry added above is included before a tip is drawn.
		tips.CalculateWeightSums ();
		
		return tips.GetRandom ();
	}

	/// <summary>
	/// Yields at least one frame, then one more per frame while a load is still running.
	/// </summary>
	IEnumerator WaitTillMetagameLoaded()
	{
		do 
		{
			yield return null;
		}
		while(levelLoadInProgress);
	}

	IEnumerator LoadAfterMetagameLoaded(string level)
	{
		// Runs the wait to completion before retrying; the retry passes true, so if another load
		// has started meanwhile it queues again instead of being dropped.
		yield return StartCoroutine(WaitTillMetagameLoaded());
		StartLoading(level, true);
	}

	IEnumerator Load ()
	{
		// Lowers background loading priority for the async load that follows.
		Application.backgroundLoadingPriority = ThreadPriority.Low;

		PointyArrowSystem.instance.ClearPointers ();

		// Loads by name with the blocking Application API; the loop below yields once per frame
		// until isDone.
		async = Application.LoadLevelAsync (levelName);
		do
		{
			progress = async.progress;
			if(PixelPerfectCam.instance != null)
			{
				PixelPerfectCam.instance.UpdateCamera();
			}

			yield return null;
		}
		while (!async.isDone); 
		// Taken once more after the loop so the bar reflects the final value.
		progress = async.progress;

		// Hide starts before the flag clears, so the screen stays up while it waits even though
		// new load requests are accepted again.
		ActivateScene();

		levelLoadInProgress = false;
	}

	public void ActivateScene()
	{
		// Stopping by name first means a Hide left running from an earlier load is cancelled
		// rather than run twice.
		StopCoroutine ("Hide");
		StartCoroutine("Hide");
	}
}
