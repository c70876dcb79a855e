/*
 * On trigger, reports to the landing party handler that the local player has chosen rewards.
 */
using UnityEngine;

public class Action_SetRewardsChosen : EventCinematicAction
{
	public Action_SetRewardsChosen() : base()
	{

	}
	public override void Trigger()
	{
		LandingPartyHandler.instance.LocalPlayerHasChosenRewards();
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetRewardsChosen cloneAction = new Action_SetRewardsChosen();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
