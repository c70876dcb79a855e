/*
 * Builds a fixed three-room training map as a coroutine. It seeds Unity's global random generator,
 * lays the rooms side by side, links neighbours with doors, gives each room a tutorial event table
 * and instantiates every room. It then fills the minimap and, in combat mode only, finishes with
 * events, room initialization, loot and nav grids. In the meta-game scene the start room, danger
 * map, zone prefabs, room instantiation and minimap steps are skipped.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CTFMap : GameMap
{
	public GameObject[] CTFPrefabs;
	private float nodeMapOffsetX;
	private float nodeMapOffsetY;
	public string outsideRoomEventTable = "tutorial.xml";
	
	/// <summary>
	/// GenerateMap calls this only when a GameManager exists and the scene is not the meta game; it
	/// also sets the floor decal depth and extra floor height the base map uses.
	/// </summary>
	public void GetZonePrefabs()
	{
		CTFPrefabs = MonoSingletonMultiScene< MapPrefabManager >.instance.CompanyTrainingFacilityPrefabs;
		floorDecalZ = 5.0009f;
		floorDecalExtraFloorHeight = 0.21f;
	}
	
	/// <summary>
	/// This value also spaces the rooms: GenerateRooms moves each room right by room width plus
	/// this thickness.
	/// </summary>
	public float GetWallThickness()
	{
		return 0.2402f;
	}
	
	public float GetDoorOffset()
	{
		return 0.15093f;
	}
	
	public AmbienceSound GetZoneAmbience()
	{
		return AmbienceSound.shipDeep;
	}
	
	protected override void CreateDangerMap()
	{
		foreach (Room room in roomList)
		{
			// Every room gets danger level 0, so this map has no danger gradient.
			room.SetDangerLevel(0, 0, room.roomID);
		}
		 
		roomsSortedByDistanceFromStart = new List<Room>();
		foreach (Room room in roomList)
		{
			roomsSortedByDistanceFromStart.Add(room);
		}
		
		// Only the copy is sorted, over the inclusive index range 0 to Count-1, so roomList keeps
		// its generation order.
		QuicksortByDistance(roomsSortedByDistanceFromStart, 0, roomsSortedByDistanceFromStart.Count-1);
	}
	
	public override IEnumerator GenerateMap(int mapSeed)
	{
		int tempSeed = 0;
		
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}

		// Check if danger level has been set and set it if it hasn't been set yet
		if (mapTarget.mapGenerationInitialDangerLevel == 0)
		{
			mapTarget.mapGenerationInitialDangerLevel = mapTarget.dangerLevel;
		}
		
		seed = mapSeed;
		// Seeding before any random draw lets the same mapSeed rebuild the same map.
		UnityEngine.Random.seed = seed;
		
		MapNodeLoader.instance.SetPixelSizeInWorldUnits((prefabDimensions[49].height+prefabDimensions[4].width)/2);
		
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		
		// The global seed is saved before one frame passes and written back afterwards, so random
		// draws made elsewhere during that frame do not shift this map's sequence; the same
		// pattern follows each later step.
		tempSeed = UnityEngine.Random.seed;
		yield return null;
		UnityEngine.Random.seed = tempSeed;
		
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		
		tempSeed = UnityEngine.Random.seed;
		yield return null;
		UnityEngine.Random.seed = tempSeed;
		
		GenerateRooms();
		
		if(MonoSingletonMultiScene<GameManager>.instance == null || 
			MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			SetStartRoom();
			CreateDangerMap();
		}
		
		// Integer division, so fewer than five entries gives a cap of 0.
		SetSpecialEnemyMaxCoun(rooms.Count / 5);
		SetEventTables();
		yield return StartCoroutine(GenerateEvents());
		
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		
		tempSeed = UnityEngine.Random.seed;
		yield return null;
		UnityEngine.Random.seed = tempSeed;
		
		// Unlike the checks around it, this one needs a GameManager, so without one the zone
		// prefabs are not fetched.
		if(MonoSingletonMultiScene<GameManager>.instance != null && 
			MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			GetZonePrefabs();
		}
		
		PreInstantiate();
		
		if(MonoSingletonMultiScene < GameManager >.instance == null || 
			MonoSingletonMultiScene < GameManager >.instance.scene != GameManager.Scene.metaGame)
		{
			if (roomList.Count > 0)
			{
				// We must spawn the start room first as that room is a dependency for spawning of other rooms
				yield return StartCoroutine(roomList[0].Instantiate(roomList[0]));
				
				int numRoomsInstantiated = 0;
				
				// Passes repeat until one full pass counts every room as instantiated; rooms
				// started in a pass are counted only on the next. With three rooms and only the
				// start room done, pass one counts 1 and instantiates the other two, and pass two
				// counts 3 and ends.
				do
				{
					numRoomsInstantiated = 0;
					// Then spawn the other rooms
					foreach(Room room in roomList)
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
			
			tempSeed = UnityEngine.Random.seed;
			yield return null;
			UnityEngine.Random.seed = tempSeed;
			
			// While the map is unrevealed only visited rooms go to the minimap; once revealed,
			// every saved minimap room is queued instead.
			if (mapTarget == null || !mapTarget.mapRevealed)
			{
				foreach(Room room in roomList)
				{
					if(room.visited)
					{
						Singleton<MapManager>.instance.map.AddRoomToMiniMap(room.roomID, room.boundaries, room.isOutsideRoom);
					}
				}
			}
			else
			{
				foreach(MiniMapRoom mmRoom in mapTarget.miniMapRooms)
				{
					mapTarget.roomsToInstantiateOnMiniMap.Add(mmRoom);
				}
			}
			
			if(LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}
			
			tempSeed = UnityEngine.Random.seed;
			yield return null;
			UnityEngine.Random.seed = tempSeed;
			
			// Copy special cases to the doors
			if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map.miniMapDoors.Count > 0 && Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Count == 0)
			{
				// Doors are copied only while the queue is empty, so doors already queued are not
				// added twice.
				foreach(MiniMapDoor door in Singleton<MapManager>.instance.map.miniMapDoors)
				{
					Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Add(door);
				}
			}
			
			foreach(Room room in roomList)
			{
				roomTable.Add((int)room.roomID , room);
			}
			
			if(LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}
			
			tempSeed = UnityEngine.Random.seed;
			yield return null;
			UnityEngine.Random.seed = tempSeed;
		}
		
		PostGenerateMap();
		
		// The minimap step above has already read the old value, so this generation is not
		// affected by the change.
		if (mapTarget != null && TechTree.host.neutRadDetect.achieved)
		{
			mapTarget.mapRevealed = true;
		}
		
		if(MonoSingletonMultiScene<GameManager>.instance != null && 
		   MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			MonoSingleton<TeleportFailureHandler>.instance.HandleFailure();
		}
		
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		
		OnMapLoadComplete();
		
		yield break;
	}
	
	// Set event tables
	void SetEventTables()
	{
		int roomIndex = 0;
		foreach(Room room in roomList)
		{
			// The counter is pre-incremented, so rooms in list order get tables tut_room1,
			// tut_room2 and tut_room3.
			room.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetTable(string.Concat("tut_room", ++roomIndex)));
		}
	}
	
	void GenerateRooms()
	{
		float roomWidth = 4.360f;
		float roomHeight = 2.260f;
		int numRooms = 3;

		float wallThickness		= GetWallThickness();
		int roomIndex = 0;
		
		// Worked spacing: 4.36 plus 0.2402 gives a step of 4.6002, and the bound 3 × 4.36 = 13.08
		// admits x = 0, 4.6002 and 9.2004 before 13.8006 stops the loop, giving three rooms.
		for (float xPos = 0f; xPos < (numRooms * roomWidth); xPos += (roomWidth + wallThickness))
		{
			// Spawn room
			GameObject roomObject = null;
			roomObject = ((GameObject) (Instantiate(roomPrefabs[(int)RoomType.room]	, new Vector3(xPos, 0, 0)	, Quaternion.identity)));
			CTFRoom newRoomType = roomObject.GetComponent<CTFRoom>();
			newRoomType.ForceRoomType(RoomType.room);
			roomObject.name = "company training facility room " + newRoomType.roomID;
			roomObject.transform.position = new Vector3(xPos,0f,0f);
			
			if (roomObject == null)
			{
				break; // break since we do not have enough prefabs to continue generation
			}
			
			// This 1-based index picks the facility room type; only indexes 1 to 3 have a case,
			// matching the three positions the loop produces.
			roomIndex++;
			
			// Initialize room given new position
			switch(roomIndex)
			{
				case 1:
					newRoomType.SetRoomType(CTFRoomType.room1);
					break;
				case 2:
					newRoomType.SetRoomType(CTFRoomType.room2);
					break;
				case 3:
					newRoomType.SetRoomType(CTFRoomType.room3);
					break;
			}
			
			if(InitGame.mapContainer != null)
			{
				roomObject.transform.parent = InitGame.mapContainer.transform;
			}
			
			// End of generating while loop; We have actual room now to work with; check boundaries and insert into room tree
			Room newRoomComponent = roomObject.GetComponent<Room>();
			newRoomComponent.SetParentMap(this);
			// Each rect is one room plus one wall wide, so neighbouring rects meet exactly: 0 to
			// 4.6002, then 4.6002 to 9.2004.
			Rect roomArea = new Rect(xPos, 0, roomWidth + wallThickness, roomHeight);
			newRoomComponent.SetDimensions(roomArea);
			
			newRoomComponent.Generate();
			newRoomComponent.SetTextureSizeInWorldUnits(atlasSizeInWorlUnits);
			
			if (MonoSingletonMultiScene<GameManager>.instance == null || 
				MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
			{
				if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(newRoomComponent.roomID))
				{
					Debug.Log("setataan visitediksi room " + newRoomComponent.roomID);
					newRoomComponent.visited = true;
				}
			}
			
			if (newRoomComponent == null)
			{
				Debug.Log("what happen?! room null");
			}
			
			roomList.Add(newRoomComponent);
			
			// The room at x = 0 becomes both the original and the current start room, and it is
			// the one GenerateMap instantiates first.
			if (roomList.Count == 1)
			{
				mapOriginalStartRoom = roomList[0];
				mapStartRoom = roomList[0];
			}
			
			roomCount++;
			
		} // for (float xPos = 0f; xPos < (numRooms * roomWidth); xPos += (roomWidth + wallThickness))

		// Link up the rooms
		foreach(Room room in roomList)
		{
			if (room.type == RoomType.outside)
			{
				continue;
			}
			
			// Tile-map doors are built only for rooms that have a parent node and an entry in the
			// room-to-tile lookup, and each Door goes only into the list of the room being
			// visited.
			if (roomLinkTileMapRoom == null || room.parentNode == null || !roomLinkTileMapRoom[room.parentNode].ContainsKey(room))
			{
				continue;
			}
			TileMapRoom tileRoom = roomLinkTileMapRoom[room.parentNode][room];

			foreach(TileMapDoor tileMapDoor in tileRoom.doors)
			{
				Room room0 = tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[0]];
				Room room1 = tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[1]];
				
				if(!tileMapNodes[0].node.rooms.Contains(tileMapDoor.rooms[1]) || 
					!tileMapNodes[0].node.rooms.Contains(tileMapDoor.rooms[0]))
				{
					Debug.Log("ei kontainoidu");
				}
				Door newDoor = new Door(new Vector2(tileMapDoor.pos.x + room.parentNode.offsetX + nodeMapOffsetX , tileMapDoor.pos.y + room.parentNode.offsetY + nodeMapOffsetY), room0, room1, false);
				
				room.doors.Add(newDoor);
			}
		}
		
		// Rooms i and i+1 share one Door at room i's right boundary, added to both rooms, when
		// there is no tile lookup or neither room is in the first node's lookup.
		for(int i = 0; i < roomList.Count-1; i++)
		{
			Door newDoor = null;
			if (roomLinkTileMapRoom != null && !roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[i]) && !roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[i+1]))
			{
				newDoor = new Door(new Vector3(roomList[i].boundaries.max.x,0,0), roomList[i], roomList[i+1], false);
				
				if (newDoor != null)
				{
					roomList[i].doors.Add(newDoor);
					roomList[i+1].doors.Add(newDoor);
				}
			}
			else if (roomLinkTileMapRoom == null)
			{
				newDoor = new Door(new Vector3(roomList[i].boundaries.max.x,0,0), roomList[i], roomList[i+1], false);
				
				if (newDoor != null)
				{
					roomList[i].doors.Add(newDoor);
					roomList[i+1].doors.Add(newDoor);
				}
			}
		}
	}
	
	public override void PostGenerateMap()
	{
		if(MonoSingletonMultiScene<GameManager>.instance == null || 
			MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode)
		{
			return;
		}
		
		Vector4 boundaries = GetMapBoundaries();
		// One compression range covers both axes, from the smaller of the boundary x and y
		// components to the larger of z and w.
		NetCompression.Position = new NetCompression.FloatToUshortCompressor(Mathf.Min(boundaries.x, boundaries.y),Mathf.Max( boundaries.z, boundaries.w));

		// Create special events and pickups
		PostGenerateEvents();
		
		// init rooms for block map etc
		foreach(Room room in roomList)
		{
			room.Initialize();
		}

		// Instantiate loot (post nav grid generation)
		InstantiateLoot();

		// The map is marked generated after events, room initialization and loot, and before the
		// nav grids are built.
		Singleton<MapManager>.instance.map.SetMapGenerated();
		GenerateNavGrids();
	}
}
