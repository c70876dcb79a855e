/*
 * Builds a vertical maintenance corridor in two steps. Generate stores the room type, ambience,
 * wall sizes and floor height, and trims a random amount off the height. The Instantiate coroutine
 * then matches a neighbouring corridor's height and adds the scene objects: walls, shadow, doors,
 * background, top corners, lights and optional critters. Last, it instantiates nearby rooms.
 * Generate must run first, since the wall thickness it stores sizes every rectangle placed later.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Class for instantiable vertical maintenance corridors
/// </summary>
public class InsideCorridor : InsideRoom {
    
    public InsideCorridor() : base()
    {
    }
    
    /// <summary>
	/// Call this function if room content is to be generated
	/// </summary>
    public override bool Generate()
    {
        GenerateLists();

        roomType = RoomType.corridor;

        ambienceType = GetAmbienceSoundType();

        wallThickness = GetWallThickness();

        wallElementLength = GetWallLength();

        SetFloorHeight(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(SpaceStationRoomElementType.floor).height);

        // Trims the height by a random 0.25 to 0.75 pixel units; with pixelUnits of 1 and a draw
        // of 0.5, a height of 6 becomes 5.5.
        dimensions.height -= Random.Range(0.25f * MapNodeLoader.pixelUnits, 0.75f * MapNodeLoader.pixelUnits);

        return true;
    }

    public override IEnumerator Instantiate(Room fromRoom = null)
    {
        floorDecalZ = 0.0001f;
        floorDecalExtraFloorHeight = 0;

        // The left neighbour is checked first, so with corridors on both sides the left one's
        // height wins, replacing the random trim from Generate.
        Room roomLeft = GetRoomAtDirection(true, false, false);
        Room roomRight = GetRoomAtDirection(false, false, false);

        if (roomLeft != null && roomLeft.type == RoomType.corridor)
        {
            dimensions.height = roomLeft.boundaries.height;
        }
        else if (roomRight != null && roomRight.type == RoomType.corridor)
        {
            dimensions.height = roomRight.boundaries.height;
        }


        InstantiateBackdrop();

        InstantiateTopAndBottomWalls();

        // The shadow covers the corridor less one wall thickness each way: a 3 by 6 corridor with
        // 0.5 walls gives 2.5 by 5.5, also sent to the shader as _Bounds.
        Rect lR = new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height - wallThickness);

        GameObject shadow = AddQuad(lR, false, -1);
        shadow.transform.position = new Vector3(shadow.transform.position.x,
                                                shadow.transform.position.y,
                                                -6.5f);
        shadow.renderer.material = shadowMaterial;
        shadow.renderer.material.SetVector("_Bounds", new Vector4(lR.width, lR.height, 0, 0));
        shadow.renderer.material.SetFloat("_DoorHeight", 0.43f);


        InstantiateDoors(fromRoom);


        float temp = 0;
        // The background variant depends on whether the corridor starts below world y 0; the tile
        // sits at the horizontal centre, 2.5 behind the prefab's own z.
        GameObject corridorPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetRandomInsideCorridorBG(insideRoomType, dimensions.y < 0.0f);
        GameObject bgTemp = AddRoomBGBulkElement(corridorPrefab, new Vector3(dimensions.x + (dimensions.width / 2), dimensions.y, corridorPrefab.transform.position.z + 2.5f), ref temp, "corridor 1 BG");


        if(bgTemp != null)
        {
            roomSettings = bgTemp.GetComponent<RoomSettings>();
        }

        // Probes a point just left of the top-left wall and one just above it. A room at either
        // gets prefab 1, moved 0.5 down in z; otherwise prefab 2 is used.
        if (parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y + dimensions.height - (wallThickness / 2), 0)) != null ||
            parentMap.GetRoom(new Vector3(dimensions.x - (wallThickness / 2), dimensions.y + dimensions.height + 0.1f, 0)) != null)
        {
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


        // The same test mirrored for the top-right corner; only the prefab 2 case passes true as
        // the second flag.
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

        InstantiateShadow();

        InstantiateLights();

        instantiated = true;

        SetupDoorPanels();

        InstantiateEventElements();


        // Half of corridors get critters; integer Random.Range excludes its maximum, so the count
        // is 1 or 2.
        if(Random.Range(0.0f, 100.0f) < 50)
        {
            InstantiateRandomCritters(Random.Range(1, 3));
        }

        // The seed is saved before yielding and restored after, so random draws made elsewhere
        // during the skipped frame don't shift the sequence used by nearby-room instantiation.
        int tempSeed = Random.seed;

        // Wasteful but needed so that everything gets processed by lights
        yield return null;

        Random.seed = tempSeed;

        yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));
    }
}
