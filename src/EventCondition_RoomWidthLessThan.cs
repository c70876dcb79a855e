/// <summary>
/// Passes when the room's boundary width is strictly below the limit, the complement of the
/// greater-or-equal check. With a limit of 5, a width of 4.9 passes and 5 fails.
/// </summary>
public class EventCondition_RoomWidthLessThan : EventCondition
{
    float roomWidth = 0f;

    public EventCondition_RoomWidthLessThan(float width)
    {
        roomWidth = width;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        return randomEventRoom.boundaries.width < roomWidth;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_RoomWidthLessThan condition = new EventCondition_RoomWidthLessThan(roomWidth);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
