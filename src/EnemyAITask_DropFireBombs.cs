/*
 * Flying task that drops EnemyAbility_FireBomb on the hovering entity's current target, flying at
 * altitude 0.9 with thrust at twice the user's movement speed.
 */
using UnityEngine;

public class EnemyAITask_DropFireBombs : GameEntityAITask_UseToolWhileFlying<EnemyAbility_FireBomb>
{
	public EnemyAITask_DropFireBombs (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.dropFireBombs;
	}

	public override string GetDescription ()
	{
		return "Burning people alive";
	}

	protected override GameEntity GetTarget ()
	{
		// The as cast yields null when the current target is not a GameEntity.
		return hoverEntity.target as GameEntity;
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.9f);
		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}
}
