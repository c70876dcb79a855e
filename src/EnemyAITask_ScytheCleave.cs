/// <summary>
/// Runs EnemyAbility_ScytheCleave through the GameEntityAITask_UseStaticTool base, adding only a
/// task type and a description.
/// </summary>
public class EnemyAITask_ScytheCleave : GameEntityAITask_UseStaticTool<EnemyAbility_ScytheCleave>
{
	public EnemyAITask_ScytheCleave (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.scytheCleave;
	}

	public override string GetDescription ()
	{
		return "Attacking";
	}
}
