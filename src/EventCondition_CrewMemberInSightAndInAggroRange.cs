/*
 * Met when one event entity both sees the same living, aggro-allowed crew member and has that
 * member within aggro range. With no entities, it falls back to whether the room was visited.
 */
using UnityEngine;

public class EventCondition_CrewMemberInSightAndInAggroRange : EventCondition
{
	public EventCondition_CrewMemberInSightAndInAggroRange() : base()
	{

	}

	public override bool HasBeenMet()
	{
		if (randomEvent.entities.Count == 0)
			return randomEvent.eventRoom.visited;

		// A room that is not visible fails before any entity checks.
		if (!randomEvent.eventRoom.isVisible)
			return false;

		foreach (GameEntity entity in randomEvent.entities)
		{
			foreach (Character player in LandingPartyHandler.instance.crew)
			{
				if (player.dead)
					continue;

				if (!player.IsAllowedToAggro())
					continue;

				// Both tests must hold for the same pair, so one entity seeing a player while
				// another has that player in range does not count.
				bool seeing = entity.CanOurEntitySee(player);
				bool inRange = entity.IsWithinAggroRange(player);

				if (seeing && inRange)
				{
					return true;
				}
			}
		}

		return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_CrewMemberInSightAndInAggroRange cloneAction = new EventCondition_CrewMemberInSightAndInAggroRange();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
