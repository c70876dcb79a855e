/// <summary>
/// When triggered, and only if the action happened, opens or closes every non-virtual door of the
/// event room.
/// </summary>
public class Action_SetRoomDoors : EventCinematicAction
{
    private bool open;

    public Action_SetRoomDoors(bool open)
    {
        this.open = open;
    }

    public override void Trigger()
    {
        if (!happened) { return; }

        foreach (Door door in randomEvent.eventRoom.doors)
        {
            // door.open == !open selects only the doors in the opposite state, so each one is
            // toggled once.
            if (!door.isVirtual && door.open == !open)
            {
                door.ToggleState(open);
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetRoomDoors clone = new Action_SetRoomDoors(open);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
