/*
 * Builds an outside map for one zone as a horizontal strip of rooms. GenerateMap is a coroutine
 * seeded from mapSeed. It picks a bunker tile map and lays out runs of outside rooms that
 * alternate with either hand-placed corridors and rooms or one converted tile-map bunker. It links
 * neighbours with doors, can attach a boss room at one end, then instantiates everything and adds
 * lighting and effects. GenerateVirtualRooms, ConvertMapNodesToActualRooms and
 * CreateNewRoomManually all append to roomList, and two dictionaries map tile rooms to Room
 * objects and back for the door and link-room logic. Random.seed is saved and restored around each
 * yield, and the effect parameters cached by GetRandomParameters drive end props, spot lights and
 * camera effects in combat mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OutsideMap : GameMap
{
	/// <summary>
	/// Zone variant chosen by GetZonePrefabs; InstantiateEndProps reads its endingProps and returns
	/// early when that array is null or empty.
	/// </summary>
	public BackgroundElementContainer outsidePrefabs;
	/// <summary>
	/// Candidate effect parameter sets for the zone, filled by GetZonePrefabs; GetRandomParameters
	/// picks one of them and caches it.
	/// </summary>
	public MapImageEffectParameterContainer[] imageEffectParameters;
	/// <summary>
	/// Cookie texture given to every spot light that InstantiateLights creates.
	/// </summary>
	public Texture outsideLightCookie;

	public OutsideZoneType zoneType;

	/// <summary>
	/// Themes for manually placed corridors and rooms, indexed by randomBunkerZone; a non-tutorial
	/// inside run indexes it, so it needs at least one entry.
	/// </summary>
	public List<InsideRoomType> insideRoomTypes;

	/// <summary>
	/// Bunker theme taken from mapTarget at the start of GenerateMap; it decides which node
	/// textures load and the pixel size used for the tile map.
	/// </summary>
	public InsideRoomType bunkerType
	{
		get { return bunkerRoomType; }
	}
	private InsideRoomType bunkerRoomType;

	/// <summary>
	/// Passed to SetCritterType for every outside room in the strip and for every room made by
	/// CreateNewRoomManually.
	/// </summary>
	public string critterType;

	private bool isSurfaceInstantiated;

	/// <summary>
	/// Becomes true only through CompleteSurface.
	/// </summary>
	public bool surfaceInstantiated
	{
		get { return isSurfaceInstantiated; }
	}

	/// <summary>
	/// The two entrance-type tile rooms, the one with the smaller x first; set by
	/// FindEnterExitRooms and used to offset the tile map and to join it to the outside strip.
	/// </summary>
	private TileMapRoom entranceRoom;
	private TileMapRoom exitRoom;
	/// <summary>
	/// Room object built from entranceRoom, looked up in GenerateMap; stays null when that lookup
	/// fails.
	/// </summary>
	public Room bunkerEntranceRoom
	{
		get { return actualEntranceRoom; }
	}
	private Room actualEntranceRoom;
	private MapImageEffectParameterContainer usedParameters;
	/// <summary>
	/// Null until GetRandomParameters runs; InstantiateEndProps, InstantiateLights and
	/// SetMapParameters all read fields through it.
	/// </summary>
	public MapImageEffectParameterContainer effectParameters
	{
		get { return usedParameters; }
	}

	/// <summary>
	/// True when the boss for mapTarget has a positive overrideRoomWidth; FindFittingBossRoom
	/// writes 1 into that field, after which this reports true for that boss type.
	/// </summary>
	public bool bossOverridesRoom
	{
		get { return MonoSingleton<BossData>.instance.Get(mapTarget.bossType).overrideRoomWidth > 0.0f; }
	}

	/// <summary>
	/// World offset at which the converted tile map was placed; every tile room position and tile
	/// door position has it added.
	/// </summary>
	private float nodeMapOffsetX;
	private float nodeMapOffsetY;
	/// <summary>
	/// Ensures at most one tile-map bunker per map even when several nodeMapBunker runs are rolled.
	/// </summary>
	private bool bunkerPlaced;

	/// <summary>
	/// Feature of the current inside run; featureChosen is cleared when an outside run ends, so the
	/// next inside run rolls again.
	/// </summary>
	private bool featureChosen;
	private OutsideFeatureType feature;

	// Prevent outside zone from changing color when new game is made.

	private int overrideMapVariationIndex = -1;
	/// <summary>
	/// Variant index for GetZonePrefabs: any negative value, including the initial -1, picks a
	/// random variant, and a non-negative value must be a valid index into the zone's prefab array.
	/// </summary>
	public int overrideMapVariation {
		get { return overrideMapVariationIndex; }
		set { overrideMapVariationIndex = value; }
	}

	/// <summary>
	/// Index into insideRoomTypes for the current run's theme; CreateNewRoomManually also uses it,
	/// so boss rooms take the last theme rolled, or index 0 if none was.
	/// </summary>
	private int randomBunkerZone;

	/// <summary>
	/// Set by coin flip in CreateBossVirtualRooms; decides which end gets the boss and which way
	/// SetStartRoom scans.
	/// </summary>
	protected bool bossRoomLeft;
	
	/// <summary>
	/// Spot lights made by InstantiateLights, kept so OnDestroy can destroy them.
	/// </summary>
	private List<GameObject> lightObjectList;

	/// <summary>
	/// Waits for the manager to load the zone's prefabs, then picks one variant by override or at
	/// random, and sets the zone's effect parameter list and floor decal values. Any zone not
	/// listed, tutorialForest included, falls into the forest case. Example: with
	/// overrideMapVariation -1 and three snow variants, Random.Range(0, 3) returns 0, 1 or 2.
	/// </summary>
	public IEnumerator GetZonePrefabs()
	{
		yield return StartCoroutine(MonoSingletonMultiScene<MapPrefabManager>.instance.LoadOutsideMapPrefabs(zoneType));

		switch (zoneType)
		{
			case OutsideZoneType.palmDesert:

				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.palmDesertOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.palmDesertOutsidePrefabs[Random.Range(0, 
					                                                           MonoSingletonMultiScene<MapPrefabManager>.instance.palmDesertOutsidePrefabs.Length)];
				}

				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.palmDesertOutsideParameters;
				floorDecalZ = 5.0009f;
				floorDecalExtraFloorHeight = 0.21f;
				break;
			case OutsideZoneType.snow:

				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.snowOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.snowOutsidePrefabs[Random.Range(0, 
					                                                      MonoSingletonMultiScene<MapPrefabManager>.instance.snowOutsidePrefabs.Length)];
				}

				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.snowOutsideParameters;
				floorDecalZ = 5.001f;
				floorDecalExtraFloorHeight = 0.35f;
				break;
			case OutsideZoneType.ruinedCity:

				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.ruinedCityOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.ruinedCityOutsidePrefabs[Random.Range(0, 
					                                                              MonoSingletonMultiScene<MapPrefabManager>.instance.ruinedCityOutsidePrefabs.Length)];
				}

				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.ruinedCityOutsideParameters;
				floorDecalZ = 5.001f;
				floorDecalExtraFloorHeight = 0.35f;
				break;
			case OutsideZoneType.mushroomForest:

				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.mushroomForestOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.mushroomForestOutsidePrefabs[Random.Range(0, 
					                                                                MonoSingletonMultiScene<MapPrefabManager>.instance.mushroomForestOutsidePrefabs.Length)];
				}

				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.mushroomForestOutsideParameters;
				floorDecalZ = 2.5f;
				floorDecalExtraFloorHeight = 0.35f;
				break;
			case OutsideZoneType.trychForest:

				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.trychForestOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.trychForestOutsidePrefabs[Random.Range(0, 
					                                                                MonoSingletonMultiScene<MapPrefabManager>.instance.trychForestOutsidePrefabs.Length)];
				}

				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.trychForestOutsideParameters;
				floorDecalZ = 5.001f;
				floorDecalExtraFloorHeight = 0.35f;
				break;
			case OutsideZoneType.abyss:

				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.abyssOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.abyssOutsidePrefabs[Random.Range(0,
					                                                                MonoSingletonMultiScene<MapPrefabManager>.instance.abyssOutsidePrefabs.Length)];
				}

				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.abyssOutsideParameters;
				floorDecalZ = 5.0010f;
				floorDecalExtraFloorHeight = 0.35f;
				break;
			case OutsideZoneType.asteroid:
				
				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.asteroidOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.asteroidOutsidePrefabs[Random.Range(0, 
					                                                                   MonoSingletonMultiScene<MapPrefabManager>.instance.asteroidOutsidePrefabs.Length)];
				}
				
				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.asteroidOutsideParameters;
				floorDecalZ = 5.001f;
				floorDecalExtraFloorHeight = 0.35f;
				break;
			// forest shares the default branch, so any unlisted zone gets forest prefabs,
			// parameters and decal values.
			case OutsideZoneType.forest:
			default:

				//Get a random outside beginning type if overrideMapVariation < 0, otherwise get overrideMapVariation.
				if (overrideMapVariation >= 0) {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.forestOutsidePrefabs[overrideMapVariation];
				} else {
					outsidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.forestOutsidePrefabs[Random.Range(0, 
					                                                              MonoSingletonMultiScene<MapPrefabManager>.instance.forestOutsidePrefabs.Length)];
				}		
						
				imageEffectParameters = MonoSingletonMultiScene<MapPrefabManager>.instance.forestOutsideParameters;
				floorDecalZ = 5.0009f;
				floorDecalExtraFloorHeight = 0.05f;
				break;
		}
	}

	/// <summary>
	/// Only desert and snow have their own ambience; every other zone, listed or not, gets forest.
	/// </summary>
	public AmbienceSound GetZoneAmbience()
	{
		switch (zoneType)
		{
			case OutsideZoneType.palmDesert:
				return AmbienceSound.desert;
			case OutsideZoneType.snow:
				return AmbienceSound.snow;
			case OutsideZoneType.forest:
			case OutsideZoneType.ruinedCity:
			case OutsideZoneType.mushroomForest:
			case OutsideZoneType.tutorialForest:
				return AmbienceSound.forest;
			default:
				return AmbienceSound.forest;
		}
	}

	/// <summary>
	/// Picks one parameter set lazily and caches it, so repeated calls return the same set for this
	/// map's lifetime. An empty array logs an error and returns null without caching anything. The
	/// array must already be filled, which GetZonePrefabs does.
	/// </summary>
	public MapImageEffectParameterContainer GetRandomParameters()
	{
		if (imageEffectParameters.Length < 1)
		{
			Debug.LogError("outside zone materials count < 1");
			return null;
		}

		if (usedParameters == null)
		{
			usedParameters = imageEffectParameters[Random.Range(0, imageEffectParameters.Length)];
		}

		return usedParameters;
	}

	/// <summary>
	/// Runs the base cleanup, then destroys the spot lights, but only in combat mode; in other
	/// scenes the list is left as it is.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		bool combatMode = MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;
		
		// Delete the spotlights only if this is the game scene.

		if (combatMode && lightObjectList != null) {

			// Destroying the object, but not the variable. Set each gameobject to be "null" in the list so that
			// we know that the object has been destroyed.

			for (int i = 0; i < lightObjectList.Count; ++i) {
				Destroy (lightObjectList[i]);
				// Nulling each slot marks that light as gone while the list and its count stay the
				// same.
				lightObjectList[i] = null;
			}
		}
	}

	/// <summary>
	/// Picks the room the player starts in and records it as the original start as well.
	/// tutorialForest, abyss and asteroid always start at roomList[0]. On boss maps the scan moves
	/// away from the boss end; otherwise an outside room at either end is preferred, then a random
	/// outside room, then a random room of type room. An empty list logs an error and leaves both
	/// fields unchanged.
	/// </summary>
	public override void SetStartRoom()
	{
		if (roomList.Count == 0)
		{
			Debug.LogError("IMap::SetStartRoom: No rooms added");
			return;
		}

		if (zoneType == OutsideZoneType.tutorialForest ||
		    zoneType == OutsideZoneType.abyss || 
		    zoneType == OutsideZoneType.asteroid)
		{
			mapStartRoom = roomList[0];
			mapOriginalStartRoom = mapStartRoom;
			return;
		}

		// bossRoomLeft is set by CreateBossVirtualRooms, so on boss maps that method must run
		// first, as it does in GenerateMap.
		if (hasBoss)
		{
			if (bossRoomLeft)
			{
				// Scans indices Count-3 down to 1 and takes the first outside room it meets, the
				// rightmost in that range; the last two entries match the two rooms
				// CreateBossVirtualRooms adds. If none is outside, mapStartRoom keeps its earlier
				// value.
				for (int i = rooms.Count - 3; i > 0; i--)
				{
					if (rooms[i].type == RoomType.outside)
					{
						mapStartRoom = rooms[i];
						mapOriginalStartRoom = mapStartRoom;
						break;
					}
				}
			}
			else
			{
				// Scans from index 0 up to Count-4 and takes the leftmost outside room, away from
				// a boss attached at the right end.
				for (int i = 0; i < rooms.Count - 3; i++)
				{
					if (rooms[i].type == RoomType.outside)
					{
						mapStartRoom = rooms[i];
						mapOriginalStartRoom = mapStartRoom;
						break;
					}
				}
			}
		}
		else
		{
			if (roomList[0].type == RoomType.outside && roomList[roomList.Count - 1].type == RoomType.outside)
			{
				// Random.Range(0, 100) yields 0 to 99, so values 0 to 49 pick the first room: an
				// even split between the two ends.
				if (Random.Range(0, 100) < 50)
					mapStartRoom = roomList[0];
				else
					mapStartRoom = roomList[(roomList.Count - 1)];
			}
			else if (roomList[(roomList.Count - 1)].type == RoomType.outside)
				mapStartRoom = roomList[(roomList.Count - 1)];
			else if (roomList[0].type == RoomType.outside)
				mapStartRoom = roomList[0];
			else
			{
				// Up to 70 random draws looking for an outside room; the last draw is kept even if
				// none matched.
				int tries = 0;
				Room outsideRoom;

				do
				{
					outsideRoom = roomList[Random.Range(0, roomList.Count)];
					tries++;
				}
				while (outsideRoom.type != RoomType.outside && tries < 70);

				// A room of type room is accepted as a fallback; any other type starts a second
				// search of up to 70 draws for a room, and the last draw is used whatever its
				// type.
				if (outsideRoom.type == RoomType.outside || outsideRoom.type == RoomType.room)
				{
					mapStartRoom = outsideRoom;
				}
				else
				{
					int tries2 = 0;
					Room roomRoom;

					do
					{
						roomRoom = roomList[Random.Range(0, roomList.Count)];
						tries2++;
					}
					while (roomRoom.type != RoomType.room && tries2 < 70);

					mapStartRoom = roomRoom;
				}
			}

			mapOriginalStartRoom = mapStartRoom;
		}
	}

	#region POSIX tilemap stuff

	/// <summary>
	/// Chooses the bunker tile map node and, on first generation only, fixes mapTarget's initial
	/// danger level and artifact count. Nodes are drawn at random until one has no more rooms than
	/// dangerRadius.
	/// </summary>
	private void BuildTileMap()
	{
		tileMapNodes = new List<YetAnotherMapNode>();

		TileMapNodeCondition[] conditions = new TileMapNodeCondition[] {TileMapNodeCondition.noConnection, TileMapNodeCondition.noConnection, TileMapNodeCondition.noConnection, 
			TileMapNodeCondition.noConnection, TileMapNodeCondition.noConnection, TileMapNodeCondition.noConnection};

		// 1000 works as no limit for level 8 and up, since only levels 1 to 7 lower it below.
		int dangerRadius = 1000;
		// Runs only while the stored level is 0, so later generations of the same target reuse the
		// first level and artifact count. The level is the higher of the target's danger level and
		// the content level. Example: level 9 gives 5 artifacts, level 12 gives 6 and level 30
		// gives 8.
		if (mapTarget.mapGenerationInitialDangerLevel == 0)
		{
			mapTarget.mapGenerationInitialDangerLevel = Mathf.Max(mapTarget.dangerLevel, Singleton<SettingsManager>.instance.GetContentLevel());
			if (mapTarget.mapGenerationInitialDangerLevel == 1)
				mapTarget.artifactsToBeGenerated = 2;
			else if(mapTarget.mapGenerationInitialDangerLevel == 2)
				mapTarget.artifactsToBeGenerated = 2;
			else if(mapTarget.mapGenerationInitialDangerLevel == 3)
				mapTarget.artifactsToBeGenerated = 3;
			else if(mapTarget.mapGenerationInitialDangerLevel == 4)
				mapTarget.artifactsToBeGenerated = 3;
			else if(mapTarget.mapGenerationInitialDangerLevel == 5)
				mapTarget.artifactsToBeGenerated = 4;
			else if(mapTarget.mapGenerationInitialDangerLevel == 6)
				mapTarget.artifactsToBeGenerated = 4;
			else if(mapTarget.mapGenerationInitialDangerLevel == 7)
				mapTarget.artifactsToBeGenerated = 4;
			else if(mapTarget.mapGenerationInitialDangerLevel == 8)
				mapTarget.artifactsToBeGenerated = 4;
			else if (mapTarget.mapGenerationInitialDangerLevel < 11)
				mapTarget.artifactsToBeGenerated = 5;
			else if (mapTarget.mapGenerationInitialDangerLevel < 15)
				mapTarget.artifactsToBeGenerated = 6;
			else if (mapTarget.mapGenerationInitialDangerLevel < 25)
				mapTarget.artifactsToBeGenerated = 7;
			else
				mapTarget.artifactsToBeGenerated = 8;
		}

		// Levels 1 to 7 map to a radius of level plus 4; for example, level 3 allows nodes with at
		// most 7 rooms.
		if (mapTarget.mapGenerationInitialDangerLevel == 1)
			dangerRadius = 5;

		if (mapTarget.mapGenerationInitialDangerLevel == 2)
			dangerRadius = 6;

		if (mapTarget.mapGenerationInitialDangerLevel == 3)
			dangerRadius = 7;
		
		if (mapTarget.mapGenerationInitialDangerLevel == 4)
			dangerRadius = 8;
		
		if (mapTarget.mapGenerationInitialDangerLevel == 5)
			dangerRadius = 9;
		
		if (mapTarget.mapGenerationInitialDangerLevel == 6)
			dangerRadius = 10;
		
		if (mapTarget.mapGenerationInitialDangerLevel == 7)
			dangerRadius = 11;
		
		TileMapNode node;
		int tries = 0;
		
		do
		{
			// Every 150 rejected draws loosen the limit by one room, so the loop can end even when
			// no node fits the starting radius; each draw passes six noConnection conditions.
			node = MapNodeLoader.instance.GetRandomNode(false, conditions);
			tries++;
			if (tries > 150)
			{
				tries = 0;
				dangerRadius++;
			}
		} while (node.roomCount > dangerRadius);

		// tileMapNodes holds exactly one node, and later code always reads tileMapNodes[0].
		tileMapNodes.Add(new YetAnotherMapNode(node));

		Debug.Log("Using tilemap: " + node.textureID + ", seed: " + seed + ", map type: " + zoneType + ", level: " + mapTarget.mapGenerationInitialDangerLevel);
	}

	/// <summary>
	/// Expects the node to hold exactly two entrance rooms: the one with the smaller x becomes
	/// entranceRoom and the other becomes exitRoom. More than two logs an error and uses the first
	/// two found; fewer than two logs an error and returns without setting either.
	/// </summary>
	private void FindEnterExitRooms()
	{
		TileMapRoom[] exitRooms = tileMapNodes[0].node.rooms.FindAll(delegate(TileMapRoom x) { return (x.type == TileMapRoomType.entrance); }).ToArray();

		if (exitRooms.Length > 2)
			Debug.LogError ("Too many entrance rooms in the tile map!");
		if (exitRooms.Length < 2) {
			Debug.LogError ("Too few (" + exitRooms.Length + ") entrance rooms in the tile map!");
			return;
		}

		if (exitRooms [0].x < exitRooms [1].x) {
			entranceRoom = exitRooms [0];
			exitRoom = exitRooms [1];
		} else {
			entranceRoom = exitRooms [1];
			exitRoom = exitRooms [0];
		}
	}

	#endregion

	/// <summary>
	/// Only tutorialForest gets fixed tables: room index i uses tutforest_room plus i+1, except
	/// that indices 1 and 2 switch to their x variants once the matching tutorial flag is set.
	/// Every other zone keeps the tables set while its rooms were created.
	/// </summary>
	private void SetEventTables()
	{
		if (zoneType == OutsideZoneType.tutorialForest)
		{
			for (int i = 0; i < roomList.Count; i++)
			{
				if (i == 1 && TutorialManager.instance.hasIdentifiedCapacitor)
				{	
					roomList[i].SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetTable("tutforest_room2x"));
				}
				else if (i == 2 && TutorialManager.instance.hasTeleportedWithDevice)
				{
					roomList[i].SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetTable("tutforest_room3x"));
				}
				else
				{
					roomList[i].SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetTable("tutforest_room" + (i + 1)));
				}
			}

			return;
		}
	}

	/// <summary>
	/// Coroutine that builds the whole map from mapSeed and must be run with StartCoroutine. Its
	/// stages run in a fixed order: bunker type and node textures, tile map and loot tables, room
	/// layout and optional boss rooms, start room and danger map, doors and events, zone prefabs,
	/// room instantiation, minimap, then PostGenerateMap and OnMapLoadComplete. In the meta game
	/// scene the start room, danger map, zone prefabs and room instantiation are skipped.
	/// </summary>
	public override IEnumerator GenerateMap(int mapSeed)
	{
		int tempSeed = 0;

		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}

		bool combatMode = MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;

		this.seed = mapSeed;
		// Seeding the global generator makes every later random draw, and so the layout, follow
		// from mapSeed.
		Random.seed = this.seed;

		if (Singleton<NetDebug>.instance != null && combatMode)
			Singleton<NetDebug>.instance.MapLoadBegin();

		//Get the bunker prefabs before loading the node map, because we need the correct pixel height.
		bunkerRoomType = mapTarget.GetDeterministicBunkerType();
		// abyss and asteroid maps use no bunker tile map, so no node textures or pixel size are
		// set for them here.
		if (mapTarget.mapType != MapType.abyss && mapTarget.mapType != MapType.asteroid)
			mapNodeTextures = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)bunkerRoomType].mapNodeTextures;

		// With the any theme the pixel size is the mean of the side wall height and the elevator
		// car width; otherwise it is the theme's wall width.
		if (bunkerRoomType == InsideRoomType.any)
			MapNodeLoader.instance.SetPixelSizeInWorldUnits((prefabDimensions[(int)SpaceStationRoomElementType.sideWall].height 
			                                                 + prefabDimensions[(int)SpaceStationRoomElementType.elevatorCar].width) / 2.0f);
		else if (mapTarget.mapType != MapType.abyss && mapTarget.mapType != MapType.asteroid)
			MapNodeLoader.instance.SetPixelSizeInWorldUnits((MonoSingletonMultiScene<MapPrefabManager>.instance.
			                                                 GetPrefabDimensions(bunkerRoomType, InsidePrefabs.wall)).width);

		MapNodeLoader.instance.SetDebugTrace(base.name, 0);

		if (mapNodeTextures != null)
			MapNodeLoader.instance.LoadNodes(mapNodeTextures);

		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}

		//Randomize game again to get the same random values
		tempSeed = Random.seed;
		// Yielding lets other code run and draw random numbers for a frame; restoring the saved
		// seed afterwards keeps the generation sequence as it was.
		yield return null;
		Random.seed = tempSeed;

		if (Singleton<NetDebug>.instance != null && combatMode)
			Singleton<NetDebug>.instance.MapLoadStep();

		if (mapTarget.mapType != MapType.abyss && mapTarget.mapType != MapType.asteroid)
		{
			BuildTileMap(); //only after we have initialized the mapTarget, we can proceed (carefull if you touch rng before this)
		}
		else if (mapTarget.mapGenerationInitialDangerLevel == 0)
		{
			// abyss and asteroid skip BuildTileMap, so their initial danger level is fixed here by
			// the same rule before the loot tables are parsed.
			mapTarget.mapGenerationInitialDangerLevel = Mathf.Max(mapTarget.dangerLevel, Singleton<SettingsManager>.instance.GetContentLevel());
		}
		MonoSingletonMultiScene<LootTableHandler>.instance.ParseLootTables(mapTarget.mapGenerationInitialDangerLevel);

		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		if (mapTarget.mapType != MapType.abyss && mapTarget.mapType != MapType.asteroid)
		{
			FindEnterExitRooms();

			// Shifts the node so its entrance room's corner sits at the origin;
			// ConvertMapNodesToActualRooms then adds nodeMapOffsetX, which places that entrance
			// where the bunker begins in the strip. Example: an entrance at (3, 2) gives an offset
			// of (-3, -2).
			tileMapNodes[0].SetNodeOffset(-entranceRoom.rect.x, -entranceRoom.rect.y);
		}

		//Randomize game again to get the same random values
		tempSeed = Random.seed;
		yield return null;
		Random.seed = tempSeed;

		if (Singleton<NetDebug>.instance != null && combatMode)
			Singleton<NetDebug>.instance.MapLoadStep();

		// Lays out the strip; the tile map is converted into rooms only if a nodeMapBunker run is
		// rolled in it.
		GenerateVirtualRooms();
		// Boss rooms are added after the strip so that they can attach to either end of it.
		if (hasBoss)
			CreateBossVirtualRooms();

		try
		{
			// This lookup can throw, for example when the tile map was never converted into rooms;
			// the catch logs the failure and leaves actualEntranceRoom null.
			actualEntranceRoom = tileMapRoomLinkRoom[tileMapNodes[0]][entranceRoom];
		}
		catch
		{
			Debug.Log("Can't set actualEnteranceRoom");
		}

		if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			SetStartRoom();
			CreateDangerMap();
		}

		CreateLockedDoors();
		// Integer division: 23 rooms pass 4, and fewer than 5 rooms pass 0.
		SetSpecialEnemyMaxCoun(rooms.Count / 5);

		SetEventTables();
		SetupFirstEncounters();
		Utils.BeginRandom(); //don't fool random
		yield return StartCoroutine(GenerateEvents());
		Utils.EndRandom(); //stop don't fooling random

		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}

		//Randomize game again to get the same random values
		tempSeed = Random.seed;
		yield return null;
		Random.seed = tempSeed;

		if (Singleton<NetDebug>.instance != null && combatMode)
			Singleton<NetDebug>.instance.MapLoadStep();

		if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			// Zone prefabs load only when a GameManager exists and the scene is not the meta game,
			// unlike the nearby checks, which also pass when no GameManager exists.
			yield return StartCoroutine(GetZonePrefabs());
		}

		PreInstantiate();

		if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			if (roomList.Count > 0)
			{
				// Room 0 is instantiated first; the loop then makes passes over the list until
				// every room reports instantiated, counting the finished ones on each pass.
				yield return StartCoroutine(roomList[0].Instantiate(roomList[0]));

				int numRoomsInstantiated = 0;

				do
				{
					numRoomsInstantiated = 0;
					foreach (Room room in roomList)
					{
						if (room.instantiated)
						{
							numRoomsInstantiated++;
						}
						else
						{
							yield return StartCoroutine(room.Instantiate(room));
						}
					}
				}
				while (numRoomsInstantiated < roomList.Count);
			}

			if(LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}

			//Randomize game again to get the same random values
			tempSeed = Random.seed;
			yield return null;
			Random.seed = tempSeed;

			if (Singleton<NetDebug>.instance != null && combatMode)
				Singleton<NetDebug>.instance.MapLoadStep();

			if(LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}

			//Randomize game again to get the same random values
			tempSeed = Random.seed;
			yield return null;
			Random.seed = tempSeed;

			if (Singleton<NetDebug>.instance != null && combatMode)
				Singleton<NetDebug>.instance.MapLoadStep();
			
			// Copies the minimap doors into the pending list only when that list is empty, so the
			// same doors are not queued twice.
			if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map.miniMapDoors.Count > 0 && Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Count == 0)
			{
				foreach (MiniMapDoor door in Singleton<MapManager>.instance.map.miniMapDoors)
				{
					Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Add(door);
				}
			}
			
			foreach (Room room in roomList)
			{
				// Indexes every room by its integer roomID.
				roomTable.Add((int)room.roomID, room);
			}
			
			if(LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}
			
			//Randomize game again to get the same random values
			tempSeed = Random.seed;
			yield return null;
			Random.seed = tempSeed;

			if (Singleton<NetDebug>.instance != null && combatMode)
				Singleton<NetDebug>.instance.MapLoadStep();
		}

		// Without a reveal only visited rooms go on the minimap; a revealed map queues every
		// stored minimap room instead.
		if (mapTarget == null || !mapTarget.mapRevealed)
		{
			foreach (Room room in roomList)
			{
				if (room.visited)
				{
				    Singleton<MapManager>.instance.map.AddRoomToMiniMap(room.roomID, room.boundaries, room.isOutsideRoom);
			    }
			}
		}
		else
		{
			foreach (MiniMapRoom mmRoom in mapTarget.miniMapRooms)
			{
				mapTarget.roomsToInstantiateOnMiniMap.Add(mmRoom);
			}
		}

		PostGenerateMap();

		// This flag is set after the minimap step, so a reveal from this tech takes effect on a
		// later generation, not on this one.
		if (mapTarget != null && TechTree.host.neutRadDetect.achieved)
		{
			mapTarget.mapRevealed = true;
		}

		if(MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			// Runs only when a GameManager exists and the scene is not the meta game.
			MonoSingleton<TeleportFailureHandler>.instance.HandleFailure();
		}

		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}

		OnMapLoadComplete();

		if (Singleton<NetDebug>.instance != null && combatMode)
			Singleton<NetDebug>.instance.MapLoadEnd();
	}

	/// <summary>
	/// Lays out the map left to right, stepping an x cursor i by the width of each room placed.
	/// Runs of 1 to 3 outside rooms alternate with runs of 1 or 3 inside slots, and each inside run
	/// rolls a feature that either places manual corridors and rooms or converts the tile-map
	/// bunker at the cursor. Outside rooms then share one event table, tile doors become Door
	/// objects, and each pair of neighbours in roomList is linked.
	/// </summary>
	private void GenerateVirtualRooms()
	{
		float defaultRoomWidth = 5.76f;
		float roomWidth = defaultRoomWidth;

		// Random.Range with ints excludes the upper bound, so this gives 1 to 3 outside rooms; the
		// tutorial always gets 4.
		int outsideRoomsNum = (zoneType == OutsideZoneType.tutorialForest) ? 4 : Random.Range(1, 4);
		int corridorsAndRoomsNum = 0;
		int firstIndexToChangeTableRoom = 0;
		EventTableTemplate roomTable = null;
		EventTableTemplate corridorTable = null;

		if (zoneType == OutsideZoneType.abyss)
			outsideRoomsNum = 2;
		if (zoneType == OutsideZoneType.asteroid)
			outsideRoomsNum = 1;

		randomBunkerZone = 0;
		// Example: level 1 gives 33, clamped to 35; level 10 gives 60; level 25 gives 105, clamped
		// to 100.
		mapWidth = Mathf.Clamp(30 + mapTarget.mapGenerationInitialDangerLevel * 3, 35, 100);

		if (zoneType == OutsideZoneType.abyss) {
			//Only 2 outside rooms, both 2x2 thus fitting a single tile in the abyss tile map.
			mapWidth = 20.34f;
		}
		if (zoneType == OutsideZoneType.asteroid) {
			//Only 1 room necessary for 2nd zone to be 100% safe.
			mapWidth = 23.0f;
		}
		
		// The loop bound is copied here, so width growth during the loop does not lengthen the
		// strip.
		float mapWidthInRooms = mapWidth;
		bool roomLessThanTwoRoomsLeft = Random.Range(0, 100) > 50;
		InsideRoomElementContainer tmpWallContainer = null;

		for (float i = 0; i < mapWidthInRooms; i+=roomWidth)
		{
			GameObject roomObject = null;

			// Inside slots are placed only while the run count is positive and the zone is not
			// tutorialForest, abyss or asteroid; those zones place only outside rooms.
			if (zoneType != OutsideZoneType.tutorialForest && zoneType != OutsideZoneType.abyss && zoneType != OutsideZoneType.asteroid && corridorsAndRoomsNum > 0)
			{
				if (!featureChosen)
				{
					//a 50% chance will be biased towards random, but also it allows much cooler level designs.
					if (!featureChosen)
					{
						// Values 51 to 99 out of 0 to 99 give manualRooms; values 0 to 50 give
						// nodeMapBunker.
						feature = (Random.Range(0, 100) > 50) ? OutsideFeatureType.manualRooms: OutsideFeatureType.nodeMapBunker;
						featureChosen = true;
					}
					
					//Get a random room theme.
					randomBunkerZone = Random.Range(0, insideRoomTypes.Count);
					
					// Tables are fetched only for manual rooms in combat mode, and the theme is
					// rerolled up to 20 times while it is a mine.
					if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode && feature == OutsideFeatureType.manualRooms)
					{
						//Make sure that the room does not end up being a mine.
						for (int test = 0; insideRoomTypes[randomBunkerZone] == InsideRoomType.mine && test < 20; test++)
						{
							randomBunkerZone = Random.Range(0, insideRoomTypes.Count);
						}
						
						roomTable = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.room, zoneType, insideRoomTypes[randomBunkerZone], false);
						corridorTable = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.corridor, zoneType, insideRoomTypes[randomBunkerZone], false);
					}
				}
				
				// In the tutorial galaxy, slots 2 and 3 of a run use a default width of 2.0
				// instead of 5.76.
				if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
				{
					if (corridorsAndRoomsNum == 2 || corridorsAndRoomsNum == 3)
						defaultRoomWidth = 2.0f;
					else
						defaultRoomWidth = 5.76f;
				}
				
				tmpWallContainer = null;
				
				switch (feature)
				{
				case OutsideFeatureType.none:
				default:

						// The none feature places nothing: it uses up one slot and moves the
						// cursor back by defaultRoomWidth before the loop adds roomWidth.
						corridorsAndRoomsNum--;

						i -= defaultRoomWidth; //We have not actually instantiated anything!

						if (corridorsAndRoomsNum == 0 && outsideRoomsNum == 0)
							outsideRoomsNum = Random.Range(1, 4);

						continue; //Go directly to next iteration.
				case OutsideFeatureType.manualRooms:
					// Even counts place corridors and odd counts place rooms; runs start at 1 or 3
					// and count down, so a run of 3 places room, corridor, room.
					if (corridorsAndRoomsNum % 2 == 0)
					{
						// A corridor that would pass the end of the strip is dropped together with
						// the rest of its pair, and an outside run is rolled if nothing else is
						// pending.
						if ((i + defaultRoomWidth) > mapWidthInRooms)
						{
							i -= roomWidth;
							corridorsAndRoomsNum -= 2;

							if (corridorsAndRoomsNum == 0 && outsideRoomsNum == 0)
								outsideRoomsNum = Random.Range(1, 4);
							
							continue;
						}
						
						roomObject =
							(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetCorridorPrefab(insideRoomTypes[randomBunkerZone]), new Vector3(i, 0, 0), Quaternion.identity);
						
						Room tmpRoom = roomObject.GetComponent<Room>();
						roomObject.name = "actual corridor (room) " + tmpRoom.roomID;
						tmpRoom.ForceRoomType(RoomType.corridor);
						if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
							tmpRoom.SetEventTableTemplate(corridorTable);
						SetupInsideCorridor(insideRoomTypes[randomBunkerZone], tmpRoom);
					}
					else
					{
						Room tmpRoom;

						// firstIndexToChangeTableRoom holds the run's starting count, so it equals
						// 1 only in one-room runs; there the zone's cave replaces the normal room,
						// and ruinedCity uses imperiumSafeHouse unless Random.Range(0, 100) is
						// below 5.
						if (zoneType == OutsideZoneType.ruinedCity && firstIndexToChangeTableRoom == 1)
						{
							InsideRoomType roomtype = (Random.Range(0, 100) < 5)? insideRoomTypes[randomBunkerZone]: InsideRoomType.imperiumSafeHouse;
						
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab(roomtype), new Vector3(i, 0, 0), Quaternion.identity);
						
							tmpRoom = roomObject.GetComponent<Room>();
							roomObject.name = "actual room (room) " + tmpRoom.roomID;
							if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
								tmpRoom.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.room, zoneType, roomtype, false));
							SetupInsideRoom(roomtype, tmpRoom);
						}
						else if (zoneType == OutsideZoneType.palmDesert && firstIndexToChangeTableRoom == 1)
						{
							InsideRoomType roomtype = InsideRoomType.desertCave;
						
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab(roomtype), new Vector3(i, 0, 0), Quaternion.identity);
						
							tmpRoom = roomObject.GetComponent<Room>();
							roomObject.name = "actual room (room) " + tmpRoom.roomID;
							if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
								tmpRoom.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.room, zoneType, roomtype, false));
							SetupInsideRoom(roomtype, tmpRoom);
							// The cave's element container supplies its size further down and may
							// widen the map.
							tmpWallContainer = ((InsideRoom)tmpRoom).elementContainer;
						}
						else if (zoneType == OutsideZoneType.mushroomForest && firstIndexToChangeTableRoom == 1)
						{
							InsideRoomType roomtype = InsideRoomType.gloriousCave;
						
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab(roomtype), new Vector3(i, 0, 0), Quaternion.identity);
						
							tmpRoom = roomObject.GetComponent<Room>();
							roomObject.name = "actual room (room) " + tmpRoom.roomID;
							if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
								tmpRoom.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.room, zoneType, roomtype, false));
							SetupInsideRoom(roomtype, tmpRoom);
							tmpWallContainer = ((InsideRoom)tmpRoom).elementContainer;
						}
						else if (zoneType == OutsideZoneType.snow && firstIndexToChangeTableRoom == 1)
						{
							InsideRoomType roomtype = InsideRoomType.snowCave;
							
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab(roomtype), new Vector3(i, 0, 0), Quaternion.identity);
							
							tmpRoom = roomObject.GetComponent<Room>();
							roomObject.name = "actual room (room) " + tmpRoom.roomID;
							if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
								tmpRoom.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.room, zoneType, roomtype, false));
							SetupInsideRoom(roomtype, tmpRoom);
							tmpWallContainer = ((InsideRoom)tmpRoom).elementContainer;
							Debug.Log("Settasin elementti containerin: " + tmpWallContainer);
						}
						else if (zoneType == OutsideZoneType.forest && firstIndexToChangeTableRoom == 1)
						{
							InsideRoomType roomtype = InsideRoomType.forestCave;
							
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab(roomtype), new Vector3(i, 0, 0), Quaternion.identity);
							
							tmpRoom = roomObject.GetComponent<Room>();
							roomObject.name = "actual room (room) " + tmpRoom.roomID;
							if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
								tmpRoom.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.room, zoneType, roomtype, false));
							SetupInsideRoom(roomtype, tmpRoom);
							tmpWallContainer = ((InsideRoom)tmpRoom).elementContainer;
							Debug.Log("Settasin elementti containerin: " + tmpWallContainer);
						}
						else
						{
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab(insideRoomTypes[randomBunkerZone]), new Vector3(i, 0, 0), Quaternion.identity);
							
							tmpRoom = roomObject.GetComponent<Room>();
							roomObject.name = "actual room (room) " + tmpRoom.roomID;
							if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
								tmpRoom.SetEventTableTemplate(roomTable);
							SetupInsideRoom(insideRoomTypes[randomBunkerZone], tmpRoom);
						}
						
						// Keeps a 12-unit margin past a cave room. Example: i 40, a 10-wide cave
						// and mapWidth 45 give 50 > 33, so mapWidth becomes 62.
						if (tmpWallContainer != null && i + tmpWallContainer.roomWidthInWorldUnits > mapWidth - 12.0f)
						{
							mapWidth = (i + tmpWallContainer.roomWidthInWorldUnits) + 12.0f;
							pMapSize = new Vector2(mapWidth, mapHeight);
						}
						tmpRoom.ForceRoomType(RoomType.room);
					}
						
					// When a run's last slot is used and no outside rooms are pending, a new
					// outside run of 1 to 3 rooms is rolled.
					corridorsAndRoomsNum--;

					if (corridorsAndRoomsNum == 0 && outsideRoomsNum == 0)
						outsideRoomsNum = Random.Range(1, 4);
						
					break;
				case OutsideFeatureType.nodeMapBunker:
					corridorsAndRoomsNum--;
					
					// Only the first nodeMapBunker run converts the tile map; later ones use up
					// their slots without placing anything.
					if (!bunkerPlaced)
					{
						nodeMapOffsetX = i;
						nodeMapOffsetY = 0.0f;
						
						ConvertMapNodesToActualRooms();
						bunkerPlaced = true;
						
						// Moves the cursor to the bunker's right end, less defaultRoomWidth before
						// the loop's own step. Example: an entrance at x 2 and a 4-wide exit at x
						// 20 give i += 22 - 5.76.
						i += exitRoom.rect.x + exitRoom.rect.width - entranceRoom.rect.x - defaultRoomWidth;
						
						if (i > mapWidth - 12.0f)
						{
							mapWidth = i + 12.0f;
							pMapSize = new Vector2(mapWidth, mapHeight);
						}
					}
					else
						i -= defaultRoomWidth;
						
					if (corridorsAndRoomsNum == 0 && outsideRoomsNum == 0)
						outsideRoomsNum = Random.Range(1, 4);
							
					continue;
				}
			}
			else if (outsideRoomsNum > 0)
			{
				// Outside rooms always come from roomPrefabs[0].
				roomObject =
					(GameObject)Instantiate(roomPrefabs[0], new Vector3(i, 0, 0), Quaternion.identity);
				
				OutsideRoom tmpRoom = roomObject.GetComponent<OutsideRoom>();
				roomObject.name = "outside virtual room " + tmpRoom.roomID;
				tmpRoom.ForceRoomType(RoomType.outside);
				
				outsideRoomsNum--;
					
				// When an outside run ends, the feature is reset and a new inside run starts; its
				// starting count is kept in firstIndexToChangeTableRoom.
				if (outsideRoomsNum == 0 && corridorsAndRoomsNum == 0)
				{
					featureChosen = false;

					// Random.Range(1, 3) gives 1 or 2, so the count is 1 or 3; it is always odd,
					// so each inside run begins and ends with a room.
					corridorsAndRoomsNum = Random.Range(1, 3) * 2 - 1;
					firstIndexToChangeTableRoom = corridorsAndRoomsNum;
				}
			}
			else
			{
				// tutorialForest, abyss and asteroid stop here once their fixed outside rooms are
				// placed, because those zones never start an inside run.
				break;
			}

			if (roomObject == null)
				break;

			if (InitGame.mapContainer != null)
				roomObject.transform.parent = InitGame.mapContainer.transform;
			
			Room r = roomObject.GetComponent<Room>();
			r.SetParentMap(this);

			Rect rect;
			// A themed corridor is 3 to 5 wall widths wide and 2 high. Example: a 0.96 wall gives
			// widths of 2.88, 3.84 or 4.8 and a height of 1.92.
			if (r.type == RoomType.corridor)
			{
				float width = defaultRoomWidth;
				float height = MapNodeLoader.pixelUnits * 2.0f;

				if (insideRoomTypes[randomBunkerZone] != InsideRoomType.any)
				{
					width = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomTypes[randomBunkerZone], InsidePrefabs.wall).width * Random.Range (3, 6);
					height = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomTypes[randomBunkerZone], InsidePrefabs.wall).width * 2.0f;
				}
				
				rect = new Rect(i, 0, width, height);
				roomWidth = width;
			}
			else if (r.type == RoomType.room)
			{
				float width = defaultRoomWidth;
				float height = MapNodeLoader.pixelUnits * 4.0f;

				// imperiumSafeHouse rooms are 3 by 3 walls, caves take their container's size,
				// boss rooms with an override take the boss size, and the rest are 3 to 5 walls
				// each way.
				if (insideRoomTypes[randomBunkerZone] != InsideRoomType.any)
				{
					if (((InsideRoom)r).insideRoomType == InsideRoomType.imperiumSafeHouse)
					{
						width = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomTypes[randomBunkerZone], InsidePrefabs.wall).width * 3;
						height = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomTypes[randomBunkerZone], InsidePrefabs.wall).width * 3;
					}
					else if (((InsideRoom)r).insideRoomType == InsideRoomType.desertCave ||
					         ((InsideRoom)r).insideRoomType == InsideRoomType.gloriousCave ||
							 ((InsideRoom)r).insideRoomType == InsideRoomType.snowCave ||
					         ((InsideRoom)r).insideRoomType == InsideRoomType.forestCave)
					{
						width = tmpWallContainer.roomWidthInWorldUnits;
						height = tmpWallContainer.roomHeightInWorldUnits;
					}
					else if (r.hasBoss && bossOverridesRoom)
					{
						width = MonoSingleton<BossData>.instance.Get(r.boss).overrideRoomWidth;
						height = MonoSingleton<BossData>.instance.Get(r.boss).overrideRoomHeight;
					}
					else
					{
						width = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomTypes[randomBunkerZone], InsidePrefabs.wall).width * Random.Range (3, 6);
						height = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomTypes[randomBunkerZone], InsidePrefabs.wall).width * Random.Range (3, 6);
					}
				}
				else
				{
					width = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(SpaceStationRoomElementType.sideWall).width * Random.Range (3, 6);
					height = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(SpaceStationRoomElementType.sideWall).width * Random.Range (3, 6);
				}
				
				rect = new Rect(i, 0, width, height);
				roomWidth = width;
			}
			else if (zoneType == OutsideZoneType.abyss) {
				//Only 2 outside rooms, both 2x2 thus fitting a single tile in the abyss tile map.
				if (outsideRoomsNum == 1)
					defaultRoomWidth = 6.234f;
				else
					defaultRoomWidth = 14.306f;
				// outsideRoomsNum was already decremented, so the first abyss room sees 1 and is a
				// 6.234 square, and the second sees 0 and is a 14.306 square.
				rect = new Rect (i, 0, defaultRoomWidth, defaultRoomWidth);
				roomWidth = defaultRoomWidth;
			} else if (zoneType == OutsideZoneType.asteroid) {
				// The single asteroid room is a square as wide as the map.
				defaultRoomWidth = mapWidth;
				rect = new Rect (i, 0, defaultRoomWidth, defaultRoomWidth);
				roomWidth = defaultRoomWidth;
				r.ForceRoomType(RoomType.outside);
			} else {
				rect = new Rect(i, 0, defaultRoomWidth, defaultRoomWidth);
				roomWidth = defaultRoomWidth;
			}
			
			// Each room is sized, generated and given the atlas size before it is added; outside
			// the meta game it also keeps its visited state from MapManager.
			r.SetDimensions(rect);
			r.Generate();
			r.SetTextureSizeInWorldUnits(atlasSizeInWorlUnits);

			if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
			{
				if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(r.roomID))
				{
					r.visited = true;
				}
			}

			if (r == null)
				Debug.Log ("what happen?! room null");
			roomList.Add(r);
			roomCount++;
		}

		//Assign different event tables for the rooms.
		EventTableTemplate defaultOutsideTable = null;
		// Every outside room shares one outside table, drawn once in combat mode; the critter type
		// is set in every scene.
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			defaultOutsideTable = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.outside, zoneType, InsideRoomType.any, false);
		}

		foreach (Room r in roomList)
		{
			if (r.type == RoomType.outside)
			{
				if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
				{
					r.SetEventTableTemplate(defaultOutsideTable);
				}
				r.SetCritterType(critterType);
			}
			else {
					// Rooms built from the tile map get one Door per tile door, with the tile
					// position moved into world space by the node and bunker offsets.
					if (roomLinkTileMapRoom != null && r.parentNode != null && roomLinkTileMapRoom[r.parentNode].ContainsKey (r))
					{
						//Logic for the tile doors.
						TileMapRoom tmpRoom = roomLinkTileMapRoom [r.parentNode] [r];
					
						foreach (TileMapDoor door in tmpRoom.doors)
						{
							Room rs = tileMapRoomLinkRoom [r.parentNode] [door.rooms [0]];
							Room rsd = tileMapRoomLinkRoom [r.parentNode] [door.rooms [1]];
						
							if (!tileMapNodes[0].node.rooms.Contains (door.rooms [0]) || !tileMapNodes[0].node.rooms.Contains(door.rooms [1]))
							{
								Debug.Log("ei kontainoidu");
							}
							
							Door d = new Door(new Vector2(door.pos.x + r.parentNode.offsetX + nodeMapOffsetX,
							                              door.pos.y + r.parentNode.offsetY + nodeMapOffsetY),
	                                                      rs,
	                                                      rsd,
	                                                      false);
							r.doors.Add(d);
						}
					}
			}
		}

		// Links each pair of neighbours in roomList. Two outside rooms get a virtual door at the
		// left room's right edge. An outside room next to the tile map connects to the mapped
		// entrance or exit room instead of its list neighbour.
		for (int i = 0; i < roomList.Count - 1; i++)
		{
			Door d = null;
			
			if (roomList[i].type == RoomType.outside && roomList[i + 1].type == RoomType.outside)
			{
				d = new Door(new Vector3(roomList[i].boundaries.max.x, 0, 0), roomList[i], roomList[i + 1], true);
				roomList[i].doors.Add(d);
				roomList[i + 1].doors.Add(d);
			}
			else if (roomList[i].type == RoomType.outside)
			{
				if (roomLinkTileMapRoom != null && roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[i + 1]))
				{
					d = new Door(new Vector3(roomList[i].boundaries.max.x, 0, 0), roomList[i], tileMapRoomLinkRoom[tileMapNodes[0]][entranceRoom], false);
					roomList[i].doors.Add(d);
					tileMapRoomLinkRoom[tileMapNodes[0]][entranceRoom].doors.Add(d);
				}
				else
				{
					// Next to a manual inside room, the door's virtual flag comes from that room's
					// doorsVirtual.
					d = new Door(new Vector3(roomList[i].boundaries.max.x, 0, 0), roomList[i], roomList[i + 1], ((InsideRoom)roomList[i + 1]).doorsVirtual);
					roomList[i].doors.Add(d);
					roomList[i + 1].doors.Add(d);
				}
			}
			else if (roomList[i + 1].type == RoomType.outside)
			{
				if (roomLinkTileMapRoom != null && roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[i]))
				{
					// The door sits at the exit room's right edge: its x plus its width.
					d = new Door(new Vector3(tileMapRoomLinkRoom[tileMapNodes[0]][exitRoom].boundaries.x + tileMapRoomLinkRoom[tileMapNodes[0]][exitRoom].boundaries.width, 0, 0), 
					                     tileMapRoomLinkRoom[tileMapNodes[0]][exitRoom], roomList[i + 1], false);
					tileMapRoomLinkRoom[tileMapNodes[0]][exitRoom].doors.Add(d);
					roomList[i + 1].doors.Add(d);
				}
				else
				{
					d = new Door(new Vector3(roomList[i].boundaries.max.x, 0, 0), roomList[i], roomList[i + 1], ((InsideRoom)roomList[i]).doorsVirtual);
					roomList[i].doors.Add(d);
					roomList[i + 1].doors.Add(d);
				}
			}
			else if (roomList[i].type != RoomType.outside && roomList[i + 1].type != RoomType.outside)
			{
				// Two inside neighbours are linked only when neither is a tile-map room, or when
				// there is no tile map; tile rooms get their inner doors from the tile data above.
				if (roomLinkTileMapRoom != null && !roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[i]) && !roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[i + 1]))
				{
					d = new Door(new Vector3(roomList[i].boundaries.max.x, 0, 0), roomList[i], roomList[i + 1], false);
					roomList[i].doors.Add(d);
					roomList[i + 1].doors.Add(d);
				}
				else if (roomLinkTileMapRoom == null)
				{
					d = new Door(new Vector3(roomList[i].boundaries.max.x, 0, 0), roomList[i], roomList[i + 1], false);
					roomList[i].doors.Add(d);
					roomList[i + 1].doors.Add(d);
				}
			}
		}

		// Rewrites the map size with the final width, which includes any growth made during the
		// loop.
		pMapSize = new Vector2(mapWidth, mapHeight);
	}

	/// <summary>
	/// Adds two rooms at one end of the strip, chosen by coin flip: an outside spacer next to the
	/// room from FindLinkRoom, then the boss room beyond it, each joined by a door. The boss room
	/// is outside or of type room as the boss data requires, and uses override sizes when they are
	/// positive. On the left end pMapMinX is lowered to the leftmost room; on the right end
	/// mapWidth grows to keep a 12-unit margin.
	/// </summary>
	protected void CreateBossVirtualRooms()
	{
		BossDataContainer bossData = MonoSingleton<BossData>.instance.Get(mapTarget.bossType);
		Room linkRoom = null;

		bossRoomLeft = Utils.FlipCoin(0.5f);

		linkRoom = FindLinkRoom();

		Door door = null;
		float roomWidth = 5.76f;
		float roomHeight = 5.76f;

		if (bossRoomLeft)
		{
			// Rooms on the left are placed at the link room's x minus their own width, so that
			// their right edge meets it.
			Room virtualRoom = CreateNewRoomManually(linkRoom.boundaries.x - roomWidth, roomWidth, roomHeight, RoomType.outside);

			bool virtualDoors = false;

			if (linkRoom.type != RoomType.outside)
			{
				virtualDoors = ((InsideRoom)linkRoom).elementContainer.virtualDoors;
			}

			// The door is virtual when the link room is outside or its element container has
			// virtualDoors.
			door = new Door(new Vector3(linkRoom.boundaries.x, 0, 0), virtualRoom, linkRoom, (virtualDoors || linkRoom.type == RoomType.outside));
			virtualRoom.doors.Add(door);
			linkRoom.doors.Add(door);

			if (bossData.roomRequirement == RoomType.outside)
			{
				roomWidth = (bossData.overrideRoomWidth > 0.0f)? bossData.overrideRoomWidth: 5.76f;

				Room room = CreateNewRoomManually(virtualRoom.boundaries.x - roomWidth, roomWidth, roomHeight, RoomType.outside);
				
				door = new Door(new Vector3(virtualRoom.boundaries.x, 0, 0), room, virtualRoom, true);
				room.doors.Add(door);
				virtualRoom.doors.Add(door);
				
				room.SetBoss(bossData.type);
				bossRoom = room;
			}
			else if (bossData.roomRequirement == RoomType.room)
			{
				// Boss rooms of type room default to a 4.8 square; outside boss rooms default to
				// 5.76 wide and keep the spacer's 5.76 height.
				roomWidth = (bossData.overrideRoomWidth > 0.0f)? bossData.overrideRoomWidth: 4.8f;
				roomHeight = (bossData.overrideRoomHeight > 0.0f)? bossData.overrideRoomHeight: 4.8f;

				Room room = CreateNewRoomManually(virtualRoom.boundaries.x - roomWidth, roomWidth, roomHeight, RoomType.room);
				
				if (bossData.backgroundRequirement != InsideRoomType.any)
					((InsideRoom)room).SetRoomType(bossData.backgroundRequirement);
				
				door = new Door(new Vector3(virtualRoom.boundaries.x, 0, 0), room, virtualRoom, false);
				room.doors.Add(door);
				virtualRoom.doors.Add(door);
				
				room.SetBoss(bossData.type);
				bossRoom = room;
			}
			foreach (Room r in rooms) {

				// Tracks the smallest left edge, so the map bounds include the rooms just added on
				// the left.
				if (r.boundaries.x < pMapMinX) {
					pMapMinX = r.boundaries.x;
				}

			}
		}
		else
		{
			Room virtualRoom = CreateNewRoomManually(linkRoom.boundaries.max.x, roomWidth, roomHeight, RoomType.outside);

			bool virtualDoors = false;
			
			if (linkRoom.type != RoomType.outside)
			{
				virtualDoors = ((InsideRoom)linkRoom).elementContainer.virtualDoors;
			}
			
			door = new Door(new Vector3(linkRoom.boundaries.max.x, 0, 0), linkRoom, virtualRoom, (virtualDoors || linkRoom.type == RoomType.outside));
			virtualRoom.doors.Add(door);
			linkRoom.doors.Add(door);

			Room lastRoom = null;

			if (bossData.roomRequirement == RoomType.outside)
			{
				roomWidth = (bossData.overrideRoomWidth > 0.0f)? bossData.overrideRoomWidth: 5.76f;

				Room room = CreateNewRoomManually(virtualRoom.boundaries.max.x, roomWidth, roomHeight, RoomType.outside);
				
				door = new Door(new Vector3(virtualRoom.boundaries.max.x, 0, 0), virtualRoom, room, true);
				virtualRoom.doors.Add(door);
				room.doors.Add(door);
				
				room.SetBoss(bossData.type);
				lastRoom = room;
				bossRoom = lastRoom;
			}
			else if (bossData.roomRequirement == RoomType.room)
			{
				roomWidth = (bossData.overrideRoomWidth > 0.0f)? bossData.overrideRoomWidth: 4.8f;
				roomHeight = (bossData.overrideRoomHeight > 0.0f)? bossData.overrideRoomHeight: 4.8f;

				Room room = CreateNewRoomManually(virtualRoom.boundaries.max.x, roomWidth, roomHeight, RoomType.room);
				
				if (bossData.backgroundRequirement != InsideRoomType.any)
					((InsideRoom)room).SetRoomType(bossData.backgroundRequirement);
				
				door = new Door(new Vector3(virtualRoom.boundaries.max.x, 0, 0), virtualRoom, room, false);
				virtualRoom.doors.Add(door);
				room.doors.Add(door);
				
				room.SetBoss(bossData.type);
				lastRoom = room;
				bossRoom = lastRoom;
			}

			//If the last room is too small, change map width.
			if (lastRoom.boundaries.max.x > mapWidth - 12.0f)
			{
				// Example: a boss room ending at 70 with mapWidth 60 passes 70 > 48, so mapWidth
				// becomes 82.
				mapWidth = lastRoom.boundaries.max.x + 12.0f;
				pMapSize = new Vector2(mapWidth, mapHeight);
			}
		}
	}

	/// <summary>
	/// Creates one room at x with the given size: outside rooms come from roomPrefabs[0] and inside
	/// rooms use the current randomBunkerZone theme. The room is generated, gets back its visited
	/// state and is appended to roomList. Whatever its type, it gets a freshly drawn outside event
	/// table in combat mode and the outside critter type.
	/// </summary>
	protected Room CreateNewRoomManually(float x, float width, float height, RoomType roomtype)
	{
		GameObject roomObject = null;
		Room r = null;

		Rect rect;

		if (roomtype == RoomType.outside)
		{
			roomObject = (GameObject)Instantiate(roomPrefabs[0], new Vector3(x, 0, 0), Quaternion.identity);
			
			OutsideRoom tmpRoom = roomObject.GetComponent<OutsideRoom>();
			roomObject.name = "outside virtual room " + tmpRoom.roomID;
			tmpRoom.ForceRoomType(RoomType.outside);
			r = roomObject.GetComponent<Room>();
			r.SetParentMap(this);
			rect = new Rect(x, 0, width, height);
			r.SetDimensions(rect);
		}
		else
		{
			roomObject = (GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab(insideRoomTypes[randomBunkerZone]), new Vector3(x, 0, 0), Quaternion.identity);

			r = roomObject.GetComponent<Room>();
			roomObject.name = "actual room (room) " + r.roomID;
			SetupInsideRoom(insideRoomTypes[randomBunkerZone], r);
			r.ForceRoomType(RoomType.room);
			r.SetParentMap(this);
			rect = new Rect(x, 0, width, height);
			r.SetDimensions(rect);
		}

		r.Generate();
		r.SetTextureSizeInWorldUnits(atlasSizeInWorlUnits);

		if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(r.roomID))
			{
			    r.visited = true;
		    }
		}
		if (r == null)
			Debug.Log ("what happen?! room null");
		roomList.Add(r);
		roomCount++;

		EventTableTemplate defaultOutsideTable = null;
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			defaultOutsideTable = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.outside, zoneType, InsideRoomType.any, false);
		}
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			r.SetEventTableTemplate(defaultOutsideTable);
		}
		r.SetCritterType(critterType);

		return r;
	}

	/// <summary>
	/// Returns the room the boss rooms attach to. On the chosen side it returns the list's end room
	/// if that room is outside. Otherwise it uses the tile map's entrance or exit room when that
	/// room is in the mapping and has exactly one door, and falls back to the end of the list.
	/// </summary>
	private Room FindLinkRoom()
	{
		if (bossRoomLeft)
		{
			if (rooms[0].type == RoomType.outside)
				return rooms[0];
			
			if(entranceRoom == null)
				return rooms[0];
			
			if (tileMapRoomLinkRoom == null)
				return rooms[0];
			
			if (!tileMapRoomLinkRoom[tileMapNodes[0]].ContainsKey(entranceRoom))
				return rooms[0];
			
			if (tileMapRoomLinkRoom[tileMapNodes[0]][entranceRoom].doors.Count == 1)
			{
				return tileMapRoomLinkRoom[tileMapNodes[0]][entranceRoom];
			}
			else
			{
				return rooms[0];
			}
		}
		else
		{
			if (rooms[rooms.Count - 1].type == RoomType.outside)
				return rooms[rooms.Count - 1];
			
			if(exitRoom == null)
				return rooms[rooms.Count - 1];
			
			if (tileMapRoomLinkRoom == null)
				return rooms[rooms.Count - 1];
			
			if (!tileMapRoomLinkRoom[tileMapNodes[0]].ContainsKey(exitRoom))
				return rooms[rooms.Count - 1];
			
			if (tileMapRoomLinkRoom[tileMapNodes[0]][exitRoom].doors.Count == 1)
			{
				return tileMapRoomLinkRoom[tileMapNodes[0]][exitRoom];
			}
			else
			{
				return rooms[rooms.Count - 1];
			}
		}
	}

	/// <summary>
	/// Sets the flag that surfaceInstantiated reports.
	/// </summary>
	public void CompleteSurface()
	{
		isSurfaceInstantiated = true;
	}

	/// <summary>
	/// Turns every tile map room into a Room placed at its tile position plus the node offset plus
	/// nodeMapOffsetX and nodeMapOffsetY, and records each pair in both lookup dictionaries. Rooms
	/// and entrances become slope rooms when they have stairs and plain rooms otherwise; corridors
	/// and elevators use their own prefabs. In combat mode all rooms of one kind share a single
	/// table drawn once per call.
	/// </summary>
	protected override void ConvertMapNodesToActualRooms()
	{
		GameObject roomObject = null;

		bool combatMode = MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;
		
		// Both dictionaries are rebuilt on each call; later code finds a Room from a TileMapRoom,
		// and the reverse, through them.
		roomLinkTileMapRoom = new Dictionary<YetAnotherMapNode, Dictionary<Room, TileMapRoom>>();
		tileMapRoomLinkRoom = new Dictionary<YetAnotherMapNode, Dictionary<TileMapRoom, Room>>();

		atlasSprite = Sprite.Create(atlas, new Rect(0, 0, atlas.width, atlas.height), Vector2.zero);
		 
		// The atlas size in world units is the sprite's bounds width and height, and every room
		// below receives it.
		atlasSizeInWorlUnits = new Vector2(atlasSprite.bounds.max.x - atlasSprite.bounds.min.x,
		                                   atlasSprite.bounds.max.y - atlasSprite.bounds.min.y);

		int bunkerZoneIndex = (int)mapTarget.GetDeterministicBunkerType();

		EventTableTemplate room = null;
		EventTableTemplate slopeRoom = null;
		EventTableTemplate corridor = null;
		EventTableTemplate elevator = null;

		if (combatMode)
		{
			room = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.room, zoneType, (InsideRoomType)bunkerZoneIndex, false);
			slopeRoom = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.slopeRoom, zoneType, (InsideRoomType)bunkerZoneIndex, false);
			corridor = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.corridor, zoneType, (InsideRoomType)bunkerZoneIndex, false);
			elevator = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(RoomType.elevator, zoneType, (InsideRoomType)bunkerZoneIndex, false);
		}

		foreach (YetAnotherMapNode node in tileMapNodes)
		{
			roomLinkTileMapRoom[node] = new Dictionary<Room, TileMapRoom>();
			tileMapRoomLinkRoom[node] = new Dictionary<TileMapRoom, Room>();

			// Nodes without data still get empty dictionaries before they are skipped, so lookups
			// by node find an entry.
			if (node.node == null) continue;
			
			//Create room prefabs at positions based on the stuff written on the map.
			foreach (TileMapRoom mapRoom in node.node.rooms)
			{
				switch (mapRoom.type)
				{
					case TileMapRoomType.room:
					case TileMapRoomType.entrance:
						if (mapRoom.hasStairs)
						{
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetSlopePrefab((InsideRoomType)bunkerZoneIndex), new Vector3(mapRoom.x + node.offsetX + nodeMapOffsetX, mapRoom.y + node.offsetY + nodeMapOffsetY, 0), Quaternion.identity);
							
							Room tmpRoom = roomObject.GetComponent<Room>();

							roomObject.name = "room (room) " + tmpRoom.roomID;

							SetupInsideSlopeRoom((InsideRoomType)bunkerZoneIndex, tmpRoom);
							if (combatMode)
							{
								tmpRoom.SetEventTableTemplate(slopeRoom);
							}
						}
						else
						{
							roomObject =
								(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomPrefab((InsideRoomType)bunkerZoneIndex), new Vector3(mapRoom.x + node.offsetX + nodeMapOffsetX, mapRoom.y + node.offsetY + nodeMapOffsetY, 0), Quaternion.identity);
							
							Room tmpRoom = roomObject.GetComponent<Room>();
							
							roomObject.name = "room (room) " + tmpRoom.roomID;

							SetupInsideRoom((InsideRoomType)bunkerZoneIndex, tmpRoom);
							if (combatMode)
							{
								tmpRoom.SetEventTableTemplate(room);
							}
						}
						break;
					case TileMapRoomType.corridor:
						roomObject =
							(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetCorridorPrefab((InsideRoomType)bunkerZoneIndex), new Vector3(mapRoom.x + node.offsetX + nodeMapOffsetX, mapRoom.y + node.offsetY + nodeMapOffsetY, 0), Quaternion.identity);
						
						Room tmpRoom2 = roomObject.GetComponent<Room>();
						
						roomObject.name = "room (corridor) " + tmpRoom2.roomID;

						SetupInsideCorridor((InsideRoomType)bunkerZoneIndex, tmpRoom2);
						if (combatMode)
						{
							tmpRoom2.SetEventTableTemplate(corridor);
						}
						break;
					case TileMapRoomType.elevator:
						roomObject =
							(GameObject)Instantiate(MonoSingletonMultiScene<MapPrefabManager>.instance.GetElevatorPrefab((InsideRoomType)bunkerZoneIndex), new Vector3(mapRoom.x + node.offsetX + nodeMapOffsetX, mapRoom.y + node.offsetY + nodeMapOffsetY, 0), Quaternion.identity);
						
						Room tmpRoom3 = roomObject.GetComponent<Room>();

						roomObject.name = "room (elevator) " + tmpRoom3.roomID;

						SetupInsideElevator((InsideRoomType)bunkerZoneIndex, tmpRoom3);
						if (combatMode == true)
						{
							tmpRoom3.SetEventTableTemplate(elevator);
						}
						break;
					default:
						roomObject = new GameObject();
						break;
				}
				
				if (InitGame.mapContainer != null)
					roomObject.transform.parent = InitGame.mapContainer.transform;
				
				Room r = roomObject.GetComponent<Room>();
				r.SetParentMap(this);
				
				Rect rect = new Rect(mapRoom.rect.x + node.offsetX + nodeMapOffsetX, 
				                     mapRoom.rect.y + node.offsetY + nodeMapOffsetY,
				                     mapRoom.rect.width, mapRoom.rect.height);
				
				r.SetDimensions(rect);
				r.Generate();
				r.SetTextureSizeInWorldUnits(atlasSizeInWorlUnits);

				if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
				{
					if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(r.roomID))
					{
						r.visited = true;
					}
				}

				// The parent node lets GenerateVirtualRooms find this room's tile data through
				// roomLinkTileMapRoom.
				r.SetParentMapNode(node);
				
				roomList.Add(r);
				roomCount++;

				roomLinkTileMapRoom[node].Add(r, mapRoom);
				tileMapRoomLinkRoom[node].Add(mapRoom, r);
			}
		}
	}

	/// <summary>
	/// Runs the base step, then in combat mode only generates each room's event hint, places the
	/// end props, adds the spot lights and copies the camera effect settings. The last three read
	/// usedParameters.
	/// </summary>
	public override void PostGenerateMap()
	{
		bool combatMode = MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;
		
		base.PostGenerateMap();
		
		if (combatMode)
		{
			foreach (Room r in roomList)
			{
				r.randomEvent.GenerateHint();
			}
		}
		
		if (combatMode)
			InstantiateEndProps();
		
		if (combatMode)
			InstantiateLights();

		if (combatMode)
			SetMapParameters();
	}

	/// <summary>
	/// Works depth-first: it replaces the material on this object's SpriteRenderer unless the
	/// object is tagged IgnoreChannelMixer, then recurses into every child, including the children
	/// of a skipped object. The renderer's current material is destroyed before it is replaced.
	/// </summary>
	protected void ChangeMaterialRecursively(GameObject obj, Material mat)
	{
		SpriteRenderer rend = obj.GetComponent<SpriteRenderer>();

		if(rend != null && !obj.tag.Equals("IgnoreChannelMixer"))
		{
			Destroy(rend.material);
			rend.material = mat;
		}

		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			ChangeMaterialRecursively(obj.transform.GetChild(i).gameObject, mat);
		}
	}
	
	/// <summary>
	/// Places one random ending prop beyond each end of the ground-level rooms and gives both props
	/// the map material. Only rooms whose y is within 0.01 of zero count. roomStartX starts at 100
	/// and roomEndX at 0, so the left prop is never placed beyond x 100.
	/// </summary>
	protected void InstantiateEndProps()
	{
		float roomStartX = 100.0f;
		float roomEndX = 0;

		foreach (Room r in rooms)
		{
			//Only add props in the base level.
			if (r.boundaries.y < -0.01f || r.boundaries.y > 0.01f)
				continue;

			if (r.boundaries.width + r.boundaries.x > roomEndX)
			{
				roomEndX = r.boundaries.width + r.boundaries.x;
			}

			if (r.boundaries.x < roomStartX)
			{
				roomStartX = r.boundaries.x;
			}
		}

		//Fix for tutorialOutsideMap not having any prefabs.
		if(outsidePrefabs.endingProps == null || outsidePrefabs.endingProps.Length == 0)
		{
			return;
		}

		//Get random ending prop for both.
		GameObject myEndPropLeft = outsidePrefabs.endingProps[UnityEngine.Random.Range(0, outsidePrefabs.endingProps.Length)];
		GameObject myEndPropRight = outsidePrefabs.endingProps[UnityEngine.Random.Range(0, outsidePrefabs.endingProps.Length)];

		//Set collider positions using the size and center of them, so that there is no clipping, also takes model center into account as well.
		BoxCollider col1 = myEndPropLeft.GetComponent<BoxCollider>();
		BoxCollider col2 = myEndPropRight.GetComponent<BoxCollider>();

		// The offsets put each prop's collider box just outside the strip, resting on y 0.
		// Example: size.x 2 and center.x 0.3 at roomStartX 0 give x -1.3, so the box spans -2 to
		// 0.
		myEndPropLeft = (GameObject)Instantiate(myEndPropLeft, 
		                                        new Vector3(roomStartX - col1.size.x / 2.0f - col1.center.x,
		             col1.size.y / 2.0f - col1.center.y,
		             0),
		                                        Quaternion.identity);
		
		myEndPropRight = (GameObject)Instantiate(myEndPropRight, 
		                                         new Vector3(roomEndX + col2.size.x / 2.0f - col2.center.x,
		             col2.size.y / 2.0f - col2.center.y,
		             0),
		                                         Quaternion.identity);
		
		ChangeMaterialRecursively(myEndPropLeft, usedParameters.mapMaterial);
		ChangeMaterialRecursively(myEndPropRight, usedParameters.mapMaterial);
	}

	/// <summary>
	/// Adds one spot light per outside room, centred over the room's span and placed far in front
	/// of it, with a spot angle that covers that span. Its colour is a grey built from the diagonal
	/// of the map material's channel mixer plus the mixer's constant term, and it is scaled down
	/// when bright.
	/// </summary>
	protected void InstantiateLights()
	{
		Vector4 red = usedParameters.mapMaterial.GetVector("_Red");
		Vector4 blue = usedParameters.mapMaterial.GetVector("_Blue");
		Vector4 green = usedParameters.mapMaterial.GetVector("_Green");
		Vector4 constant = usedParameters.mapMaterial.GetVector("_Constant");

		lightObjectList = new List<GameObject> ();

		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].type == RoomType.outside)
			{
				float startx = rooms[i].boundaries.x;
				float endx = rooms[i].boundaries.x + rooms[i].boundaries.width - rooms[i].thicknessOfWalls;
				
				// The start edge moves left by one wall plus 0.49 when this is the first room or
				// the previous room is outside. The end edge moves right by one wall when this is
				// one of the last two rooms or the next room is outside.
				if (i == 0 || rooms[i - 1].type == RoomType.outside)
					startx -= rooms[i].thicknessOfWalls + 0.49f;

				if(i >= rooms.Count - 2 || rooms[i + 1].type == RoomType.outside)
					endx += rooms[i].thicknessOfWalls;

				float yy = rooms[i].boundaries.y + rooms[i].boundaries.height / 2.0f;
				
				GameObject lightObj = new GameObject();

				lightObjectList.Add(lightObj);

				lightObj.transform.position = new Vector3(((startx + endx)/2.0f), yy - 0.73f, -134.0f);
				lightObj.transform.localRotation = Quaternion.identity;
				lightObj.name = "OutsideLight room-" + rooms[i].roomID;
				
				Light lightComp = lightObj.AddComponent<Light>();
				lightComp.range = 321;
				lightComp.intensity = 1.13f;
				// Twice the half-angle from the light to the edge of the span. Example: a 6-unit
				// span at z -134 gives 2 × atan(3/134), about 2.56 degrees.
				lightComp.spotAngle = Mathf.Rad2Deg * Mathf.Atan2(((endx-startx)/2.0f), -lightComp.transform.position.z) * 2;
				
				lightComp.type = LightType.Spot;
				// Each colour channel equals 0.5 × (red.x + green.y + blue.z) plus that channel's
				// constant.
				lightComp.color = 0.5f * new Color(red.x, red.x, red.x, 1) +
								0.5f * new Color(green.y, green.y, green.y, 1) +
								0.5f * new Color(blue.z, blue.z, blue.z, 1) +
								new Color(constant.x, constant.y, constant.z);
				
				float maxColor = Mathf.Max(new float[] { lightComp.color.r, lightComp.color.g, lightComp.color.b});
				float mc = 0.65f;
				
				// Above 0.65 the colour is scaled by 1 - (max - 0.65). Example: a max of 0.9
				// scales it by 0.75, and the intensity becomes 0.35 × 0.9 = 0.315, using the max
				// from before scaling.
				if (maxColor > mc)
				{
					float mod = 1.0f;
					
					mod = 1.0f - (maxColor - mc);
					Color tmpColor = lightComp.color;
					tmpColor *= mod;
					lightComp.color = tmpColor;
				}
				
				lightComp.intensity = 0.35f * maxColor;
				
				lightComp.cookie = outsideLightCookie;
			}
		}
	}

	/// <summary>
	/// Copies every public or SerializeField-marked instance field of comp1's runtime type into
	/// comp2 by reflection. comp2 must not be null, since SetValue on an instance field needs a
	/// target object.
	/// </summary>
	protected void CopyComponentParameters<T>(T comp1, ref T comp2)
	{
		System.Reflection.FieldInfo[] fields1 = comp1.GetType().GetFields(System.Reflection.BindingFlags.Instance | 
		                                                           System.Reflection.BindingFlags.NonPublic | 
		                                                           System.Reflection.BindingFlags.Public);
		
		foreach (System.Reflection.FieldInfo field in fields1)
		{
			if (field.IsPublic || field.GetCustomAttributes(typeof(SerializeField), true).Length > 0)
			{
				field.SetValue(comp2, field.GetValue(comp1));
			}
		}
	}

	/// <summary>
	/// Copies the chosen Bloom and GlowEffect settings onto the main camera's components; a null
	/// entry in usedParameters leaves that camera component unchanged.
	/// </summary>
	protected void SetMapParameters()
	{
		Bloom bloomComp = Camera.main.GetComponent<Bloom>();

		if (usedParameters.mapBloom != null)
			CopyComponentParameters<Bloom>(usedParameters.mapBloom, ref bloomComp);

		GlowEffect glowComp = Camera.main.GetComponent<GlowEffect>();

		if (usedParameters.mapGlow != null)
			CopyComponentParameters<GlowEffect>(usedParameters.mapGlow, ref glowComp);
	}

	/// <summary>
	/// Applies the theme to an inside room; the any theme keeps the prefab's own type. The room
	/// must be an InsideRoom or the cast throws.
	/// </summary>
	private void SetupInsideRoom(InsideRoomType type, Room room)
	{
		if (type == InsideRoomType.any)
			return;

		InsideRoom r = (InsideRoom)room;
		r.SetRoomType(type);
	}

	/// <summary>
	/// Same as SetupInsideRoom for slope rooms; the room must be an InsideSlopeRoom.
	/// </summary>
	private void SetupInsideSlopeRoom(InsideRoomType type, Room room)
	{
		if (type == InsideRoomType.any)
			return;

		InsideSlopeRoom r = (InsideSlopeRoom)room;
		r.SetRoomType(type);
	}

	/// <summary>
	/// Same pattern for corridors; the room must be an InsideCorridor.
	/// </summary>
	private void SetupInsideCorridor(InsideRoomType type, Room room)
	{
		if (type == InsideRoomType.any)
			return;

		InsideCorridor c = (InsideCorridor)room;
		c.SetRoomType(type);
	}

	/// <summary>
	/// Same pattern for elevators; the room must be an InsideElevator.
	/// </summary>
	private void SetupInsideElevator(InsideRoomType type, Room room)
	{
		if (type == InsideRoomType.any)
			return;

		InsideElevator e = (InsideElevator)room;
		e.SetRoomType(type);
	}

	/// <summary>
	/// Gives the boss to the highest-danger room that fits the boss data; if no room fits, bossRoom
	/// ends up null and no boss is set.
	/// </summary>
	private void SetBossRoomViaDangerMap()
	{
		bossRoom = FindFittingBossRoom();
		
		if (bossRoom != null)
		    bossRoom.SetBoss(mapTarget.bossType);
	}

	//Find a room that matches the criteria in bossdata.
	private Room FindFittingBossRoom()
	{
		// Keeps the first fitting room and replaces it only with one of strictly higher
		// dangerLevel, so ties go to the earliest room. A room fits when it matches
		// roomRequirement, or any room when that is notSet, and it must be an end room when
		// lastRoom is set.
		BossDataContainer bossData = MonoSingleton<BossData>.instance.Get(mapTarget.bossType);
		
		//1 means yes, 0 means no override.
		bossData.overrideRoomWidth = 1.0f;

		Room room = null;
		
		foreach (Room r in rooms)
		{
			// Skips the room already held, compared by roomID.
			if (room != null && r.roomID == room.roomID) 
				continue;
			
			if (room == null)
			{
				if (bossData.roomRequirement == RoomType.notSet || bossData.roomRequirement == r.type)
				{
					if (!bossData.lastRoom || r.isEndRoom)
						room = r;
				}
			}
			else
			{
				if (bossData.roomRequirement == RoomType.notSet || bossData.roomRequirement == r.type)
				{
					if (!bossData.lastRoom || r.isEndRoom)
					{
						if (r.dangerLevel > room.dangerLevel)
						{
							room = r;
						}
					}
				}
			}
		}
		
		if (room == null)
		{
			Debug.LogWarning("No room found for boss: " + bossData.type + "!");
		}
		
		return room;
	}
}
