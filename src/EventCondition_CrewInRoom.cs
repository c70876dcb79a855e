/*
 * Met when every living crew member is in the event room and safely inside it. Dead members are
 * ignored, and an empty crew counts as met.
 */
using UnityEngine;

public class EventCondition_CrewInRoom : EventCondition
{
	public EventCondition_CrewInRoom() : base()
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

			if (!randomEvent.eventRoom.IsSafelyInsideRoom(player.transform.position))
				return false;
		}

		return true;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_CrewInRoom cloneAction = new EventCondition_CrewInRoom();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
