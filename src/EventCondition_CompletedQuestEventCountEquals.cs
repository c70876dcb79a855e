/*
 * Counts the completed room events in the parent quest's room map and passes only when that count
 * equals the number given at construction. Outside a quest, or with no room map, it passes
 * whatever the count.
 */
using System.Collections.Generic;

public class EventCondition_CompletedQuestEventCountEquals : EventCondition
{
    private int eventCount;

    public EventCondition_CompletedQuestEventCountEquals(int count)
    {
        eventCount = count;
    }

    public override bool HasBeenMet()
    {
        if (randomEvent.quest == null)
            return true;

        RandomEvent questEvent = randomEvent.quest.parent;

        if (questEvent.questEventRooms == null)
            return true;

        int completedCount = 0;
        foreach (KeyValuePair<Room, EventData> pair in questEvent.questEventRooms)
        {
            if (pair.Key.randomEvent.completed)
                completedCount++;
        }

        // The match must be exact: with 3 rooms and 2 done, a target of 2 passes, while 1 or 3
        // fails.
        return eventCount == completedCount;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_CompletedQuestEventCountEquals condition = new EventCondition_CompletedQuestEventCountEquals(eventCount);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
