/// <summary>
/// At generation, opens or closes the door from the event room toward its left or right neighbour.
/// The room must have a neighbour and a door on that side, because both are used directly.
/// </summary>
public class Action_SetRoomDoorAtDirection : EventAction
{
    private bool open;
    private bool left;

    public Action_SetRoomDoorAtDirection(bool open, bool directionLeft)
    {
        this.open = open;
        left = directionLeft;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        randomEvent.eventRoom.GetDoorLeadingTo(randomEvent.eventRoom.GetRoomAtDirection(left, false, false, 0f)).ToggleState(open);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetRoomDoorAtDirection clone = new Action_SetRoomDoorAtDirection(open, left);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
