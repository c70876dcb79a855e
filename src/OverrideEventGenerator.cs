/*
 * Replaces random selection with one fixed event: every CreateEvent call builds that event in the
 * given room, with no boss, unique or quest screening and no quest rooms attached. A null event at
 * construction is logged and swapped for the empty event.
 */
using UnityEngine;

public class OverrideEventGenerator : EventGenerator
{
    private EventData overrideEvent;

    public OverrideEventGenerator(EventData data)
    {
        if (data == null)
        {
            Debug.LogError("[OverrideEventGenerator] Override event could not be found! Falling back to empty event...");
            data = EventData.empty;
        }

        overrideEvent = data;
        isOverrideGenerator = true;
    }

    public override RandomEvent CreateEvent(Room room)
    {
        GameMap map = (GameMap)IMap.instance;

        // The crew level follows the same scene rules as EventGenerator.
        int crewLevel = 1;
        if (GameManager.instance.scene == GameManager.Scene.combatMode)
        {
            if (overrideEvent.matchLevel)
                crewLevel = CrewManager.instance.GetCrewLevel();
            else
                crewLevel = MapManager.instance.map.dangerLevel;
        }
        else
            crewLevel = map.mapTarget.dangerLevel;

        RandomEvent roomsEvent = RandomEvent.CreateFromEventData(overrideEvent, room, crewLevel);

        return roomsEvent;
    }
}
