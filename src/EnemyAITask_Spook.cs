/*
 * Flying task for EnemyAbility_Spook at altitude 0.25, with thrust equal to the user's movement
 * speed and TurnTowardsPosition off.
 */
using UnityEngine;

public class EnemyAITask_Spook : GameEntityAITask_UseToolWhileFlying<EnemyAbility_Spook>
{
	public EnemyAITask_Spook (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.spook;
	}

	public override string GetDescription ()
	{
		return "Haunting";
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.25f);
		thruster.SetPower (toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}
}
