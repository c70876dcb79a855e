/*
 * Sets up and tears down a combat scene. Awake registers the map container and creates the sync
 * manager and the network object managers for projectiles, traps and dynamic objects. Start
 * instantiates the map prefab for the current map type. Once the map reports finishedStartup,
 * FixedUpdate pumps those managers every physics step, and Update runs a single setup that places
 * the landing party, or the ship crew in map view, and tells the game manager. In normal combat
 * the readiness flags then turn true in order: camera constraints, landed after one second, ready
 * after two.
 */
using System.Collections.Generic;
using System.Collections;
using HostSend;
using UnityEngine;
using System.IO;

public class InitGame : MonoSingleton<InitGame>
{
    /// <summary>
    /// Copied from the inspector field in Awake so other code can reach the container without a
    /// reference to this component.
    /// </summary>
    public static GameObject mapContainer = null;

	public GameObject inspectorMapContainer;

    public Camera paperdollCamera;
	
	private bool hasLandingPartyLanded;

	private bool landingPartyCreated;

    private bool landingPartyTeleported;

    /// <summary>
    /// Turns true one second after the LandingPartyTeleported coroutine starts.
    /// </summary>
    public bool landingPartyExactlyLanded
	{
		get
		{
            return hasLandingPartyLanded;
        }
	}
	
	/// <summary>
	/// Mirrors landingPartyCreated, which Update sets in the same block that calls
	/// SetCameraConstraints.
	/// </summary>
	public bool cameraConstraintsSet
	{
		get
		{
            return landingPartyCreated;
        }
	}
	
	/// <summary>
	/// The cast throws if the IMap instance is not a GameMap.
	/// </summary>
	public bool gameInitialized
	{
		get
		{
			return MonoSingleton<IMap>.instance != null &&
                ((GameMap)MonoSingleton<IMap>.instance).finishedStartup &&
                landingPartyCreated;
        }
	}
	
	/// <summary>
	/// True two seconds after the teleport coroutine starts, or at once when only the ship crew is
	/// placed in map view.
	/// </summary>
	public bool gameReady
	{
		get
		{
			return landingPartyTeleported;
        }
	}
	
	/// <summary>
	/// The managers are created before any Start or FixedUpdate runs, so they exist when
	/// FixedUpdate first processes them. The static dissolve counter is reset here because it would
	/// otherwise carry its count over from an earlier scene.
	/// </summary>
	protected override void Awake()
	{
        base.Awake();

        InitGame.mapContainer = inspectorMapContainer;

		SyncManager.CreateInstance();
		NetObjectManager<Projectile>.CreateInstance();
		NetObjectManager<Trap>.CreateInstance();
		NetObjectManager<DynamicObject>.CreateInstance();
		NetObjectManager<Projectile>.instance.SetSyncMethod(
            WorldSync.ProjectileSync);
		NetObjectManager<DynamicObject>.instance.SetSyncMethod(
            WorldSync.DynamicObjectSync);
		DeathDissolve.numModelsInitializing = 0;
	}
	
	private void Start()
	{
        // The prefab array is indexed by the numeric value of the map type, so its order must
        // follow that enum.
        GameObject mapPrefab = MonoSingletonMultiScene<GameManager>.instance.
            mapPrefabs[(int)Singleton<MapManager>.instance.map.mapType];
		Instantiate(mapPrefab, transform.position, Quaternion.identity);
		LoadingScreenHandler loadingScreenHandler = LoadingScreenHandler.instance;
		if (loadingScreenHandler != null)
		{
			loadingScreenHandler.OnHide +=
                OnLoadingScreenHide;
		}
	}
	
	protected override void OnDestroy()
	{
		LoadingScreenHandler loadingScreenHandler = LoadingScreenHandler.instance;
		if (loadingScreenHandler != null)
		{
			loadingScreenHandler.OnHide -= OnLoadingScreenHide;
		}
		// A cleanup failure is logged and swallowed so the manager teardown below still runs.
		try
		{
			DeathDissolve.CleanUp();
		}
		catch
		{
			Debug.LogError("Cleaning up DissolveEffects failed!");
		}
		SyncManager.DestroyInstance();
		NetObjectManager<Projectile>.DestroyInstance();
		NetObjectManager<Trap>.DestroyInstance();
		NetObjectManager<DynamicObject>.DestroyInstance();
        // Each attached FMOD event is stopped with fade-out and released, then the inner and outer
        // dictionaries are emptied. The table is static, so it would otherwise keep its handles
        // into the next scene.
        if (Action_AttachSoundToObject.attachedSoundInstances != null)
        {
            foreach (KeyValuePair<GameObject,
                Dictionary<CombatSound, FMOD.Studio.EventInstance>> objectSounds in
                Action_AttachSoundToObject.attachedSoundInstances)
            {
                foreach (KeyValuePair<CombatSound,
                    FMOD.Studio.EventInstance> soundInstance in
                    objectSounds.Value)
                {
                    soundInstance.Value.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    soundInstance.Value.release();
                }
                objectSounds.Value.Clear();
            }
            Action_AttachSoundToObject.attachedSoundInstances.Clear();
        }
	}
	
	private void OnLoadingScreenHide()
	{
		CombatLocationLabel.instance.StartLocationTweener();
	}
	
	private void FixedUpdate()
	{
		// Network processing waits for map startup, then runs the sync manager first, followed by
		// projectiles, traps and dynamic objects.
		if (MonoSingleton<IMap>.instance != null &&
            ((GameMap)MonoSingleton<IMap>.instance).finishedStartup)
		{
			SyncManager.instance.Process();
			NetObjectManager<Projectile>.instance.Process();
			NetObjectManager<Trap>.instance.Process();
			NetObjectManager<DynamicObject>.instance.Process();
		}
	}

	private void Update()
	{
        
		// Runs once: landingPartyCreated is set at the end of this block, so later frames skip it.
		if (!landingPartyCreated &&
            MonoSingleton<IMap>.instance != null &&
            ((GameMap)MonoSingleton<IMap>.instance).finishedStartup)
		{
			LandingPartyCamera.instance.SetCameraConstraints();
			// Normal combat builds the grid slots, defaults the formation, spawns the party and
			// starts the teleport timeline; in map view only the ship crew is placed.
			if (!MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
			{
				MonoSingleton<LandingPartyGrid>.instance.InstantiateSlots();
                if (Singleton<CrewManager>.instance != null)
                {
                    // Formation values at or below none count as unset and become triangle.
                    if (Singleton<SettingsManager>.instance.landingPartyFormation <=
					Formation.none)
				{
					Singleton<SettingsManager>.instance.landingPartyFormation =
                        Formation.triangle;
				}
                MonoSingletonMultiScene<LandingPartyInstantiator>.instance
                    .InstantiateLandingParty();
				if (MonoSingletonMultiScene<NetworkManager>.instance
                    .isInMultiplayer)
				{
					foreach (NetPlayer netPlayer in
                        MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
					{
						LandingParty party = MonoSingleton<LandingPartyHandler>.instance
                            .GetParty(netPlayer);
						party.members.Sort((Character c1, Character c2) =>
                            c1.crewMember.order.CompareTo(c2.crewMember.order));
						if (netPlayer != null)
						{
							MonoSingleton<LandingPartyGrid>.instance.SetGridFormation(
                                party.members, party.formation, Formation.none);
						}
					}
					// Only the host broadcasts formations, after the short delay in
					// SyncFormations.
					if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
					{
						StartCoroutine(SyncFormations());
					}
                }
                StartCoroutine(LandingPartyTeleported());
                }
			}
			else
			{
				// No teleport coroutine runs here, so gameReady is set at once; in ship builder it
				// stays false.
				if (!MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
				{
					MonoSingletonMultiScene<LandingPartyInstantiator>.instance
                        .InstantiateShipCrew();
                    landingPartyTeleported = true;
				}
			}
		    landingPartyCreated = true;
		    MonoSingletonMultiScene<GameManager>.instance.OnCombatModeLoaded();
		}
    }

    void LogData()
    {
        // Builds one comma-separated row: map type, seed, loot counts for each quality from poor
        // to ultimate, then the credit, disintegration matter, RP looted, RP cost, fuel and matter
        // totals. itemsLooted must hold every one of those quality keys, or the indexer throws.
        string data = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.mapType + "," + 
            ((GameMap)MonoSingleton<IMap>.instance).mapSeed + "," + 
            itemsLooted[ItemQuality.poor] + "," + 
            itemsLooted[ItemQuality.common] + "," + 
            itemsLooted[ItemQuality.uncommon] + "," + 
            itemsLooted[ItemQuality.exceptional] + "," + 
            itemsLooted[ItemQuality.rare] + "," +
            itemsLooted[ItemQuality.epic] + "," + 
            itemsLooted[ItemQuality.artifact] + "," + 
            itemsLooted[ItemQuality.legendary] + "," + 
            itemsLooted[ItemQuality.ultimate] + "," +  
            totalCreditsLooted + "," + 
            totalMatterFromDisintegration + "," + 
            totalRPLooted + "," + 
            totalRPCost + "," + 
            totalFuelLooted + ","  + 
            totalMatterLooted + "\n";

        File.AppendAllText(@"d:\lootedItems.txt", data);
    }

    void LogXPData()
    {
        // Appends one row per level, 1 through 100, with the value EntityStats reports for that
        // level.
        for (int i = 1; i < 101; i++)
        {
            string data = i + ","  + EntityStats.LogXPGainedByKilling(i) + "\n";

            File.AppendAllText(@"d:\xplist.txt", data);
        }
    }

    /// <summary>
    /// Static running totals read by LogData; nothing in this class resets them, so they persist
    /// across scenes.
    /// </summary>
    public static float totalCreditsLooted;

    public static float totalMatterFromDisintegration;

    public static Dictionary<ItemQuality, int> itemsLooted;

    public static float totalRPLooted;

    public static float totalRPCost;

    public static float totalFuelLooted;

    public static float totalMatterLooted;

	/// <summary>
	/// After one second landingPartyExactlyLanded turns true. After another second the paperdoll
	/// camera is hidden and gameReady turns true. One frame later, disabled critters in visible
	/// rooms are re-enabled. The coroutine then waits for application focus before selecting every
	/// member of the local party.
	/// </summary>
	public IEnumerator LandingPartyTeleported()
	{
        yield return new WaitForSeconds(1f);
        hasLandingPartyLanded = true;
        
        yield return new WaitForSeconds(1f);
        
        paperdollCamera.gameObject.SetActive(false);
        landingPartyTeleported = true;
        yield return null;
		foreach (Room room in MonoSingleton<IMap>.instance.rooms)
		{
			if (room.isVisible)
			{
				foreach (Entity entity in room.entities)
				{
                    if (entity.isCritter && entity.disabled)
					{
						entity.disabled = false;
					}
				}
			}
		}
        // The loop also ends if the game manager is gone, so the selection below still runs.
        while (MonoSingletonMultiScene<GameManager>.instance != null &&
            !MonoSingletonMultiScene<GameManager>.instance.ApplicationHasFocus)
		{
			yield return null;
        }
        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.party;
        party.SelectMembers(party.members, true);
    }
	
	public IEnumerator SyncFormations()
	{
		// Host only: after 0.25 seconds it sends each player's formation and tightness, narrowing
		// the formation value to a byte for the message.
		yield return new WaitForSeconds(0.25f);
		foreach (NetPlayer netPlayer in
            MonoSingletonMultiScene<NetworkManager>.instance.host.playerList)
		{
			EntitySync.SetFormation(netPlayer,
                (byte)MonoSingleton<LandingPartyHandler>.instance.parties[netPlayer]
                .formation.formation,
                MonoSingleton<LandingPartyHandler>.instance.parties[netPlayer].formation
                .tightness);
		}
        yield return null;
	}
}
