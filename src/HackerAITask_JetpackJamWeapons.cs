/// <summary>
/// Uses the weapon jammer while flying on the hover entity's target. A missing target, or one whose
/// position is out of range, yields no target.
/// </summary>
public class HackerAITask_JetpackJamWeapons : GameEntityAITask_UseToolWhileFlying<WeaponJammer>
{
	public HackerAITask_JetpackJamWeapons(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.jetpackJamWeapons;
	}

	public override string GetDescription()
	{
		return "Using weapon jammer";
	}

	protected override GameEntity GetTarget()
	{
		if (hoverEntity.target == null)
		{
			return null;
		}
		if (!IsWithinAcceptableRange(hoverEntity.target.transform.position))
		{
			return null;
		}
		return (GameEntity)hoverEntity.target;
	}
}
