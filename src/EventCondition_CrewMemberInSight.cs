/*
 * Met when any event entity can see any living crew member who is allowed to aggro. The two loops
 * stop at the first such pair.
 */
using UnityEngine;

public class EventCondition_CrewMemberInSight : EventCondition
{
	public EventCondition_CrewMemberInSight() : base()
	{

	}

	public override bool HasBeenMet()
	{
        //if the entities list is empty treat this as always true
        if (randomEvent.entities.Count == 0)
            return true;

		foreach (GameEntity entity in randomEvent.entities)
		{
			foreach (Character player in LandingPartyHandler.instance.crew)
			{
				if (player.dead)
					continue;

				// Crew members who are not allowed to aggro cannot set off the condition.
				if(!player.IsAllowedToAggro())
                    continue;

				if (entity.CanOurEntitySee(player))
				{
					return true;
				}
			}
		}

		return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_CrewMemberInSight cloneAction = new EventCondition_CrewMemberInSight();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
