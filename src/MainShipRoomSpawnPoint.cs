/*
 * Editor-set data for a spawn spot: a bar-floor flag and an optional sprite.
 */
using UnityEngine;


public class MainShipRoomSpawnPoint : MonoBehaviour {
    
    public bool isBarFloor;
    public Sprite overrideSprite;
}
