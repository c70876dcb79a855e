/*
 * Met when every living crew member is in the event room, has idle AI and is allowed to aggro. Any
 * living member that fails one test makes it unmet, and an empty crew passes.
 */
using UnityEngine;

public class EventCondition_LandingPartyInRoomAndIdling : EventCondition
{
	public EventCondition_LandingPartyInRoomAndIdling() : base()
	{
		// Marks this condition as needing all players to be present.
		requiresAllPlayersToBePresent = true;
	}

	public override bool HasBeenMet()
	{
		foreach (Character player in LandingPartyHandler.instance.crew)
		{
			if (player.dead)
				continue;

			if (player.currentRoom != randomEvent.eventRoom)
				return false;

			if (!player.ai.idle)
				return false;

			if (!player.IsAllowedToAggro())
				return false;
		}

		return true;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_LandingPartyInRoomAndIdling cloneAction = new EventCondition_LandingPartyInRoomAndIdling();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
