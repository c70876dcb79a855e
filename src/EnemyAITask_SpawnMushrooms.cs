/*
 * Flying mushroom-spawning task at altitude 0.25 with thrust at twice the user's movement speed.
 * Process returns false without the base step while the entity has a mount;
 * EnemyAITask_SpawnMushroomsMounted requires one.
 */
using UnityEngine;

public class EnemyAITask_SpawnMushrooms : GameEntityAITask_UseToolWhileFlying<EnemyAbility_SpawnMushrooms>
{
	public EnemyAITask_SpawnMushrooms (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.spawnMushrooms;
	}

	public override string GetDescription ()
	{
		return "Spawning mushrooms";
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.25f);
		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}

	public override bool Process ()
	{
		if(hoverEntity.mount != null)
			return false;

		return base.Process ();
	}
}
