/*
 * After generation, and only if the action happened, sets the LockedByEvent flag on a loot
 * container in the event room.
 */
using UnityEngine;

public class Action_SetLootContainerLockedByEvent : EventAction
{
    private string id;
    private bool lockedByEvent;

    public Action_SetLootContainerLockedByEvent(string objectId, bool lockedByEvent)
    {
        id = objectId;
        this.lockedByEvent = lockedByEvent;
    }

    public override void PostGenerate()
    {
        if (!happened){return;}
        // id names an event object in the room; if it is absent or has no RoomLootContainer,
        // nothing changes.
        GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID(id);
        if (eventObject != null)
        {
            RoomLootContainer container = eventObject.gameObject.GetComponent<RoomLootContainer>();
            if (container != null)
            {
                // The flag is assigned either way, so false clears a lock set earlier.
                container.LockedByEvent = lockedByEvent;
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetLootContainerLockedByEvent clone = new Action_SetLootContainerLockedByEvent(id, lockedByEvent);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
