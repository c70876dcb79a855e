/// <summary>
/// Passes when the event's room has a neighbouring room on the chosen side, left when the flag is
/// true and right otherwise. The neighbour is found by GetRoomAtDirection with both extra flags
/// off.
/// </summary>
public class EventCondition_HasDoorAtDirection : EventCondition
{
    private bool directionLeft;

    public EventCondition_HasDoorAtDirection(bool left)
    {
        directionLeft = left;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        return randomEventRoom.GetRoomAtDirection(directionLeft, false, false) != null;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_HasDoorAtDirection condition = new EventCondition_HasDoorAtDirection(directionLeft);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
