/*
 * Looks up one event by name inside a quest and reports whether that event is completed. It checks
 * the quest's parent event first, then each entry of the parent's room map, matching on the
 * entry's event data name.
 */
using System.Collections.Generic;

public class EventCondition_QuestEventCompleted : EventCondition
{
    private string eventName = "";

    public EventCondition_QuestEventCompleted(string theEventName)
    {
        eventName = theEventName;
    }

    public override bool HasBeenMet()
    {
        // Unlike the other quest checks, this one fails when the event is outside any quest.
        if (randomEvent.quest == null)
            return false;

        RandomEvent questEvent = randomEvent.quest.parent;
        if (questEvent.eventData.name == eventName)
            return questEvent.completed;

        // With no quest rooms recorded the condition is not met; a name found nowhere gives
        // false.
        if (questEvent.questEventRooms == null)
            return false;

        foreach (KeyValuePair<Room, EventData> pair in questEvent.questEventRooms)
        {
            // The first matching name decides the result, so later duplicates are never read.
            if (pair.Value.name == eventName)
                return pair.Key.randomEvent.completed;
        }

        return false;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_QuestEventCompleted condition = new EventCondition_QuestEventCompleted(eventName);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
