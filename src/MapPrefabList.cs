/*
 * Scene singleton exposing an inspector-assigned array of map prefabs.
 */
using UnityEngine;

public class MapPrefabList : MonoSingleton <MapPrefabList>
{
    public GameObject[] mapPrefabs;
}
