/*
 * Builds an elevator shaft inside the station. SetRoomType picks the element container and prefab
 * set. Generate reads wall and car sizes and creates the Platform with its start and stop
 * handlers. The Instantiate coroutine places background tiles, the car, walls around each side's
 * doors, four corners and the shadow, restores a saved platform height, then instantiates the
 * rooms behind its doors. Update drives the platform each frame, and InstantiateDoors gives the
 * same door data to both sides of every door.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Elevator shaft for inside rooms
/// </summary>
public class InsideElevator : ElevatorShaft
{
    /// <summary>
    /// Set only in SetRoomType; GetDoorHeight and InstantiateDoors read doorHeight from it, so
    /// SetRoomType must run before either.
    /// </summary>
    InsideRoomElementContainer roomElementContainer;

    public InsideElevator() : base()
    {
    }

    /// <summary>
    /// Returns the current room element container
    /// </summary>
    public InsideRoomElementContainer elementContainer
    {
        get { return roomElementContainer; }
    }

    /// <summary>
    /// Sets the room type
    /// </summary>
    public virtual void SetRoomType(InsideRoomType type)
    {
         roomInsideRoomType = type;
         GetZonePrefabs();
         // The container is picked by the enum's integer value, so insideElementPrefabs needs one
         // entry per room type in enum order.
         roomElementContainer = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)type];
    }

    public GameObject[] insidePrefabs;

    public void GetZonePrefabs()
    {
        // This class reads entries 0, 1, 2, 3, 4, 6 and 9 of this array, so the standard prefab
        // list must hold at least ten entries.
        insidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)insideRoomType].standardPrefabs;

        // Every room type gets decal z 2.5009 and extra floor height 0.21 here; Instantiate later
        // replaces them with 0.0001 and 0.
        switch(roomInsideRoomType)
        {
            case InsideRoomType.pacifierBunker:
                floorDecalZ = 2.5009f;
                floorDecalExtraFloorHeight = 0.21f;
                break;
            default:
                floorDecalZ = 2.5009f;
                floorDecalExtraFloorHeight = 0.21f;
                break;
        }


    }

    /// <summary>
    /// Returns door offset
    /// </summary>
    public virtual float GetDoorOffset()
    {
        // Doors sit inside the wall by almost its full thickness: with 0.3 walls the offset is
        // -0.294. InstantiateDoors uses it for the door floor rect and the frame tile's y.
        return -GetWallThickness() + 0.006f;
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
    /// Returns the wall thickness
    /// </summary>
    public virtual float GetWallThickness()
    {
        // Wall thickness is the wall prefab's height and wall length its width, both for the
        // current inside room type.
        return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).height;
    }

    /// <summary>
    /// Returns the wall length
    /// </summary>
    public virtual float GetWallLength()
    {
        return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).width;
    }

	/// <summary>
	/// Call this function if room content is to be generated
	/// </summary>
    public override bool Generate()
    {
        GenerateLists();

        roomType = RoomType.elevator;

        ambienceType = GetAmbienceSoundType();

        SetFloorHeight(parentMap.prefabDimensions[0].height);

        wallThickness = GetWallThickness();

        wallElementLength = GetWallLength();

        eleCarHeight = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorCar).height;

        float tempEleCarY = dimensions.y;
        
        // The platform is created at the shaft floor with the first map prefab's height and its
        // events are wired here. It therefore exists before Instantiate calls InitPlatform and
        // before Update starts calling Process.
        platform = new Platform(this, tempEleCarY, parentMap.prefabDimensions[0].height);

        platform.OnStartMoving += OnPlatformStartMoving;
        platform.OnStopMoving += OnPlatformStopMoving;

        return true;
    }

    /// <summary>
    /// Instantiates the room object representation
    /// </summary>
    public override IEnumerator Instantiate(Room fromRoom = null)
    {
        floorDecalZ = 0.0001f;
        floorDecalExtraFloorHeight = 0;

        //Elevator BG

        float eleBGy = 0;

        eleBGy = dimensions.y;

        // Background tiles are stacked upward by the tile height while below the top less one
        // wall: with floor y 0, height 5, walls 0.5 and tiles 2 high, tiles go at 0, 2 and 4 and
        // the loop stops at 6.
        while (eleBGy < dimensions.y + dimensions.height - wallThickness)
        {
            AddSingleTileWithCustomRoom(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.elevatorBG),
                                    dimensions.x + ((dimensions.width - wallThickness) / 2),
                                    eleBGy,
                                    new Rect(dimensions.x - 0.06f, dimensions.y - 0.06f, dimensions.width - wallThickness + 0.12f, dimensions.height - wallThickness + 0.12f));
            eleBGy += MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorBG).height;
        }

        // Elevator car
        int shaftIndex = AddSingleTile(insidePrefabs[9], dimensions.x + ((dimensions.width - wallThickness) / 2), dimensions.y, false, -1, gameObject.name, 0f);
        // Item 0 of the new layer is the car object; its PlatformDisplay and ElevatorButton
        // children are wired below, and InitPlatform receives the layer index.
        elevatorCarGameObject = layerList[shaftIndex].itemList[0];

        platformDisplay = layerList[shaftIndex].itemList[0].GetComponent<PlatformDisplay>();

        platform.InitPlatform(shaftIndex);
        
        // Buttons are found among the car's children. Each is told which shaft it drives, and any
        // that also carries a RoomControl joins controlList.
        ElevatorButton[] ebuttons = (layerList[shaftIndex].itemList[0].GetComponentsInChildren<ElevatorButton>());

        foreach (ElevatorButton but in ebuttons)
        {
            but.SetElevatorShaft(this);
            RoomControl comp = but.GetComponent<RoomControl>();
            if (comp != null)
            {
                controlList.Add(comp);
            }

        }

        InstantiateTopAndBottomWalls();

        InstantiateDoors(fromRoom);

        List<Door> leftSideDoors = new List<Door>();
        List<Door> rightSideDoors = new List<Door>();

        // A door for which IsRoomToLeft(this) is true goes into rightSideDoors, otherwise into
        // leftSideDoors. Only the left loop also places a frame tile per door.
        foreach (Door door in doorList)
        {
            if (door.IsRoomToLeft(this))
            {
                rightSideDoors.Add(door);
            }
            else
            {
                leftSideDoors.Add(door);
            }
        }

        // Door's own ordering decides the segments. The loops end the wall above door lk at entry
        // lk+1's y, so the order must run from low to high y for the segments to come out right.
        leftSideDoors.Sort();
        rightSideDoors.Sort();

        float wallX1 = 0;
        float wallY1 = 0;
        float wallY2 = 0;

        // With no room found in that direction the whole side is walled; otherwise the wall is cut
        // into segments between doors.
        if(GetRoomAtDirection(true, true, false) == null)
        {
            FillRoomSideStartingCenter(insidePrefabs[0], WallSide.left, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height - wallThickness));
        }
        else
        {
            for (int lk = 0; lk < leftSideDoors.Count; lk++)
            {
                // Only the first door can have wall below it: floor up to one wall under the door,
                // skipped when the door is at or below the floor.
                if (lk == 0)
                {
                    if (leftSideDoors[lk].position.y > dimensions.y)
                    {
                        wallX1 = leftSideDoors[lk].position.x;
                        wallY1 = dimensions.y;
                        wallY2 = leftSideDoors[lk].position.y - wallThickness;

                        FillColumnRangeWithCustomRoom(insidePrefabs[0],
                                                      wallX1, wallY1, wallY2,
                                                      new Rect(dimensions.x - wallThickness, wallY1, dimensions.width + wallThickness, wallY2 - wallY1),
                                                       -1, true, false, -5f);
                    }
                }

                wallX1 = leftSideDoors[lk].position.x;
                // A segment starts at this door's frame top less one wall and ends at the next
                // door's y, or the shaft top after the last door. Floor 0, height 10, walls 0.5,
                // frame height 2, doors at 0 and 5 give segments 1.5 to 5 and 6.5 to 10.
                wallY1 = leftSideDoors[lk].position.y + MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFrame).height - wallThickness;

                if (leftSideDoors.Count > 1)
                {
                    if (lk < leftSideDoors.Count - 1)
                    {
                        wallY2 = leftSideDoors[lk + 1].position.y;
                    }
                    else
                    {
                        wallY2 = (dimensions.y + dimensions.height);
                    }
                }
                else
                {
                    wallY2 = (dimensions.y + dimensions.height);
                }

                // The custom rect is one wall thickness shorter than the segment: 1.5 to 5 with
                // 0.5 walls gives a rect 3 high.
                FillColumnRangeWithCustomRoom(insidePrefabs[0],
                                              wallX1, wallY1, wallY2,
                                              new Rect(dimensions.x - wallThickness, wallY1, dimensions.width + wallThickness, wallY2 - wallY1 - wallThickness),
                                              -1, true, false, -5f);



                
                // The frame tile sits one wall left of the door at door y less one wall (wallY1
                // minus the frame height). Its rect runs from there to the shaft top.
                AddSingleTileWithCustomRoom(insidePrefabs[3],
                                      wallX1 - wallThickness,
                                      wallY1 - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFrame).height,
                                      new Rect(dimensions.x - wallThickness, leftSideDoors[lk].position.y - wallThickness, dimensions.width + wallThickness * 3, dimensions.height - (leftSideDoors[lk].position.y - dimensions.y)),
                                      true, false, false, false, false, -1, "elevatrsta");


            }
        }

        if (GetRoomAtDirection(false, true, false) == null)
        {
            // With no room found to the right the whole right side is walled.
            FillRoomSideStartingCenter(insidePrefabs[0], WallSide.right, new Rect(dimensions.x, dimensions.y, dimensions.width + 2000 * wallThickness, dimensions.height - wallThickness));
        }
        else
        {   
            for (int lk = 0; lk < rightSideDoors.Count; lk++)
            {
                if (lk == 0)
                {
                    if (rightSideDoors[lk].position.y > dimensions.y)
                    {
                        wallX1 = rightSideDoors[lk].position.x;
                        wallY1 = dimensions.y;
                        wallY2 = rightSideDoors[lk].position.y - wallThickness;

                        // Right-side columns go two wall thicknesses left of the door x and pass
                        // true where the left side passes false. Segment bounds follow the
                        // left-side rules.
                        FillColumnRangeWithCustomRoom(insidePrefabs[0],
                                                      wallX1 - (wallThickness * 2), wallY1, wallY2,
                                                      new Rect(dimensions.x - wallThickness, wallY1, dimensions.width + wallThickness, wallY2 - wallY1),
                                                       -1, true, true, -5f);
                    }
                }

                wallX1 = rightSideDoors[lk].position.x;
                wallY1 = rightSideDoors[lk].position.y + MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFrame).height - wallThickness;

                if (rightSideDoors.Count > 1)
                {
                    if (lk < rightSideDoors.Count - 1)
                    {
                        wallY2 = rightSideDoors[lk + 1].position.y;
                    }
                    else
                    {
                        wallY2 = (dimensions.y + dimensions.height);
                    }
                }
                else
                {
                    wallY2 = (dimensions.y + dimensions.height);
                }
                
                FillColumnRangeWithCustomRoom(insidePrefabs[0],
                                              wallX1 - (wallThickness * 2), wallY1, wallY2,
                                              new Rect(dimensions.x - wallThickness, wallY1, dimensions.width + wallThickness, wallY2 - wallY1 - wallThickness),
                                              -1, true, true, -5f);
                
            }
        }


        //Corners

        if (parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y + dimensions.height - (wallThickness / 2), 0)) != null ||
            parentMap.GetRoom(new Vector3(dimensions.x - (wallThickness / 2), dimensions.y + dimensions.height + 0.1f, 0)) != null)
        {
            // Reached when a room lies just left of the top-left wall or just above the shaft top.
            // Each corner uses prefab 1 pushed 0.5 down in z when a neighbour is found, else
            // prefab 2.
            int layer = AddSingleTileWithCustomRoom(insidePrefabs[1],
                                                      dimensions.x - wallThickness,
                                                      dimensions.y + dimensions.height - wallThickness,
                                                      new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height),
                                                      true, false, false, false, false);
            layerList[layer].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else
        {
            AddSingleTileWithCustomRoom(insidePrefabs[2],
                                          dimensions.x - wallThickness,
                                          dimensions.y + dimensions.height - wallThickness,
                                          new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height),
                                          true, false, false, false, false);
        }


        if (parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y + dimensions.height - (wallThickness / 2), 0)) != null ||
            parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - (wallThickness / 2), dimensions.y + dimensions.height + 0.1f, 0)) != null)
        {
            int layer = AddSingleTileWithCustomRoom(insidePrefabs[1],
                                                      dimensions.x + dimensions.width - wallThickness,
                                                      dimensions.y + dimensions.height - wallThickness,
                                                      new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height),
                                                      true, false, false, false, false, -1, "top right corneri");
            layerList[layer].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else
        {
            AddSingleTileWithCustomRoom(insidePrefabs[2],
                                          dimensions.x + dimensions.width - wallThickness,
                                          dimensions.y + dimensions.height - wallThickness,
                                          new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height),
                                          true, true, false, false, false, -1, "top right corneri");
        }

        // Bottom-right probes sit a wall and a half below the floor outside the right wall, and a
        // wall plus 0.1 above the floor.
        if (parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y - wallThickness - (wallThickness / 2), 0)) != null ||
            parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - (wallThickness / 2), dimensions.y + wallThickness + 0.1f, 0)) != null)
        {
            int layer = AddSingleTileWithCustomRoom(insidePrefabs[1],
                                                      dimensions.x + dimensions.width - wallThickness,
                                                      dimensions.y - wallThickness,
                                                      new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width, dimensions.height),
                                                      true, false, false, false, false, -1, "bottom right corneri");
            layerList[layer].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else
        {
            // Only the bottom corners' prefab 2 tiles set the fourth flag. The right-hand ones
            // also set the second flag, as the top-right fallback does.
            AddSingleTileWithCustomRoom(insidePrefabs[2],
                                          dimensions.x + dimensions.width - wallThickness,
                                          dimensions.y - wallThickness,
                                          new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width, dimensions.height),
                                          true, true, false, true, false, -1, "bottom right corneri");
        }

        if (parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y - wallThickness - (wallThickness / 2), 0)) != null ||
            parentMap.GetRoom(new Vector3(dimensions.x - (wallThickness / 2), dimensions.y + wallThickness + 0.1f, 0)) != null)
        {
            int layer = AddSingleTileWithCustomRoom(insidePrefabs[1],
                                                      dimensions.x - wallThickness,
                                                      dimensions.y - wallThickness,
                                                      new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width, dimensions.height),
                                                      true, false, false, false, false);
            layerList[layer].itemList[0].gameObject.transform.position -= new Vector3(0, 0, 0.5f);
        }
        else
        {
            AddSingleTileWithCustomRoom(insidePrefabs[2],
                                          dimensions.x - wallThickness,
                                          dimensions.y - wallThickness,
                                          new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width, dimensions.height),
                                          true, false, false, true, false, -1, "bottom left corneri");
        }


        InstantiateShadow();

        CalculateFloorHeights();

        // Check if map has recorded the platform height. Note this init of the platform, resent positions from the save data
        MapTargetElevator elevatorData = Singleton<MapManager>.instance.map.GetElevator(roomID);
        if(elevatorData != null)
        {
            // A saved elevator entry for this room ID overrides the platform's start height, and
            // the flag records that a saved value exists. Without an entry both keep their earlier
            // values.
            initialPlatformHeight = elevatorData.platformHeight;            
            initialPlatformHeightSet = true;
        }
        
        instantiated = true;

        // A null fromRoom matches no door room. Rooms reachable through the doors
        // are instantiated recursively with this shaft as their fromRoom, and the instantiated
        // flag stops them from coming back into this shaft.
        foreach (Door door in doorList)
        {
            if (fromRoom == null || door.getRooms[0].roomID != fromRoom.roomID)
            {
                if (!door.getRooms[0].instantiated)
                {
                    // Each room is awaited before the next one starts, so rooms are built
                    // depth-first through the door graph.
                    yield return StartCoroutine(door.getRooms[0].Instantiate(this));
                }

            }

            if (fromRoom == null || door.getRooms[1].roomID != fromRoom.roomID)
            {
                if (!door.getRooms[1].instantiated)
                {
                    yield return StartCoroutine(door.getRooms[1].Instantiate(this));
                }
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        // The platform stays null until Generate runs, so Update is harmless on an ungenerated
        // shaft; after that Process runs once per frame after the base update.
        if(platform != null)
        {
            platform.Process();
        }   
    }

    /// <summary>
    /// Instantiates elements that are on the top and bottom of the room
    /// </summary>
    protected virtual void InstantiateTopAndBottomWalls()
    {
        // Ceiling and floor rects are one wall thinner than the shaft; the floor rect starts one
        // wall below the shaft's y.
        FillRoomSideStartingCenter(insidePrefabs[0], WallSide.ceiling, new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height));

        FillRoomSideStartingCenter(insidePrefabs[0], WallSide.bottom, 
            new Rect(dimensions.x, 
                dimensions.y - wallThickness, 
                dimensions.width - wallThickness, 
                dimensions.height));
    }

    /// <summary>
    /// Instantiates doors that reside in the shaft
    /// </summary>
    protected virtual void InstantiateDoors(Room fromRoom)
    {
        Room[] getRooms;

        // Both values come from virtual methods, so an override moves every door tile placed here.
        float doorOffset = GetDoorOffset();
        float doorY = GetDoorPositionY();

        foreach (Door door in doorList)
        {
            getRooms = door.getRooms;

            // The && binds tighter than ||. A door is built if neither room exists yet, or always
            // when arriving from outside.
            if ( !getRooms[0].instantiated && !getRooms[1].instantiated || (fromRoom != null && fromRoom.type == RoomType.outside))
            {
                {
                    // Nothing is built when fromRoom is null, even when the condition above
                    // passes.
                    if (fromRoom != null)
                    {
                        // The door floor rect extends one door-floor width left and two right: x
                        // moves left by one width and the width grows by three.
                        AddSingleTileWithCustomRoom(insidePrefabs[6],
                            door.position.x - wallThickness,
                            door.position.y + GetDoorFloorPositionY(),
                            new Rect(dimensions.x - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFloor).width,
                                    dimensions.y - wallThickness + doorOffset,
                                    dimensions.width + MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFloor).width * 3,
                                    dimensions.height + wallThickness + doorOffset),
                            false, false, false, false, false, -1, "roomista");

                        // The door tile's layer index is kept to reach the created object; the
                        // tile name carries both room IDs.
                        int thinking = AddSingleTileWithCustomRoom(insidePrefabs[4],
                                              door.position.x - wallThickness / 2,
                                              door.position.y + doorY,
                                              new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width + wallThickness * 2, dimensions.height),
                                              true, false, false, false, false, -1, "Door ( " + door.getRooms[0].roomID + ", " + (int)door.getRooms[1].roomID + ")");

                        GameObject doorgameobj = layerList[thinking].itemList[0].gameObject;
                        DoorOpenAutomatic auto = doorgameobj.GetComponent<DoorOpenAutomatic>();
                        SpriteRenderer[] sprends = doorgameobj.GetComponents<SpriteRenderer>();

                        foreach (SpriteRenderer sp in sprends)
                        {
                            // Each sprite's shader gets a _CutRect spanning thicknessOfWalls
                            // either side of the door x, from the shaft floor to half a wall below
                            // its top. It also gets a _Size holding the door prefab width and the
                            // texture size scaled by 0.01.
                            sp.material.SetVector("_CutRect", new Vector4(doorgameobj.transform.position.x - thicknessOfWalls, dimensions.y, doorgameobj.transform.position.x + thicknessOfWalls, dimensions.y + dimensions.height - thicknessOfWalls / 2));

                            sp.material.SetVector("_Size", new Vector4(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.door).width,
                                                                sp.sprite.texture.width * 0.01f,
                                                                sp.sprite.texture.height * 0.01f));
                        }
                        
                        if (auto != null)
                        {
                            auto.SetDoor(door);
                        }

                        Vector2 doordata2 = new Vector2(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.door).width,
                                                            MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.door).height);

                        // The prefab's height is replaced by the container's doorHeight, so both
                        // doors store the container's value.
                        doordata2.y = roomElementContainer.doorHeight;

                        door.SetDoorData(auto, doordata2);

                        if (door.GetOtherRoom(this) == null)
                        {
                            Debug.Log("other roomi oli nulli");
                        }

                        if (door.GetOtherRoom(this).GetDoorLeadingTo(this) == null)
                        {
                            Debug.Log("doori oli nulli");
                        }

                        if (auto == null)
                        {
                            Debug.Log("automatic oli nulli");
                        }

                        // The same automatic door component and size go to the matching door in
                        // the other room that leads back here.
                        door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(auto,doordata2);

                        // BuildRight is true when the right-hand room is taller, with equal
                        // heights counting as room2 taller. Room1 at x 0 and height 4 with room2
                        // at x 10 and height 6 gives true.
                        bool BuildRight = false;
                        Room room1 = door.getRooms[0];
                        Room room2 = door.getRooms[1];

                        if (room1.boundaries.x < room2.boundaries.x)
                        {
                            if (room1.boundaries.height > room2.boundaries.height)
                            {
                                BuildRight = false;
                            }
                            else
                            {
                                BuildRight = true;
                            }
                        }
                        else
                        {
                            if (room1.boundaries.height > room2.boundaries.height)
                            {
                                BuildRight = true;
                            }
                            else
                            {
                                BuildRight = false;
                            }
                        }

                        // The taller room plus one wall: heights 4 and 6 with 0.5 walls give 6.5,
                        // the frame tile's rect height.
                        float buildTenseHeight = Mathf.Max(room1.boundaries.height + wallThickness, room2.boundaries.height + wallThickness);

                        AddSingleTileWithCustomRoom(insidePrefabs[3],
                                               door.position.x - wallThickness,
                                               door.position.y + doorOffset,
                                               new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width + wallThickness * 3, buildTenseHeight),
                                               true, BuildRight, false, false, false, -1, "roomista2");
                    }

                }
            }
        }
    }
}
