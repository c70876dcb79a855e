/*
 * Met once more than the stored duration has passed since the current stage started, measured with
 * Time.time.
 */
using UnityEngine;

public class EventCondition_TimeSinceStageStart : EventCondition
{
	float duration;

	public EventCondition_TimeSinceStageStart(float time) : base()
	{
		duration = time;
	}

	public override bool HasBeenMet()
	{
		// The test is strict: with a stage start at 10 and a duration of 5, it is unmet at 15 and
		// met after that.
		return Time.time - randomEvent.stageStarted > duration;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_TimeSinceStageStart cloneAction = new EventCondition_TimeSinceStageStart(duration);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
