/*
 * Builds the combat map for a ship from its ship data and runs that build as a coroutine that
 * reseeds Random around every frame yield. GenerateRooms places the rooms depth-first from the
 * engine room. Each neighbour sits one room width plus a wall to the left or right, and each
 * elevator stacks its door levels upward. A second recursive pass then creates the doors. The
 * private dictionaries and lists that both passes share are reset in GenerateRooms before they
 * run. After that, events are assigned, rooms are instantiated and the minimap is filled.
 * PostGenerateMap finishes by initializing rooms, collecting points of interest, placing loot and
 * building nav grids.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Extensions;

public class MainShipMap : GameMap
{
    /// <summary>
    /// Room width in world units, without the wall; wall thickness is added when rooms are laid
    /// out, so neighbouring rooms sit 4.36 + 0.2402 = 4.6002 apart.
    /// </summary>
    public const float shipRoomSizeX = 4.36f;
    /// <summary>
    /// Height of one room, and of one elevator level.
    /// </summary>
    public const float shipRoomSizeY = 2.26f;

    /// <summary>
    /// Filled by GetZonePrefabs during GenerateMap.
    /// </summary>
    public GameObject[] mainShipPrefabs;
    public string outsideRoomEventTable = "corridor.xml";
    public MainShipType mainShipType;

    /// <summary>
    /// Stays null until PostGenerateMap or RefreshPointsOfInterest rebuilds it from the rooms.
    /// </summary>
    private List<MainShipRoomPointOfInterest> pointOfInterestList;

    public List<MainShipRoomPointOfInterest> pointsOfInterest
    {
        get
        {
            return pointOfInterestList;
        }
    }

    /// <summary>
    /// Filled during room layout and read by the door pass to find the Room built for each
    /// ShipRoomData; Dictionary.Add throws if a room is laid out twice.
    /// </summary>
    private Dictionary<ShipRoomData, Room> roomDataToRoom;
    private float nodeMapOffsetX;
    private float nodeMapOffsetY;
    /// <summary>
    /// Set in GenerateRooms from GetWallThickness before layout starts; added to each room's width
    /// and to the horizontal spacing.
    /// </summary>
    private float wallThickness;
    /// <summary>
    /// Visited set for the layout recursion, so a room reachable through several doors is placed
    /// only once.
    /// </summary>
    private List<ShipRoomData> instantiatedRooms;
    /// <summary>
    /// Lets the door pass go from a neighbouring tilemap room to its placed Room.
    /// </summary>
    private Dictionary<TileMapRoom, Room> tilemapRoomToRoom;
    /// <summary>
    /// Vertical gap between elevator levels, taken from the elevator shaft wall prefab height in
    /// GenerateRooms.
    /// </summary>
    private float mapElevatorLevelDistance;
    /// <summary>
    /// Rooms the door pass has handled, or whose doors were made by a neighbour; the pass does not
    /// recurse into them.
    /// </summary>
    private List<ShipRoomData> doorCreated;

    public override void Start()
    {
        base.Start();

        SetRoomShadowsActive(false);
    }

    public void GetZonePrefabs()
    {
        // Every ship type takes the classic prefab set and the same floor decal values, so a new
        // type needs its own case to differ.
        switch (mainShipType)
        {
            case MainShipType.classic:
                mainShipPrefabs = MapPrefabManager.instance.classicMainShipPrefabs;
                floorDecalZ = 5.0009f;
                floorDecalExtraFloorHeight = 0.21f;
                break;
            default:
                mainShipPrefabs = MapPrefabManager.instance.classicMainShipPrefabs;
                floorDecalZ = 5.0009f;
                floorDecalExtraFloorHeight = 0.21f;
                break;
        }
    }

    public float GetWallThickness()
    {
        // Every ship type gets the same wall thickness.
        switch (mainShipType)
        {
            case MainShipType.classic:
                return 0.2402f;
        }
        return 0.2402f;
    }

    public float GetDoorOffset()
    {
        // Every ship type gets the same door offset.
        switch (mainShipType)
        {
            case MainShipType.classic:
                return 0.15093f;
        }
        return 0.15093f;
    }

    public override IEnumerator GenerateMap(int mapSeed)
    {
        // Holds Random.seed across each yield so that other code running during that frame cannot
        // shift the random sequence, and one seed always gives the same map.
        int tempSeed = 0;

        if (LoadingScreen.instance != null)
            LoadingScreen.instance.AddItem();
        this.seed = mapSeed;
        // The danger level is captured only the first time; later generations of the same target
        // reuse it for loot tables and events even if dangerLevel has changed.
        if (this.mapTarget.mapGenerationInitialDangerLevel == 0)
            this.mapTarget.mapGenerationInitialDangerLevel = this.mapTarget.dangerLevel;
        LootTableHandler.instance.ParseLootTables(this.mapTarget.mapGenerationInitialDangerLevel);
        // Seeded before any random draw in room, event or loot generation.
        Random.seed = this.seed;
        // The pixel size is the average of a height and a width taken from two prefab dimension
        // entries.
        MapNodeLoader.instance.SetPixelSizeInWorldUnits((this.prefabDimensions[49].height + this.prefabDimensions[4].width) / 2f);
        if (LoadingScreen.instance != null)
            LoadingScreen.instance.AddItem();
        tempSeed = Random.seed;
        yield return null;
        Random.seed = tempSeed;
        if (LoadingScreen.instance != null)
            LoadingScreen.instance.AddItem();
        tempSeed = Random.seed;
        yield return null;
        Random.seed = tempSeed;
        // Rooms must exist before SetStartRoom, which indexes roomList, and before events are
        // assigned.
        this.GenerateRooms();
        if (GameManager.instance == null || GameManager.instance.scene != GameManager.Scene.metaGame)
        {
            this.SetStartRoom();
            this.CreateDangerMap();
        }
        // Integer division: 14 rooms allow 2 special enemies, and fewer than 5 rooms allow none.
        this.SetSpecialEnemyMaxCoun(this.rooms.Count / 5);
        // Event tables must be set before GenerateEvents, whose map-view branch hands over to the
        // base generation.
        SetEventTables();
        yield return this.StartCoroutine(this.GenerateEvents());
        if (LoadingScreen.instance != null)
            LoadingScreen.instance.AddItem();

        tempSeed = Random.seed;
        yield return null;
        Random.seed = tempSeed;

        // Unlike the checks around it, this one also needs a GameManager, so without one the
        // prefabs set up before are kept.
        if (GameManager.instance != null && GameManager.instance.scene != GameManager.Scene.metaGame)
            this.GetZonePrefabs();
        this.PreInstantiate();
        if (GameManager.instance == null || GameManager.instance.scene != GameManager.Scene.metaGame)
        {
            if (this.roomList.Count > 0)
            {
                // The first room is instantiated on its own. Each loop pass then counts rooms
                // already done and instantiates the rest, and a pass that finds all of them done
                // ends the loop.
                yield return this.StartCoroutine(this.roomList[0].Instantiate(this.roomList[0]));
                int numRoomsInstantiated = 0;
                do
                {
                    numRoomsInstantiated = 0;
                    foreach (Room room in this.roomList)
                    {
                        if (room.instantiated)
                            ++numRoomsInstantiated;
                        else
                            yield return this.StartCoroutine(room.Instantiate(room));

                    }

                }
                while (numRoomsInstantiated < this.roomList.Count);
            }

            // In the ship builder, room NPCs and animations are turned off instead of generated.
            if (!GameManager.instance.shipBuilder)
            {
                GenerateRoomSpecificNPCs();
            }
            else
            {
                DisableRoomSpecificNPCsAndAnimations();
            }

            if (LoadingScreen.instance != null)
                LoadingScreen.instance.AddItem();

            tempSeed = Random.seed;
            yield return null;
            Random.seed = tempSeed;

            // When the map is not revealed, only visited rooms go on the minimap; when it is,
            // every stored minimap room is queued.
            if (this.mapTarget == null || !this.mapTarget.mapRevealed)
            {
                foreach (Room room in this.roomList)
                {
                    if (room.visited)
                        MapManager.instance.map.AddRoomToMiniMap(room.roomID, room.boundaries, room.isOutsideRoom);
                }
            }
            else
            {
                foreach (MiniMapRoom mmRoom in this.mapTarget.miniMapRooms)
                    this.mapTarget.roomsToInstantiateOnMiniMap.Add(mmRoom);
            }

            if (LoadingScreen.instance != null)
                LoadingScreen.instance.AddItem();

            tempSeed = Random.seed;
            yield return null;
            Random.seed = tempSeed;

            // The door queue is refilled only when empty, so doors already queued are not added
            // twice.
            if (Singleton<MapManager>.instance != null && MapManager.instance.map.miniMapDoors.Count > 0 && MapManager.instance.map.doorsToInstantiateOnMiniMap.Count == 0)
            {
                foreach (MiniMapDoor door in MapManager.instance.map.miniMapDoors)
                {
                    MapManager.instance.map.doorsToInstantiateOnMiniMap.Add(door);
                }
            }

            // roomTable is keyed by the room ID as an int, in roomList order.
            foreach (Room room in this.roomList)
            {
                this.roomTable.Add((int)room.roomID, room);
            }

            if (LoadingScreen.instance != null)
                LoadingScreen.instance.AddItem();
            tempSeed = Random.seed;
            yield return null;
            Random.seed = tempSeed;
        }
        // Runs in every scene, but PostGenerateMap returns at once outside combat mode.
        this.PostGenerateMap();
        // The minimap step above has already run, so in this pass setting mapRevealed does not
        // change which rooms were queued.
        if (this.mapTarget != null && TechTree.host.neutRadDetect.achieved)
            this.mapTarget.mapRevealed = true;
        if (GameManager.instance != null && GameManager.instance.scene != GameManager.Scene.metaGame)
            TeleportFailureHandler.instance.HandleFailure();
        if (LoadingScreen.instance != null)
            LoadingScreen.instance.AddItem();
        this.OnMapLoadComplete();
    }

    void SetEventTables()
    {
        // Tables are assigned only in map view mode; otherwise rooms keep their tables.
        foreach (Room room in roomList)
        {
            if (GameManager.instance.mapViewMode)
            {
                // The cast runs only when the tutorial checks pass, because of short-circuit
                // evaluation.
                if (GameManager.instance.currentlyInTutorialGalaxy &&
                    !TutorialManager.instance.hasVisitedShipForTheFirstTime &&
                    ((MainShipRoom)room).mainShipRoomType == MainShipRoomType.cantine)
                {
                    // The flag is set on the first match, so any later cantine gets the generic
                    // table.
                    TutorialManager.instance.hasVisitedShipForTheFirstTime = true;
                    room.SetEventTableTemplate(EventTableHandler.instance.GetTable("ship_tutorial"));
                }
                else
                {
                    room.SetEventTableTemplate(EventTableHandler.instance.GetTable("ship_generic"));
                }
            }
        }
    }

    public override IEnumerator GenerateEvents()
    {
        // Events are generated only in combat mode; in any other scene rooms get no events here.
        if (GameManager.instance.scene != GameManager.Scene.combatMode)
            yield break;
        if (GameManager.instance.mapViewMode)
        {
            yield return StartCoroutine(base.GenerateEvents());
            yield break;
        }

        ShipEvent shipEvent = GameManager.instance.shipEvent;

        // Without a ship event, every room gets an empty event and Generate is not called; this
        // branch places no miniboss.
        if (shipEvent == null)
        {
            foreach (Room room in rooms)
            {
                RandomEvent randomEvent = RandomEvent.CreateFromEventData(EventData.empty, room, mapTarget.mapGenerationInitialDangerLevel);
                room.SetEvent(randomEvent);
            }
        }
        else
        {
            foreach (Room room in rooms)
            {
                var mainShipRoom = room as MainShipRoom;
                EventData eventData = EventData.empty;
                if (mainShipRoom != null)
                {

                    var eventToPick = shipEvent.GetEventForRoom(mainShipRoom.mainShipRoomType);
                    // A missing event name falls back to the empty event instead of leaving the
                    // room without one.
                    eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(eventToPick) ?? EventData.empty;
                }

                // Unique or once-per-map events are dropped if this map already generated them, or
                // if a unique one was completed in the game. Otherwise they are recorded so later
                // rooms cannot get them again.
                if (eventData.unique || eventData.oncePerMap)
                {
                    if (this.HasUniqueEventBeenGenerated(eventData) || (eventData.unique && GameManager.instance.IsUniqueEventCompleted(eventData)))
                    {
                        eventData = EventData.empty;
                    }
                    else
                    {
                        this.AddGeneratedUniqueEvent(eventData);
                    }
                }


                RandomEvent randomEvent = RandomEvent.CreateFromEventData(eventData, room, mapTarget.mapGenerationInitialDangerLevel);
                room.SetEvent(randomEvent);

                // The completed flag is set before Generate, so the event is generated already in
                // its completed state.
                if (Singleton<MapManager>.instance.map.GetRoomState(room.roomID)) // If the room is already visited it will complete its event
                    randomEvent.SetCompleted();

                // Generate is wrapped in BeginRandom and EndRandom calls.
                Utils.BeginRandom();
                randomEvent.Generate();
                Utils.EndRandom();
            }

            Room minibossRoom = null;
            // startRoom has to be set at this point, which SetStartRoom does earlier in
            // GenerateMap.
            var furthestRooms = GetFurthestRooms(startRoom, 10000);
            // With several rooms equally far from the start, one is picked at random. A single
            // result is taken as is.
            if (furthestRooms.Count > 1)
            {
                minibossRoom = furthestRooms.GetRandom();
            }
            else
            {
                minibossRoom = furthestRooms[0];
            }

            var oldEventData = minibossRoom.randomEvent.eventData;

            var minibossEvent = MonoSingletonMultiScene<EventHandler>.instance
                                    .FindEvent(shipEvent.minibossEventName);
            // If the named miniboss event is not found, the chosen room keeps its regular event.
            if (minibossEvent != null)
            {
                RandomEvent newMinibossEvent = RandomEvent.CreateFromEventData(
                        minibossEvent, minibossRoom, mapTarget.mapGenerationInitialDangerLevel);

                if (newMinibossEvent != null)
                {
                    // The old event is cleaned up and cleared, and the danger reset, before the
                    // miniboss event is set and generated.
                    minibossRoom.randomEvent.Cleanup();
                    minibossRoom.SetEvent(null);
                    minibossRoom.ResetDangerLevel();
                    minibossRoom.SetEvent(newMinibossEvent);
                    newMinibossEvent.Generate();
                    Debug.Log($"Generated miniboss event for room {minibossRoom.name}");
                }
            }

            // Runs after the miniboss swap, so neighbours register the final event of every room.
            foreach (Room room in rooms)
            {
                room.randomEvent.RegisterWithNearbyRooms();
            }
        }
    }

    private void GenerateRoomSpecificNPCs()
    {
        foreach (Room room in roomList)
        {
            MainShipRoom mainShipRoom = room as MainShipRoom;
            if (mainShipRoom != null)
                mainShipRoom.GenerateNPCs();
        }
    }

    private void DisableRoomSpecificNPCsAndAnimations()
    {
        foreach (Room room in roomList)
        {
            MainShipRoom mainShipRoom = room as MainShipRoom;
            if (mainShipRoom != null)
                mainShipRoom.DisableNPCsAndAnimations();
        }
    }

    // DANGER: THIS IS A RECURSIVE FUNCTION
    private void GenerateRoomsRecursively(float roomX, float roomY, ShipRoomData curRoom)
    {
        // Depth-first layout: the room is placed at the given position, recorded, and then each
        // unplaced neighbour reachable through its doors is placed relative to it.
        GameObject roomGameObject = null;
        MainShipElevator elevatorRoom = null;
        MainShipRoom normalRoom = null;

        switch (curRoom.tileMapRoom.type)
        {
            case TileMapRoomType.elevator:
                // Elevators use roomPrefabs[1], and every other room type uses roomPrefabs[0].
                roomGameObject = (GameObject)Object.Instantiate(this.roomPrefabs[1], new Vector3(roomX, roomY, 0f), Quaternion.identity);
                elevatorRoom = roomGameObject.GetComponent<MainShipElevator>();
                elevatorRoom.ForceRoomType(RoomType.elevator);
                roomGameObject.name = "main ship elevator " + elevatorRoom.roomID;
                elevatorRoom.SetRoomType(MainShipRoomType.elevator);
                break;
            default:
                roomGameObject = (GameObject)Object.Instantiate(this.roomPrefabs[0], new Vector3(roomX, roomY, 0f), Quaternion.identity);
                normalRoom = roomGameObject.GetComponent<MainShipRoom>();
                normalRoom.ForceRoomType(RoomType.room);
                normalRoom.SetShipRoomData(curRoom);
                roomGameObject.name = "main ship room " + normalRoom.roomID;
                normalRoom.SetRoomType(curRoom.roomType);
                break;
        }
        roomGameObject.transform.position = new Vector3(roomX, roomY, 0f);

        if (roomGameObject == null)
            return;

        if (InitGame.mapContainer != null)
            roomGameObject.transform.parent = InitGame.mapContainer.transform;

        Room room = roomGameObject.GetComponent<Room>();
        room.SetParentMap(this);

        // Both lookups are filled before recursing, so the door pass can resolve any room the
        // layout reached.
        roomDataToRoom.Add(curRoom, room);
        tilemapRoomToRoom.Add(curRoom.tileMapRoom, room);

        // We will order the doors for the elevator room in two lists of doors: from left to right
        var leftDoors = new List<TileMapDoor>();
        var rightDoors = new List<TileMapDoor>();

        if (curRoom.tileMapRoom.type == TileMapRoomType.elevator)
        {
            foreach (TileMapDoor door in curRoom.tileMapRoom.doors)
            {
                // Doors for which IsRoomToLeft reports the elevator go into rightDoors; their
                // rooms are later placed at larger x.
                if (door.IsRoomToLeft(curRoom.tileMapRoom))
                {
                    rightDoors.Add(door);
                }
                else
                {
                    leftDoors.Add(door);
                }
            }


            // The merge below takes the head of each list, so levels line up only if Sort returns
            // these lists in ascending y.
            leftDoors.Sort();
            rightDoors.Sort();
        }

        List<TileMapDoor> leftDoorsTemp = new List<TileMapDoor>();
        List<TileMapDoor> rightDoorsTemp = new List<TileMapDoor>();
        leftDoorsTemp.AddRange(leftDoors);
        rightDoorsTemp.AddRange(rightDoors);

        // The merge makes at most left + right levels, and that never exceeds twice the longer
        // list. Unused slots stay null.
        TileMapDoor[] orderedLeftDoors = new TileMapDoor[Mathf.Max(leftDoors.Count, rightDoors.Count) * 2];
        TileMapDoor[] orderedRightDoors = new TileMapDoor[Mathf.Max(leftDoors.Count, rightDoors.Count) * 2];

        int levelsRequired = 0;

        if (curRoom.tileMapRoom.type == TileMapRoomType.elevator)
        {


            // Each pass fills one level. Equal head y values share a level; otherwise the lower
            // door takes the level alone with null on the other side. Example: left y {0,2} and
            // right y {0,1} give level 0 with both, level 1 with right only and level 2 with left
            // only, so levelsRequired is 3.
            do
            {

                if (leftDoorsTemp.Count == 0)
                {
                    Debug.Log(levelsRequired + ", " + orderedRightDoors.Length + ", " + rightDoorsTemp.Count);
                    orderedRightDoors[levelsRequired] = rightDoorsTemp[0];
                    rightDoorsTemp.RemoveAt(0);
                }
                else if (rightDoorsTemp.Count == 0)
                {
                    orderedLeftDoors[levelsRequired] = leftDoorsTemp[0];
                    leftDoorsTemp.RemoveAt(0);
                }
                else if (leftDoorsTemp[0].y == rightDoorsTemp[0].y)
                {
                    orderedLeftDoors[levelsRequired] = leftDoorsTemp[0];
                    orderedRightDoors[levelsRequired] = rightDoorsTemp[0];
                    leftDoorsTemp.RemoveAt(0);
                    rightDoorsTemp.RemoveAt(0);
                }
                else if (leftDoorsTemp[0].y < rightDoorsTemp[0].y)
                {
                    orderedLeftDoors[levelsRequired] = leftDoorsTemp[0];
                    orderedRightDoors[levelsRequired] = null;
                    leftDoorsTemp.RemoveAt(0);
                }
                else if (leftDoorsTemp[0].y > rightDoorsTemp[0].y)
                {
                    orderedLeftDoors[levelsRequired] = null;
                    orderedRightDoors[levelsRequired] = rightDoorsTemp[0];
                    rightDoorsTemp.RemoveAt(0);
                }

                ++levelsRequired;
            } while (leftDoorsTemp.Count > 0 || rightDoorsTemp.Count > 0);

            // The door arrays are passed whole, so their null slots beyond levelsRequired reach
            // the elevator too.
            elevatorRoom.SetupShipElevator(levelsRequired, orderedLeftDoors, orderedRightDoors);
        }

        Rect roomDimensions;
        if (room.type != RoomType.elevator)
        {
            roomDimensions = new Rect(roomX, roomY, MainShipMap.shipRoomSizeX + this.wallThickness, MainShipMap.shipRoomSizeY);
        }
        else
        {
            // Elevator height is levels times room height plus the gaps between levels. With 3
            // levels and a gap g, that is 3 × 2.26 + 2g = 6.78 + 2g.
            roomDimensions = new Rect(roomX, roomY, MainShipMap.shipRoomSizeX + this.wallThickness, MainShipMap.shipRoomSizeY * levelsRequired + this.elevatorLevelDistance * (levelsRequired - 1));
        }

        room.SetDimensions(roomDimensions);
        room.Generate();
        room.SetTextureSizeInWorldUnits(this.atlasSizeInWorlUnits);

        // Visited state is read from the map manager, except in the meta game.
        if (GameManager.instance == null || GameManager.instance.scene != GameManager.Scene.metaGame)
        {
            if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(room.roomID))
                room.visited = true;
        }

        if (room == null)
        {
            Debug.Log("what happen?! room null");
        }

        // roomList keeps this depth-first order from the engine room, and SetStartRoom relies on
        // its indices.
        this.roomList.Add(room);
        ++this.roomCount;
        this.instantiatedRooms.Add(curRoom);

        float nextRoomX = 0f;
        float nextRoomY = 0f;

        // A normal room walks every room on each of its doors, itself included; it is skipped as
        // already placed.
        if (curRoom.tileMapRoom.type != TileMapRoomType.elevator)
        {
            foreach (TileMapDoor door in curRoom.tileMapRoom.doors)
            {
                foreach (var r in door.rooms)
                {
                    var ShipRoomData = GameManager.instance.currentShip.tilemapRoomToShipRoomData[r];
                    if (this.instantiatedRooms.Contains(ShipRoomData) != true)
                    {
                        normalRoom = room as MainShipRoom;
                        // A neighbour with a smaller tile x goes one room width plus wall to the
                        // left, and otherwise to the right.
                        nextRoomX = r.x < normalRoom.roomData.tileMapRoom.x ? roomX - MainShipMap.shipRoomSizeX - this.wallThickness : roomX + MainShipMap.shipRoomSizeX + this.wallThickness;

                        if (r.type != TileMapRoomType.elevator)
                        {
                            nextRoomY = roomY;
                        }
                        else
                        {
                            // An elevator is shifted down so that the level whose door leads to
                            // this room sits at this room's y.
                            nextRoomY = FindActualElevatorY(roomY, curRoom, ShipRoomData);
                        }
                           
                        GenerateRoomsRecursively(nextRoomX, nextRoomY, ShipRoomData);
                    }
                }
            }
        }
        else
        {

            // Neighbours on level i sit (2.26 + gap) × i above the elevator's base, to its left
            // here and to its right below.
            for (int i = 0; i < orderedLeftDoors.Length; ++i)
            {
                if (orderedLeftDoors[i] != null)
                {
                    // The room on the far side of the door is whichever of its first two rooms is
                    // not the elevator.
                    var otherRoom = (orderedLeftDoors[i].rooms[0] == curRoom.tileMapRoom) ? orderedLeftDoors[i].rooms[1] : orderedLeftDoors[i].rooms[0];

                    var otherShipRoomData = GameManager.instance.currentShip.tilemapRoomToShipRoomData[otherRoom];
                    if (this.instantiatedRooms.Contains(otherShipRoomData) != true)
                    {
                        nextRoomX = roomX - MainShipMap.shipRoomSizeX - this.wallThickness;
                        nextRoomY = roomY + (MainShipMap.shipRoomSizeY + this.elevatorLevelDistance) * i;
                        GenerateRoomsRecursively(nextRoomX, nextRoomY, otherShipRoomData);
                    }
                }
            }

            for (int i = 0; i < orderedRightDoors.Length; ++i)
            {
                if (orderedRightDoors[i] != null)
                {
                    var otherRoom = (orderedRightDoors[i].rooms[0] == curRoom.tileMapRoom) ? orderedRightDoors[i].rooms[1] : orderedRightDoors[i].rooms[0];

                    var otherShipRoomData = GameManager.instance.currentShip.tilemapRoomToShipRoomData[otherRoom];
                    if (this.instantiatedRooms.Contains(otherShipRoomData) != true)
                    {
                        nextRoomX = roomX + MainShipMap.shipRoomSizeX + this.wallThickness;
                        nextRoomY = roomY + (MainShipMap.shipRoomSizeY + this.elevatorLevelDistance) * i;
                        GenerateRoomsRecursively(nextRoomX, nextRoomY, otherShipRoomData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the base y for an elevator reached from fromRoom. It rebuilds the same level order as
    /// GenerateRoomsRecursively, finds the level i whose door links fromRoom, and returns fromRoomY
    /// − (2.26 + gap) × i. Example: i = 2 with gap 1 gives fromRoomY − 6.52. Left doors are
    /// searched first. If no door links fromRoom, the result stays 0. The ordering here must stay
    /// in step with the layout method.
    /// </summary>
    private float FindActualElevatorY(float fromRoomY, ShipRoomData fromRoom, ShipRoomData eleRoom)
    {
        float result = 0;

        var leftDoors = new List<TileMapDoor>();
        var rightDoors = new List<TileMapDoor>();

        foreach (TileMapDoor door in eleRoom.tileMapRoom.doors)
        {
            if (door.IsRoomToLeft(eleRoom.tileMapRoom))
            {
                rightDoors.Add(door);
            }
            else
            {
                leftDoors.Add(door);
            }
        }


        leftDoors.Sort();
        rightDoors.Sort();

        List<TileMapDoor> leftDoorsTemp = new List<TileMapDoor>();
        List<TileMapDoor> rightDoorsTemp = new List<TileMapDoor>();
        leftDoorsTemp.AddRange(leftDoors);
        rightDoorsTemp.AddRange(rightDoors);

        TileMapDoor[] orderedLeftDoors = new TileMapDoor[Mathf.Max(leftDoors.Count, rightDoors.Count) * 2];
        TileMapDoor[] orderedRightDoors = new TileMapDoor[Mathf.Max(leftDoors.Count, rightDoors.Count) * 2];

        int levelsRequired = 0;

        // Same merge as in GenerateRoomsRecursively, so level indices match between the two
        // methods.
        do
        {

            if (leftDoorsTemp.Count == 0)
            {
                orderedRightDoors[levelsRequired] = rightDoorsTemp[0];
                rightDoorsTemp.RemoveAt(0);
            }
            else if (rightDoorsTemp.Count == 0)
            {
                orderedLeftDoors[levelsRequired] = leftDoorsTemp[0];
                leftDoorsTemp.RemoveAt(0);
            }
            else if (leftDoorsTemp[0].y == rightDoorsTemp[0].y)
            {
                orderedLeftDoors[levelsRequired] = leftDoorsTemp[0];
                orderedRightDoors[levelsRequired] = rightDoorsTemp[0];
                leftDoorsTemp.RemoveAt(0);
                rightDoorsTemp.RemoveAt(0);
            }
            else if (leftDoorsTemp[0].y < rightDoorsTemp[0].y)
            {
                orderedLeftDoors[levelsRequired] = leftDoorsTemp[0];
                orderedRightDoors[levelsRequired] = null;
                leftDoorsTemp.RemoveAt(0);
            }
            else if (leftDoorsTemp[0].y > rightDoorsTemp[0].y)
            {
                orderedLeftDoors[levelsRequired] = null;
                orderedRightDoors[levelsRequired] = rightDoorsTemp[0];
                rightDoorsTemp.RemoveAt(0);
            }

            ++levelsRequired;
        } while (leftDoorsTemp.Count > 0 || rightDoorsTemp.Count > 0);

        bool found = false;

        for (int i = 0; i < orderedLeftDoors.Length; ++i)
        {
            if (orderedLeftDoors[i] != null)
            {
                if (orderedLeftDoors[i].rooms[0] == fromRoom.tileMapRoom || orderedLeftDoors[i].rooms[1] == fromRoom.tileMapRoom)
                {
                    // This moves the base down so that level i lines up with the room the elevator
                    // was reached from.
                    result = fromRoomY - (MainShipMap.shipRoomSizeY + elevatorLevelDistance) * i;
                    found = true;
                    break;
                }
            }
        }

        if (!found)
        {

            for (int i = 0; i < orderedRightDoors.Length; ++i)
            {
                if (orderedRightDoors[i] != null)
                {
                    if (orderedRightDoors[i].rooms[0] == fromRoom.tileMapRoom || orderedRightDoors[i].rooms[1] == fromRoom.tileMapRoom)
                    {
                        result = fromRoomY - (MainShipMap.shipRoomSizeY + elevatorLevelDistance) * i;
                        found = true;
                        break;
                    }
                }
            }
        }

        return result;
    }

    public float elevatorLevelDistance
    {
        get
        {
            return this.mapElevatorLevelDistance;
        }
    }

    private void GenerateRooms()
    {
        ShipData shipData = GameManager.instance.currentShip;
        instantiatedRooms = new List<ShipRoomData>();
        wallThickness = GetWallThickness();
        // Count of ship rooms.
        int numRooms = shipData.rooms.Length;

        mapElevatorLevelDistance = MapPrefabManager.instance.GetPrefabDimensions(MainShipPrefabs.elevatorShaftWalls).height;

        ShipRoomData rootRoom = null;

        // The root is the first engine room or infested engine room in ship data order. Layout
        // starts from it at (0, 0).
        foreach (ShipRoomData room in shipData.rooms)
        {
            if (room.roomType == MainShipRoomType.engineRoom || room.roomType == MainShipRoomType.infestedEngineRoom)
            {
                rootRoom = room;
                break;
            }
        }

        // Without such a room, the method returns before any room is laid out or any door is
        // created.
        if(rootRoom == null)
        {
            Debug.LogError("Ship without an enigne is against The Company policy!");
            return;
        }

        roomDataToRoom = new Dictionary<ShipRoomData, Room>();
        tilemapRoomToRoom = new Dictionary<TileMapRoom, Room>();
        GenerateRoomsRecursively(0f, 0f, rootRoom);

        doorCreated = new List<ShipRoomData>();
        recurs = 0;

        // The door pass starts from the first ship room with no previous room. That room creates
        // no doors itself; its neighbours create the doors back to it.
        CreateDoorsRecursively(null, shipData.rooms[0]);
    }

    /// <summary>
    /// Creates doors room by room. A normal room creates a door toward each neighbour, then
    /// recurses into neighbours not yet in doorCreated. Elevators never create doors; they are only
    /// marked done and walked through.
    /// </summary>
    private void CreateDoorsRecursively(ShipRoomData fromRoom, ShipRoomData curRoom)
    {
        Room room = roomDataToRoom[curRoom];
        if(curRoom.tileMapRoom.type == TileMapRoomType.elevator)
        {
            doorCreated.Add(curRoom);
        }

        foreach (TileMapDoor door in curRoom.tileMapRoom.doors)
        {
            foreach (TileMapRoom r in door.rooms)
            {
                // A door is skipped back toward the room just left, because that room already made
                // it. The exceptions are when the room just left was an elevator, which creates
                // none, or when the neighbour is the first ship room, which never creates its own.
                if(r != curRoom.tileMapRoom && curRoom.tileMapRoom.type != TileMapRoomType.elevator && fromRoom != null)
                {
                    if (r == GameManager.instance.currentShip.rooms[0].tileMapRoom || r != fromRoom.tileMapRoom || roomDataToRoom[fromRoom].type == RoomType.elevator)
                    {
                        // The door goes on this room's min-x edge if the neighbour lies to the
                        // left, otherwise on its max-x edge, at the room's y.
                        float doorX = room.boundaries.x > tilemapRoomToRoom[r].boundaries.x ? room.boundaries.min.x : room.boundaries.max.x;
                        Door doorToCreate = new Door(
                            new Vector3(doorX, room.boundaries.y, 0),
                            tilemapRoomToRoom[r],
                            roomDataToRoom[curRoom],
                            false);

                        // The same Door object is added to both rooms' door lists.
                        tilemapRoomToRoom[r].doors.Add(doorToCreate);
                        roomDataToRoom[curRoom].doors.Add(doorToCreate);
                        doorCreated.Add(curRoom);

                        // Marking the first ship room as done once a door to it exists stops the
                        // pass from recursing back into it.
                        if (r == GameManager.instance.currentShip.rooms[0].tileMapRoom && !doorCreated.Contains(GameManager.instance.currentShip.rooms[0]))
                        {
                            doorCreated.Add(GameManager.instance.currentShip.rooms[0]);
                        }
                    }
                }

                //only check back after all the doors for this room has been created
                if(r != curRoom.tileMapRoom && !doorCreated.Contains(GameManager.instance.currentShip.tilemapRoomToShipRoomData[r]))
                {
                    // The counter is reset for each generation and allows at most one recursive
                    // descent per room of the ship.
                    if(recurs++ < GameManager.instance.currentShip.rooms.Length)
                        CreateDoorsRecursively(curRoom, GameManager.instance.currentShip.tilemapRoomToShipRoomData[r]);
                }
            }
        }
    }
    private int recurs = 0;

    public override void PostGenerateMap()
    {
        // Everything below runs only in combat mode.
        if (GameManager.instance.scene != GameManager.Scene.combatMode)
            return;

        Vector4 mapBoundaries = GetMapBoundaries();
        // Positions are compressed over one range for both axes: the lowest of the first two
        // boundary components up to the highest of the last two.
        NetCompression.Position = new NetCompression.FloatToUshortCompressor(
                Mathf.Min(mapBoundaries.x, mapBoundaries.y),
                Mathf.Max(mapBoundaries.z, mapBoundaries.w));

        PostGenerateEvents();

        // Hints are generated after PostGenerateEvents, so they see the final events.
        foreach (Room room in roomList)
        {
            room.randomEvent.GenerateHint();
        }
        this.pointOfInterestList = new List<MainShipRoomPointOfInterest>();
        foreach (Room room in roomList)
        {
            // Each room is initialized before its points of interest are read.
            room.Initialize();
            MainShipRoom mainShipRoom = room as MainShipRoom;
            if (mainShipRoom != null && mainShipRoom.pointsOfInterest != null)
            {
                foreach (MainShipRoomPointOfInterest point in mainShipRoom.pointsOfInterest)
                {
                    pointOfInterestList.Add(point);
                    point.SetParentRoom(mainShipRoom);
                }
            }
        }

        // Loot is placed after initialization, and nav grids are built last, after the map is
        // marked generated.
        InstantiateLoot();

        MapManager.instance.map.SetMapGenerated();

        GenerateNavGrids();
    }

    /// <summary>
    /// Rebuilds the point list and parent links the same way as PostGenerateMap, but without
    /// initializing rooms again.
    /// </summary>
    public void RefreshPointsOfInterest()
    {
        this.pointOfInterestList = new List<MainShipRoomPointOfInterest>();
        foreach (Room room in roomList)
        {
            MainShipRoom mainShipRoom = room as MainShipRoom;
            if (mainShipRoom != null && mainShipRoom.pointsOfInterest != null)
            {
                foreach (MainShipRoomPointOfInterest point in mainShipRoom.pointsOfInterest)
                {
                    pointOfInterestList.Add(point);
                    point.SetParentRoom(mainShipRoom);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first room of that type in roomList order, or null. The elevator type matches
    /// only rooms marked as elevators, and every other type matches only non-elevator rooms.
    /// </summary>
    private Room GetRoom(MainShipRoomType type)
    {
        foreach (Room room in this.roomList)
        {
            if (type == MainShipRoomType.elevator)
            {
                if (room.type == RoomType.elevator)
                {
                    MainShipElevator elevatorRoom = (MainShipElevator)room;
                    if (elevatorRoom.mainShipRoomType == type)
                        return elevatorRoom;
                }
            }
            else
            {

                if (room.type != RoomType.elevator)
                {
                    MainShipRoom mainShipRoom = (MainShipRoom)room;
                    if (mainShipRoom.mainShipRoomType == type)
                        return mainShipRoom;
                }
            }
        }
        return (Room)null;
    }

    public override void SetStartRoom()
    {
        if (!GameManager.instance.currentlyInTutorialGalaxy)
        {
            // Outside the tutorial galaxy, the start is the room at index 2 of roomList, whose
            // order comes from the depth-first layout starting at the engine room.
            mapStartRoom = roomList[2];
            mapOriginalStartRoom = mapStartRoom;
        }
        else
        {
            base.SetStartRoom();
        }
    }

    public override void SaveMapState()
    {
        ShipData curShipData = GameManager.instance.currentShip;

        // we don't save defence change on foreign ship
        if (curShipData != GameManager.instance.ship.playerShip)
            return;

        foreach (Room room in this.roomList)
        {
            MainShipRoom mainShipRoom = room as MainShipRoom;

            if (mainShipRoom == null)
                continue;

            // Clearing first means a hardpoint that no longer holds an item is dropped from the
            // saved data.
            mainShipRoom.roomData.ClearDefenceObjects();

            for(int i = 0; i < mainShipRoom.defenceHardpoints.Length; ++i)
            {
                MainShipRoomDefenceHardpoint hp = mainShipRoom.defenceHardpoints[i];
                if (hp.hasInstalledItem)
                {
                    // Each installed item is stored under its hardpoint's index.
                    mainShipRoom.roomData.AddDefenceObject(hp.index, hp.defenceItem);
                }
            }

        }

        // A ship builder client sends the updated ship data after saving.
        if(GameManager.instance.shipBuilder && NetworkManager.instance.isClient)
        {
            ClientSend.GameState.ShipData(curShipData);
        }
    }
}
