/*
 * Always met. It is marked as usable as a room requirement.
 */
using UnityEngine;

public class EventCondition_NoCondition : EventCondition
{
	public EventCondition_NoCondition() : base()
	{
		canbeUsedAsRoomRequirement = true;
	}

	public override bool HasBeenMet()
	{
		return true;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_NoCondition cloneAction = new EventCondition_NoCondition();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
