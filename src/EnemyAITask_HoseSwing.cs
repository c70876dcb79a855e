/*
 * Flying task that uses EnemyAbility_HoseSwing on the hovering entity's current target, holding
 * altitude 0.75 with thrust at twice the user's movement speed.
 */
using UnityEngine;

public class EnemyAITask_HoseSwing : GameEntityAITask_UseToolWhileFlying<EnemyAbility_HoseSwing>
{
	public EnemyAITask_HoseSwing (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.hoseSwing;
	}
		
	public override string GetDescription ()
	{
		return "Swinging the hose";
	}

	protected override GameEntity GetTarget ()
	{
		// The as cast yields null when the current target is not a GameEntity.
		return hoverEntity.target as GameEntity;
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.75f);
		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}
}
