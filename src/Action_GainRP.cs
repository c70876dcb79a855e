/*
 * Adds research points when triggered; negative amounts are clamped to zero.
 */
using UnityEngine;

public class Action_GainRP : EventAction
{
	private float amount;

	public Action_GainRP(float amount)
	{
		this.amount = Mathf.Max(0f, amount);
	}

	public override void Trigger()
	{
		// The float is truncated, so an amount of 2.9 grants 2 points.
		Singleton<ResearchManager>.instance.AddResearchPoints((int)amount);
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_GainRP action_GainRP = new Action_GainRP(amount);
		action_GainRP.CloneFrom(this, myEvent);
		return action_GainRP;
	}
}
