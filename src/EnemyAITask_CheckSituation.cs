/// <summary>
/// Runs EnemyAbility_CheckSituation through the GameEntityAITask_UseStaticTool base, adding only a
/// task type and a description.
/// </summary>
public class EnemyAITask_CheckSituation : GameEntityAITask_UseStaticTool<EnemyAbility_CheckSituation>
{
	public EnemyAITask_CheckSituation (EntityAI ai) : base (ai)
	{
		taskType = EnemyAITask.checkSituation;
	}

	public override string GetDescription ()
	{
		return "Checking the situation";
	}
}
