/*
 * Met once the named global trigger has been active for at least the duration. A missing or
 * inactive trigger is unmet.
 */
using UnityEngine;

public class EventCondition_TimeSinceTriggerActive : EventCondition
{
	string trigger;
	float duration;

	public EventCondition_TimeSinceTriggerActive(string triggerName, float time) : base()
	{
		trigger = triggerName;
		duration = time;
	}

	public override bool HasBeenMet()
	{
		EventGlobalTrigger eventTrigger = randomEvent.GetGlobalTrigger(trigger);
		if (eventTrigger != null && eventTrigger.active)
			return Time.time - eventTrigger.activated >= duration;

		return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_TimeSinceTriggerActive cloneAction = new EventCondition_TimeSinceTriggerActive(trigger, duration);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
