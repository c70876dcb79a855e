/*
 * After generation, and only if the action happened, enables or disables the RoomControl on an
 * event object in the event room.
 */
using UnityEngine;

public class Action_SetRoomControlUsable : EventAction
{
    private string identifier;
    private bool usable;

    public Action_SetRoomControlUsable(string objectIdentifier, bool isUsable)
    {
        identifier = objectIdentifier;
        usable = isUsable;
    }

    public override void PostGenerate()
    {
        if (!happened){return;}

        // identifier is an event-object ID looked up in the event room.
        GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID(identifier);
        if (eventObject != null)
        {
            RoomControl rControl = eventObject.GetComponent<RoomControl>();
            if (rControl != null)
            {
                // disabled is the inverse of usable. A missing object or component leaves
                // everything unchanged.
                rControl.disabled = !usable;
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetRoomControlUsable clone = new Action_SetRoomControlUsable(identifier, usable);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
