/*
 * Met while the event room reports an open door on the chosen side. The stored flag is passed as
 * is to IsDoorOpenAtDirection.
 */
using UnityEngine;

public class EventCondition_DoorOpen : EventCondition
{
	bool directionLeft;

	public EventCondition_DoorOpen(bool left) : base()
	{
		directionLeft = left;
	}

	public override bool HasBeenMet()
	{
		return randomEvent.eventRoom.IsDoorOpenAtDirection(directionLeft);
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_DoorOpen cloneAction = new EventCondition_DoorOpen(directionLeft);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
