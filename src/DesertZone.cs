/*
 * Builds an outdoor desert zone's visuals and then hands off to the neighbouring rooms.
 * InstantiateSky works out how wide the visible strip is and where it starts, storing these in
 * actualZoneWidth and actualZoneX. InstantiateMountains and the narnia placement in Instantiate
 * read those two fields, so the sky must be built before them. InstantiateMountains then scatters
 * four rows of randomly chosen rock prefabs across that strip. Instantiate lays the floor rows,
 * asks the room on the other side of the first door for its entrance elements, and places narnia
 * at the edge away from that door. It then sets up event elements and starts building nearby
 * rooms.
 */
using System.Collections;
using UnityEngine;
using Pathfinding;

public class DesertZone : OutsideZone
{
    public GameObject narnia;
    protected override void InstantiateSky()
    {
        // Covers the map's width plus any part of the zone that sticks out past either side. With
        // mapSize.x = 20: x = -3 gives 3 + 20 = 23; x = 15 and width = 10 reaches 5 past the right
        // edge, giving 20 + (10 - 5) = 25; a zone fully inside gives 20.
        float zoneWidth = 0f;
        if (dimensions.x < 0f)
        {
            zoneWidth = Mathf.Abs(dimensions.x) + ((GameMap)parentMap).mapSize.x;
        }
        else if (dimensions.x + dimensions.width > ((GameMap)parentMap).mapSize.x)
        {
            zoneWidth = ((GameMap)parentMap).mapSize.x + (dimensions.width - (((GameMap)parentMap).mapSize.x - dimensions.x));
        }
        else
        {
            zoneWidth = ((GameMap)parentMap).mapSize.x;
        }
        actualZoneWidth = zoneWidth;
        // If the first door lies left of the zone's horizontal centre, the strip starts at 0;
        // otherwise it starts at boundaries.x.
        if (doors[0].position.x < dimensions.x + dimensions.width / 2f)
        {
            actualZoneX = 0f;
        }
        else
        {
            actualZoneX = boundaries.x;
        }
        float tileX = actualZoneX;
        // Because this is a do-while, at least one background tile is placed even when the width
        // is zero.
        do
        {
            // Tiles sit one desert_floor height above the zone's bottom edge, so the sky starts on
            // top of the floor row.
            AddSingleTile(parentMap.roomElementPrefabs[(int)SpaceStationRoomElementType.desert_background], tileX, dimensions.y + parentMap.prefabDimensions[(int)SpaceStationRoomElementType.desert_floor].height, false, true, -1);
            // Each step is 0.001 less than a tile's width, so neighbouring tiles overlap very
            // slightly instead of leaving a gap.
            tileX += parentMap.prefabDimensions[(int)SpaceStationRoomElementType.desert_background].width - 0.001f;
        }
        while (!(tileX >= actualZoneX + actualZoneWidth));
    }

    protected override void InstantiateMountains()
    {
        float heightOffset = 1f;
        float groundY = dimensions.y;
        // Each rock row starts up to 0.5 left of the strip, so the first rock does not line up
        // exactly with the edge.
        float tileX = actualZoneX - Random.Range(0f, 0.5f);
        GameObject[] layerPrefabs = new GameObject[8] { roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock1], roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock2], roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock3], roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock4], roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock5], roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock6], roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock7], roomPrefabs[(int)SpaceStationRoomElementType.desert_back_bigrock8] };
        do
        {
            // In the back row, depth is 1.5 minus the height offset. An offset between 1.41473 and
            // 1.56061 gives a depth of about 0.085 down to -0.061, so higher rocks get a smaller
            // depth.
            heightOffset = Random.Range(1.41473f, 1.56061f);
            GameObject backRock = AddSingleTile(layerPrefabs[Random.Range(0, layerPrefabs.Length)], tileX, groundY + heightOffset, false, true, -1, "mountain");
            backRock.GetComponent<CameraPerspectiveDisplacement>().SetDepth(1.5f - heightOffset);
            // Every step is at least 0.7, so each of the four loops ends after a bounded number of
            // rocks.
            tileX += Random.Range(0.7f, 2.3f);
        }
        while (!(tileX >= actualZoneX + actualZoneWidth));
        tileX = actualZoneX - Random.Range(0f, 0.5f);
        layerPrefabs = new GameObject[15]
        {
            roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_smallrock1], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_smallrock2], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_smallrock3], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_smallrock4], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_smallrock5], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_smallrock6], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_smallrock7], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock1], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock2], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock3],
            roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock4], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock5], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock6], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock7], roomPrefabs[(int)SpaceStationRoomElementType.desert_middle_bigrock8]
        };
        do
        {
            // In the middle row, depth is 1 minus the offset, so 0.71548 to 0.88652 gives a depth
            // of about 0.285 down to 0.113.
            heightOffset = Random.Range(0.71548f, 0.88652f);
            GameObject middleRock = AddSingleTile(layerPrefabs[Random.Range(0, layerPrefabs.Length)], tileX, groundY + heightOffset, false, true, -1, "mountain");
            middleRock.GetComponent<CameraPerspectiveDisplacement>().SetDepth(1f - heightOffset);
            tileX += Random.Range(0.7f, 2.3f);
        }
        while (!(tileX >= actualZoneX + actualZoneWidth));
        tileX = actualZoneX - Random.Range(0f, 0.5f);
        layerPrefabs = new GameObject[7]
        {
            roomPrefabs[(int)SpaceStationRoomElementType.desert_front_bigrock1], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_bigrock2], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_bigrock3], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_bigrock4], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_bigrock5], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_bigrock6], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_bigrock7]
        };
        // Front big rocks share one fixed height, and neither front row sets a perspective depth.
        heightOffset = 0.59475f;
        do
        {
            AddSingleTile(layerPrefabs[Random.Range(0, layerPrefabs.Length)], tileX, groundY + heightOffset, false, true, -1, "mountain");
            tileX += Random.Range(0.7f, 2.3f);
        }
        while (!(tileX >= actualZoneX + actualZoneWidth));
        tileX = actualZoneX - Random.Range(0f, 0.5f);
        layerPrefabs = new GameObject[6] { roomPrefabs[(int)SpaceStationRoomElementType.desert_front_smallrock1], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_smallrock2], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_smallrock3], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_smallrock4], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_smallrock5], roomPrefabs[(int)SpaceStationRoomElementType.desert_front_smallrock6] };
        do
        {
            // Front small rocks sit lowest of the four rows, 0.4287 to 0.47402 above the ground.
            heightOffset = Random.Range(0.4287f, 0.47402f);
            AddSingleTile(layerPrefabs[Random.Range(0, layerPrefabs.Length)], tileX, groundY + heightOffset, false, true, -1, "mountain");
            tileX += Random.Range(0.7f, 2.3f);
        }
        while (!(tileX >= actualZoneX + actualZoneWidth));
    }

    public override IEnumerator Instantiate(Room fromRoom = null)
    {
        // Find only returns active objects, so these two scene objects must exist and be active
        // when this runs.
        GameObject.Find("Green Clouds").SetActive(false);
        GameObject.Find("Orange Bits").SetActive(false);
        InstantiateBackground();
        // The floor row spans the zone's width minus the wall thickness, with its bottom at
        // dimensions.y.
        FillRowWithEdgeCut(roomPrefabs[(int)SpaceStationRoomElementType.desert_floor], dimensions.y, new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height));
        // A dark ground row goes exactly one tile height below the floor, filling the space under
        // it.
        FillRowWithEdgeCut(roomPrefabs[(int)SpaceStationRoomElementType.desert_ground_dark], dimensions.y - parentMap.prefabDimensions[(int)SpaceStationRoomElementType.desert_ground_dark].height, new Rect(dimensions.x, dimensions.y - parentMap.prefabDimensions[(int)SpaceStationRoomElementType.desert_ground_dark].height, dimensions.width - wallThickness, dimensions.height));
        // A door joins two rooms; whichever one is not this zone builds its entrance elements
        // against this zone.
        if (doors[0].getRooms[0].roomID != roomID)
        {
            doors[0].getRooms[0].InstantiateEntranceElements(this);
        }
        else
        {
            doors[0].getRooms[1].InstantiateEntranceElements(this);
        }
        InstantiateLights();
        // narnia goes at the edge opposite the first door: 0.3 in from the right edge when the
        // door is on the left half, otherwise 0.3 in from actualZoneX.
        if (doors[0].position.x < dimensions.x + dimensions.width / 2f)
        {
            AddSingleTile(narnia, dimensions.x + dimensions.width - 0.3f, dimensions.y + 0.1f, false, -1, "no name (AddSingleTile)");
        }
        else
        {
            AddSingleTile(narnia, actualZoneX + 0.3f, dimensions.y + 0.1f, false, -1, "no name (AddSingleTile)");
        }
        // The panel and button prefabs and their sizes are cached just before
        // InstantiateEventElements runs.
        instantiated = true;
        elevatorPanelDimensions = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.elevatorPanel];
        elevatorPanelPrefab = roomPrefabs[(int)SpaceStationRoomElementType.elevatorPanel];
        doorButtonDimensions = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.doorButton1];
        doorButtonPrefab = roomPrefabs[(int)SpaceStationRoomElementType.doorButton1];
        InstantiateEventElements();
        // The Random seed is saved before yielding a frame and restored afterwards. Random draws
        // made by other code during that frame therefore do not shift the sequence that
        // InstantiateNearbyRooms gets.
        int seedBeforeWait = Random.seed;
        yield return null;
        Random.seed = seedBeforeWait;
        yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));
    }
}
