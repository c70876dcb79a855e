/// <summary>
/// Runs EnemyAbility_Roll through the static-tool base, adding only a task type and a description.
/// </summary>
public class EnemyAITask_Roll : GameEntityAITask_UseStaticTool<EnemyAbility_Roll>
{
	public EnemyAITask_Roll (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.roll;
	}

	public override string GetDescription ()
	{
		return "Rolling";
	}
}
