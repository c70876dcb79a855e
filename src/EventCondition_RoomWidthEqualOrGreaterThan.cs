/// <summary>
/// Passes when the event room's boundary width is at least the given width. With a limit of 5, a
/// width of exactly 5 passes and a width of 4.9 fails.
/// </summary>
public class EventCondition_RoomWidthEqualOrGreaterThan : EventCondition
{
    float roomWidth = 0f;

    public EventCondition_RoomWidthEqualOrGreaterThan(float width)
    {
        roomWidth = width;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        return randomEventRoom.boundaries.width >= roomWidth;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_RoomWidthEqualOrGreaterThan condition = new EventCondition_RoomWidthEqualOrGreaterThan(roomWidth);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
