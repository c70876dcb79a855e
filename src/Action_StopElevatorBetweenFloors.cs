/*
 * When triggered for an action that happened, halts the event room's elevator between floors, but
 * only if the room is an ElevatorShaft with a full-size platform; otherwise it does nothing.
 */
using UnityEngine;

public class Action_StopElevatorBetweenFloors : EventCinematicAction
{
	public Action_StopElevatorBetweenFloors() : base()
	{

	}

    public override void Trigger()
	{
		if(!happened)
		{
			return;
		}

		ElevatorShaft room = randomEvent.eventRoom as ElevatorShaft;
		if(room != null)
		{
			if(room.fullSizePlatform)
				room.HaltElevatorBetweenFloors();
		}
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_StopElevatorBetweenFloors cloneAction = new Action_StopElevatorBetweenFloors();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
