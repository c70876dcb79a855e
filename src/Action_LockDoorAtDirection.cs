/// <summary>
/// At generation, closes the door from the event room toward its left or right neighbour, then
/// disables or enables that door's buttons to match locked.
/// </summary>
public class Action_LockDoorAtDirection : EventAction
{
    private bool locked;
    private bool left;

    public Action_LockDoorAtDirection(bool locked, bool directionLeft)
    {
        this.locked = locked;
        left = directionLeft;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        // The door found here is used directly, so the event room must have a neighbour and a door
        // on that side.
        Door door = randomEvent.eventRoom.GetDoorLeadingTo(randomEvent.eventRoom.GetRoomAtDirection(left, false, false, 0f));
        // The door is only ever closed here, so locked=false still leaves it shut but usable.
        if (door.open)
        {
            door.ToggleState(false);
        }
        foreach (DoorControl control in door.doorButtons)
        {
            control.roomControl.disabled = locked;
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_LockDoorAtDirection clone = new Action_LockDoorAtDirection(locked, left);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
