using System.Collections;
using UnityEngine;
using Pathfinding;

/// <summary>
/// Outdoor desert zone that tiles a sky strip and four randomized mountain layers across a width
/// that may extend past the map edge.
/// </summary>
public class DesertZone : OutsideZone
{
    public GameObject narnia;
    /// <summary>
    /// Works out the zone width the sky must cover, including any part hanging off either side of
    /// the map, and picks the x where tiling starts.
    /// </summary>
    protected override void InstantiateSky()
    {
        float num = 0f;
        if (dimensions.x < 0f)
        {
            // Zone starts left of the map: cover the overhang plus the whole map, e.g. x = -3 on a
            // 20-wide map gives 23.
            num = Mathf.Abs(dimensions.x) + ((GameMap)parentMap).mapSize.x;
        }
        else if (dimensions.x + dimensions.width > ((GameMap)parentMap).mapSize.x)
        {
            // Zone runs past the right edge: add the overhang to the map width, e.g. x = 15, width
            // 10 on a 20-wide map gives 25.
            num = ((GameMap)parentMap).mapSize.x + (dimensions.width - (((GameMap)parentMap).mapSize.x - dimensions.x));
        }
        else
        {
            num = ((GameMap)parentMap).mapSize.x;
        }
        actualZoneWidth = num;
        // The start side depends on which half of the zone the first door sits in.
        if (doors[0].position.x < dimensions.x + dimensions.width / 2f)
        {
            actualZoneX = 0f;
        }
        else
        {
            actualZoneX = boundaries.x;
        }
        float num2 = actualZoneX;
        // A do-while always places at least one sky tile, even when the width is zero.
        do
        {
            AddSingleTile(parentMap.roomElementPrefabs[89], num2, dimensions.y + parentMap.prefabDimensions[88].height, false, true, -1);
            // Step is a hair under the tile width so neighbouring tiles overlap slightly.
            num2 += parentMap.prefabDimensions[89].width - 0.001f;
        }
        while (!(num2 >= actualZoneX + actualZoneWidth));
    }

    protected override void InstantiateMountains()
    {
        // Four passes from back to front; each restarts up to half a unit left of the zone start
        // so the first tile covers the edge.
        float num = 1f;
        float num2 = dimensions.y;
        float num3 = actualZoneX - Random.Range(0f, 0.5f);
        GameObject[] array = new GameObject[8] { roomPrefabs[97], roomPrefabs[96], roomPrefabs[95], roomPrefabs[94], roomPrefabs[93], roomPrefabs[92], roomPrefabs[91], roomPrefabs[90] };
        do
        {
            num = Random.Range(1.41473f, 1.56061f);
            GameObject gameObject = AddSingleTile(array[Random.Range(0, array.Length)], num3, num2 + num, false, true, -1, "mountain");
            // Depth is derived from the random height offset, so taller placements in this layer
            // sit at a different parallax depth.
            gameObject.GetComponent<CameraPerspectiveDisplacement>().SetDepth(1.5f - num);
            num3 += Random.Range(0.7f, 2.3f);
        }
        while (!(num3 >= actualZoneX + actualZoneWidth));
        num3 = actualZoneX - Random.Range(0f, 0.5f);
        array = new GameObject[15]
        {
            roomPrefabs[65], roomPrefabs[64], roomPrefabs[63], roomPrefabs[62], roomPrefabs[61], roomPrefabs[60], roomPrefabs[59], roomPrefabs[73], roomPrefabs[72], roomPrefabs[71],
            roomPrefabs[70], roomPrefabs[69], roomPrefabs[68], roomPrefabs[67], roomPrefabs[66]
        };
        do
        {
            num = Random.Range(0.71548f, 0.88652f);
            GameObject gameObject2 = AddSingleTile(array[Random.Range(0, array.Length)], num3, num2 + num, false, true, -1, "mountain");
            gameObject2.GetComponent<CameraPerspectiveDisplacement>().SetDepth(1f - num);
            num3 += Random.Range(0.7f, 2.3f);
        }
        while (!(num3 >= actualZoneX + actualZoneWidth));
        num3 = actualZoneX - Random.Range(0f, 0.5f);
        array = new GameObject[7]
        {
            roomPrefabs[87], roomPrefabs[86], roomPrefabs[85], roomPrefabs[84], roomPrefabs[83], roomPrefabs[82], roomPrefabs[81]
        };
        // This layer uses a fixed height and sets no depth.
        num = 0.59475f;
        do
        {
            AddSingleTile(array[Random.Range(0, array.Length)], num3, num2 + num, false, true, -1, "mountain");
            num3 += Random.Range(0.7f, 2.3f);
        }
        while (!(num3 >= actualZoneX + actualZoneWidth));
        num3 = actualZoneX - Random.Range(0f, 0.5f);
        array = new GameObject[6] { roomPrefabs[80], roomPrefabs[79], roomPrefabs[78], roomPrefabs[77], roomPrefabs[76], roomPrefabs[75] };
        do
        {
            num = Random.Range(0.4287f, 0.47402f);
            AddSingleTile(array[Random.Range(0, array.Length)], num3, num2 + num, false, true, -1, "mountain");
            num3 += Random.Range(0.7f, 2.3f);
        }
        while (!(num3 >= actualZoneX + actualZoneWidth));
    }

    public override IEnumerator Instantiate(Room fromRoom = null)
    {
        // GameObject.Find returns null when these objects are absent, so this throws if the scene
        // lacks them.
        GameObject.Find("Green Clouds").SetActive(false);
        GameObject.Find("Orange Bits").SetActive(false);
        InstantiateBackground();
        FillRowWithEdgeCut(roomPrefabs[88], dimensions.y, new Rect(dimensions.x, dimensions.y, dimensions.width - (float)wallThickness, dimensions.height));
        FillRowWithEdgeCut(roomPrefabs[74], dimensions.y - parentMap.prefabDimensions[74].height, new Rect(dimensions.x, dimensions.y - parentMap.prefabDimensions[74].height, dimensions.width - (float)wallThickness, dimensions.height));
        // Entrance elements belong to whichever room on the far side of the first door is not this
        // zone.
        if (doors[0].getRooms[0].roomID != roomID)
        {
            doors[0].getRooms[0].InstantiateEntranceElements(this);
        }
        else
        {
            doors[0].getRooms[1].InstantiateEntranceElements(this);
        }
        InstantiateLights();
        // The narnia object goes on the side away from the door.
        if (doors[0].position.x < dimensions.x + dimensions.width / 2f)
        {
            AddSingleTile(narnia, dimensions.x + dimensions.width - 0.3f, dimensions.y + 0.1f, false, -1, "no name (AddSingleTile)");
        }
        else
        {
            AddSingleTile(narnia, actualZoneX + 0.3f, dimensions.y + 0.1f, false, -1, "no name (AddSingleTile)");
        }
        instantiated = true;
        elevatorPanelDimensions = parentMap.prefabDimensions[26];
        elevatorPanelPrefab = roomPrefabs[26];
        doorButtonDimensions = parentMap.prefabDimensions[52];
        doorButtonPrefab = roomPrefabs[52];
        InstantiateEventElements();
        // Other code may consume Random during the frame yield, so the seed is restored to keep
        // generation repeatable for the same seed.
        int seedBeforeWait = Random.seed;
        yield return null;
        Random.seed = seedBeforeWait;
        yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));
    }
}
