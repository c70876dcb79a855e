/*
 * During post-generation, if the action happened, asks the owning event to switch the named reward
 * on or off through SetRewardActive.
 */
using UnityEngine;

public class Action_SetRewardActive : EventAction
{
	string rewardName;
	bool isActive;

	public Action_SetRewardActive(string reward, bool active) : base()
	{
		rewardName = reward;
		isActive = active;
	}

    public override void PostGenerate()
	{
		if(!happened)
		{
			return;
		}

		randomEvent.SetRewardActive(rewardName, isActive);
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetRewardActive cloneAction = new Action_SetRewardActive(rewardName, isActive);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
