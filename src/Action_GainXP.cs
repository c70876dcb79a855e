/*
 * Grants experience to the landing party when triggered; negative amounts become zero, so XP is
 * never removed.
 */
using UnityEngine;

public class Action_GainXP : EventCinematicAction
{
	private float amount;

	public Action_GainXP(float amount)
	{
		this.amount = Mathf.Max(0f, amount);
	}

	public override void Trigger()
	{
		MonoSingleton<LandingPartyHandler>.instance.GainXP(amount);
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_GainXP action_GainXP = new Action_GainXP(amount);
		action_GainXP.CloneFrom(this, myEvent);
		return action_GainXP;
	}
}
