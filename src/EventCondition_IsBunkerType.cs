/*
 * Matches the event's room against a list of inside-room types. The list is shared with every
 * clone by reference, not copied.
 */
using System.Collections.Generic;

public class EventCondition_IsBunkerType : EventCondition
{
    private List<InsideRoomType> bunkerTypes;

    public EventCondition_IsBunkerType(List<InsideRoomType> types)
    {
        bunkerTypes = types;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        InsideRoom insideRoom = randomEventRoom as InsideRoom;
        // An any entry passes every room, even one that is not an InsideRoom; otherwise a room
        // that is not an InsideRoom fails.
        return bunkerTypes.Contains(InsideRoomType.any) || (insideRoom != null && bunkerTypes.Contains(insideRoom.insideRoomType));
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_IsBunkerType condition = new EventCondition_IsBunkerType(bunkerTypes);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
