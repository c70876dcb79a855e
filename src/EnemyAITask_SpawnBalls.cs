/// <summary>
/// Runs EnemyAbility_SpawnBalls through the static-tool base, adding only a task type and a
/// description.
/// </summary>
public class EnemyAITask_SpawnBalls : GameEntityAITask_UseStaticTool<EnemyAbility_SpawnBalls>
{
	public EnemyAITask_SpawnBalls (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.spawnBalls;
	}

	public override string GetDescription ()
	{
		return "Casting";
	}
}
