/*
 * Changes the ship's reputation with one faction by the configured amount.
 */
using System;

public class Action_ModifyReputation : EventAction
{
	private float amount;

	private Faction faction;

	public Action_ModifyReputation(float amount, string faction)
	{
		// Enum.Parse throws on a name that is not a Faction member, so bad data fails at
		// construction.
		this.faction = (Faction)Enum.Parse(typeof(Faction), faction);
		this.amount = amount;
	}

	public override void Trigger()
	{
		if (amount < 0f)
		{
			// The amount is passed through still negative; zero takes the Increase branch.
			MonoSingletonMultiScene<GameManager>.instance.ship.DecreaseReputation(faction, amount);
		}
		else
		{
			MonoSingletonMultiScene<GameManager>.instance.ship.IncreaseReputation(faction, amount);
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		// The clone rebuilds the faction from its name, which round-trips through Enum.Parse.
		Action_ModifyReputation action_ModifyReputation = new Action_ModifyReputation(amount, faction.ToString());
		action_ModifyReputation.CloneFrom(this, myEvent);
		return action_ModifyReputation;
	}
}
