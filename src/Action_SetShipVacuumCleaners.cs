/*
 * When triggered for an action that happened, sets whether the player's ship has vacuum cleaners,
 * using the flag given at construction.
 */
using UnityEngine;

public class Action_SetShipVacuumCleaners : EventCinematicAction
{
	bool hasVacuumCleaners;

	public Action_SetShipVacuumCleaners(bool active) : base()
	{
		hasVacuumCleaners = active;
	}

    public override void Trigger()
	{
		if(!happened)
		{
			return;
		}

		GameManager.instance.ship.playerShip.SetHasVacuumCleaners(hasVacuumCleaners);
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetShipVacuumCleaners cloneAction = new Action_SetShipVacuumCleaners(hasVacuumCleaners);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
