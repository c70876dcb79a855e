/*
 * A spot in a ship room with tuning values and enter and exit lines for entities. SetParentRoom
 * binds the room and creates a fresh occupant list, which is null until that call.
 */
using System.Collections.Generic;
using UnityEngine;


public class MainShipRoomPointOfInterest : MonoBehaviour {

    public MainShipRoom room {
        get { return parentRoom; }
    }

    public List<Entity> occupyingEntities {
        get { return occupyingEntityList; }
    }

    public float weight = 1f;
    public float interest = 0.2f;
    public string enterLine = string.Empty;
    public string exitLine = string.Empty;
    public int entityAiTask = 1002;

    private MainShipRoom parentRoom;
    private List<Entity> occupyingEntityList;

    public void SetParentRoom(MainShipRoom room) {
        parentRoom = room;
        occupyingEntityList = new List<Entity>();
    }
}
