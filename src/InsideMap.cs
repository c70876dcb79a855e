/*
 * Builds an indoor map as a single row of three rooms placed side by side, then runs the rest of
 * map setup as a coroutine spread over several frames. GenerateMap seeds Unity's random generator,
 * calls GenerateRooms to create the rooms and their doors, then assigns event tables and generates
 * events. After that it instantiates every room, fills the minimap, and calls PostGenerateMap,
 * which does further setup only in combat mode. Around each frame pause it saves the random seed
 * and restores it afterwards, so the generated map depends only on the seed passed in. The loading
 * screen advances one step at each stage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InsideMap : GameMap
{
    public GameObject[] insidePrefabs;

    /// <summary>
    /// Read only by GetZonePrefabs, whose switch has just a default branch, so every value
    /// currently picks the same prefab set.
    /// </summary>
    public InsideZoneType zoneType;

    public string insideRoomEventTable = "inside_default.xml";

    // x pixels px to worldspace
    private float nodeMapOffsetX;

    private float nodeMapOffsetY;

    public void GetZonePrefabs()
    {
        switch (zoneType)
        {
            // Every zone type uses prefab set index 1 and the same floor decal depth and extra
            // floor height.
            default:
                {
                    insidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[1].standardPrefabs;
                    floorDecalZ = 2.5009f;
                    floorDecalExtraFloorHeight = 0.21f;
                    break;
                }
        }
    }

    public float GetWallThickness()
    {
        return 0.2402f;
    }

    public float GetDoorOffset()
    {
        return 0.15093f;
    }

    protected override void CreateDangerMap()
    {
        // Every room gets danger level zero, so this map has no difficulty gradient between rooms.
        foreach(Room room in roomList)
        {
            room.SetDangerLevel(0, 0, room.roomID);
        }
    }

    public override IEnumerator GenerateMap(int mapSeed)
    {

        int tempSeed = 0;

        if(LoadingScreen.instance != null)
        {
            LoadingScreen.instance.AddItem();
        }

        this.seed = mapSeed;

        // Fixing the seed here makes room, event and loot generation repeatable for the same
        // mapSeed.
        Random.seed = seed;

        // The width of the wall prefab sets the scale the node loader uses to convert pixels to
        // world units.
        MapNodeLoader.instance.SetPixelSizeInWorldUnits(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(InsideRoomType.pacifierBunker, InsidePrefabs.wall).width);

        if (LoadingScreen.instance != null)
        {
            LoadingScreen.instance.AddItem();
        }

        yield return null;

        if (LoadingScreen.instance != null)
        {
            LoadingScreen.instance.AddItem();
        }

        yield return null;

        GenerateRooms();

        // Start room and danger map are set even when no GameManager exists; only the meta game
        // skips them.
        if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
        {
            SetStartRoom();
            CreateDangerMap();
        }

        // Integer division gives one special enemy per five rooms, rounded down, e.g. 12 rooms
        // allow 2, and fewer than 5 allow none.
        SetSpecialEnemyMaxCoun(rooms.Count / 5);

        SetEventTables();

        yield return StartCoroutine(GenerateEvents());

        if (LoadingScreen.instance != null)
        {
            LoadingScreen.instance.AddItem();
        }

        // Other code running during the paused frame may draw random numbers; restoring the saved
        // seed keeps later generation unaffected.
        tempSeed = UnityEngine.Random.seed;
        yield return null;
        UnityEngine.Random.seed = tempSeed;


        // Unlike the checks before and after it, this one needs a GameManager to exist, so without
        // one the zone prefabs are not loaded.
        if(MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
        {
            GetZonePrefabs();
        }
        

        PreInstantiate();

        if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
        {

            if (roomList.Count > 0)
            {
                foreach (Room room in roomList)
                {
                    room.randomEvent.GenerateHint();
                }

                // The first room is instantiated on its own before the loop that handles the rest.
                yield return StartCoroutine(roomList[0].Instantiate(roomList[0]));

                int numRoomsInstantiated = 0;

                // Passes repeat until one pass finds every room already instantiated, so there is
                // always at least one pass after the last room finishes; a room whose Instantiate
                // never sets instantiated keeps this loop running.
                do
                {
                    numRoomsInstantiated = 0;

                    foreach (Room room in roomList)
                    {
                        if (room.instantiated)
                        {
                            ++numRoomsInstantiated;
                        }
                        else
                        {
                            yield return StartCoroutine(room.Instantiate(room));
                        }
                    }

                }
                while (numRoomsInstantiated < roomList.Count);
            }

            if (LoadingScreen.instance != null)
            {
                LoadingScreen.instance.AddItem();
            }

            tempSeed = UnityEngine.Random.seed;
            yield return null;
            UnityEngine.Random.seed = tempSeed;

            
            // Without a target, or with an unrevealed one, only rooms marked visited go onto the
            // minimap; otherwise all of the target's minimap rooms are queued for creation.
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


            if (LoadingScreen.instance != null)
            {
                LoadingScreen.instance.AddItem();
            }

            tempSeed = UnityEngine.Random.seed;
            yield return null;
            UnityEngine.Random.seed = tempSeed;
            

            // Doors are queued only when the queue is empty, so running this again does not add
            // them twice.
            if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map.miniMapDoors.Count > 0 && Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Count == 0)
            {
                foreach (MiniMapDoor door in Singleton<MapManager>.instance.map.miniMapDoors)
                {
                    Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Add(door);
                }
            }

            foreach (Room room in roomList)
            {
                roomTable.Add((int)room.roomID, room);
            }
            if (LoadingScreen.instance != null)
            {
                LoadingScreen.instance.AddItem();
            }

            tempSeed = UnityEngine.Random.seed;
            yield return null;
            UnityEngine.Random.seed = tempSeed;

        }


        PostGenerateMap();


        // The reveal happens after the minimap step above, so that step used the earlier reveal
        // state.
        if (mapTarget != null && TechTree.host.neutRadDetect.achieved)
        {
            mapTarget.mapRevealed = true;
        }

        if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
        {
            MonoSingleton<TeleportFailureHandler>.instance.HandleFailure();
        }
        
        if (LoadingScreen.instance != null)
        {
            LoadingScreen.instance.AddItem();
        }

        OnMapLoadComplete();
        yield break;
    }

    private void SetEventTables()
    {
        int index = 0;

        // The index is incremented before use, so the rooms get tables "tut_room1", "tut_room2"
        // and so on in list order.
        foreach(Room room in roomList)
        {
            room.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetTable("tut_room" + ++index));
        }
    }

    private void GenerateRooms()
    {
        // With these sizes each step moves x by 4.36 + 0.2402 = 4.6002; x takes the values 0,
        // 4.6002 and 9.2004, then 13.8006 fails the test against 13.08, which gives three rooms.
        float tileWidth = 4.36f, tileHeight = 2.26f;
        int numTestGameRooms = 3;

        float wThickness = GetWallThickness();

        int roomType = 0;

        for (float x = 0; x < numTestGameRooms * tileWidth; )
        {
            GameObject roomInstance = null;

            roomInstance = (GameObject)Instantiate(roomPrefabs[0], new Vector3(x, 0, 0), Quaternion.identity);

            CTFRoom roomScript = roomInstance.GetComponent<CTFRoom>();
            roomScript.ForceRoomType(RoomType.room);
            roomInstance.name = "company training facility room " + roomScript.roomID;

            roomInstance.transform.position = new Vector3(x, 0, 0);

            if (roomInstance == null)
            {
                break;
            }

            // The counter starts at 0 and is incremented first, so the rooms get types room1,
            // room2 and room3 in placement order.
            ++roomType;

            switch (roomType)
            {
                case 1:
                    {
                        roomScript.SetRoomType(CTFRoomType.room1);
                        break;
                    }
                case 2:
                    {
                        roomScript.SetRoomType(CTFRoomType.room2);
                        break;
                    }
                case 3:
                    {
                        roomScript.SetRoomType(CTFRoomType.room3);
                        break;
                    }
            }

            if (InitGame.mapContainer != null)
            {
                roomInstance.transform.parent = InitGame.mapContainer.transform;
            }

            Room room = roomInstance.GetComponent<Room>();
            room.SetParentMap(this);
            // Each room rect is widened by one wall thickness, so neighbouring rooms meet exactly
            // at the next x position.
            Rect roomRect = new Rect(x, 0, tileWidth + wThickness, tileHeight);
            
            room.SetDimensions(roomRect);

            room.Generate();
            room.SetTextureSizeInWorldUnits(atlasSizeInWorlUnits);

            if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
            {
                if (Singleton<MapManager>.instance != null)
                {
                    if (Singleton<MapManager>.instance.map != null)
                    {
                        // A room the map manager already reports as entered is marked visited
                        // again, which decides whether it is drawn on the minimap later.
                        if (Singleton<MapManager>.instance.map.GetRoomState(room.roomID))
                        {
                            Debug.Log("setataan visitediksi room " + room.roomID);
                            room.visited = true;
                        }
                    }
                }
            }

            if (room == null)
            {
                Debug.Log("what happen?! room null");
            }

            roomList.Add(room);

            // The first room placed becomes both the current and the original start room.
            if (roomList.Count == 1)
            {
                mapOriginalStartRoom = roomList[0];
                mapStartRoom = roomList[0];
            }
            

            ++roomCount;

            //translate
            x += tileWidth + wThickness;
        }

        //ankkuroidaan ovet huoneisiin
        foreach (Room room in roomList)
        {
            // Outside rooms never get doors from the tile map data.
            if (room.type == RoomType.outside)
            {
                continue;
            }

            // try to find the correct TileMapRoom from current room
            if (roomLinkTileMapRoom != null && room.parentNode != null && roomLinkTileMapRoom[room.parentNode].ContainsKey(room))
            {
                TileMapRoom tileMapRoom = roomLinkTileMapRoom[room.parentNode][room]; 
                
                // if great success, go thru the doors
                foreach (TileMapDoor tileMapDoor in tileMapRoom.doors)
                {
                    // sets idx 0 and 1 so that they correspod to the correct rooms
                    Room room1 = tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[0]];
                    Room room2 = tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[1]];

                    if (!tileMapNodes[0].node.rooms.Contains(tileMapDoor.rooms[0]) || !tileMapNodes[0].node.rooms.Contains(tileMapDoor.rooms[1]))
                    {
                        Debug.Log("ei kontainoidu");
                    }


                    // The position is the tile door position plus the node offset and this map's
                    // offset, and the door is added only to the room being processed.
                    Door door = new Door(new Vector2(tileMapDoor.pos.x + room.parentNode.offsetX + nodeMapOffsetX, tileMapDoor.pos.y + room.parentNode.offsetY + nodeMapOffsetY), 
                        room1, room2, false);
                    room.doors.Add(door);
                }
            }
        }

        //ankkuroidaan ovet huoneisiin - korridori
        for(int index = 0; index < roomList.Count - 1; ++index)
        {
            Door door = null;

            if (roomLinkTileMapRoom != null && !roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[index]) 
                && !roomLinkTileMapRoom[tileMapNodes[0]].ContainsKey(roomList[index + 1]))
            {
                door = new Door(new Vector3(roomList[index].boundaries.max.x, 0, 0), roomList[index], roomList[index + 1], false);
                roomList[index].doors.Add(door);
                roomList[index + 1].doors.Add(door);
            }
            else if (roomLinkTileMapRoom == null)
            {
                door = new Door(new Vector3(roomList[index].boundaries.max.x, 0, 0), roomList[index], roomList[index + 1], false);
                roomList[index].doors.Add(door);
                roomList[index + 1].doors.Add(door);
            }


        }

    }

    public override void PostGenerateMap()
    {
        // All of the work below runs only in combat mode and is skipped everywhere else, including
        // when no GameManager exists.
        if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode)
        {
            return;
        }

        Vector4 bounds = GetMapBoundaries();
        // One value range, from the smaller of the first two bounds to the larger of the last two,
        // covers both axes when positions are packed into unsigned shorts.
        NetCompression.Position = new NetCompression.FloatToUshortCompressor(Mathf.Min(bounds.x, bounds.y), Mathf.Max(bounds.z, bounds.w));

        PostGenerateEvents();

        // Rooms are initialized after events are finalized, and before loot, nav grids and the
        // map-generated flag are set.
        foreach (Room r in roomList)
        {
            r.Initialize();
        }

        InstantiateLoot();
        Singleton<MapManager>.instance.map.SetMapGenerated();
        GenerateNavGrids();
    }
}
