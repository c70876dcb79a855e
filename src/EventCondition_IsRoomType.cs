/*
 * Matches the event room's type against a list that clones share by reference.
 */
using System.Collections.Generic;

public class EventCondition_IsRoomType : EventCondition
{
    private List<RoomType> roomTypes;

    public EventCondition_IsRoomType(List<RoomType> types)
    {
        roomTypes = types;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        // A notSet entry acts as a wildcard and passes even when there is no room; without one, a
        // null room fails.
        return roomTypes.Contains(RoomType.notSet) || (randomEventRoom != null && roomTypes.Contains(randomEventRoom.type));
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_IsRoomType condition = new EventCondition_IsRoomType(roomTypes);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
