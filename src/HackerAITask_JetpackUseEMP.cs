/// <summary>
/// A flying task that uses the EMP ability and relies fully on the base class.
/// </summary>
public class HackerAITask_JetpackUseEMP : GameEntityAITask_UseToolWhileFlying<EmpAbility>
{
	public HackerAITask_JetpackUseEMP(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.jetpackUseEMP;
	}

	public override string GetDescription()
	{
		return "Throwing an EMP grenade";
	}
}
