/*
 * Builds a cyborg ship map as a coroutine from one node texture chosen at random. After seeding
 * Unity's global random generator, it loads that texture's nodes and wraps one random node as the
 * tile map. Each tile room becomes a room prefab linked by doors. Start room, danger map, locked
 * doors and per-type event tables are then set before rooms are instantiated and the minimap is
 * filled. Later frame yields save and restore the global seed. The start room, danger map,
 * instantiation and minimap steps are skipped in the meta-game scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CyborgShipMap : GameMap 
{
	public CyborgShipMap()
	{
	}
	
	// Generate the map
	public override IEnumerator GenerateMap(int mapSeed)
	{
		int tempSeed = 0;
	
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}

		seed = mapSeed;
		// The initial danger level is recorded once, while it is still zero, so that a later load
		// builds the events of the same level.
		if (mapTarget.mapGenerationInitialDangerLevel == 0)
		{
			mapTarget.mapGenerationInitialDangerLevel = mapTarget.dangerLevel;
		}
		UnityEngine.Random.seed = seed;
		
		MapNodeLoader.instance.SetPixelSizeInWorldUnits((prefabDimensions[(int)SpaceStationRoomElementType.sideWall].height+prefabDimensions[(int)SpaceStationRoomElementType.elevatorCar].width)/2);
		// The texture is drawn after seeding, so the same mapSeed picks the same texture.
		int textureIndex = UnityEngine.Random.Range(0,this.mapNodeTextures.Length);
		MapNodeLoader.instance.SetDebugTrace(this.name, textureIndex);
		MapNodeLoader.instance.LoadNodes(this.mapNodeTextures[textureIndex]);					
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		yield return null;
		
		BuildTileMap();
		
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		yield return null;
		
		// Convert map nodes to actual rooms
		ConvertMapNodesToActualRooms();
		
		yield return null;
		
		if(MonoSingletonMultiScene<GameManager>.instance == null || 
			MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			SetStartRoom();
			CreateDangerMap();
		}
		
		CreateLockedDoors();
		
		// Integer division, so fewer than five entries gives a cap of 0.
		SetSpecialEnemyMaxCoun(rooms.Count / 5);
		
		// Each room's events come from a random event table made for its room type.
		foreach (Room room in roomList)
		{
			room.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(room.type));
		}
		
		yield return StartCoroutine(GenerateEvents());
		
		if(LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		
		tempSeed = UnityEngine.Random.seed;
		yield return null;
		UnityEngine.Random.seed = tempSeed;
		
		PreInstantiate();
		
		if(MonoSingletonMultiScene < GameManager >.instance == null || 
			MonoSingletonMultiScene < GameManager >.instance.scene != GameManager.Scene.metaGame)
		{
			if (roomList.Count > 0)
			{
				foreach(Room room in roomList)
				{
					// Hints are generated for every room before any room is instantiated.
					room.randomEvent.GenerateHint();
				}
				
				// We must spawn the start room first as that room is a dependency for spawning of other rooms
				yield return StartCoroutine(roomList[0].Instantiate(roomList[0]));
				
				int numRoomsInstantiated = 0;
				
				// Passes repeat until a full pass counts every room as instantiated; rooms started
				// during a pass are counted only on the next one, so two passes run whenever any
				// room besides the start room is still pending.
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
			
			// While the map is unrevealed only visited rooms reach the minimap; once revealed, all
			// saved minimap rooms are queued instead.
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
				// Doors are copied only while the queue is empty, so queued doors are not
				// duplicated.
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
		
		// Run post generate map functions
		PostGenerateMap();
		
		// The minimap step above has already used the old value of this flag.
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
	
	private void BuildTileMap()
	{
		// Each call starts a new list holding exactly one node, so room conversion sees a single
		// node on this map.
		tileMapNodes = new List<YetAnotherMapNode>();

		TileMapNodeCondition[] startConditions = new TileMapNodeCondition[]{TileMapNodeCondition.noConnection,TileMapNodeCondition.noConnection,TileMapNodeCondition.noConnection,TileMapNodeCondition.noConnection,TileMapNodeCondition.noConnection,TileMapNodeCondition.noConnection};
		// If the loader returns null, the wrapped node is null and room conversion skips it,
		// leaving no rooms.
		tileMapNodes.Add(new YetAnotherMapNode(MapNodeLoader.instance.GetRandomNode(false,startConditions)));	
	}
	
	protected override void ConvertMapNodesToActualRooms()
	{
		// These two lookups map rooms to their tile rooms and tile rooms back to rooms; door
		// linking below uses both.
		roomLinkTileMapRoom = new Dictionary<YetAnotherMapNode, Dictionary<Room, TileMapRoom>>();
		tileMapRoomLinkRoom = new Dictionary<YetAnotherMapNode, Dictionary<TileMapRoom, Room>>();
		
		atlasSprite = Sprite.Create(atlas,new Rect(0,0,atlas.width,atlas.height),new Vector2(0,0));
		// The atlas size in world units is the width and height of a sprite's bounds covering the
		// whole atlas texture, with its pivot at the bottom-left corner.
		atlasSizeInWorlUnits = new Vector2(atlasSprite.bounds.max.x-atlasSprite.bounds.min.x, atlasSprite.bounds.max.y-atlasSprite.bounds.min.y);
		
		foreach(YetAnotherMapNode node in tileMapNodes)
		{
			roomLinkTileMapRoom[node] = new Dictionary<Room, TileMapRoom>();
			tileMapRoomLinkRoom[node] = new Dictionary<TileMapRoom, Room>();
			
			// Empty lookups are created even for a null node, so indexing later by that node still
			// finds a dictionary.
			if (node.node == null)
			{
				continue;
			}
			
			foreach(TileMapRoom tileRoom in node.node.rooms)
			{
				GameObject roomObject = null;

				// convert tile map room to actual room
				switch(tileRoom.type)
				{
				// Each tile room becomes the prefab for its type, placed at the tile position plus
				// the node offset; any other type gets an empty GameObject.
				case TileMapRoomType.room:
					// spawn cyborg space station room
					roomObject = Instantiate(roomPrefabs[(int)RoomType.room]	, new Vector3(tileRoom.x + node.offsetX, tileRoom.y + node.offsetY, 0)	, Quaternion.identity);
					roomObject.name = "room (room) " + roomObject.GetComponent<SpaceStationRoom>().roomID;
					break;
				case TileMapRoomType.corridor:
					roomObject = Instantiate(roomPrefabs[(int)RoomType.corridor]	, new Vector3(tileRoom.x + node.offsetX, tileRoom.y + node.offsetY, 0)	, Quaternion.identity);
					roomObject.name = "room (corridor) " + roomObject.GetComponent<SpaceStationCorridor>().roomID;
					break;
				case TileMapRoomType.elevator:
					roomObject = Instantiate(roomPrefabs[(int)RoomType.elevator]	, new Vector3(tileRoom.x + node.offsetX, tileRoom.y + node.offsetY, 0)	, Quaternion.identity);
					roomObject.name = "room (elevator) " + roomObject.GetComponent<SpaceStationElevatorShaft>().roomID;
					break;
				default:
					roomObject = new GameObject();
					break;
				}
				
				if(InitGame.mapContainer != null)
				{
					roomObject.transform.parent = InitGame.mapContainer.transform;
				}
				
				// End of generating while loop; We have actual room now to work with; check boundaries and insert into room tree
				Room newRoomComponent = roomObject.GetComponent<Room>();
				newRoomComponent.SetParentMap(this);
				// The dimensions are the tile rect moved by the same node offset, with its size
				// unchanged.
				Rect roomArea = new Rect(tileRoom.rect.x + node.offsetX, tileRoom.rect.y + node.offsetY, tileRoom.rect.width, tileRoom.rect.height);
				newRoomComponent.SetDimensions(roomArea);
				
				newRoomComponent.Generate();
				newRoomComponent.SetTextureSizeInWorldUnits(atlasSizeInWorlUnits);
				
				if (MonoSingletonMultiScene<GameManager>.instance == null || 
					MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
				{
					if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(newRoomComponent.roomID))
					{
						newRoomComponent.visited = true;
					}
				}
				
				// Door linking below reaches each room's lookups through the parent node set here.
				newRoomComponent.SetParentMapNode(node);
				
				roomList.Add(newRoomComponent);
				roomCount++;
				
				// Dictionary.Add throws on a duplicate key, so each room and each tile room
				// appears only once per node.
				roomLinkTileMapRoom[node].Add(newRoomComponent, tileRoom);
				tileMapRoomLinkRoom[node].Add(tileRoom, newRoomComponent);
			}
		}
		
		foreach (Room room in roomList)
		{
			TileMapRoom tileRoom = roomLinkTileMapRoom[room.parentNode][room];

			foreach(TileMapDoor tileMapDoor in tileRoom.doors)
			{
				Room room0 = tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[0]];
				Room room1 = tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[1]];
				// A Door is built for each door the room's tile room lists, placed at the tile
				// door position plus the node offset, and added only to this room's list.
				Door newDoor = new Door(new Vector3(tileMapDoor.pos.x + room.parentNode.offsetX, tileMapDoor.pos.y + room.parentNode.offsetY, 0), room0, room1, false);
				
				room.doors.Add(newDoor);
			}
		}
	}
}
