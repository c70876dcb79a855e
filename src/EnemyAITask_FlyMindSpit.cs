/*
 * Flying-tool task for EnemyAbility_FlyMindSpit that sets its priority to 100 and marks that
 * priority as overriding.
 */
using UnityEngine;

public class EnemyAITask_FlyMindSpit : GameEntityAITask_UseToolWhileFlying<EnemyAbility_FlyMindSpit>
{
	public EnemyAITask_FlyMindSpit (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.flyMindSpit;

		priority = 100;
		overridePriority = true;
	}

	public override string GetDescription ()
	{
		return "Spitting";
	}
}
