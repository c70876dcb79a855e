/*
 * Met once the owning event's cutsceneCompleted flag is set; this condition keeps no state of its
 * own.
 */
using UnityEngine;

public class EventCondition_CutsceneComplete : EventCondition
{
	public EventCondition_CutsceneComplete() : base()
	{

	}

	public override bool HasBeenMet()
	{
		return randomEvent.cutsceneCompleted;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_CutsceneComplete cloneAction = new EventCondition_CutsceneComplete();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
