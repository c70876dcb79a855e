/*
 * Never met. It is marked as usable as a room requirement.
 */
using UnityEngine;

public class EventCondition_Forever : EventCondition
{
	public EventCondition_Forever() : base()
	{
		canbeUsedAsRoomRequirement = true;
	}

	public override bool HasBeenMet()
	{
		return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_Forever cloneAction = new EventCondition_Forever();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
