/*
 * Builds the look of an inside slope room from prefabs. InsideRoomElementContainer holds one
 * inside room type's prefab sets and sizes. It picks random room, corridor, slope and roof
 * backgrounds, split by RoomSettings.isWindowed into above-ground and underground sets.
 * InsideSlopeRoom finds its container through MapPrefabManager in SetRoomType and caches wall
 * thickness and floor height in Generate. Its Instantiate coroutine then places backdrop strips,
 * ceiling and floor walls, doors, side walls and corners, and a random slope background mirrored
 * to match the higher door. It adds lights, panels, events and critters before building nearby
 * rooms. SetRoomType must run before GetDoorHeight or InstantiateDoors, which read the container's
 * doorHeight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One instance exists per inside room type; InsideSlopeRoom reaches it by indexing
/// MapPrefabManager.insideElementPrefabs with the room type's integer value.
/// </summary>
public class InsideRoomElementContainer : MonoBehaviour
{
    /// <summary>
    /// Copied into InsideSlopeRoom.insidePrefabs and read by position: index 0 fills walls, 1 and 2
    /// are corner pieces, and 3, 4 and 6 are placed at doors. Reordering this array changes which
    /// piece goes where.
    /// </summary>
    public GameObject[] standardPrefabs;
    public GameObject overrideWallPrefab;
    public bool noWallPrefab;
    public bool virtualDoors; //Doors that have no room on one side of it. Kind of like virtual room but a door.
    public GameObject[] roomBackgrounds;
    public GameObject[] corridorBackgrounds;
    public GameObject[] slopeBackgrounds;
    public GameObject[] roofProps;
    /// <summary>
    /// Searched in order by GetBackgroundOverlay, so with duplicate map types only the first entry
    /// is ever returned.
    /// </summary>
    public BunkerBackroundElement[] bunkerBackgroundOverlays;
    public float elevatorPanelFloorOffset;
    public string critterType;
    public Texture2D[] mapNodeTextures;
    [System.NonSerialized]
    private List<GameObject> windowedRooms;  //Rooms outside
    [System.NonSerialized]
    private List<GameObject> nonWindowedRooms;//Rooms underneath, no sky shown
    [System.NonSerialized]
    private List<GameObject> windowedCorridors;
    [System.NonSerialized]
    private List<GameObject> nonWindowedCorridors;
    [System.NonSerialized]
    private List<GameObject> windowedSlopes;
    [System.NonSerialized]
    private List<GameObject> nonWindowedSlopes;

    public bool useAutomaticWallShadow = true;
    public bool hiding = true;
    //Sizes
    public float entranceWidth = 1.026f; //X-size, since that's the size affecting the room size.
    /// <summary>
    /// Read by GetDoorHeight, and replaces the door prefab's own height when InstantiateDoors hands
    /// door sizes to both sides of a door.
    /// </summary>
    public float doorHeight = 0.54f; //Y-size, since that's the main sized it's scaled by
    public float roomWidthInWorldUnits = 5;
    public float roomHeightInWorldUnits = 2.88f;

    /// <summary>
    /// Returns a random room background for the given size, or null when nothing fits. Candidates
    /// must allow RoomSize.any or exactly roomSize; underground picks only windowless ones, while
    /// above ground takes windowed and windowless alike.
    /// </summary>
    public GameObject GetRandomRoomBG(bool underground = false, RoomSize roomSize = RoomSize.any)
    {
        if (windowedRooms == null || nonWindowedRooms == null)
        {
            windowedRooms = new List<GameObject>();
            nonWindowedRooms = new List<GameObject>();
        }
        // Unlike the corridor and slope caches, these lists are rebuilt on every call because the
        // result depends on roomSize.
        windowedRooms.Clear();
        nonWindowedRooms.Clear();
        foreach (GameObject backgroundPrefab in roomBackgrounds)
        {
            RoomSettings roomSettings = backgroundPrefab.GetComponent<RoomSettings>();
            // A windowed prefab whose size does not match falls through all three checks and is
            // left out of both lists.
            if (roomSettings != null && roomSettings.isWindowed)
            {
                if (roomSettings.allowedRoomSize == RoomSize.any || roomSettings.allowedRoomSize == roomSize)
                {
                    windowedRooms.Add(backgroundPrefab);
                    continue;
                }
            }
            // Windowless prefabs of a fitting size go into both lists, so an above-ground room can
            // also get a windowless background.
            if (roomSettings != null && !roomSettings.isWindowed)
            {
                if (roomSettings.allowedRoomSize == RoomSize.any || roomSettings.allowedRoomSize == roomSize)
                {
                    nonWindowedRooms.Add(backgroundPrefab);
                    windowedRooms.Add(backgroundPrefab);
                    continue;
                }
            }
            // Prefabs without RoomSettings pass any size and count as both windowed and
            // windowless.
            if (roomSettings == null)
            {
                windowedRooms.Add(backgroundPrefab);
                nonWindowedRooms.Add(backgroundPrefab);
            }
        }
        // Example: A is windowed with size any and B is windowless with size small. For small,
        // windowed is {A, B} and windowless is {B}. For any other size, windowless is empty and an
        // underground request returns null, with no fallback to windowed prefabs.
        if (underground)
        {
            if (nonWindowedRooms.Count > 0)
            {
                return nonWindowedRooms[UnityEngine.Random.Range(0, nonWindowedRooms.Count)];
            }
        }
        else
        {
            if (windowedRooms.Count > 0)
            {
                GameObject prefab = windowedRooms[UnityEngine.Random.Range(0, windowedRooms.Count)];
                return prefab;
            }
        }
        return null;
    }

    /// <summary>
    /// The split lists are built only on the first call and then reused, so later changes to
    /// corridorBackgrounds do not reach the underground pick. Prefabs without RoomSettings count as
    /// windowless. Above ground draws from the whole array, windowless corridors included, and
    /// either branch returns null when its pool is empty.
    /// </summary>
    public GameObject GetRandomCorridorBG(bool underground = false)
    {
        if (windowedCorridors == null || nonWindowedCorridors == null)
        {
            windowedCorridors = new List<GameObject>();
            nonWindowedCorridors = new List<GameObject>();
            foreach (GameObject backgroundPrefab in corridorBackgrounds)
            {
                RoomSettings roomSettings = backgroundPrefab.GetComponent<RoomSettings>();
                if (roomSettings != null && roomSettings.isWindowed)
                {
                    windowedCorridors.Add(backgroundPrefab);
                }
                else
                {
                    nonWindowedCorridors.Add(backgroundPrefab);
                }
            }
        }
        if (underground)
        {
            if (nonWindowedCorridors.Count > 0)
            {
                return nonWindowedCorridors[UnityEngine.Random.Range(0, nonWindowedCorridors.Count)];
            }
        }
        else
        {
            if (corridorBackgrounds.Length > 0)
            {
                return corridorBackgrounds[UnityEngine.Random.Range(0, corridorBackgrounds.Length)];
            }
        }
        return null;
    }

    /// <summary>
    /// Works like GetRandomCorridorBG: the split is cached on the first call, prefabs without
    /// RoomSettings count as windowless, and above ground draws from every slope background.
    /// </summary>
    public GameObject GetRandomSlopeBG(bool underground = false)
    {
        if (windowedSlopes == null || nonWindowedSlopes == null)
        {
            windowedSlopes = new List<GameObject>();
            nonWindowedSlopes = new List<GameObject>();
            foreach (GameObject backgroundPrefab in slopeBackgrounds)
            {
                RoomSettings roomSettings = backgroundPrefab.GetComponent<RoomSettings>();
                if (roomSettings != null && roomSettings.isWindowed)
                {
                    windowedSlopes.Add(backgroundPrefab);
                }
                else
                {
                    nonWindowedSlopes.Add(backgroundPrefab);
                }
            }
        }
        if (underground)
        {
            if (nonWindowedSlopes.Count > 0)
            {
                return nonWindowedSlopes[UnityEngine.Random.Range(0, nonWindowedSlopes.Count)];
            }
        }
        else
        {
            if (slopeBackgrounds.Length > 0)
            {
                return slopeBackgrounds[UnityEngine.Random.Range(0, slopeBackgrounds.Length)];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for a missing or empty array instead of letting Random.Range index into
    /// nothing.
    /// </summary>
    public GameObject GetRandomRoofProp()
    {
        if (roofProps == null || roofProps.Length == 0)
        {
            return null;
        }
        return roofProps[UnityEngine.Random.Range(0, roofProps.Length)];
    }

    /// <summary>
    /// Returns the overlay of the first entry matching mapType, or null when the array is null,
    /// empty or holds no match.
    /// </summary>
    public GameObject GetBackgroundOverlay(MapType mapType)
    {
        if (bunkerBackgroundOverlays == null || bunkerBackgroundOverlays.Length == 0) { return null; }
        foreach (var backround in bunkerBackgroundOverlays)
        {
            if (backround.mapType == mapType) { return backround.backroundElement; }
        }
        return null;
    }
}

public class InsideSlopeRoom : SpaceStationRoom {

    private static GameObject greenClouds;
    private static GameObject orangeBits;

    /// <summary>
    /// Filled by GetZonePrefabs with the container's standardPrefabs; walls, corners and door
    /// pieces are read from it by index.
    /// </summary>
    public GameObject[] insidePrefabs;
    /// <summary>
    /// Null until SetRoomType runs; GetDoorHeight and InstantiateDoors dereference it.
    /// </summary>
    private InsideRoomElementContainer roomElementContainer;

    public InsideRoomElementContainer elementContainer {
        get { return roomElementContainer; }
    }

    /// <summary>
    /// The order matters: GetZonePrefabs reads roomInsideRoomType, so the type is stored first, and
    /// the container is then looked up with the same integer index.
    /// </summary>
    public virtual void SetRoomType (InsideRoomType type)
    {
        roomInsideRoomType = type;
        GetZonePrefabs();
        roomElementContainer = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)type];
    }

    /// <summary>
    /// The decal values set here are temporary, since Instantiate overwrites floorDecalZ and
    /// floorDecalExtraFloorHeight with the parent GameMap's values.
    /// </summary>
    public void GetZonePrefabs()
    {
        insidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)roomInsideRoomType].standardPrefabs;
        floorDecalZ = 2.5009f;
        floorDecalExtraFloorHeight = 0.21f;
        doorButtonFloorOffset = GetDoorPanelFloorOffset();
    }

    /// <summary>
    /// Every room type gets the same offset, because the pacifierBunker case returns the default
    /// value.
    /// </summary>
    public override float GetDoorPanelFloorOffset()
    {
        switch (roomInsideRoomType)
        {
            case (InsideRoomType.pacifierBunker):
                return 0.056366f;
            default:
                return 0.056366f;
        }
    }

    /// <summary>
    /// Pulls the door down by the wall thickness, less 0.006; with a wall 0.2 thick the offset is
    /// -0.194.
    /// </summary>
    public virtual float GetDoorOffset()
    {
        return -GetWallThickness()+0.006f;
    }

    public override float GetDoorPositionY()
    {
        return 0.13f;
    }

    public override float GetDoorHeight()
    {
        return roomElementContainer.doorHeight;
    }

    /// <summary>
    /// Thickness is the wall prefab's height, while GetWallLength uses the same prefab's width.
    /// </summary>
    public virtual float GetWallThickness()
    {
        return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).height;
    }

    public virtual float GetWallLength()
    {
        return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).width;
    }

    /// <summary>
    /// wallThickness cached here is read throughout the Instantiate steps, and the floor height
    /// comes from the shared floor element's dimensions. The method always reports success.
    /// </summary>
    public override bool Generate()
    {
        base.Generate();
        roomType = RoomType.slopeRoom;
        wallThickness = GetWallThickness();
        SetFloorHeight(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(SpaceStationRoomElementType.floor).height);
        return true;
    }

    /// <summary>
    /// The order of steps matters. Walls and doors come first, because the door positions compared
    /// next and the side walls rely on the door layout. The background, shadow, lights and panels
    /// follow, and nearby rooms are built only after one frame has passed.
    /// </summary>
    public override IEnumerator Instantiate(Room fromRoom = null)
    {
        floorDecalZ = ((GameMap)parentMap).decalZ;
        floorDecalExtraFloorHeight = ((GameMap)parentMap).decalExtraFloorHeight;
        InstantiateBackdrop();
        InstantiateTopAndBottomWalls();
        InstantiateDoors(fromRoom);
        CreateSideWalls();
        // Passed by reference to AddRoomBGBulkElement and not read again here.
        float xiffy = 0;
        Door leftDoor = GetDoorLeadingTo(GetRoomAtDirection(true));
        Door rightDoor = GetDoorLeadingTo(GetRoomAtDirection(false));
        bool inverse = false;
        // Example: left door at y 1.5 and right door at y 0.5 give inverse = true. A difference of
        // 0.1 or less keeps the normal orientation.
        if (leftDoor.position.y > rightDoor.position.y + 0.1f) { inverse = true; }
        // A room whose bottom lies below y 0 asks for an underground background.
        GameObject roomPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetRandomInsideSlopeBG(insideRoomType, dimensions.y < 0);
        // Centred horizontally on the room, at the room's bottom edge, placed 2.5 further along z
        // than the prefab's own z.
        GameObject bg = AddRoomBGBulkElement(roomPrefab, new Vector3(dimensions.x + dimensions.width / 2f, dimensions.y, roomPrefab.transform.position.z+2.5f), ref xiffy, "room 1 BG", inverse);
        if (bg != null)
        {
            roomSettings = bg.GetComponent<RoomSettings>();
            Floor floorComp = bg.GetComponent<Floor>();
            if (floorComp != null)
            {
                // The background is mirrored horizontally, and its Floor gets the same scale, so
                // the slope's floor follows the mirrored art.
                if (inverse)
                {
                    bg.transform.localScale = new Vector3(-1, 1, 1);
                    floorComp.ScaleFloor(new Vector3(-1, 1, 1));
                }
                floorComp.parentRoom = this;
                floorComponent = floorComp;
            }
        }
        InstantiateShadow();
        // Set before InstantiateNearbyRooms runs, so rooms built from here already see this room
        // as instantiated in checks like the one in InstantiateDoors.
        instantiated = true;
        InstantiateLights();
        SetupDoorPanels();
        InstantiateEventElements();
        // Half of the rooms get critters; the integer Random.Range excludes its upper bound, so
        // the count is 1 or 2.
        if (Random.Range(0, 100f) < 50)
        {
            InstantiateRandomCritters(Random.Range(1, 3));
        }
        // The seed is saved across the one-frame yield and restored afterwards, so random draws
        // made elsewhere during that frame do not shift the sequence used for nearby rooms.
        int tempSeed = Random.seed;
        yield return null;
        Random.seed = tempSeed;
        yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));
        yield break;
    }

    /// <summary>
    /// Lays four strips of roomPrefabs[1], each one wall thickness wide, along the left, right,
    /// bottom and top edges. The side strips are inset 0.15 at both ends. The bottom strip's width
    /// works out to dimensions.width, because the minus and plus wallThickness cancel.
    /// </summary>
    protected virtual void InstantiateBackdrop()
    {
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - wallThickness * 0.5f, dimensions.y + 0.15f, wallThickness, dimensions.height - 0.3f), -1, 2.8f);
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x + dimensions.width - 1.5f * wallThickness, dimensions.y + 0.15f, wallThickness, dimensions.height - 0.3f), -1, 2.8f);
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - wallThickness * 0.5f, dimensions.y - wallThickness * 0.5f, dimensions.width - wallThickness + wallThickness, wallThickness), -1, 2.8f);
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - wallThickness * 0.5f, dimensions.y + dimensions.height - 1.5f * wallThickness, dimensions.width, wallThickness), -1, 2.8f);
    }

    /// <summary>
    /// The floor band uses the same rect as the ceiling shifted down by one wall thickness; both
    /// are narrowed by one thickness on the right.
    /// </summary>
    protected virtual void InstantiateTopAndBottomWalls()
    {
        FillRoomSideStartingCenter(insidePrefabs[0], WallSide.ceiling, new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height));
        FillRoomSideStartingCenter(insidePrefabs[0], WallSide.bottom, new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width - wallThickness, dimensions.height));
    }

    /// <summary>
    /// Builds the shared door pieces for each door of this room. A door is handled when neither of
    /// its rooms is instantiated yet, or when arriving from an outside room. Nothing is placed when
    /// fromRoom is null.
    /// </summary>
    protected virtual void InstantiateDoors(Room fromRoom)
    {
        float doorOffset = GetDoorOffset();
        float doorPositionY = GetDoorPositionY();
        foreach (Door door in doorList)
        {
            Room[] doorRooms = door.getRooms;
            // && binds tighter than ||, so this reads as (neither room instantiated) or (came from
            // an outside room).
            if (!doorRooms[0].instantiated && !doorRooms[1].instantiated || (fromRoom != null && fromRoom.type == RoomType.outside))
            {
                if (fromRoom != null)
                {
                    // Door floor piece (index 6). Its custom rect reaches one door-floor width
                    // left of the room and two beyond its right edge.
                    AddSingleTileWithCustomRoom(insidePrefabs[6], door.position.x - wallThickness, door.position.y + GetDoorFloorPositionY(), new Rect(dimensions.x - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFloor).width, dimensions.y - wallThickness + doorOffset, dimensions.width + MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFloor).width * 3f, dimensions.height + wallThickness + doorOffset), false, false, false, false, false, -1, "roomista");

                    // Door piece (index 4). The returned layer index is used on the next line to
                    // reach the object that was just created.
                    int doorsWholeIndex = AddSingleTileWithCustomRoom(insidePrefabs[4], door.position.x - wallThickness / 2f, door.position.y + doorPositionY, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width + 2f * wallThickness, dimensions.height), true, false, false, false, false, -1, "Door ( " + door.getRooms[0].roomID + ", " + (int)door.getRooms[1].roomID + ")");
                    GameObject doorWholeGO = (layerList[doorsWholeIndex].itemList[0].gameObject);
                    DoorOpenAutomatic doorAuto = doorWholeGO.GetComponent<DoorOpenAutomatic>();
                    SpriteRenderer[] sprites = doorWholeGO.GetComponents<SpriteRenderer>();
                    foreach (SpriteRenderer sprite in sprites)
                    {
                        // The shader's cut rect spans thicknessOfWalls on each side of the door
                        // horizontally, and from the room bottom up to half a wall thickness below
                        // the top.
                        sprite.material.SetVector("_CutRect", new Vector4(doorWholeGO.transform.position.x - thicknessOfWalls, dimensions.y, doorWholeGO.transform.position.x + thicknessOfWalls, dimensions.y + dimensions.height - thicknessOfWalls / 2f));
                        // Packs the door prefab's width and height with the sprite texture's size
                        // scaled by 0.01, so 100 pixels count as one unit.
                        sprite.material.SetVector("_Size", new Vector4(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.door).width, MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.door).height, sprite.sprite.texture.width * 0.01f, sprite.sprite.texture.height * 0.01f));
                    }
                    if (doorAuto != null)
                    {
                        doorAuto.SetDoor(door);
                    }
                    // The prefab's door height is replaced with the container's doorHeight before
                    // the size is stored.
                    Vector2 doorSize = new Vector2(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.door).width, MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.door).height);
                    doorSize.y = roomElementContainer.doorHeight;
                    door.SetDoorData(doorAuto, doorSize);
                    if (door.GetOtherRoom(this) == null)
                    {
                        Debug.Log("other roomi oli nulli");
                    }
                    if (door.GetOtherRoom(this).GetDoorLeadingTo(this) == null)
                    {
                        Debug.Log("doori oli nulli");
                    }
                    if (doorAuto == null)
                    {
                        Debug.Log("automatic oli nulli");
                    }
                    // Both this room's door and the other room's matching door get the same
                    // DoorOpenAutomatic and size, so either side drives the same door object.
                    door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(doorAuto, doorSize);
                    // Overall, flip is true when the room further right is the taller one. With
                    // equal heights it is true only when rooms[0] lies to the left. Example:
                    // rooms[0] at x 0 with height 3 and rooms[1] at x 5 with height 6 give flip =
                    // true.
                    bool flip = false;
                    Room leftRoom = door.getRooms[0];
                    Room rightRoom = door.getRooms[1];
                    if (leftRoom.boundaries.x < rightRoom.boundaries.x)
                    {
                        if (leftRoom.boundaries.height > rightRoom.boundaries.height)
                        {
                            flip = false;
                        }
                        else
                        {
                            flip = true;
                        }
                    }
                    else
                    {
                        if (leftRoom.boundaries.height > rightRoom.boundaries.height)
                        {
                            flip = true;
                        }
                        else
                        {
                            flip = false;
                        }
                    }
                    // The custom rect of the door piece below runs from one wall thickness under
                    // this room up to the higher top of the two rooms.
                    float highestY = Mathf.Max(leftRoom.boundaries.y + leftRoom.boundaries.height, rightRoom.boundaries.y + rightRoom.boundaries.height);
                    AddSingleTileWithCustomRoom(insidePrefabs[3], door.position.x - wallThickness, door.position.y + doorOffset, new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width + wallThickness * 3f, highestY - dimensions.y), true, flip, false, false, false, -1, leftRoom.roomID + " - " + rightRoom.roomID);
                }
            }
        }
    }

    /// <summary>
    /// Caches the panel prefabs and sizes that InstantiateAdjacentRoomRelatedItems reads when it
    /// places elevator and door buttons.
    /// </summary>
    protected virtual void SetupDoorPanels()
    {
        elevatorPanelDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorPanel);
        elevatorPanelPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.elevatorPanel);
        doorButtonDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorPanel);
        doorButtonPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.doorPanel);
    }

    /// <summary>
    /// A side with no neighbour gets a full wall column. A side with a neighbour gets wall under
    /// its door when that door sits above this floor, plus wall above the opening. Each corner then
    /// gets one of two pieces, chosen by probing the map just outside the corner.
    /// </summary>
    protected virtual void CreateSideWalls()
    {
        bool hasLeft = GetRoomAtDirection(true) != null;
        bool hasRight = GetRoomAtDirection(false) != null;
        SpriteDimensions doorDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFrame);

        if (!hasLeft)
        {
            FillRoomSideStartingCenter(insidePrefabs[0], WallSide.left, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height - wallThickness));
        }
        else
        {
            Door doorLeft = GetRoomAtDirection(true).GetDoorLeadingTo(this);
            // The neighbour's door is over 0.1 above this floor, so the gap from the floor up to
            // one wall thickness below the door is filled with wall.
            if (doorLeft.position.y > dimensions.y + 0.1f)
            {
                float startX = doorLeft.position.x;
                float startY = dimensions.y;
                float endY = doorLeft.position.y - wallThickness;
                FillColumnRangeWithCustomRoom(insidePrefabs[0], startX, startY, endY, new Rect(dimensions.x - wallThickness, startY, dimensions.width + wallThickness, endY - startY), -1, true, false, -5, "door under wall left");
            }
            Room leftRoom = GetRoomAtDirection(true);
            float yDiff = 0;
            // yDiff is the opening height left clear above the floor. For an elevator it is the
            // smaller of the shaft height minus the x distance and the door frame height minus
            // wall thickness; outside it is the frame term alone; otherwise it is the larger of
            // the two. Example: neighbour height 2.88, frame 0.8, wall 0.2 gives max(2.88, 0.6) =
            // 2.88.
            if (leftRoom.IsElevator())
            {
                yDiff = Mathf.Min(leftRoom.boundaries.height - (dimensions.x - leftRoom.boundaries.x), doorDimensions.height - wallThickness);
            }
            else if (leftRoom.type == RoomType.outside)
            {
                yDiff = doorDimensions.height - wallThickness;
            }
            else
            {
                yDiff = Mathf.Max(leftRoom.boundaries.height, doorDimensions.height - wallThickness);
            }
            FillRoomSideStartingCenter(insidePrefabs[0], WallSide.left, new Rect(dimensions.x - wallThickness, dimensions.y + yDiff, dimensions.width, dimensions.height - yDiff - wallThickness), -1, true, " roomin lefti " + yDiff.ToString());
        }

        if (!hasRight)
        {
            // The custom rect is stretched 2000 wall thicknesses to the right, so its right edge
            // lies far beyond the room.
            FillRoomSideStartingCenter(insidePrefabs[0], WallSide.right, new Rect(dimensions.x, dimensions.y, dimensions.width + 2000f * wallThickness, dimensions.height - wallThickness));
        }
        else
        {
            Door doorRight = GetRoomAtDirection(false).GetDoorLeadingTo(this);
            if (doorRight.position.y > dimensions.y + 0.1f)
            {
                float startX = doorRight.position.x;
                float startY = dimensions.y;
                float endY = doorRight.position.y - wallThickness;
                FillColumnRangeWithCustomRoom(insidePrefabs[0], startX, startY, endY, new Rect(dimensions.x - wallThickness, startY, dimensions.width + wallThickness, endY - startY), -1, true, false, -5, "door under wall right");
            }
            Room rightRoom = GetRoomAtDirection(false);
            float yDiff = 0;
            if (rightRoom.IsElevator())
            {
                yDiff = Mathf.Min(rightRoom.boundaries.height - (dimensions.x - rightRoom.boundaries.x), doorDimensions.height - wallThickness);
            }
            else if (rightRoom.type == RoomType.outside)
            {
                yDiff = doorDimensions.height - wallThickness;
            }
            else
            {
                yDiff = Mathf.Max(rightRoom.boundaries.height, doorDimensions.height - wallThickness);
            }
            FillRoomSideStartingCenter(insidePrefabs[0], WallSide.right, new Rect(dimensions.x, dimensions.y + yDiff, dimensions.width + 2000f * wallThickness, dimensions.height - yDiff - wallThickness), -1, true, " roomin righti " + yDiff.ToString());
        }
        //Corners:
        Room tempTestRoom = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y + dimensions.height - wallThickness / 2f));
        Room tempTestRoom2 = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness / 2f, dimensions.y + dimensions.height + 0.1f));
        // One probe sits just left of the top-left corner and one just above it. If either finds a
        // room other than an outside room, piece 1 is used; otherwise piece 2 is used.
        if ((tempTestRoom != null && tempTestRoom.type != RoomType.outside) || (tempTestRoom2 != null && tempTestRoom2.type != RoomType.outside))
        {
            int cornerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height), true, false, false, false, false, -1, "no name (AddSingleTile)");
            // Corner piece 1 is moved 0.5 toward negative z relative to where
            // AddSingleTileWithCustomRoom put it.
            layerList[cornerIndex].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else
        {
            AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height), true, false, false, false, false);
        }
        //Top Right
        tempTestRoom = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y + dimensions.height - wallThickness / 2f));
        tempTestRoom2 = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - wallThickness / 2f, dimensions.y + dimensions.height + 0.1f));
        // Same rule for the top-right corner, with piece 2 placed using the extra true flag the
        // left corners do not pass.
        if ((tempTestRoom != null && tempTestRoom.type != RoomType.outside) || (tempTestRoom2 != null && tempTestRoom2.type != RoomType.outside))
        {
            int cornerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x + dimensions.width - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height), true, false, false, false, false, -1, "top right corneri");
            layerList[cornerIndex].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else
        {
            AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x + dimensions.width - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height), true, true, false, false, false, -1, "top right corneri");
        }
        //Bottom Right
        tempTestRoom = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y - wallThickness - wallThickness / 2f));
        tempTestRoom2 = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - wallThickness / 2f, dimensions.y + wallThickness + 0.1f));
        // The bottom corners fall back to piece 2 only when that side has no neighbour, or the
        // neighbour's bottom is above this floor; otherwise no piece is placed there.
        if ((tempTestRoom != null && tempTestRoom.type != RoomType.outside) || (tempTestRoom2 != null && tempTestRoom2.type != RoomType.outside))
        {
            int cornerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x + dimensions.width - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width, dimensions.height), true, false, false, false, false, -1, "bottom right corneri");
            layerList[cornerIndex].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else if (!hasRight || GetRoomAtDirection(false).boundaries.y > dimensions.y)
        {
            AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x + dimensions.width - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width, dimensions.height), true, true, false, true, false, -1, "bottom right corneri");
        }
        //Bottom Left
        tempTestRoom = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y - wallThickness - wallThickness / 2f));
        tempTestRoom2 = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness / 2f, dimensions.y + wallThickness + 0.1f));
        // Bottom-left uses the same probes and rule as bottom-right, mirrored to the left edge.
        if ((tempTestRoom != null && tempTestRoom.type != RoomType.outside) || (tempTestRoom2 != null && tempTestRoom2.type != RoomType.outside))
        {
            int cornerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width, dimensions.height), true, false, false, false, false, -1, "no name (AddSingleTile)");
            layerList[cornerIndex].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else if (!hasLeft || GetRoomAtDirection(true).boundaries.y > dimensions.y)
        {
            AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width, dimensions.height), true, false, false, true, false, -1, "bottom left corneri");
        }
    }

    /// <summary>
    /// Places the control next to a real door: an elevator call panel when the other room is an
    /// elevator, or a door button otherwise. It uses the prefabs and sizes cached by
    /// SetupDoorPanels, and the control's RoomControl ends up in controlList. Virtual doors get
    /// nothing.
    /// </summary>
    protected override void InstantiateAdjacentRoomRelatedItems(Door door, Room otherRoom)
    {
        if (door.isVirtual) { return; }
        GameObject roomControl = null;
        if (otherRoom.IsElevator())
        {
            float floorMinY, floorMaxY;
            FloorBoundaries(door.position.x, door.position.y, false, out floorMinY, out floorMaxY);
            float controlPanelY;
            SpriteDimensions panelDim = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorPanel);
            // The panel normally sits the elevator panel offset above the floor top, but is
            // clamped so its top stays under the ceiling. Example: room y 0, height 2.88, walls
            // 0.2, panel 0.4, floorMaxY 2.5, offset 0.1 gives 3.0 > 2.68, so the panel goes to y
            // 2.28.
            if (floorMaxY + MonoSingletonMultiScene<MapPrefabManager>.instance.GetElevatorPanelFloorOffset(insideRoomType) + panelDim.height > dimensions.y + dimensions.height - thicknessOfWalls)
            {
                controlPanelY = dimensions.y + dimensions.height - thicknessOfWalls - panelDim.height;
            }
            else
            {
                controlPanelY = floorMaxY + MonoSingletonMultiScene<MapPrefabManager>.instance.GetElevatorPanelFloorOffset(insideRoomType);
            }



            Vector3 elevatorPanelPosition = new Vector3(door.position.x, controlPanelY, 0f);
            // With this room left of the door, the panel goes 1.1 panel widths plus a wall
            // thickness to the left; otherwise it goes 0.1 panel widths to the right.
            elevatorPanelPosition.x += door.IsRoomToLeft(this) ? -1.1f * panelDim.width - wallThickness : 0.1f * panelDim.width;
            int fromIndex = AddSingleTile(elevatorPanelPrefab, elevatorPanelPosition.x, elevatorPanelPosition.y, false, -1, "ElevatorButton " + otherRoom.name, 0);
            roomControl = layerList[fromIndex].itemList[0];
            if (roomControl != null)
            {
                ElevatorControl elevatorControl = roomControl.GetComponent<ElevatorControl>();
                if (elevatorControl != null)
                {
                    // The cast requires the elevator room to be an ElevatorShaft.
                    elevatorControl.SetElevatorShaft((ElevatorShaft)otherRoom);
                }
            }
        }
        else
        {
            SpriteDimensions panelDim = doorButtonDimensions;
            // This simplifies to the door's y plus the floor height plus doorButtonFloorOffset.
            Vector3 panelPosition = new Vector3(door.position.x, dimensions.y + floorDimensions.height + doorButtonFloorOffset + (door.position.y - dimensions.y), 0f);
            panelPosition.x += door.IsRoomToLeft(this) ? -1.15f * panelDim.width - wallThickness : 0.15f * panelDim.width;
            int fromIndex = AddSingleTile(doorButtonPrefab, panelPosition.x, panelPosition.y, false, -1, "DoorButton " + otherRoom.name, -0.001f);
            roomControl = layerList[fromIndex].itemList[0];
            if (roomControl != null)
            {
                DoorControl doorControl = roomControl.GetComponent<DoorControl>();
                if (doorControl != null)
                {
                    doorControl.SetDoor(door);
                }
                // When the door on the other side is automatic and already has buttons, its first
                // button is also pointed at this side's door.
                Door doorOtherSide = doorControl.door.GetOtherRoom(this).GetDoorLeadingTo(this);
                if (doorOtherSide != null && doorOtherSide.automatic != null && doorOtherSide.doorButtons.Count > 0)
                {
                    doorOtherSide.doorButtons[0].SetDoor(door);
                }
            }
        }
        RoomControl tempControl = roomControl.GetComponent<RoomControl>();
        if (tempControl != null)
        {
            controlList.Add(tempControl);
        }
    }

    public override GameObject GetDoorPanelPrefab()
    {
        return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.doorPanel);
    }

    public override SpriteDimensions GetDoorPanelDimensions()
    {
        return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorPanel);
    }

    /// <summary>
    /// The entrance piece goes on the edge facing the outside room: the right edge when this room
    /// starts left of it, otherwise the left edge. Its custom rect covers the outside room,
    /// extended three wall thicknesses downward.
    /// </summary>
    public override void InstantiateEntranceElements(Room outsideRoom)
    {
        if (dimensions.x < outsideRoom.boundaries.x)
        {
            //Entrance right:
            AddSingleTileWithCustomRoom(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.entranceRight), dimensions.x + dimensions.width - 0.01f, dimensions.y - wallThickness - 0.03075f, new Rect(outsideRoom.boundaries.x - 0.01f, outsideRoom.boundaries.y - wallThickness * 3f, outsideRoom.boundaries.width, outsideRoom.boundaries.height), false, false, false, false, false, 0, "entrance");
        }
        else
        {
            //Entrance left:
            AddSingleTileWithCustomRoom(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.entranceLeft), dimensions.x - wallThickness + 0.01f, dimensions.y - 0.03075f - wallThickness, new Rect(outsideRoom.boundaries.x, outsideRoom.boundaries.y - wallThickness * 3f, outsideRoom.boundaries.width + 0.01f, outsideRoom.boundaries.height), false, false, false, false, false, 0, "entrance");
        }
    }
}
