/*
 * On trigger, shows or hides the skill bar's mission consumable glow border according to the
 * stored flag. Clone copies the flag.
 */
using UnityEngine;

public class Action_ToggleMissionConsumableGlowBorder : EventCinematicAction
{
    bool enabled;

    public Action_ToggleMissionConsumableGlowBorder(bool enabled) : base()
	{
        this.enabled = enabled;
    }

    public override void Trigger()
    {
        // Expects SkillBar.instance to be set when this runs.
        SkillBar.instance.missionConsumableGlowBorder.SetActive(enabled);
    }

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_ToggleMissionConsumableGlowBorder cloneAction = new Action_ToggleMissionConsumableGlowBorder(enabled);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
