/*
 * Lets a minimap room button start a quest that begins in that room. SetParentRoom must be called
 * first, because TeleportToRoom reads the stored room's ID.
 */
using UnityEngine;

public class MiniMapRoomController : MonoBehaviour {

    private MiniMapRoom parentRoom;
    public UI2DSprite sprite;
    public UIButton button;

    private Material dynamicMaterial;

    public void TeleportToRoom()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary && TechTree.host.basicTele.achieved)
        {
            // The ship must also be stationary and basicTele achieved. Then the map must accept
            // the location, unless subSpaTunnel is achieved. The room is recorded on CrewManager,
            // the inspected map becomes current with that room as its start, and the quest begins.
            if (GalaxyMap.instance.ValidateTransportLocation() || TechTree.host.subSpaTunnel.achieved)
            {
                Singleton<CrewManager>.instance.hasTeleported = true;
                Singleton<CrewManager>.instance.teleportRoomID = parentRoom.ID;

                Singleton<MapManager>.instance.SetCurrentMap(GalaxyMap.instance.inspected);
                Singleton<MapManager>.instance.map.SetStartingRoom(parentRoom.ID);

                QuestScreen.instance.StartQuest();
            }
        }
    }

    public void SetParentRoom (MiniMapRoom room)
    {
        parentRoom = room;
    }

    void Start ()
    {


	}
	
	// Update is called once per frame
	void Update ()
    {
        // This only turns on a disabled button once basicTele is achieved; nothing here turns it
        // back off.
        if (TechTree.host != null && TechTree.host.basicTele.achieved && button.enabled == false)
        {
            button.enabled = true;
        }
	}
}
