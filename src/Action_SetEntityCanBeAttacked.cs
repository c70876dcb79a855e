/*
 * During post-generation, if the action happened, sets canbeAttacked on each target found for the
 * stored entity ID, which makes those targets attackable or not.
 */
using UnityEngine;

public class Action_SetEntityCanBeAttacked : EventAction
{
	string entity;
	bool canBeAttacked;

	public Action_SetEntityCanBeAttacked(string entityID, bool possibleToAttack) : base()
	{
		entity = entityID;
		canBeAttacked = possibleToAttack;
	}

	public override void PostGenerate()
	{
		if(!happened)
		{
			return;
		}

        ForEachTarget(entity, (Entity e) =>
        {
            // The cast lets null through for the check below; any non-null target must be a
            // GameEntity.
            GameEntity gameEntity = (GameEntity)e;
            if (gameEntity != null)
                gameEntity.canbeAttacked = canBeAttacked;
        });
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetEntityCanBeAttacked cloneAction = new Action_SetEntityCanBeAttacked(entity, canBeAttacked);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
