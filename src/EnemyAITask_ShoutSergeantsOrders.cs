/// <summary>
/// Runs EnemyAbility_SergeantsOrders through the GameEntityAITask_UseStaticTool base, adding only a
/// task type and a description.
/// </summary>
public class EnemyAITask_ShoutSergeantsOrders : GameEntityAITask_UseStaticTool<EnemyAbility_SergeantsOrders>
{
	public EnemyAITask_ShoutSergeantsOrders (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.shoutSergeantsOrders;
	}

	public override string GetDescription ()
	{
		return "Shouting orders";
	}
}
