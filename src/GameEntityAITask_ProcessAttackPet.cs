/// <summary>
/// Keeps a pet's threat table aimed at its owner's target, or at its own target when it has no
/// owner. When that target changes, a previous critter or dummy target is dropped from the table. A
/// new target that is not yet aggroing the pet is added and made to aggro it before the base attack
/// runs.
/// </summary>
public class GameEntityAITask_ProcessAttackPet : EntityAITask_ProcessAttack
{
	public GameEntityAITask_ProcessAttackPet(EntityAI ai)
		: base(ai)
	{
		taskType = GameEntityAITask.processAttackPet;
	}

	protected override GameEntity GetTarget()
	{
		return (GameEntity)((entity.owner != null) ? entity.owner.target : entity.target);
	}

	public override bool Process()
	{
		GameEntity target = GetTarget();
		if (targetEntity != target)
		{
			if (targetEntity != null && (targetEntity.isCritter || targetEntity.IsType(GameEntityType.dummy)))
			{
				entity.threat.DropAggroOn(targetEntity);
				entity.threat.RemoveEntity(targetEntity);
				entity.threat.UpdateThreatEntity();
			}
			if (target != null && !entity.threat.HasAggroedUs(target))
			{
				if (!entity.threat.IsThreatening(target))
				{
					entity.threat.AddEntity(target);
				}
				entity.threat.AggroUs(target);
				entity.threat.UpdateThreatEntity();
			}
		}
		return base.Process();
	}
}
