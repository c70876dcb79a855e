using UnityEngine;

public class ActivateElementInBiome : MonoBehaviour
{
    /// <summary>
    /// numTypes means no biome is set, and the object then stays active on every map.
    /// </summary>
    public OutsideZoneType activeInBiome = OutsideZoneType.numTypes;

    // Start is called before the first frame update
    void Start()
    {
        if (activeInBiome == OutsideZoneType.numTypes)
            return;

        // Only outside maps of the chosen zone type keep the object. Every other map hides it.
        if (!(MonoSingleton<IMap>.instance is OutsideMap))
            gameObject.SetActive(false);
        else if (activeInBiome != ((OutsideMap)MonoSingleton<IMap>.instance).zoneType)
            gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
