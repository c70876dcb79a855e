/// <summary>
/// A flying task that uses the smoke bomb ability and relies fully on the base class.
/// </summary>
public class HackerAITask_JetpackUseSmokeBomb : GameEntityAITask_UseToolWhileFlying<SmokeBombAbility>
{
	public HackerAITask_JetpackUseSmokeBomb(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.jetpackUseSmokeBomb;
	}

	public override string GetDescription()
	{
		return "Throwing a smoke bomb";
	}
}
