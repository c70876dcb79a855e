/// <summary>
/// Runs EnemyAbility_CocoonHatch through the static-tool base, adding only a task type and a
/// description.
/// </summary>
public class EnemyAITask_CocoonHatch : GameEntityAITask_UseStaticTool<EnemyAbility_CocoonHatch>
{
	public EnemyAITask_CocoonHatch (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.cocoonHatch;
	}

	public override string GetDescription ()
	{
		return "Hatching";
	}
}
