/// <summary>
/// Uses the weapon jammer on the entity's current target and reports no target when that target is
/// out of acceptable range.
/// </summary>
public class HackerAITask_JamWeapon : GameEntityAITask_UseToolOnTarget<WeaponJammer>
{
	public HackerAITask_JamWeapon(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.jamWeapon;
	}

	public override string GetDescription()
	{
		return "Using weapon jammer";
	}

	protected override GameEntity GetTarget()
	{
		if (!IsWithinAcceptableRange(entity.target))
		{
			return null;
		}
		return (GameEntity)entity.target;
	}
}
