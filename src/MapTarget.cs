/*
 * Models one destination on the galaxy map, such as a planet, market station, enemy ship,
 * stronghold or wormhole, and holds the state of its generated level. A static factory picks the
 * subclass from the target type, then GenerateValues or SetValues fills in the name, seed, danger
 * level and map type. During play the target records minimap rooms and doors, loot, elevators,
 * doors, destroyables, a quest and a reward chest; Reset clears most of that per-visit state.
 * Static state covers the ID counter and the nearest planet to the ship start, which ChooseAbyss
 * turns into the abyss target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class MapTarget
{
	/// <summary>
	/// Each construction increments the shared static counter before reading it, so a fresh counter
	/// of 0 gives the first target ID 1. currentRoom starts at -1, meaning no room is recorded yet.
	/// </summary>
	public MapTarget(int icon, int x, int y)
	{
		MapTarget.curID++;
		this.targetID = MapTarget.curID;
		this.targetIcon = icon;
		this.posX = x;
		this.posY = y;
		this.currentRoom = -1;
		this.isPreviouslyVisited = false;
		this.visitedRooms = new List<MiniMapRoom>();
		this.roomsToInstantiateOnMiniMap = new List<MiniMapRoom>();
		this.seenDoors = new List<MiniMapDoor>();
		this.doorsToInstantiateOnMiniMap = new List<MiniMapDoor>();
		this.idToMinimapRoom = new Dictionary<int, MiniMapRoom>();
		this.lootList = new List<MapTargetLoot>();
		this.creditsList = new List<MapTargetLoot>();
		this.lootContainerList = new List<MapLootContainer>();
		this.elevatorList = new List<MapTargetElevator>();
		this.doorList = new List<MapTargetDoor>();
		this.destroyableObjectList = new List<MapTargetDestroyableObject>();
	}

	public event MapTarget.DelegateClaimedChange OnClaimedChange;

	public string targetName
	{
		get
		{
			return this.mapTargetName;
		}
	}

	public int seed
	{
		get
		{
			return this.mapSeed;
		}
	}

	public MapTargetType targetType
	{
		get
		{
			return this.mapTargetType;
		}
	}

	public MapType mapType
	{
		get
		{
			return this.targetMapType;
		}
	}

	public int population
	{
		get
		{
			return this.targetPopulation;
		}
	}

	public int dangerLevel
	{
		get
		{
			return this.targetDangerLevel;
		}
	}

	public int mapGenerationInitialDangerLevel
	{
		get
		{
			return this.targetMapGenerationInitialDangerLevel;
		}
		set
		{
			this.targetMapGenerationInitialDangerLevel = value;
		}
	}

	public bool claimed
	{
		get
		{
			return this.targetClaimed;
		}
	}

	public int icon
	{
		get
		{
			return this.targetIcon;
		}
	}

	public int x
	{
		get
		{
			return this.posX;
		}
	}

	public int y
	{
		get
		{
			return this.posY;
		}
	}

	public float originalDistanceToShip
	{
		get
		{
			return this.startDistanceToShip;
		}
	}

	public float completion
	{
		get
		{
			return this.completionPercentage;
		}
	}

	public bool marketAvailable
	{
		get
		{
			return this.isMarketAvailable;
		}
	}

	public BossType bossType
	{
		get
		{
			return this.targetBossType;
		}
	}

	public bool spawnsBoss
	{
		get
		{
			return this.actuallySpawnsBoss;
		}
	}

	public bool previouslyVisited
	{
		get
		{
			return this.isPreviouslyVisited;
		}
	}

	public int previousRoom
	{
		get
		{
			return this.currentRoom;
		}
	}

	public List<MiniMapRoom> miniMapRooms
	{
		get
		{
			return this.visitedRooms;
		}
	}

	public List<MiniMapDoor> miniMapDoors
	{
		get
		{
			return this.seenDoors;
		}
	}

	public List<MapTargetLoot> loot
	{
		get
		{
			return this.lootList;
		}
	}

	public List<MapTargetLoot> credits
	{
		get
		{
			return this.creditsList;
		}
	}

	public List<MapLootContainer> lootContainers
	{
		get
		{
			return this.lootContainerList;
		}
	}

	public List<MapTargetElevator> elevators
	{
		get
		{
			return this.elevatorList;
		}
	}

	public List<MapTargetDoor> doors
	{
		get
		{
			return this.doorList;
		}
	}

	public List<MapTargetDestroyableObject> destroyables
	{
		get
		{
			return this.destroyableObjectList;
		}
	}

	public MapTargetQuest quest
	{
		get
		{
			return this.targetQuest;
		}
	}

	public bool mapGenerated
	{
		get
		{
			return this.mapHasBeenGenerated;
		}
	}

	public int ID
	{
		get
		{
			return this.targetID;
		}
	}

	/// <summary>
	/// True only when a MapManager exists and this exact object is its inspectedMarket reference.
	/// </summary>
	public bool isInspected
	{
		get
		{
			return Singleton<MapManager>.instance != null && this == Singleton<MapManager>.instance.inspectedMarket;
		}
	}

	public MapTarget.RewardChest rewardChest
	{
		get
		{
			return this.targetRewardChest;
		}
	}

	public bool rewardChestSpawned
	{
		get
		{
			return this.targetRewardChest != null;
		}
	}

	public int artifactsToBeGenerated
	{
		get
		{
			return this.numArtifactsToBeGenerated;
		}
		set
		{
			this.numArtifactsToBeGenerated = value;
		}
	}

	/// <summary>
	/// Keeps the counter above any ID set from outside. For example, with curID at 3, SetID(7)
	/// raises curID to 8 and the next constructor hands out 9. Lower IDs, including -1, leave the
	/// counter unchanged.
	/// </summary>
	public virtual void SetID(int id)
	{
		if (id >= MapTarget.curID)
		{
			MapTarget.curID = id + 1;
		}
		this.targetID = id;
	}

	public static void ResetIDCounter()
	{
		MapTarget.curID = 0;
	}

	/// <summary>
	/// A boss counts only if it has been activated, its type is valid and numerically below 10,
	/// and, when mustBeImplemented is true, BossData has a non-empty event name for it.
	/// HasPotentialBoss applies the type checks alone and ignores activation.
	/// </summary>
	public bool HasBoss(bool mustBeImplemented = true)
	{
		return this.actuallySpawnsBoss && this.bossType != BossType.invalid && (int)this.bossType < 10 && (!mustBeImplemented || !string.IsNullOrEmpty(MonoSingleton<BossData>.instance[this.bossType].eventName));
	}

	public bool HasPotentialBoss()
	{
		return this.bossType != BossType.invalid && (int)this.bossType < 10;
	}

	/// <summary>
	/// Planets defer to their own crew-hire flag, market stations always allow hiring, and every
	/// other type returns false. The cast assumes the object really is a PlanetTarget whenever its
	/// type field says planet.
	/// </summary>
	public bool CanHireCrew()
	{
		MapTargetType mapTargetType = this.targetType;
		if (mapTargetType != MapTargetType.planet)
		{
			return mapTargetType == MapTargetType.marketStation;
		}
		return ((PlanetTarget)this).crewHireAvailable;
	}

	public bool RegularMarketAvailable()
	{
		MapTargetType mapTargetType = this.targetType;
		if (mapTargetType != MapTargetType.planet)
		{
			return mapTargetType == MapTargetType.marketStation && ((MarketStationTarget)this).regularMarketAvailable;
		}
		return ((PlanetTarget)this).regularMarketAvailable;
	}

	public bool BlackMarketAvailable()
	{
		MapTargetType mapTargetType = this.targetType;
		if (mapTargetType != MapTargetType.planet)
		{
			return mapTargetType == MapTargetType.marketStation && ((MarketStationTarget)this).blackMarketAvailable;
		}
		return ((PlanetTarget)this).blackMarketAvailable;
	}

	public bool ShipyardAvailable()
	{
		MapTargetType mapTargetType = this.targetType;
		return mapTargetType == MapTargetType.marketStation && ((MarketStationTarget)this).shipyardAvailable;
	}

	/// <summary>
	/// Unlisted types, such as tutorialZone, get a plain MapTarget.
	/// </summary>
	public static MapTarget Create(int icon, int x, int y, MapTargetType type)
	{
		switch (type)
		{
		case MapTargetType.enemyShip:
			return new EnemyShipTarget(icon, x, y);
		case MapTargetType.strongHold:
			return new StrongholdTarget(icon, x, y);
		case MapTargetType.wormhole:
			return new WormholeTarget(icon, x, y);
		case MapTargetType.planet:
			return new PlanetTarget(icon, x, y);
		case MapTargetType.marketStation:
			return new MarketStationTarget(icon, x, y);
		}
		return new MapTarget(icon, x, y);
	}

	/// <summary>
	/// A seed of 0 is replaced by a random one, and the level is clamped to 1..100, so 250 becomes
	/// 100. The main ship map gets a base MapTarget typed tutorialZone, and every other map type
	/// gets a PlanetTarget. The ID is forced to -1, while the constructor has still advanced the
	/// shared counter. Population and completion start at 0, and the target is not marked as
	/// visited.
	/// </summary>
	public static MapTarget CreateRandom(string name, MapType type, int level, int seed)
	{
		if (seed == 0)
		{
			seed = UnityEngine.Random.Range(0, int.MaxValue);
		}
		level = Mathf.Clamp(level, 1, 100);
		MapTarget mapTarget = null;
		MapTargetType chosenTargetType;
		if (type == MapType.mainShip)
		{
			mapTarget = new MapTarget(0, 0, 0);
			chosenTargetType = MapTargetType.tutorialZone;
		}
		else
		{
			mapTarget = new PlanetTarget(0, 0, 0);
			chosenTargetType = MapTargetType.planet;
		}
		mapTarget.SetID(-1);
		mapTarget.SetValues(name, seed, 0, level, false, chosenTargetType, (byte)type, 0f);
		return mapTarget;
	}

	public void SetMapType(MapType maptype)
	{
		this.targetMapType = maptype;
	}

	/// <summary>
	/// Generates a target from its position: a name, a random seed from 1 upwards, and a danger
	/// level that grows with distance from the ship start. Enemy ships instead roll around the crew
	/// level, and planets roll a zone. The result is capped at 100 before the playthrough start
	/// level is added.
	/// </summary>
	public virtual void GenerateValues(Vector2 shipStartPos, MapTargetType type, bool tutorialGalaxy = false)
	{
		this.mapTargetType = type;
		if (type == MapTargetType.marketStation)
		{
			this.mapTargetName = Language.GetTranslationByOriginal("Market Station");
		}
		else if (type == MapTargetType.wormhole)
		{
			this.mapTargetName = Language.GetTranslationByOriginal("Wormhole");
		}
		else
		{
			this.mapTargetName = NameGenerator.instance.GetPlanetName();
		}
		this.mapSeed = UnityEngine.Random.Range(1, int.MaxValue);
		this.targetPopulation = 50;
		// Danger rises linearly from 8 units out. For example, on a 100-wide map the divisor is
		// 100/√2 ≈ 70.71. At a distance of 43.36 the result is 45 × (35.36 / 70.71) ≈ 22.5, which
		// truncates to 22. Anything closer than 8 units is level 1.
		float largerMapSide = Mathf.Max((float)GalaxyMap.instance.mapWidth, (float)GalaxyMap.instance.mapHeight);
		float distanceFromStart = Vector2.Distance(new Vector2((float)this.posX, (float)this.posY), shipStartPos);
		if (distanceFromStart < 8f)
		{
			this.targetDangerLevel = 1;
		}
		else
		{
			float scaledDanger = 45f * ((distanceFromStart - 8f) / (largerMapSide / Mathf.Sqrt(2f)));
			this.targetDangerLevel = (int)Mathf.Max(scaledDanger, 1f);
		}
		if (type == MapTargetType.strongHold)
		{
			this.targetMapType = MapType.cyborgSpaceStation;
		}
		else if (type == MapTargetType.enemyShip)
		{
			this.targetMapType = MapType.cyborgShip_0;
			int crewLevel = Singleton<CrewManager>.instance.GetCrewLevel();
			// The integer Random.Range excludes its upper bound, so a crew level of 5 yields 4, 5
			// or 6. This replaces the distance-based value.
			this.targetDangerLevel = UnityEngine.Random.Range(crewLevel - 1, crewLevel + 2);
		}
		else if (type == MapTargetType.planet)
		{
			if (tutorialGalaxy)
			{
				this.targetMapType = MapType.tutorialForest;
			}
			else
			{
				// Collects the existing planets within 4.5 units so the zone roll below can try to
				// avoid repeating a neighbour's map type.
				List<MapTarget> nearbyPlanets = new List<MapTarget>();
				float distanceToShipStart = Vector2.Distance(shipStartPos, new Vector2((float)this.x, (float)this.y));
				foreach (MapTarget mapTarget in Singleton<MapManager>.instance.galaxy.planets)
				{
					if (Vector2.Distance(new Vector2((float)this.x, (float)this.y), new Vector2((float)mapTarget.x, (float)mapTarget.y)) < 4.5f)
					{
						nearbyPlanets.Add(mapTarget);
					}
				}
				bool typeIsUnique = false;
				int i = 0;
				// Re-rolls until no nearby planet shares the zone, trying at most 20 times. After
				// the 20th try the last roll is kept even if it repeats a neighbour. Within 7.5
				// units of the start only three zones can come up, split 33/33/34. Farther out
				// there are six equal bands of about 16.67 each, so a roll of 40 gives snowZone.
				do
				{
					float zoneRoll = UnityEngine.Random.Range(0f, 100f);
					float zoneCount = 6f;
					if (distanceToShipStart < 7.5f)
					{
						if (zoneRoll < 33f)
						{
							this.targetMapType = MapType.palmDesertZone;
						}
						else if (zoneRoll < 66f)
						{
							this.targetMapType = MapType.forestZone;
						}
						else
						{
							this.targetMapType = MapType.snowZone;
						}
					}
					else if (zoneRoll < 1f * (100f / zoneCount))
					{
						this.targetMapType = MapType.palmDesertZone;
					}
					else if (zoneRoll < 2f * (100f / zoneCount))
					{
						this.targetMapType = MapType.forestZone;
					}
					else if (zoneRoll < 3f * (100f / zoneCount))
					{
						this.targetMapType = MapType.snowZone;
					}
					else if (zoneRoll < 4f * (100f / zoneCount))
					{
						this.targetMapType = MapType.mushroomForest;
					}
					else if (zoneRoll < 5f * (100f / zoneCount))
					{
						this.targetMapType = MapType.trychForest;
					}
					else
					{
						this.targetMapType = MapType.ruinedCity;
					}
					i++;
					typeIsUnique = true;
					foreach (MapTarget nearbyPlanet in nearbyPlanets)
					{
						if (nearbyPlanet.targetMapType == this.targetMapType)
						{
							typeIsUnique = false;
							break;
						}
					}
				}
				while (!typeIsUnique && i < 20);
			}
		}
		this.startDistanceToShip = distanceFromStart;
		// Tracks the nearest planet seen across all calls. ClearAbyss must reset it before a new
		// galaxy is generated, or a planet from an earlier galaxy can win.
		if (type == MapTargetType.planet && (MapTarget.closestTargetToShip == null || distanceFromStart < MapTarget.closestTargetToShip.originalDistanceToShip))
		{
			MapTarget.closestTargetToShip = this;
		}
		if (this.targetDangerLevel > 100)
		{
			this.targetDangerLevel = 100;
		}
		this.targetDangerLevel += MonoSingletonMultiScene<GameManager>.instance.playthroughStartLevel;
	}

	public static void ClearAbyss()
	{
		MapTarget.closestTargetToShip = null;
	}

	/// <summary>
	/// Requires that at least one planet was generated since ClearAbyss; otherwise
	/// closestTargetToShip is null. The abyss quest, and the galaxy's abyss reference, are set only
	/// when the target has no quest yet.
	/// </summary>
	public static void ChooseAbyss()
	{
		MapTarget.closestTargetToShip.targetMapType = MapType.abyss;
		MapTarget.closestTargetToShip.mapTargetName = "???";
		if (MapTarget.closestTargetToShip.quest == null)
		{
			EventData eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent("final_destination");
			MapTarget.closestTargetToShip.SetQuest(eventData, QuestGiverType.theCompany, false, false, 0, 0);
			Singleton<MapManager>.instance.galaxy.abyssMapTarget = MapTarget.closestTargetToShip;
		}
	}

	/// <summary>
	/// Takes the danger level as given, raised to at least 1 and capped at 100 (enemy ships still
	/// roll from the crew level). The name always comes from the planet name generator. This
	/// variant does not record startDistanceToShip, does not update closestTargetToShip and does
	/// not add the playthrough start level.
	/// </summary>
	public virtual void GenerateValues(Vector2 shipStartPos, MapTargetType type, int dangerLevel, bool tutorialGalaxy = false)
	{
		this.mapTargetType = type;
		this.mapTargetName = NameGenerator.instance.GetPlanetName();
		this.mapSeed = UnityEngine.Random.Range(1, int.MaxValue);
		this.targetPopulation = 50;
		float distanceToShipStart = Vector2.Distance(shipStartPos, new Vector2((float)this.x, (float)this.y));
		this.targetDangerLevel = ((dangerLevel < 1) ? 1 : dangerLevel);
		if (type == MapTargetType.strongHold)
		{
			this.targetMapType = MapType.cyborgSpaceStation;
		}
		else if (type == MapTargetType.enemyShip)
		{
			this.targetMapType = MapType.cyborgShip_0;
			int crewLevel = Singleton<CrewManager>.instance.GetCrewLevel();
			this.targetDangerLevel = UnityEngine.Random.Range(crewLevel - 1, crewLevel + 2);
		}
		else if (type == MapTargetType.planet)
		{
			if (tutorialGalaxy)
			{
				this.targetMapType = MapType.tutorialForest;
			}
			else
			{
				List<MapTarget> nearbyPlanets = new List<MapTarget>();
				foreach (MapTarget mapTarget in Singleton<MapManager>.instance.galaxy.planets)
				{
					if (Vector2.Distance(new Vector2((float)this.x, (float)this.y), new Vector2((float)mapTarget.x, (float)mapTarget.y)) < 4.5f)
					{
						nearbyPlanets.Add(mapTarget);
					}
				}
				bool typeIsUnique = false;
				int i = 0;
				do
				{
					float zoneRoll = UnityEngine.Random.Range(0f, 100f);
					float zoneCount = 6f;
					if (distanceToShipStart < 7.5f)
					{
						if (zoneRoll < 33f)
						{
							this.targetMapType = MapType.palmDesertZone;
						}
						else if (zoneRoll < 66f)
						{
							this.targetMapType = MapType.forestZone;
						}
						else
						{
							this.targetMapType = MapType.snowZone;
						}
					}
					else if (zoneRoll < 1f * (100f / zoneCount))
					{
						this.targetMapType = MapType.palmDesertZone;
					}
					else if (zoneRoll < 2f * (100f / zoneCount))
					{
						this.targetMapType = MapType.forestZone;
					}
					else if (zoneRoll < 3f * (100f / zoneCount))
					{
						this.targetMapType = MapType.snowZone;
					}
					else if (zoneRoll < 4f * (100f / zoneCount))
					{
						this.targetMapType = MapType.mushroomForest;
					}
					else if (zoneRoll < 5f * (100f / zoneCount))
					{
						this.targetMapType = MapType.trychForest;
					}
					else
					{
						this.targetMapType = MapType.ruinedCity;
					}
					i++;
					typeIsUnique = true;
					foreach (MapTarget nearbyPlanet in nearbyPlanets)
					{
						if (nearbyPlanet.targetMapType == this.targetMapType)
						{
							typeIsUnique = false;
							break;
						}
					}
				}
				while (!typeIsUnique && i < 20);
			}
		}
		if (this.targetDangerLevel > 100)
		{
			this.targetDangerLevel = 100;
		}
		Debug.Log("tein eri tavalla: " + this.targetName + " " + dangerLevel);
	}

	public void SetBoss(BossType boss)
	{
		this.targetBossType = boss;
	}

	/// <summary>
	/// The quest is attached by a coroutine hosted on the NetworkManager, because BossData may not
	/// exist yet. Only the host broadcasts the activation to other players.
	/// </summary>
	public void ActivateBoss()
	{
		this.actuallySpawnsBoss = true;
		MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(this.ActivateBossQuestSometimeInTheFuture());
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.ActivateBoss(this);
		}
	}

	private IEnumerator ActivateBossQuestSometimeInTheFuture()
	{
		while (MonoSingleton<BossData>.instance == null)
		{
			yield return null;
		}
		// If the boss quest name resolves to an event, SetQuest replaces any quest the target
		// already had.
		EventData bossQuest = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(MonoSingleton<BossData>.instance[this.targetBossType].questName);
		if (bossQuest != null)
		{
			this.SetQuest(bossQuest, QuestGiverType.primordialAgent, false, false, 0, 0);
		}
		yield break;
	}

	public void DeactivateBoss()
	{
		this.actuallySpawnsBoss = false;
	}

	/// <summary>
	/// Restores a target from stored values without running any generation. The byte is cast
	/// straight to MapType, so it must hold a valid enum value.
	/// </summary>
	public void SetValues(string name, int seed, int population, int dangerLevel, bool prevVisit, MapTargetType type, byte mapType, float completion)
	{
		this.mapTargetName = name;
		this.mapSeed = seed;
		this.targetMapType = (MapType)mapType;
		this.targetPopulation = population;
		this.targetDangerLevel = dangerLevel;
		this.isPreviouslyVisited = prevVisit;
		this.mapTargetType = type;
		this.completionPercentage = completion;
	}

	/// <summary>
	/// Boss targets follow the crew level exactly, up or down. Other targets are only ever raised:
	/// with crew level 12, a danger of 8 becomes 12 and a danger of 15 stays 15.
	/// </summary>
	public void RefreshMapTargetLevel()
	{
		int crewLevel = Singleton<CrewManager>.instance.GetCrewLevel();
		if (this.HasBoss(true))
		{
			this.targetDangerLevel = crewLevel;
		}
		else
		{
			this.targetDangerLevel = Mathf.Max(crewLevel, this.targetDangerLevel);
		}
	}

	/// <summary>
	/// Returns null for every type other than planet and market station.
	/// </summary>
	public MapTargetMarket GetMarket()
	{
		switch (this.mapTargetType)
		{
		case MapTargetType.planet:
			return ((PlanetTarget)this).market;
		case MapTargetType.marketStation:
			return ((MarketStationTarget)this).market;
		default:
			return null;
		}
	}

	public void SetAsVisited()
	{
		this.isPreviouslyVisited = true;
	}

	/// <summary>
	/// The claimed flag is set at once, but listeners hear about it only later through the
	/// coroutine. A quest that is not yet completed is marked completed.
	/// </summary>
	public virtual void ClaimThis()
	{
		this.targetClaimed = true;
		MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(this.ClaimSometimeInTheFuture());
		if (this.targetQuest != null && !this.targetQuest.completed)
		{
			this.targetQuest.SetCompleted(true);
		}
	}

	/// <summary>
	/// StartCoroutine runs this synchronously up to its first yield. If no GalaxyMap exists, the
	/// event fires immediately. Otherwise it waits at least one frame and then fires once the fog
	/// texture exists or the map has gone away.
	/// </summary>
	private IEnumerator ClaimSometimeInTheFuture()
	{
		if (GalaxyMap.instance != null)
		{
			do
			{
				yield return null;
			}
			while (!(GalaxyMap.instance == null) && !GalaxyMap.instance.fogTextureCreated);
		}
		if (this.OnClaimedChange != null)
		{
			this.OnClaimedChange(this, true);
		}
		yield break;
	}

	/// <summary>
	/// Unlike claiming, listeners are notified synchronously here. A completed quest is reopened
	/// and its collected item counts are cleared.
	/// </summary>
	public virtual void UnClaimThis()
	{
		this.targetClaimed = false;
		if (this.OnClaimedChange != null)
		{
			this.OnClaimedChange(this, false);
		}
		if (this.targetQuest != null && this.targetQuest.completed)
		{
			this.targetQuest.SetCompleted(false);
			this.targetQuest.SetCollectedItemCounts(null);
		}
	}

	/// <summary>
	/// Negative room IDs are ignored, so the -1 "no room" state can only be set by the constructor
	/// or by Reset.
	/// </summary>
	public void SetCurrentRoom(int room)
	{
		if (room >= 0)
		{
			this.currentRoom = room;
		}
	}

	public void SetAsStartingZone()
	{
		this.targetMapType = MapType.startingZone;
	}

	public bool HasRoomBeenAddedToMiniMap(int room)
	{
		return this.idToMinimapRoom.ContainsKey(room);
	}

	/// <summary>
	/// Reads from the ID dictionary, so a room that SetRoomState(int, false) removed from
	/// visitedRooms can still report as completed here.
	/// </summary>
	public bool GetRoomState(int room)
	{
		return this.idToMinimapRoom.ContainsKey(room) && this.idToMinimapRoom[room].completed;
	}

	/// <summary>
	/// Looks the room up by scanning visitedRooms. For true, it marks the room completed through
	/// the overload, which notifies listeners and refreshes completion. For false, it only drops
	/// the room from visitedRooms and leaves the dictionary entry in place. Returns false when no
	/// visited room has that ID.
	/// </summary>
	public bool SetRoomState(int room, bool completed)
	{
		MiniMapRoom minimapRoom = this.FindMiniMapRoomWithID(room);
		if (completed && minimapRoom != null)
		{
			this.SetRoomState(minimapRoom, true);
			return true;
		}
		if (!completed && minimapRoom != null)
		{
			this.visitedRooms.Remove(minimapRoom);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes only the dictionary entry; visitedRooms keeps its MiniMapRoom.
	/// </summary>
	public void ResetRoomState(int room)
	{
		if (this.idToMinimapRoom.ContainsKey(room))
		{
			this.idToMinimapRoom.Remove(room);
		}
	}

	/// <summary>
	/// Re-adding a known ID replaces the old entry but keeps its completed flag. For a new ID the
	/// flag comes from the live map's room, if a map and that room exist. The removal before Add
	/// keeps the dictionary Add from throwing on a duplicate key.
	/// </summary>
	public MiniMapRoom AddRoomToMiniMap(int ID, Rect roomDimensions, bool outsideRoom = false)
	{
		bool completed = false;
		if (this.idToMinimapRoom.ContainsKey(ID))
		{
			if (this.idToMinimapRoom[ID].completed)
			{
				completed = true;
			}
			this.visitedRooms.Remove(this.idToMinimapRoom[ID]);
			this.idToMinimapRoom.Remove(ID);
		}
		else if (MonoSingleton<IMap>.instance != null)
		{
			Room room = MonoSingleton<IMap>.instance.GetRoom(ID);
			if (room != null)
			{
				completed = room.IsRandomEventCompleted();
			}
		}
		MiniMapRoom miniMapRoom = new MiniMapRoom(ID, roomDimensions, outsideRoom);
		this.visitedRooms.Add(miniMapRoom);
		this.idToMinimapRoom.Add(ID, miniMapRoom);
		this.SetRoomState(miniMapRoom, completed);
		// Queued for the minimap to create its visuals, separately from the permanent visitedRooms
		// record.
		this.roomsToInstantiateOnMiniMap.Add(miniMapRoom);
		if (this.OnMiniMapRoomAdd != null)
		{
			this.OnMiniMapRoomAdd(miniMapRoom);
		}
		return miniMapRoom;
	}

	/// <summary>
	/// Doors are not de-duplicated; each call appends a new entry to both the seen list and the
	/// pending list.
	/// </summary>
	public MiniMapDoor AddDoorToMiniMap(Vector3 pos, bool isVirtual = false)
	{
		MiniMapDoor miniMapDoor = new MiniMapDoor(pos, isVirtual);
		this.seenDoors.Add(miniMapDoor);
		this.doorsToInstantiateOnMiniMap.Add(miniMapDoor);
		if (this.OnMiniMapDoorAdd != null)
		{
			this.OnMiniMapDoorAdd(miniMapDoor);
		}
		return miniMapDoor;
	}

	/// <summary>
	/// Linear scan that returns the first match, or null when no visited room has the ID.
	/// </summary>
	public MiniMapRoom FindMiniMapRoomWithID(int roomID)
	{
		foreach (MiniMapRoom miniMapRoom in this.visitedRooms)
		{
			if (miniMapRoom.ID == roomID)
			{
				return miniMapRoom;
			}
		}
		return null;
	}

	/// <summary>
	/// Completion percentage is refreshed from the live map only when one exists; otherwise the
	/// stored value is kept.
	/// </summary>
	public void SetRoomState(MiniMapRoom room, bool isCompleted)
	{
		room.SetState(isCompleted);
		if (this.OnMiniMapRoomStateChange != null)
		{
			this.OnMiniMapRoomStateChange(room, isCompleted);
		}
		if (MonoSingleton<IMap>.instance != null)
		{
			this.completionPercentage = MonoSingleton<IMap>.instance.GetCompletionPercentage();
		}
	}

	public void SetStartingRoom(int startRoomID)
	{
		this.currentRoom = startRoomID;
	}

	public void AddLoot(InventoryItem item, Vector3 pos, Vector3 rot, bool isSpinning)
	{
		// The cast to Vector2 drops the z coordinate, and only the Y rotation is stored.
		MapTargetLoot mapTargetLoot = new MapTargetLoot(item, (Vector2)pos, rot.y, isSpinning);
		this.lootList.Add(mapTargetLoot);
	}

	public void RemoveAllLoot()
	{
		this.lootList.Clear();
	}

	public void SetMapGenerated()
	{
		this.mapHasBeenGenerated = true;
	}

	public void AddElevator(int room, float platform)
	{
		MapTargetElevator elevator = new MapTargetElevator(room, platform);
		this.elevatorList.Add(elevator);
	}

	/// <summary>
	/// Returns the first elevator in that room, or null when there is none.
	/// </summary>
	public MapTargetElevator GetElevator(int room)
	{
		return this.elevatorList.Find((MapTargetElevator x) => x.room == room);
	}

	public void RemoveAllElevators()
	{
		this.elevatorList.Clear();
	}

	/// <summary>
	/// Ignores a door ID that is already recorded, keeping the first state. The byte-flag overload
	/// below appends without this check.
	/// </summary>
	public void AddDoor(int door, bool open, bool locked, bool blownUp)
	{
		MapTargetDoor mapTargetDoor = new MapTargetDoor(door, open, locked, blownUp);
		if (this.GetDoor(door) == null)
		{
			this.doorList.Add(mapTargetDoor);
		}
	}

	public void AddDoor(int door, byte doorFlags)
	{
		MapTargetDoor mapTargetDoor = new MapTargetDoor(door, doorFlags);
		this.doorList.Add(mapTargetDoor);
	}

	public void AddDestroyable(ushort roomID, byte destroyableID)
	{
		MapTargetDestroyableObject destroyable = new MapTargetDestroyableObject(roomID, destroyableID);
		this.destroyableObjectList.Add(destroyable);
	}

	public MapTargetDoor GetDoor(int door)
	{
		return this.doorList.Find((MapTargetDoor x) => x.door == door);
	}

	public void RemoveAllDoors()
	{
		this.doorList.Clear();
	}

	/// <summary>
	/// A null event leaves any existing quest in place and returns it unchanged.
	/// </summary>
	public MapTargetQuest SetQuest(EventData eventData, QuestGiverType questGiver, bool completed = false, bool recentlyRequested = true, int seed = 0, int questLevel = 0)
	{
		if (eventData != null)
		{
			this.targetQuest = new MapTargetQuest(eventData, this, questGiver, completed, recentlyRequested, seed, questLevel);
		}
		return this.targetQuest;
	}

	/// <summary>
	/// Never replaces an existing quest. The company and the primordial giver draw from different
	/// event tables. Returns null and logs an error when no table or event can be produced.
	/// </summary>
	public MapTargetQuest GenerateRandomQuest(QuestGiverType questGiver)
	{
		if (this.targetQuest != null)
		{
			return this.targetQuest;
		}
		EventTable eventTable = EventTable.CreateForMap(this, (questGiver == QuestGiverType.theCompany) ? "company_quests" : "primordial_quests");
		if (eventTable != null)
		{
			EventData randomItem = eventTable.GetRandomItem();
			if (randomItem != null)
			{
				this.targetQuest = new MapTargetQuest(randomItem, this, questGiver, false, true, 0, 0);
				return this.targetQuest;
			}
		}
		Debug.LogError(string.Concat(new object[]
		{
			"Could not create a valid quest for target '",
			this.targetName,
			"' (level ",
			this.mapGenerationInitialDangerLevel,
			")!"
		}));
		return null;
	}

	/// <summary>
	/// Keeps any existing quest. Returns null, without logging, when the named event does not
	/// exist.
	/// </summary>
	public MapTargetQuest SetRandomQuest(string questName, QuestGiverType questGiver, int seed, int level, bool completed)
	{
		if (this.targetQuest != null)
		{
			return this.targetQuest;
		}
		EventData eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(questName);
		if (eventData != null)
		{
			this.targetQuest = new MapTargetQuest(eventData, this, questGiver, completed, true, seed, level);
			return this.targetQuest;
		}
		return null;
	}

	/// <summary>
	/// Matches on both room ID and container ID. Containers with no recorded entry count as
	/// unopened.
	/// </summary>
	public bool HasLootContainerBeenOpened(RoomLootContainer container)
	{
		foreach (MapLootContainer mapLootContainer in this.lootContainerList)
		{
			if (container.room.roomID == mapLootContainer.room && container.id == mapLootContainer.id)
			{
				return mapLootContainer.opened;
			}
		}
		return false;
	}

	public void SetRewardChest(MapTarget.RewardChest chest)
	{
		this.targetRewardChest = chest;
	}

	/// <summary>
	/// The prefab comes from GameManager when it exists and from MapPrefabList otherwise, indexed
	/// by the map type's numeric value. numTypes is returned when the prefab has no OutsideMap
	/// component.
	/// </summary>
	public OutsideZoneType GetDeterministicZoneType()
	{
		OutsideMap outsideMap = ((MonoSingletonMultiScene<GameManager>.instance != null) ? MonoSingletonMultiScene<GameManager>.instance.mapPrefabs[(int)this.targetMapType] : MonoSingleton<MapPrefabList>.instance.mapPrefabs[(int)this.targetMapType]).GetComponent<OutsideMap>();
		if (outsideMap == null)
		{
			return OutsideZoneType.numTypes;
		}
		return outsideMap.zoneType;
	}

	public InsideRoomType GetDeterministicBunkerType()
	{
		GameObject original = (MonoSingletonMultiScene<GameManager>.instance != null) ? MonoSingletonMultiScene<GameManager>.instance.mapPrefabs[(int)this.targetMapType] : MonoSingleton<MapPrefabList>.instance.mapPrefabs[(int)this.targetMapType];
		OutsideMap outsideMap = original.GetComponent<OutsideMap>();
		if (outsideMap == null)
		{
			return InsideRoomType.any;
		}
		InsideRoomType result = InsideRoomType.cyborgBunkerLegacy;
		// Seeding the shared random state with the map seed and restoring it afterwards makes the
		// same seed always pick the same bunker type, without disturbing other random draws.
		Utils.BeginRandom(this.mapSeed);
		result = outsideMap.insideRoomTypes.GetRandom(false);
		Utils.EndRandom();
		return result;
	}

	/// <summary>
	/// Unclaims first so listeners are told and the quest is reopened before the remaining state is
	/// wiped. The pending minimap lists, the generated flag, the reward chest and the seed are left
	/// as they are.
	/// </summary>
	public void Reset()
	{
		if (this.claimed)
		{
			this.UnClaimThis();
		}
		this.visitedRooms.Clear();
		this.idToMinimapRoom.Clear();
		this.seenDoors.Clear();
		this.lootList.Clear();
		this.creditsList.Clear();
		this.lootContainerList.Clear();
		this.elevatorList.Clear();
		this.doorList.Clear();
		this.destroyableObjectList.Clear();
		this.isPreviouslyVisited = false;
		this.currentRoom = -1;
		if (this.quest != null)
		{
			this.quest.ResetState();
		}
	}

	public virtual void OnInspected()
	{
	}

	public virtual void UpdateTarget()
	{
	}

	public const ushort VeryHighAndUnlikelyID = 9999;

	protected string mapTargetName;

	protected int mapSeed;

	protected MapTargetType mapTargetType;

	protected MapType targetMapType;

	protected int targetPopulation;

	protected int targetDangerLevel;

	protected int targetMapGenerationInitialDangerLevel;

	private bool targetClaimed;

	protected int targetIcon;

	protected int posX;

	protected int posY;

	/// <summary>
	/// Shared across all targets and managed only through GenerateValues, ClearAbyss and
	/// ChooseAbyss.
	/// </summary>
	private static MapTarget closestTargetToShip = null;

	private float startDistanceToShip;

	protected float completionPercentage;

	protected bool isMarketAvailable;

	/// <summary>
	/// Starts as invalid, so HasBoss and HasPotentialBoss stay false until SetBoss assigns a type.
	/// </summary>
	protected BossType targetBossType = BossType.invalid;

	protected bool actuallySpawnsBoss;

	protected bool isPreviouslyVisited;

	protected int currentRoom;

	protected List<MiniMapRoom> visitedRooms;

	/// <summary>
	/// Rooms waiting for the minimap to build them; AddRoomToMiniMap appends here, and Reset does
	/// not clear this list.
	/// </summary>
	internal List<MiniMapRoom> roomsToInstantiateOnMiniMap;

	protected List<MiniMapDoor> seenDoors;

	internal List<MiniMapDoor> doorsToInstantiateOnMiniMap;

	/// <summary>
	/// Mirrors visitedRooms keyed by room ID, but the two can fall out of step through
	/// SetRoomState(int, false) and ResetRoomState.
	/// </summary>
	public Dictionary<int, MiniMapRoom> idToMinimapRoom;

	protected List<MapTargetLoot> lootList;

	protected List<MapTargetLoot> creditsList;

	protected List<MapLootContainer> lootContainerList;

	protected List<MapTargetElevator> elevatorList;

	protected List<MapTargetDoor> doorList;

	protected List<MapTargetDestroyableObject> destroyableObjectList;

	protected MapTargetQuest targetQuest;

	protected bool mapHasBeenGenerated;

	/// <summary>
	/// Last ID handed out; the constructor increments it, SetID raises it, and ResetIDCounter sets
	/// it back to 0.
	/// </summary>
	protected static int curID;

	protected int targetID;

	private MapTarget.RewardChest targetRewardChest;

	private int numArtifactsToBeGenerated;

	public bool mapRevealed;

	public bool toBeRemoved;

	public MapTarget.OnMinimapRoomAddCB OnMiniMapRoomAdd;

	public MapTarget.OnMinimapDoorAddCB OnMiniMapDoorAdd;

	public MapTarget.OnMinimapRoomStateChangeCB OnMiniMapRoomStateChange;

	/// <summary>
	/// Records a quest reward chest placed in a room, with its own seed. The used flag is not set
	/// by the constructor and starts false.
	/// </summary>
	public class RewardChest
	{
		public RewardChest(QuestRewardType type, QuestGiverType giver, ushort roomID, bool isOpened, int chestSeed)
		{
			this.rewardType = type;
			this.questGiver = giver;
			this.room = roomID;
			this.opened = isOpened;
			this.seed = chestSeed;
		}

		public QuestRewardType rewardType;

		public QuestGiverType questGiver;

		public ushort room;

		public bool opened;

		public bool used;

		public int seed;
	}

	public delegate void DelegateClaimedChange(MapTarget target, bool claimed);

	public delegate void OnMinimapRoomAddCB(MiniMapRoom room);

	public delegate void OnMinimapDoorAddCB(MiniMapDoor door);

	public delegate void OnMinimapRoomStateChangeCB(MiniMapRoom room, bool completed);
}
