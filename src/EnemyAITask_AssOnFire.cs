/*
 * Flying task that uses EnemyAbility_AssOnFire on the hovering entity's current target, holding a
 * low altitude of 0.25 with thrust at twice the user's movement speed.
 */
using UnityEngine;

public class EnemyAITask_AssOnFire : GameEntityAITask_UseToolWhileFlying<EnemyAbility_AssOnFire>
{
	public EnemyAITask_AssOnFire (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.assOnFire;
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
		thruster.SetAltitude (0.25f);
		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}
}
