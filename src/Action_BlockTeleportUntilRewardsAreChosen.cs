/*
 * Cinematic action that, on trigger, tells the landing party handler that rewards are being
 * chosen; Clone builds a fresh instance and passes it to CloneFrom with the target event.
 */
using UnityEngine;

public class Action_BlockTeleportUntilRewardsAreChosen : EventCinematicAction
{
    public Action_BlockTeleportUntilRewardsAreChosen() : base()
	{

	}
    public override void Trigger()
    {
        // Not gated on happened, so it runs whenever the cinematic triggers it.
        LandingPartyHandler.instance.SetRewardsAreBeingChosen();
    }

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_BlockTeleportUntilRewardsAreChosen cloneAction = new Action_BlockTeleportUntilRewardsAreChosen();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
