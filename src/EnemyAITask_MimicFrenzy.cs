/// <summary>
/// Static-tool task for EnemyAbility_MimicFrenzy whose Process skips the base step when the tool is
/// idle, not asking to stay stationary, and the current target is known but is not a marine.
/// </summary>
public class EnemyAITask_MimicFrenzy : GameEntityAITask_UseStaticTool<EnemyAbility_MimicFrenzy>
{
	public EnemyAITask_MimicFrenzy (EntityAI ai) : base (ai)
	{
		taskType = EnemyAITask.mimicFrenzy;
	}

	public override string GetDescription ()
	{
		return "Frenzying";
	}

	public override bool Process ()
	{
		if(!tool.beingUsed && !tool.ShouldStayStationary() && entity.target != null && entity.target.stats.characterClass != CharacterClass.marine)
			return false;

		return base.Process ();
	}
}
