/*
 * Met when every living crew member is in the event room and safely inside it; dead members are
 * skipped.
 */
using UnityEngine;

public class EventCondition_LandingPartyInRoom : EventCondition
{
    public EventCondition_LandingPartyInRoom() : base()
    {
        // Marks this condition as needing all players to be present.
        requiresAllPlayersToBePresent = true;
    }

    public override bool HasBeenMet()
	{
		// An empty crew is unmet here and does not pass the loop by default.
		if (LandingPartyHandler.instance.crew.Count == 0)
            return false;

        foreach (Character player in LandingPartyHandler.instance.crew)
		{
			if (player.dead)
				continue;

			if (player.currentRoom != randomEvent.eventRoom)
				return false;

            if (!randomEvent.eventRoom.IsSafelyInsideRoom(player.transform.position))
				return false;

			if (!player.IsAllowedToAggro())
				continue;
		}

		return true;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_LandingPartyInRoom cloneAction = new EventCondition_LandingPartyInRoom();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
