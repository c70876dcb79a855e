/*
 * Base room for open zones on a station map. Generate reads floor height and wall sizes from the
 * map's prefab dimensions. Instantiate deactivates two named scene objects, builds the background
 * (a sky quad, then rows of mountains) and fills the floor row. It then prepares the elevator
 * panel and door button prefabs and event elements, and yields a frame before building nearby
 * rooms. InstantiateSky sets the zone's x range and width, which the mountain and cloud placement
 * read, so the sky must be built first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OutsideZone : SpaceStationRoom {

    /// <summary>
    /// Horizontal span used to place mountains and clouds. The defaults hold until InstantiateSky
    /// overwrites them.
    /// </summary>
    protected float actualZoneX = 0f;
    protected float actualZoneWidth = 1000f;

    /// <summary>
    /// Builds the lists and marks the zone as an ordinary room. Floor height comes from the floor
    /// prefab; wall thickness and element length come from the side wall prefab's height and width.
    /// </summary>
    public override bool Generate() {
        GenerateLists();

        roomType = RoomType.room;
        ambienceType = GetAmbienceSoundType();
        SetFloorHeight(parentMap.prefabDimensions[(int)SpaceStationRoomElementType.floor].height);
        wallThickness = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.sideWall].height;
        wallElementLength = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.sideWall].width;

        return true;
    }

    protected virtual void InstantiateSky() {
        GameObject sky = GameObject.CreatePrimitive(PrimitiveType.Quad);

        // The sky width covers the map plus any overhang. With a map width of 20: dimensions.x =
        // -3 gives 23; x = 15 with width 10 gives 20 + (10 - 5) = 25; otherwise the width is 20.
        float skyWidth = 0f;
        if (dimensions.x < 0f)
            skyWidth = Mathf.Abs(dimensions.x) + ((GameMap)parentMap).mapSize.x;
        else if (dimensions.x + dimensions.width > ((GameMap)parentMap).mapSize.x) {
            skyWidth = ((GameMap)parentMap).mapSize.x + (dimensions.width - (((GameMap)parentMap).mapSize.x - dimensions.x));
        } else skyWidth = ((GameMap)parentMap).mapSize.x;

        actualZoneWidth = skyWidth;
        actualZoneX = boundaries.x;

        // The sky starts at the zone's left edge when that edge is negative, otherwise at 0, and
        // it begins above the outside floor tile.
        Rect skyDimensions = new Rect(dimensions.x < 0f ? dimensions.x : 0f, dimensions.y + parentMap.prefabDimensions[(int)SpaceStationRoomElementType.outside1_floor].height, skyWidth, dimensions.height);

        // z = 900 places the quad far behind the playing area.
        sky.transform.position = new Vector3(skyDimensions.x + skyDimensions.width / 2, skyDimensions.y + skyDimensions.height / 2, 900);
        sky.transform.localScale = new Vector3(skyDimensions.width, skyDimensions.height, 1);
        sky.renderer.material.shader = Shader.Find("Self-Illumin/Diffuse");
        sky.renderer.material.color = new Color(20 / 255f, 223 / 255f, 1, 1);
        sky.transform.parent = InitGame.mapContainer.transform;
    }

    protected virtual void InstantiateMountains() {

        // Rows start one unit above the floor top and step down by 0.15 to 0.5 each until they
        // reach it. A row 0.4 above the floor gets colour alpha 0.4 and depth 0.6, so higher rows
        // are more opaque and get a lower depth.
        float minDepth = 1;
        float actualDepth = dimensions.y + parentMap.prefabDimensions[(int)SpaceStationRoomElementType.outside1_floor].height + minDepth;

        GameObject[] mountains = new GameObject[] {roomPrefabs[(int)SpaceStationRoomElementType.outside1_mountains1],
                roomPrefabs[(int)SpaceStationRoomElementType.outside1_mountains2]
        };

        while (actualDepth > dimensions.y + parentMap.prefabDimensions[(int)SpaceStationRoomElementType.outside1_floor].height) {
            // Each row begins up to half a mountain width left of the zone and places tiles 0.7 to
            // 1.3 widths apart until it passes the right edge. The do-while places at least one
            // tile per row.
            float xPos = actualZoneX - Random.Range(0f, 0.5f) * parentMap.prefabDimensions[(int)SpaceStationRoomElementType.outside1_mountains1].width;
            do {
                GameObject tile = AddSingleTile(mountains[Random.Range(0, mountains.Length)], xPos, actualDepth, false, true, -1, "mountain");
                tile.renderer.material.SetColor("_Color", new Color(20 / 255f, 223 / 255f, 1, (actualDepth - (dimensions.y + parentMap.prefabDimensions[(int)SpaceStationRoomElementType.outside1_floor].height)) / minDepth));
                tile.GetComponent<CameraPerspectiveDisplacement>().SetDepth(1f - (actualDepth - (dimensions.y + parentMap.prefabDimensions[(int)SpaceStationRoomElementType.outside1_floor].height)) / minDepth);
                xPos += Random.Range(0.7f, 1.3f) * parentMap.prefabDimensions[(int)SpaceStationRoomElementType.outside1_mountains1].width;
            } while (xPos < actualZoneX + actualZoneWidth);
            actualDepth -= Random.Range(0.15f, 0.5f);
        }
    }

    protected virtual void InstantiateClouds() {

        GameObject[] clouds = new GameObject[] {
            roomPrefabs[(int)SpaceStationRoomElementType.outside1_cloud1],
            roomPrefabs[(int)SpaceStationRoomElementType.outside1_cloud2]
        };

        float cloudPosX = 0;
        float cloudPosY = 0;

        // The cloud count ranges from half to twice the zone width, truncated; a width of 10 gives
        // 5 to 20 clouds.
        int cloudAmount = (int) Random.Range(actualZoneWidth / 2f, actualZoneWidth * 2f);

        for (int i = 0; i < cloudAmount; i++) {
            cloudPosX = Random.Range(actualZoneX, actualZoneX + actualZoneWidth);
            cloudPosY = Random.Range(2f, 2.5f);
            GameObject tile = AddSingleTile(clouds[Random.Range(0, clouds.Length)], cloudPosX, dimensions.y + cloudPosY, false, true, -1, "cloud");

            tile.GetComponent<CloudController>().SetupCloud(true, Random.Range(0.0025f, 0.015f), actualZoneWidth, actualZoneX);
        }
    }

    protected virtual void InstantiateBackground() {
        InstantiateSky();
        InstantiateMountains();
    }

    public override IEnumerator Instantiate(Room fromRoom = null) {
        // These lookups are null-checked, since Find misses objects an earlier zone already
        // deactivated.
        GameObject greenClouds = GameObject.Find("Green Clouds");
        if (greenClouds != null) greenClouds.SetActive(false);
        GameObject orangeBits = GameObject.Find("Orange Bits");
        if (orangeBits != null) orangeBits.SetActive(false);

        InstantiateBackground();
        // The floor row spans from one wall thickness left of the zone to its right edge, along
        // the zone's bottom.
        FillRowWithEdgeCut(roomPrefabs[(int)SpaceStationRoomElementType.outside1_floor], dimensions.y, new Rect(dimensions.x - wallThickness, dimensions.y, wallThickness + dimensions.width, dimensions.height), false, -1, 0f);

        instantiated = true;
        elevatorPanelDimensions = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.elevatorPanel];
        elevatorPanelPrefab = roomPrefabs[(int)SpaceStationRoomElementType.elevatorPanel];

        doorButtonDimensions = parentMap.prefabDimensions[(int)SpaceStationRoomElementType.doorButton1];
        doorButtonPrefab = roomPrefabs[(int)SpaceStationRoomElementType.doorButton1];

        InstantiateEventElements();

        // The seed is kept across the frame yield so nearby rooms get the same random sequence.
        int tempSeed = Random.seed;
        yield return null;
        Random.seed = tempSeed;
        yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));

        yield break;
    }

    protected override void InstantiateLights() {
        lightObj2 = new GameObject();
        // A spot light sits centred over the zone at z = -27. spotAngle is twice the arctangent of
        // half the inner width over 27, converted to degrees. An inner width of 54 gives 2 × 45 =
        // 90 degrees.
        lightObj2.transform.position = new Vector3(dimensions.x + (dimensions.width - wallThickness) / 2, dimensions.y + 0.3f, -27f);
        lightObj2.transform.localRotation = Quaternion.identity;
        Light lightC = lightObj2.AddComponent<Light>();
        lightC.range = 60;
        lightC.intensity = 0.7f;
        lightC.spotAngle = 57.29578f * Mathf.Atan2((dimensions.width - wallThickness) / 2, -lightC.transform.position.z) * 2;
        lightC.type = LightType.Spot;
        lightC.color = new Color(1f, 1f, 1f, 1f);
        lightC.renderMode = LightRenderMode.ForcePixel;
    }

    /// <summary>
    /// Destroys the light made in InstantiateLights together with the zone.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();
        Destroy(lightObj2);
        lightObj2 = null;
    }

}
