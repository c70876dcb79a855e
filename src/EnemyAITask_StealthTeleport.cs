/// <summary>
/// Uses EnemyAbility_StealthTeleport through the flying-tool base, adding only a task type and a
/// description.
/// </summary>
public class EnemyAITask_StealthTeleport : GameEntityAITask_UseToolWhileFlying<EnemyAbility_StealthTeleport> 
{ 
	public EnemyAITask_StealthTeleport (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.stealthTeleport;
	}

	public override string GetDescription ()
	{
		return "Cloaking";
	}
}
