/*
 * Cinematic action that, on trigger, asks its owning event to show rewards with a stored message
 * and a flag that selects the purchase-menu form. Clone copies both values into a new instance.
 */
using UnityEngine;

public class Action_DisplayRewards : EventCinematicAction
{
    string message;
    bool isPurchaseMenu;

    public Action_DisplayRewards(string rewardMessage, bool purchaseMenu) : base()
    {
        message = rewardMessage;
        isPurchaseMenu = purchaseMenu;
    }

    public override void Trigger()
    {
        randomEvent.DisplayRewards(message, isPurchaseMenu);
    }

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_DisplayRewards cloneAction = new Action_DisplayRewards(message, isPurchaseMenu);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
