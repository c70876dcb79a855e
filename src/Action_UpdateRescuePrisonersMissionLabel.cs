/*
 * On trigger, counts how many of the root quest event's rooms have completed events. It shows that
 * count as the objective line of the current map quest.
 */
using System.Collections.Generic;
using UnityEngine;

public class Action_UpdateRescuePrisonersMissionLabel : EventCinematicAction
{
	public Action_UpdateRescuePrisonersMissionLabel() : base()
	{

	}

	public override void Trigger()
	{
		UpdateQuestObjectiveText();
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_UpdateRescuePrisonersMissionLabel cloneAction = new Action_UpdateRescuePrisonersMissionLabel();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}

    void UpdateQuestObjectiveText()
    {
        // The quest that gets displayed comes from the map target, while the room counts come from
        // the parent of this event's quest.
        MapTargetQuest quest = ((GameMap)IMap.instance).mapTarget.quest;
        string description = quest.questDescription + "\n\n";

        RandomEvent rootQuestEvent = randomEvent.quest.parent;
        int completedEvents = 0;
        int totalEvents = 0;

        // Each room key's own event is checked for completed. A null room map leaves both counts
        // at zero.
        if (rootQuestEvent.questEventRooms != null)
        {
            totalEvents = rootQuestEvent.questEventRooms.Count;

            foreach (KeyValuePair<Room, EventData> pair in rootQuestEvent.questEventRooms)
            {
                if (pair.Key.randomEvent.completed)
                    ++completedEvents;
            }
        }

        // Zero of zero counts as done, so a null room map still shows the line struck through.
        bool completedRooms = (completedEvents == totalEvents);
        // For example, 2 of 3 cleared gives "* Prisoner locations cleared (2/3)", and 3 of 3 wraps
        // the text in [s] and [/s] to mark it finished.
        string RoomCountStr = string.Format("*{0} Prisoner locations cleared ({1}/{2}){3}", (completedRooms) ? "[s]" : string.Empty, completedEvents, totalEvents, (completedRooms) ? "[/s]" : string.Empty);

        MessageDisplay.instance.ShowQuestObjective(quest, RoomCountStr);
    }
}
