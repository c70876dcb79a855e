/*
 * Passes when the room event of every room in the parent quest event's room map is completed. An
 * event outside any quest, or a quest with no room map, also counts as met.
 */
using System.Collections.Generic;

public class EventCondition_AllQuestEventsCompleted : EventCondition
{
    public EventCondition_AllQuestEventsCompleted() { }

    public override bool HasBeenMet()
    {
        if (randomEvent.quest == null)
            return true;

        RandomEvent questEvent = randomEvent.quest.parent;

        if (questEvent.questEventRooms == null)
            return true;

        // The first unfinished room fails the check at once, and an empty map passes.
        foreach (KeyValuePair<Room, EventData> pair in questEvent.questEventRooms)
        {
            if (!pair.Key.randomEvent.completed)
                return false;
        }

        return true;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_AllQuestEventsCompleted condition = new EventCondition_AllQuestEventsCompleted();
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
