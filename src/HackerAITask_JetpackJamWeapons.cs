public class HackerAITask_JetpackJamWeapons : GameEntityAITask_UseToolWhileFlying<WeaponJammer>
{
	public HackerAITask_JetpackJamWeapons(EntityAI ai)
		: base(ai)
	{
		taskType = 138;
	}

	public override string GetDescription()
	{
		return "Using weapon jammer";
	}

	protected override GameEntity GetTarget()
	{
		if (entity.target == null)
		{
			return null;
		}
		// Range is checked against the target's position while flying; null targets never reach
		// the tool.
		if (!IsWithinAcceptableRange(entity.target.transform.position))
		{
			return null;
		}
		return (GameEntity)entity.target;
	}
}
