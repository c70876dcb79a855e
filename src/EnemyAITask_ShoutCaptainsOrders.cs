/// <summary>
/// Runs EnemyAbility_CaptainsOrders through the GameEntityAITask_UseStaticTool base, adding only a
/// task type and a description.
/// </summary>
public class EnemyAITask_ShoutCaptainsOrders : GameEntityAITask_UseStaticTool<EnemyAbility_CaptainsOrders>
{
	public EnemyAITask_ShoutCaptainsOrders (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.shoutCaptainsOrders;
	}

	public override string GetDescription ()
	{
		return "Shouting orders";
	}
}
