/*
 * Met when no event entity is a live hostile. Null, dead, player-friendly and critter entities are
 * skipped, and any other entity makes it unmet. No entities at all counts as met.
 */
using UnityEngine;

public class EventCondition_EnemyCountZero : EventCondition
{
	public EventCondition_EnemyCountZero() : base()
	{

	}

	public override bool HasBeenMet()
	{
		foreach (Entity entity in randomEvent.entities)
		{
			if (entity == null)
				continue;

			if (entity.dead)
				continue;

			if (entity.IsFriendlyTowardsPlayer())
				continue;

			if (entity.isCritter)
				continue;

			return false;
		}

		return true;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_EnemyCountZero cloneAction = new EventCondition_EnemyCountZero();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
