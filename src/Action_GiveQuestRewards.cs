/*
 * On trigger, adds credits to the player's ship for the event's quest, scaling the quest's base
 * credits by the event level through MapTargetQuest.ScaleQuestCredits.
 */
using UnityEngine;

public class Action_GiveQuestRewards : EventCinematicAction
{
	public Action_GiveQuestRewards() : base()
	{

	}
    public override void Trigger()
    {
        // Events without a quest give no credits.
        if (randomEvent.quest != null)
            GameManager.instance.ship.AddCredits(MapTargetQuest.ScaleQuestCredits(randomEvent.quest.BaseCredits, randomEvent.eventLevel));
    }

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_GiveQuestRewards cloneAction = new Action_GiveQuestRewards();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
