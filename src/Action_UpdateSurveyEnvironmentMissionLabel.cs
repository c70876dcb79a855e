/*
 * On trigger, counts how many of the root quest event's rooms have completed events. It shows an
 * instruction and that count as the objective text of the current map quest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Action_UpdateSurveyEnvironmentMissionLabel : EventCinematicAction
{
	public Action_UpdateSurveyEnvironmentMissionLabel() : base()
	{

	}

	public override void Trigger()
	{
		UpdateQuestObjectiveText();
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_UpdateSurveyEnvironmentMissionLabel cloneAction = new Action_UpdateSurveyEnvironmentMissionLabel();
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
        // at zero, which then counts as done.
        if (rootQuestEvent.questEventRooms != null)
        {
            totalEvents = rootQuestEvent.questEventRooms.Count;

            foreach (KeyValuePair<Room, EventData> pair in rootQuestEvent.questEventRooms)
            {
                if (pair.Key.randomEvent.completed)
                    ++completedEvents;
            }
        }

        bool completedRooms = (completedEvents == totalEvents);
        // Index 4 is Environment.NewLine, used twice to leave a blank line after the instruction.
        // For example, 1 of 4 ends with "* Areas surveyed (1/4)", and 4 of 4 is wrapped in [s] and
        // [/s].
        string RoomCountStr = string.Format("Use the environment scanner to find all anomalies in each area.{4}{4}*{0} Areas surveyed ({1}/{2}){3}", (completedRooms) ? "[s]" : string.Empty, completedEvents, totalEvents, (completedRooms) ? "[/s]" : string.Empty, Environment.NewLine);

        MessageDisplay.instance.ShowQuestObjective(quest, RoomCountStr);
    }
}
