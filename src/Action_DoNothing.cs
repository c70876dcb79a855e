/*
 * An event cinematic action with no behaviour of its own; cloning copies the base state into a new
 * instance.
 */
using UnityEngine;

public class Action_DoNothing : EventCinematicAction
{
	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_DoNothing result = new Action_DoNothing();
		result.CloneFrom(this, myEvent);
		return result;
	}
}
