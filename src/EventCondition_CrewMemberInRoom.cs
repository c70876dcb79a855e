/*
 * Met once the event room's visited flag is set; crew positions are not checked.
 */
using UnityEngine;

public class EventCondition_CrewMemberInRoom : EventCondition
{
	public EventCondition_CrewMemberInRoom() : base()
	{

	}

	public override bool HasBeenMet()
	{
		return randomEvent.eventRoom.visited;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_CrewMemberInRoom cloneAction = new EventCondition_CrewMemberInRoom();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
