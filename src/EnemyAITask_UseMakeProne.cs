/*
 * One-shot task that keeps returning true until InitGame reports the game ready. It then uses
 * EnemyAbility_MakeProne if the entity has it and completes whether or not the ability was found.
 */
using UnityEngine;

public class EnemyAITask_UseMakeProne : EntityAITask
{
	public EnemyAITask_UseMakeProne (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.useMakeProne;
		ignoreIdleTimers = true;
	}

	public override string GetDescription ()
	{
		return "Making prone";
	}

	public override bool Process ()
	{
		if(!MonoSingleton<InitGame>.instance.gameReady)
			return true;

		GameEntity entity = (GameEntity)ai.entity;
		EnemyAbility_MakeProne makeProne = entity.GetToolUsage<EnemyAbility_MakeProne>();
		if(makeProne != null)
			makeProne.Use (entity);
		
		Complete ();
		return true;
	}
}
