using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Start zone map: a single tile-map node with no connections, whose rooms become the outside area
/// the player begins in.
/// </summary>
public class StartZoneMap : GameMap {

	
	#region Private Member Variables
	float 	timeStarted;
	#endregion
	
	#region Constructors
		
	public StartZoneMap() : base() {
	}
	#endregion	
	
	#region Member Functions
	/// <summary>
	/// Coroutine that builds the whole zone in stages, yielding a frame between stages and adding a
	/// loading screen item after most of them.
	/// </summary>
	public override IEnumerator GenerateMap(int mapSeed){

		if( ( LoadingScreen.instance != null ) )
		{
			LoadingScreen.instance.AddItem();
		}


		seed = mapSeed;

		// Seeding Unity's global random state here makes the texture pick and every later random
		// choice repeat for the same mapSeed.
		Random.seed = seed;

		// The loader's pixel scale is the mean of two prefab sizes, e.g. a height of 4 and a width
		// of 6 give 5 world units per pixel.
		MapNodeLoader.instance.SetPixelSizeInWorldUnits( (prefabDimensions[49].height +  prefabDimensions[4].width )/2.0f);
		int textureIndex = Random.Range(0, mapNodeTextures.Length);
		
		
			
		MapNodeLoader.instance.SetDebugTrace( name, textureIndex );
		MapNodeLoader.instance.LoadNodes(mapNodeTextures[textureIndex]);
		
		if( ( LoadingScreen.instance != null ) )
		{
			LoadingScreen.instance.AddItem();
		}
		yield return null;
		
		BuildTileMap();
		if( ( LoadingScreen.instance != null ) )
		{
			LoadingScreen.instance.AddItem();
		}
		yield return null;

		ConvertMapNodesToActualRooms();
		yield return null;

		
		// Sort the map rooms ceiling objects by their height position.
		GenerateCeilingSortedList();
		
		// The outside room must exist before SetStartRoom, which reads outsideRoom.
		CreateOutsideRoom();
		
		// if map is not metaGame map, create start room and danger map
		if( MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame )
		{
			SetStartRoom();
			CreateDangerMap();
		}
		
		CreateLockedDoors();
		
		// Special Enemies max count is 20% total room count
		SetSpecialEnemyMaxCoun(rooms.Count / 5);
		
		// Let the map decide a bunch of random events
		yield return StartCoroutine(GenerateEvents());
		
		if( ( LoadingScreen.instance != null ) )
		{
			LoadingScreen.instance.AddItem();
		}
		yield return null;
		
		// If the map target has yet to receive the done message, pre instantiate the rooms in the map.
		PreInstantiate();
		
		// if map is not metaGame map
		if( MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame )
		{
			if( roomList.Count > 0 )
			{
				foreach( Room instantiatingRoom in roomList )
					instantiatingRoom.randomEvent.GenerateHint();

				// The first room is instantiated on its own before the loop sweeps the rest.
				yield return StartCoroutine(roomList[0].Instantiate(roomList[0]));

				int numRoomsInstantiated = 0;
				// Repeats full passes until one pass finds every room instantiated; a room that
				// never sets instantiated keeps this loop running.
				do
				{
					numRoomsInstantiated = 0;
					foreach( Room instantiatingRoom in roomList )
					{
						if( instantiatingRoom.instantiated )
							++numRoomsInstantiated;
						else
							yield return StartCoroutine(instantiatingRoom.Instantiate( instantiatingRoom ));
					}
				}
				while( numRoomsInstantiated < roomList.Count );
			}
			if( ( LoadingScreen.instance != null ) )
			{
				LoadingScreen.instance.AddItem();
			}
			yield return null;

			// An unrevealed map shows only visited rooms; a revealed one replays the saved mini
			// map rooms instead.
			if( mapTarget == null || mapTarget.mapRevealed == false )
			{
				// Add rooms to mini map.
				foreach ( Room room in roomList )
				{
					if( room.visited )
					{
						Singleton<MapManager>.instance.map.AddRoomToMiniMap( room.roomID, room.boundaries, room.isOutsideRoom );
					}
				}
			}
			else // Transfer over the details from the saved data about the mini map rooms, to the actual mini map container.
			{
				// Add rooms to mini map instance.
				foreach ( MiniMapRoom mmRoom in mapTarget.miniMapRooms )
				{
					mapTarget.roomsToInstantiateOnMiniMap.Add( mmRoom );
				}
			}

			if( ( LoadingScreen.instance != null ) )
			{
				LoadingScreen.instance.AddItem();
			}
			yield return null;
			

			// Add doors to mini map
			if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map.miniMapDoors.Count > 0 && Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Count == 0)
			{
				foreach( MiniMapDoor door in Singleton<MapManager>.instance.map.miniMapDoors ) {
					Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Add( door );
				}
			}
			
			// Add rooms to hash table.
			foreach ( Room room in roomList )
			{
				// Dictionary.Add throws if two rooms share a roomID.
				roomTable.Add((int)room.roomID,room); 
			}
			if( ( LoadingScreen.instance != null ) )
			{
				LoadingScreen.instance.AddItem();
			}
			yield return null;
		}
		
		// PostInstantiate
		PostGenerateMap();

		// This exposes the map to the player without having traveled there.
		// It needs to happen after the virtual and markers are updated in PostGenerateMap.
		if( mapTarget != null && TechTree.host.neutRadDetect.achieved == true )
			mapTarget.mapRevealed = true;




		// If this was a map generated to help the player teleport, then destroy all the rooms and place the player in the teleport room.
		if( MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame )
			MonoSingleton<TeleportFailureHandler>.instance.HandleFailure();
		
		// Finish up
		if( ( LoadingScreen.instance != null ) )
		{
			LoadingScreen.instance.AddItem();
		}
		
		FinishedStartup();


		// Tutorial hooks for the start zone.
		if( MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode )
		{
			// Hooks the tutorial to the first door of the start room; this assumes that room has
			// at least one door with an automatic component.
			mapStartRoom.doors[0].automatic.OnDoorStateChange += new DoorOpenAutomatic.OnDoorStateChangeCB(TutorialManager.instance.FirstDoorOpen);
			MonoSingleton<LandingPartyHandler>.instance.party.OnCombatStateChange += new LandingParty.OnCombatStateChangeCB(TutorialManager.instance.FirstWound);
		}
		
		yield break;
	}
	
	/// <summary>
	/// Builds a one-node tile map from a random loader node with no connection on any of its six
	/// sides.
	/// </summary>
	void BuildTileMap() {
		tileMapNodes = new List<YetAnotherMapNode>();
		TileMapNodeCondition[] cond = new TileMapNodeCondition[6];
		cond[0] = TileMapNodeCondition.noConnection;
		cond[1] = TileMapNodeCondition.noConnection;
		cond[2] = TileMapNodeCondition.noConnection;
		cond[3] = TileMapNodeCondition.noConnection;
		cond[4] = TileMapNodeCondition.noConnection;
		cond[5] = TileMapNodeCondition.noConnection;
		tileMapNodes.Add(new YetAnotherMapNode(MapNodeLoader.instance.GetRandomNode(false, cond)));
	}
	

	// Convert the map nodes into actual rooms that can be instantiated.
	protected override void ConvertMapNodesToActualRooms()
	{
		roomLinkTileMapRoom = new Dictionary<YetAnotherMapNode, Dictionary<Room, TileMapRoom>>();
		tileMapRoomLinkRoom = new Dictionary<YetAnotherMapNode, Dictionary<TileMapRoom, Room>>();
		
		atlasSprite = Sprite.Create(atlas, new Rect(0,0,atlas.width,atlas.height), Vector2.zero);

		atlasSizeInWorlUnits = new Vector2(atlasSprite.bounds.max.x - atlasSprite.bounds.min.x,atlasSprite.bounds.max.y -atlasSprite.bounds.min.y);
		
		foreach (YetAnotherMapNode mapNode in tileMapNodes)
		{
			roomLinkTileMapRoom[mapNode] = new Dictionary<Room, TileMapRoom>();
			tileMapRoomLinkRoom[mapNode] = new Dictionary<TileMapRoom, Room>();
			// Both link tables get an entry even for a node with no data, so later lookups by node
			// still find a table.
			if (mapNode.node == null) continue;
			foreach( TileMapRoom mapRoom in mapNode.node.rooms )
			{
				GameObject go;
				
				switch( mapRoom.type )
				{
				case TileMapRoomType.room:
					// Create room
					go = (GameObject)GameObject.Instantiate( roomPrefabs[0], new Vector3(mapRoom.x+mapNode.offsetX,mapRoom.y+mapNode.offsetY,0), Quaternion.identity );
					go.name = "room (room) " + go.GetComponent<SpaceStationRoom>().roomID;
					break;
				case TileMapRoomType.corridor:
					// Create corridor
					go = (GameObject)GameObject.Instantiate( roomPrefabs[2], new Vector3(mapRoom.x+mapNode.offsetX,mapRoom.y+mapNode.offsetY,0), Quaternion.identity );
					go.name = "room (corridor) " + go.GetComponent<SpaceStationCorridor>().roomID;
					break;
				case TileMapRoomType.elevator:
					// Create elevator.
					go = (GameObject)GameObject.Instantiate( roomPrefabs[3], new Vector3(mapRoom.x+mapNode.offsetX,mapRoom.y+mapNode.offsetY,0), Quaternion.identity );
					go.name = "room (elevator) " + go.GetComponent<SpaceStationElevatorShaft>().roomID;
					break;
				default:
					// Unknown room types get a bare GameObject; it has no Room component, so room
					// is null below.
					go = new GameObject();
					break;
				}
				
				if ( InitGame.mapContainer != null) {
					go.transform.parent = InitGame.mapContainer.transform;
				}
				
				
				Room room = go.GetComponent<Room>() as Room;
				
				room.SetParentMap(this);
				
				Rect dimensions = new Rect(mapRoom.rect.x+mapNode.offsetX,mapRoom.rect.y+mapNode.offsetY,mapRoom.rect.width,mapRoom.rect.height);
				
				// set dimensions
				room.SetDimensions( dimensions );

				// Get Generater to call the appropriate methods to Generate.
				room.Generate();
				room.SetTextureSizeInWorldUnits(atlasSizeInWorlUnits);
					
				if( MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame )
				{
					// if check kept in for the dlc room editor scene
					if ( Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(room.roomID) )
						room.visited = true;
				}
				
				room.SetParentMapNode(mapNode);
				
				roomList.Add(room);
				roomCount++;

				roomLinkTileMapRoom[mapNode].Add(room, mapRoom);
				tileMapRoomLinkRoom[mapNode].Add(mapRoom, room);
			}
		}

		// wire tilemap doors between rooms
		
		foreach (Room masterRoom in roomList)
		{
			// Find the tilemap version of the master room
			TileMapRoom origin = roomLinkTileMapRoom[masterRoom.parentNode][masterRoom];
			
			// for each door in the tilemap room...
			foreach (TileMapDoor tilemapdoor in origin.doors )
			{
				// find the maproom destination 
				Room sideone = tileMapRoomLinkRoom[masterRoom.parentNode][tilemapdoor.rooms[0]];
				Room sidetwo = tileMapRoomLinkRoom[masterRoom.parentNode][tilemapdoor.rooms[1]];
				
				Door door = new Door( new Vector3( tilemapdoor.pos.x + masterRoom.parentNode.offsetX , tilemapdoor.pos.y + masterRoom.parentNode.offsetY, 0f) , sideone, sidetwo, false );
				
				masterRoom.doors.Add(door);
			}
		}
	}
	/// <summary>
	/// In this zone the outside room serves as both the start room and the original start room.
	/// </summary>
	public override void SetStartRoom()
	{
		mapStartRoom = outsideRoom;
		mapOriginalStartRoom = outsideRoom;
		
		if( outsideRoom == null )
		{
			Debug.LogError("No outside room in outside zone!");
		}
	}	
	public override void Start()
	{
		
		base.Start();
		
		timeStarted = Time.realtimeSinceStartup;
	}
	protected override void Update()
	{
		base.Update();
		// After 6.5 real seconds the intro hint is requested every frame, and after 300 seconds
		// the transport hint too, with no latch here against repeats.
		if( Time.realtimeSinceStartup - timeStarted > 6.5f )
		{
			TutorialManager.instance.AddTutorialMessage( TutorialMessage.intro, false );
		}
		if( Time.realtimeSinceStartup - timeStarted > 300 )
		{
			TutorialManager.instance.AddTutorialMessage( TutorialMessage.transport, false );
		}
	}
	#endregion
	
	
	
}
