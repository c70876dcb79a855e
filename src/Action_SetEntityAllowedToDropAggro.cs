/*
 * During post-generation, and only if the action happened, sets whether each target found for the
 * stored entity ID may drop aggro. ForEachTarget hands each target to the callback.
 */
using UnityEngine;

public class Action_SetEntityAllowedToDropAggro : EventAction
{
	string entity;
	bool allowedToDropAggro;

	public Action_SetEntityAllowedToDropAggro(string entityID, bool allowed) : base()
	{
		entity = entityID;
		allowedToDropAggro = allowed;
	}

	public override void PostGenerate()
	{
		if(!happened)
		{
			return;
		}

        ForEachTarget(entity, (Entity e) =>
        {
            // The explicit cast lets null through, and the check below skips it; any non-null
            // target must be a GameEntity.
            GameEntity gameEntity = (GameEntity)e;
            if (gameEntity != null)
                gameEntity.threat.SetAllowedToDropAggro(allowedToDropAggro);
        });
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetEntityAllowedToDropAggro cloneAction = new Action_SetEntityAllowedToDropAggro(entity, allowedToDropAggro);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
