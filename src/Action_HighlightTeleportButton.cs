/*
 * On trigger, sets the skill bar's return-to-ship button to pulsating.
 */
using UnityEngine;

public class Action_HighlightTeleportButton : EventCinematicAction
{
    public Action_HighlightTeleportButton() : base()
	{

	}
    public override void Trigger()
    {
        // Does nothing when no skill bar instance exists.
        if (SkillBar.instance != null)
            SkillBar.instance.returnToShipButton.pulsating = true;
    }

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_HighlightTeleportButton cloneAction = new Action_HighlightTeleportButton();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
