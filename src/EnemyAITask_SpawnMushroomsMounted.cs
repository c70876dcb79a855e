/*
 * Static-tool variant of mushroom spawning that returns false without the base step whenever the
 * entity has no mount, the opposite condition to the flying variant.
 */
using UnityEngine;

public class EnemyAITask_SpawnMushroomsMounted : GameEntityAITask_UseStaticTool<EnemyAbility_SpawnMushrooms>
{
	public EnemyAITask_SpawnMushroomsMounted (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.spawnMushroomsMounted;
	}

	public override string GetDescription ()
	{
		return "Spawning mushrooms";
	}

	public override bool Process ()
	{
		if(entity.mount == null)
			return false;

		return base.Process ();
	}
}
