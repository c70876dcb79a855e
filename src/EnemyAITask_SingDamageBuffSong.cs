/// <summary>
/// Static-tool task for EnemyAbility_SongDamageBuff that calls ProcessDamageBuff on every tick the
/// tool is in use, before the base step.
/// </summary>
public class EnemyAITask_SingDamageBuffSong : GameEntityAITask_UseStaticTool<EnemyAbility_SongDamageBuff>
{
	public EnemyAITask_SingDamageBuffSong (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.singDamageBuffSong;
	}

	public override string GetDescription ()
	{
		return "Singing";
	}

	public override bool Process ()
	{
		if(tool.beingUsed)
			tool.ProcessDamageBuff ();

		return base.Process ();
	}
}
