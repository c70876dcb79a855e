/*
 * Builds and populates a room in a CTFMap layout. Generate marks it as a normal room, takes the
 * wall thickness from the map and sets the floor height from the first prefab's dimensions.
 * Instantiate runs as a coroutine: it lays four outer wall strips, places door frames and
 * automatic doors when the room is built from a neighbour, and picks a background by room type. It
 * also caches the panel prefabs and offsets that InstantiateAdjacentRoomRelatedItems uses later,
 * then instantiates nearby rooms. The type set through SetRoomType decides both the background and
 * whether connection panels appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CTFRoom : SpaceStationRoom
{
    /// <summary>
    /// Layout variant: room1 and room3 each have their own background, and every other value uses
    /// the room 2 background.
    /// </summary>
    protected CTFRoomType CTFRoomType;
    private static GameObject greenClouds, orangeBits;

    public CTFRoomType mainShipRoomType
    {
        get { return this.CTFRoomType; }
    }

    public void SetRoomType(CTFRoomType type)
    {
        this.CTFRoomType = type;
    }

    public override bool Generate()
    {
        // The base generation runs for its side effects; this override returns true whatever that
        // call returns.
        base.Generate();
        roomType = RoomType.room;

        // Requires parentMap to be a CTFMap; the cast throws otherwise.
        wallThickness = ((CTFMap)parentMap).GetWallThickness();

        SetFloorHeight(parentMap.prefabDimensions[0].height);

        return true;
    }

    /// <summary>
    /// Coroutine that builds the room's geometry and props. It requires parentMap to be both a
    /// GameMap and a CTFMap, and roomPrefabs to hold at least 27 entries, because index 26 is read.
    /// </summary>
    public override System.Collections.IEnumerator Instantiate(Room fromRoom = null) {
        floorDecalZ = ((GameMap)parentMap).decalZ;
        floorDecalExtraFloorHeight = ((GameMap)parentMap).decalExtraFloorHeight;

        // Outer walls
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - wallThickness / 2, dimensions.y - 0.06f, wallThickness, dimensions.height + 0.12f), -1, 7.0f);
        // Like the left strip, each vertical strip is one wall thickness wide and reaches 0.06
        // past the top and bottom. The right strip starts 1.5 thicknesses in from the right edge:
        // with thickness 0.2 and a room at x 0 of width 10, it spans 9.7 to 9.9.
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x + dimensions.width - 1.5f * wallThickness, dimensions.y - 0.06f, wallThickness, dimensions.height + 0.12f), -1, 7.0f);
        // The bottom strip's width, width minus thickness plus thickness, equals the room width,
        // starting half a thickness left of the room.
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - wallThickness / 2, dimensions.y - wallThickness / 2, dimensions.width - wallThickness + wallThickness, wallThickness), -1, 7.0f);
        FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - wallThickness / 2, dimensions.y + dimensions.height - wallThickness / 2, dimensions.width, wallThickness), -1, 7.0f);

        CTFMap newCTFMap = (CTFMap)parentMap;

        // Override doorway population
        var doorOffset = newCTFMap.GetDoorOffset();

        foreach (Door door in doorList) {
            var adjacentRooms = door.getRooms;

            // Ensure we're not going to double populate adjacent rooms
            if (!adjacentRooms[0].instantiated && !adjacentRooms[1].instantiated || (fromRoom != null && fromRoom.type == RoomType.outside)) {
                if (fromRoom != null) {
                    // Initially populate open doorways only if we're being generated from a neighboring room (OR the room is outside).
                    // This prevents the doorway leading back to the background junk from initially generating in existence...

                    // Door placement (hallway threshold)
                    AddSingleTileWithCustomRoom(newCTFMap.CTFPrefabs[6], door.position.x - wallThickness, door.position.y + doorOffset,
                                                new Rect(dimensions.x - MonoSingletonMultiScene<MapPrefabManager>.instance
                                                    .GetPrefabDimensions(CTFPrefabs.doorFrame).width,
                                                        dimensions.y - wallThickness + doorOffset,
                                                        dimensions.width + MonoSingletonMultiScene<MapPrefabManager>.instance
                                                    .GetPrefabDimensions(CTFPrefabs.doorFrame).width * 3,
                                                        dimensions.height + wallThickness + doorOffset),
                                                false, false, false, false, false, -1, "roomista");

                    // Adds the door tile and keeps its layer index, so the automatic door
                    // component can be read from the first item of that layer; the tile's name
                    // lists both room IDs.
                    var doorLayer = AddSingleTileWithCustomRoom(newCTFMap.CTFPrefabs[7],
                        door.position.x - wallThickness / 2, door.position.y + doorOffset - 0.0033105f,
                        new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width + 2 * wallThickness,
                            dimensions.height), true, false, false,
                        false, false, -1,
                        "Door ( " + door.getRooms[0].roomID + ", " + (int)door.getRooms[1].roomID + ")");

                    // Get the door automatics and set them up
                    DoorOpenAutomatic autoDoor = layerList[doorLayer].itemList[0].gameObject.GetComponent<DoorOpenAutomatic>();
                    if (autoDoor != null)
                    {
                        // Set the door for the auto-doors (since they're prefabs)
                        autoDoor.SetDoor(door);
                    }

                    // The width comes from the door prefab, while the height is replaced by 0.54
                    // before the bounds are handed to the door.
                    Vector2 doorBounds = new Vector2(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(CTFPrefabs.door).width,
                        MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(CTFPrefabs.door).height);
                    doorBounds.y = 0.54f;

                    door.SetDoorData(autoDoor, doorBounds);

                    if (door.GetOtherRoom(this) == null)
                    {
                        Debug.Log("other roomi oli nulli");
                    }

                    if (door.GetOtherRoom(this).GetDoorLeadingTo(this) == null)
                    {
                        Debug.Log("doori oli nulli");
                    }

                    if (autoDoor == null)
                    {
                        Debug.Log("automatic oli nulli");
                    }

                    // The matching door in the neighbouring room gets the same automatic door and
                    // bounds as this side's door, so both rooms refer to one physical door.
                    door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(autoDoor, doorBounds);
                }
            }
        }


        // spawn the background for the room
        float columnPos_X = 0f;

        // Each branch adds a floor tile whose custom rect runs from one room height below the room
        // to two above it (height * 3), plus a background element shifted 5 along z from its
        // prefab's own z.
        switch (CTFRoomType)
        {
            case CTFRoomType.room1:
                AddSingleTileWithCustomRoom(newCTFMap.CTFPrefabs[0], dimensions.x, dimensions.y, new Rect(dimensions.x, dimensions.y - dimensions.height, dimensions.width, dimensions.height * 3f));
                AddBulkElement(newCTFMap.CTFPrefabs[3], new Vector3(dimensions.x, dimensions.y, newCTFMap.CTFPrefabs[3].transform.position.z + 5), ref columnPos_X, null, "room 1 BG");
                break;
            case CTFRoomType.room3:
                AddSingleTileWithCustomRoom(newCTFMap.CTFPrefabs[1], dimensions.x, dimensions.y, new Rect(dimensions.x, dimensions.y - dimensions.height, dimensions.width, dimensions.height * 3f));
                AddBulkElement(newCTFMap.CTFPrefabs[5], new Vector3(dimensions.x, dimensions.y, newCTFMap.CTFPrefabs[5].transform.position.z + 5), ref columnPos_X, null, "room 3 BG");
                break;
            default:
                AddSingleTileWithCustomRoom(newCTFMap.CTFPrefabs[2], dimensions.x, dimensions.y, new Rect(dimensions.x, dimensions.y - dimensions.height, dimensions.width, dimensions.height * 3f));
                AddBulkElement(newCTFMap.CTFPrefabs[4], new Vector3(dimensions.x, dimensions.y, newCTFMap.CTFPrefabs[4].transform.position.z + 5), ref columnPos_X, null, "room 2 BG");
                break;
        }

        // Set before nearby rooms are built, so neighbours see this room as instantiated and skip
        // the shared doors under the door check above.
        instantiated = true;
        InstantiateLights();

        // Caches the elevator panel and door button prefabs, their dimensions and the door button
        // floor offset that InstantiateAdjacentRoomRelatedItems places panels with.
        elevatorPanelDimensions = parentMap.prefabDimensions[26];
        elevatorPanelPrefab = roomPrefabs[26];
        doorButtonDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(CTFPrefabs.doorPanel);
        doorButtonPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.CompanyTrainingFacilityPrefabs[8];
        doorButtonFloorOffset = 0.139366f;

        // Saves the global random seed across the one-frame yield and restores it, so whatever
        // runs during that frame does not shift the random sequence this room continues with.
        int tempRandom = UnityEngine.Random.seed;
        yield return null;
        UnityEngine.Random.seed = tempRandom;

        // Waits until the neighbouring rooms finish instantiating, passing along the room this one
        // was built from.
        yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));
        yield break;
    }

    /// <summary>
    /// Adds the panel that operates the connection to otherRoom: an elevator panel when otherRoom
    /// is an elevator, and a door button otherwise. Virtual doors get nothing, and nothing is
    /// placed unless at least one of the two rooms is room1.
    /// </summary>
    protected override void InstantiateAdjacentRoomRelatedItems(Door door, Room otherRoom) // door contains info on adjacent room
    {
        if (door.isVirtual)
            return;

        GameObject panelObject = null;
        // otherRoom is cast to CTFRoom only when this room is not room1, because &&
        // short-circuits.
        if (this.CTFRoomType != CTFRoomType.room1 && ((CTFRoom)otherRoom).CTFRoomType != CTFRoomType.room1)
        {
            // Can not instantiate any adjacent connection stuff
            return;
        }
        if (otherRoom.IsElevator())
        {
            SpriteDimensions buttonDimensions = elevatorPanelDimensions;
            Vector3 buttonPosition = new Vector3(door.position.x, dimensions.y + floorDimensions.height + buttonDimensions.height, 0.0f);
            // The elevator panel sits above the floor by its own height, 0.8 of its width to the
            // side of the door, with an extra wall thickness on one side. For example, with width
            // 0.5 and thickness 0.2, x is door.x - 0.6 when IsRoomToLeft(this) is true, and door.x
            // + 0.4 otherwise.
            buttonPosition.x += door.IsRoomToLeft(this) ? -0.80f * buttonDimensions.width - wallThickness : 0.80f * buttonDimensions.width;
            int panelLayerIndex = AddSingleTile(elevatorPanelPrefab, buttonPosition.x, buttonPosition.y, false, -1, "ElevatorButton " + otherRoom.name);
            panelObject = layerList[panelLayerIndex].itemList[0];
            ElevatorControl elevatorControl = panelObject.GetComponent<ElevatorControl>();
            if (elevatorControl != null)
                elevatorControl.SetElevatorShaft((ElevatorShaft)otherRoom);
        }
        else
        {
            SpriteDimensions buttonDimensions = doorButtonDimensions;
            Vector3 buttonPosition = new Vector3(door.position.x, dimensions.y + floorDimensions.height + doorButtonFloorOffset, 0.0f);
            // The door button is offset by -1.15 widths minus the wall thickness on one side and
            // +0.15 widths on the other. With width 0.4 and thickness 0.2, that gives -0.66 or
            // +0.06.
            buttonPosition.x += door.IsRoomToLeft(this) ? -1.15f * buttonDimensions.width - wallThickness : 0.15f * buttonDimensions.width;
            int panelLayerIndex = AddSingleTile(doorButtonPrefab, buttonPosition.x, buttonPosition.y, false, -1, "DoorButton " + otherRoom.name);
            panelObject = layerList[panelLayerIndex].itemList[0];
            DoorControl doorControl = panelObject.GetComponent<DoorControl>();
            if (doorControl != null)
                doorControl.SetDoor(door);
        }


        // Only panels that carry a RoomControl are added to controlList.
        RoomControl roomControl = panelObject.GetComponent<RoomControl>();
        if (roomControl != null)
            controlList.Add(roomControl);
    }
}
