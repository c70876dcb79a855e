/*
 * When triggered for an action that happened, releases the elevator of the event's room, but only
 * if that room is an ElevatorShaft with a full-size platform.
 */
using UnityEngine;

public class Action_ReleaseElevator : EventCinematicAction
{
	public Action_ReleaseElevator() : base()
	{

	}

    public override void Trigger()
	{
		if(!happened)
		{
			return;
		}

		// For any other room type the cast gives null and nothing happens.
		ElevatorShaft elevatorRoom = randomEvent.eventRoom as ElevatorShaft;
		if(elevatorRoom != null)
		{
			if(elevatorRoom.fullSizePlatform)
				elevatorRoom.ReleaseElevator();
		}
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_ReleaseElevator cloneAction = new Action_ReleaseElevator();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
