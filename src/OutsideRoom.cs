/*
 * Builds a room of an outside map. On instantiation it deactivates the scene objects named Green
 * Clouds and Orange Bits and disables the asteroid manager. Only once per map, it then tiles four
 * layers (near, middle, background, floor) left to right across the map width with randomly chosen
 * prefabs. After that it lets adjacent non-outside rooms add their entrance pieces, sets up
 * elevator panel and door button prefabs, and places event elements and sometimes critters. Last,
 * it yields a frame before building nearby rooms. The base zone's sky and mountain hooks are
 * emptied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OutsideRoom : OutsideZone {

    public GameObject narnia;
    public Texture lightCookie;
    /// <summary>
    /// These are static so every instance shares them, because GameObject.Find cannot see an object
    /// once it has been deactivated. The first lookup keeps the reference for later rooms.
    /// </summary>
    private static GameObject greenClouds;
    private static GameObject orangeBits;
    private static AsteroidManager asteroidManager;

    /// <summary>
    /// The base setup sets roomType to room, so this overrides it to outside and recomputes the
    /// ambience for that type.
    /// </summary>
    public override bool Generate() {
        base.Generate();

        roomType = RoomType.outside;
        ambienceType = GetAmbienceSoundType();
        return true;
    }

    /// <summary>
    /// Left empty so the base zone's sky quad and mountain rows are not built for outside rooms.
    /// </summary>
    protected override void InstantiateSky() {}

    protected override void InstantiateMountains() {}

    public override IEnumerator Instantiate(Room fromRoom = null) {
        if (greenClouds == null)
            greenClouds = GameObject.Find("Green Clouds");
        if (greenClouds != null)
            greenClouds.SetActive(false);

        if (orangeBits == null)
            orangeBits = GameObject.Find("Orange Bits");
        if (orangeBits != null)
            orangeBits.SetActive(false);

        if (asteroidManager == null)
            asteroidManager = LandingPartyHandler.instance.gameObject.GetComponent<AsteroidManager>();
        if (asteroidManager != null)
            asteroidManager.enabled = false;

        floorDecalZ = ((GameMap)parentMap).decalZ;
        floorDecalExtraFloorHeight = ((GameMap)parentMap).decalExtraFloorHeight;

        OutsideMap outsideMap = (OutsideMap)parentMap;

        MapImageEffectParameterContainer mapImageEffectParameters = outsideMap.GetRandomParameters();
		Material mat = mapImageEffectParameters.mapMaterial;

        // The surface belongs to the whole map, so only the first room to instantiate builds it.
        // CompleteSurface marks it done for the rest.
        if (!outsideMap.surfaceInstantiated) {
            // Strips start at least 6 units left of the leftmost room. For example, rooms at x =
            // -4 and x = 2 give minX = -10, because -4 < 0 sets it to -10 and 2 is not below -4.
            float minX = -6f;
            foreach (Room r in outsideMap.rooms) {
                if (r.boundaries.x < minX + 6f)
                    minX = r.boundaries.x - 6f;
            }
            float currentParallaxX1 = minX;
            float currentParallaxX2 = minX;
            float currentParallaxX3 = minX;
            float currentParallaxX4 = minX;

            float extra = 12f;

            // Abyss and asteroid zones start every strip at 0 and stop at the map width, with no
            // 12-unit right margin.
            if (outsideMap.zoneType == OutsideZoneType.abyss || outsideMap.zoneType == OutsideZoneType.asteroid) {
                currentParallaxX1 = currentParallaxX2 = currentParallaxX3 = currentParallaxX4 = 0f;
                extra = 0f;
            }

            // Each pass adds at most one element to every layer still short of the right edge.
            // Each layer advances by the value returned through the ref argument, so the layers
            // end at different x positions.
            while (currentParallaxX1 < outsideMap.mapSize.x + extra || currentParallaxX2 < outsideMap.mapSize.x + extra
                || currentParallaxX3 < outsideMap.mapSize.x + extra || currentParallaxX4 < outsideMap.mapSize.x + extra) {
                if (currentParallaxX1 < outsideMap.mapSize.x + extra) {
                    float newParallaxX1 = 0f;
                    GameObject nearPrefab = outsideMap.outsidePrefabs.GetRandomNear();
                    GameObject go = AddBulkElement(nearPrefab, new Vector3(currentParallaxX1, -0.36f, nearPrefab.transform.position.z + 5f),
                        ref newParallaxX1, mat, outsideMap.zoneType.ToString() + " front");
                    DeleteInsideRoomOverlapsRecursively(go);
                    currentParallaxX1 += newParallaxX1;
                    AddToggleableObjectsToHandler(go, true);
                }
                if (currentParallaxX2 < outsideMap.mapSize.x + extra) {
                    float newParallaxX2 = 0f;
                    GameObject middlePrefab = outsideMap.outsidePrefabs.GetRandomMiddle();
                    GameObject go = AddBulkElement(middlePrefab, new Vector3(currentParallaxX2, -0.36f, middlePrefab.transform.position.z + 5f),
                        ref newParallaxX2, mat, outsideMap.zoneType.ToString() + " middle");
                    DeleteInsideRoomOverlapsRecursively(go);
                    currentParallaxX2 += newParallaxX2;

                    // Middle strips get perspective depth 0.25; background strips get 0.55.
                    CameraPerspectiveDisplacement disp = go.GetComponent<CameraPerspectiveDisplacement>();
                    disp.SetDepth(0.25f);

                    AddToggleableObjectsToHandler(go, true);
                }
                if (currentParallaxX3 < outsideMap.mapSize.x + extra) {
                    float newParallaxX3 = 0f;
                    GameObject farPrefab = outsideMap.outsidePrefabs.GetRandomFar();
                    GameObject go = AddBulkElement(farPrefab, new Vector3(currentParallaxX3, -0.36f, farPrefab.transform.position.z + 5f),
                        ref newParallaxX3, mat, outsideMap.zoneType.ToString() + " background");
                    // When no background element comes back, the 2000-unit jump ends this layer so
                    // the loop does not keep retrying it.
                    if (go != null) {
                        DeleteInsideRoomOverlapsRecursively(go);
                        currentParallaxX3 += newParallaxX3;

                        CameraPerspectiveDisplacement disp = go.GetComponent<CameraPerspectiveDisplacement>();
                        disp.SetDepth(0.55f);

                        AddToggleableObjectsToHandler(go, true);
                    } else {
                        currentParallaxX3 += 2000f;
                    }
                }
                if (currentParallaxX4 < outsideMap.mapSize.x + extra) {
                    float newParallaxX4 = 0f;
                    GameObject floorPrefab = outsideMap.outsidePrefabs.GetRandomBGFloor();
                    GameObject go = AddBulkElement(floorPrefab, new Vector3(currentParallaxX4, -0.36f, floorPrefab.transform.position.z + 5f),
                        ref newParallaxX4, mat, outsideMap.zoneType.ToString() + " floor");
                    DeleteInsideRoomOverlapsRecursively(go);
                    // Stepping back 0.005 makes each floor strip overlap the previous one by that
                    // amount.
                    currentParallaxX4 += newParallaxX4 - 0.005f;

                    // In abyss zones, any RoomControl components inside floor strips join this
                    // room's control list.
                    if (outsideMap.zoneType == OutsideZoneType.abyss) {
                        RoomControl[] gems = go.GetComponentsInChildren<RoomControl>();
                        foreach (RoomControl gem in gems) {
                            controlList.Add(gem);
                        }
                    }
                    
                    AddToggleableObjectsToHandler(go, true);
                }
            }

            outsideMap.CompleteSurface();
        }

        // Looks up the neighbouring room in two directions that differ only in the first flag. Any
        // neighbour that is not an outside room builds its entrance pieces against this room.
        Room otherRoom = GetRoomAtDirection(false, false, false, 0);
        if (otherRoom != null && otherRoom.type != RoomType.outside)
            otherRoom.InstantiateEntranceElements(this);

        otherRoom = GetRoomAtDirection(true, false, false, 0);
        if (otherRoom != null && otherRoom.type != RoomType.outside)
            otherRoom.InstantiateEntranceElements(this);

        instantiated = true;
        elevatorPanelDimensions = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.elevatorPanel];
        elevatorPanelPrefab = roomPrefabs[(int)SpaceStationRoomElementType.elevatorPanel];

        doorButtonDimensions = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.doorButton1];
        doorButtonPrefab = roomPrefabs[(int)SpaceStationRoomElementType.doorButton1];

        InstantiateEventElements();

        // About two thirds of the time this adds 1 or 2 critters, since the integer Random.Range
        // excludes its upper bound.
        if (Random.Range(0f, 100f) < 67f)
            InstantiateRandomCritters(Random.Range(1, 3));

        // The seed is saved and restored around the one-frame yield, so other code running during
        // that frame cannot shift the random sequence used for nearby rooms.
        int tempSeed = Random.seed;
        yield return null;
        Random.seed = tempSeed;
        yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));

        yield break;
    }

    protected override void SetEventElementMaterial(GameObject obj) {
        // Event elements take the map material from the outside map's random parameters, in the
        // same way the surface strips do.
        OutsideMap outsideMap = (OutsideMap)parentMap;
        MapImageEffectParameterContainer mapImageEffectParameters = outsideMap.GetRandomParameters();
		Material mat = mapImageEffectParameters.mapMaterial;

        ChangeMaterialRecursively(obj, mat);
    }

    /// <summary>
    /// Walks the whole hierarchy depth-first, parent before children, validating every object that
    /// has a RemoveElementInsideRoom component against the map.
    /// </summary>
    protected virtual void DeleteInsideRoomOverlapsRecursively(GameObject go) {
        RemoveElementInsideRoom removeInsideElementComponent =  go.GetComponent<RemoveElementInsideRoom>();
        if (removeInsideElementComponent != null) {
            removeInsideElementComponent.ValidateObject((GameMap)parentMap);
        }

        for (int i = 0; i < go.transform.childCount; i++) {
            DeleteInsideRoomOverlapsRecursively(go.transform.GetChild(i).gameObject);
        }
    }
}
