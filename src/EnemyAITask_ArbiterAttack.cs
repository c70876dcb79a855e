/// <summary>
/// Drives EnemyAbility_ArbiterAttack against the entity's own current target; GetTarget passes it
/// on only when it is non-null and CanUseToolOn accepts it, otherwise null.
/// </summary>
public class EnemyAITask_ArbiterAttack : GameEntityAITask_UseToolOnTarget<EnemyAbility_ArbiterAttack>
{
	public EnemyAITask_ArbiterAttack (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.arbiterAttack;
	}

	public override string GetDescription ()
	{
		return "Attacking";
	}

	protected override GameEntity GetTarget ()
	{
		GameEntity target = (GameEntity)entity.target;
		if(target != null && CanUseToolOn (target))
			return target;

		return null;
	}
}
