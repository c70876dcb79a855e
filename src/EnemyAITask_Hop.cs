/*
 * Uses EnemyAbility_Hop on an entity picked by the GetRandom extension from the room's entities
 * that pass CanUseToolOn.
 */
using UnityEngine;
using Extensions;

public class EnemyAITask_Hop : GameEntityAITask_UseToolOnTarget<EnemyAbility_Hop>
{
	public EnemyAITask_Hop (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.hop;
	}

	public override string GetDescription ()
	{
		return "Hopping";
	}

	protected override GameEntity GetTarget ()
	{
		var targets = entity.currentRoom.GetEntities (e => { return CanUseToolOn ((GameEntity)e); }, true, true);
		return targets.GetRandom (false) as GameEntity;
	}
}
