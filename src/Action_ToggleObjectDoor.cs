/*
 * On trigger, opens or closes the door of the RoomEventToilet component on a named event object:
 * true opens it and false closes it. A missing object or component makes the action do nothing.
 */
using UnityEngine;

public class Action_ToggleObjectDoor : EventCinematicAction {

    private string objectID;
    private bool doorState;

    public Action_ToggleObjectDoor(string objectIdentifier, bool state) {
        objectID = objectIdentifier;
        doorState = state;
    }

    public override void Trigger() {
        GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID(objectID);

        if (eventObject != null) {
            RoomEventToilet toilet = eventObject.GetComponent<RoomEventToilet>();

            if (toilet != null) {
                if (doorState == true)
                    toilet.OpenDoor();
                else
                    toilet.CloseDoor();
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_ToggleObjectDoor eventAction = new Action_ToggleObjectDoor(objectID, doorState);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
