/// <summary>
/// Static-tool task for EnemyAbility_SongAoeHeal that calls ProcessHeal on every tick the tool is
/// in use, before the base step.
/// </summary>
public class EnemyAITask_SingAoeHealSong : GameEntityAITask_UseStaticTool<EnemyAbility_SongAoeHeal>
{
	public EnemyAITask_SingAoeHealSong (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.singAoeHealSong;
	}

	public override string GetDescription ()
	{
		return "Singing";
	}

	public override bool Process ()
	{
		if(tool.beingUsed)
			tool.ProcessHeal ();

		return base.Process ();
	}
}
