/*
 * Met once more than the stored duration has passed since the event started, measured with
 * Time.time.
 */
using UnityEngine;

public class EventCondition_TimeSinceEventStart : EventCondition
{
	float duration;

	public EventCondition_TimeSinceEventStart(float time) : base()
	{
		duration = time;
	}

	public override bool HasBeenMet()
	{
		// The test is strict: with a start at 10 and a duration of 5, it is unmet at 15 and met
		// after that.
		return Time.time - randomEvent.started > duration;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_TimeSinceEventStart cloneAction = new EventCondition_TimeSinceEventStart(duration);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
