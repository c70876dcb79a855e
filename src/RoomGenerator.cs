/*
 * Creates a room from a map prefab at a door position, parents it to the map container and tries
 * to generate it with the flag true, then false. If both attempts fail, the object is destroyed
 * and null is returned. Otherwise the map's event generator creates an event for the room, which
 * is attached and then generated.
 */
using UnityEngine;
using UnityEngine.Events;

public class RoomGenerator : IRoomGenerator
{
    private GameMap parentMap;
    public override void SetParentMap(IMap p)
    {
        // Requires the map to be a GameMap; the cast throws otherwise.
        parentMap = (GameMap) p;
    }

    public override Room CreateRoom(int roomTypeIndex, float doorX, float doorY)
    {
        GameObject roomObj = GameObject.Instantiate(parentMap.roomPrefabs[roomTypeIndex], new Vector3(doorX, doorY, 0), Quaternion.identity) as GameObject;
        roomObj.transform.parent = InitGame.mapContainer.transform;
        Room room = roomObj.GetComponent<Room>();
        room.SetParentMap(parentMap);

        if (!room.Generate2(doorX, doorY, true) && !room.Generate2(doorX, doorY, false))
        {
            GameObject.Destroy(roomObj);
            return null;
        }
        // Room was able to generate
        RandomEvent roomEvent = parentMap.eventGenerator.CreateEvent(room);
        room.SetEvent(roomEvent);
        roomEvent.Generate();
        return room;
    }
}
