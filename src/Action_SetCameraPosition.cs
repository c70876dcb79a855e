/*
 * When triggered, moves the landing-party camera to a fixed point given in the event room's own
 * coordinates, over the stored transition time.
 */
using UnityEngine;

public class Action_SetCameraPosition : EventCinematicAction
{
    private float transition;
    private float positionX;
    private float positionY;

    public Action_SetCameraPosition(float posX, float posY, float transitionTime)
    {
        transition = transitionTime;
        positionX = posX;
        positionY = posY;
    }

    public override void Trigger()
    {
        // The room converts the stored local x/y into a world-space Vector3.
        Vector3 position = randomEvent.eventRoom.GetPosition(new Vector2(positionX, positionY));
        LandingPartyCamera.instance.SetOverridePosition(position, transition, false);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        // The arguments follow the constructor's order (x, y, time), not the order in which the
        // fields are declared.
        Action_SetCameraPosition clone = new Action_SetCameraPosition(positionX, positionY, transition);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
