/// <summary>
/// Static-tool task for EnemyAbility_SongAoeDamage that calls ProcessDamage on every tick the tool
/// is in use, before the base step.
/// </summary>
public class EnemyAITask_SingAoeDamageSong : GameEntityAITask_UseStaticTool<EnemyAbility_SongAoeDamage>
{
	public EnemyAITask_SingAoeDamageSong (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.singAoeDamageSong;
	}

	public override string GetDescription ()
	{
		return "Singing";
	}

	public override bool Process ()
	{
		if(tool.beingUsed)
			tool.ProcessDamage ();

		return base.Process ();
	}
}
