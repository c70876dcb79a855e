/*
 * Cinematic action that, once it has happened, passes a stored flag to the landing party handler
 * to turn combat resurrection on or off.
 */
using UnityEngine;

public class Action_SetCombatResurrectAvailable : EventCinematicAction
{
	/// <summary>
	/// Forwarded unchanged on trigger and copied by Clone.
	/// </summary>
	bool resurrectAvailable;

	public Action_SetCombatResurrectAvailable(bool available) : base()
	{
		resurrectAvailable = available;
	}

    public override void Trigger()
	{
		if(!happened)
		{
			return;
		}

		LandingPartyHandler.instance.SetCombatResurrectAvailable(resurrectAvailable);
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetCombatResurrectAvailable cloneAction = new Action_SetCombatResurrectAvailable(resurrectAvailable);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
