/*
 * Matches the current map's outside zone type against a list that every clone shares by reference.
 */
using System.Collections.Generic;

public class EventCondition_IsZoneType : EventCondition
{
    private List<OutsideZoneType> zoneTypes;

    public EventCondition_IsZoneType(List<OutsideZoneType> types)
    {
        zoneTypes = types;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        OutsideMap outsideMap = IMap.instance as OutsideMap;
        // A numTypes entry passes on any map; otherwise the map must be an OutsideMap whose zone
        // is listed, so other maps fail.
        return zoneTypes.Contains(OutsideZoneType.numTypes) || (outsideMap != null && zoneTypes.Contains(outsideMap.zoneType));
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_IsZoneType condition = new EventCondition_IsZoneType(zoneTypes);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
