/*
 * Puke task aimed at the most threatening entity that is alive and not in the air; each tick that
 * usingTool is set, it calls ProcessPuke before the base step.
 */
using UnityEngine;

public class EnemyAITask_MushroomPuke : GameEntityAITask_UseToolOnTarget<EnemyAbility_MushroomPuke>
{
	public EnemyAITask_MushroomPuke (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.mushroomPuke;
	}

	public override string GetDescription ()
	{
		return "Vomiting";
	}

	protected override GameEntity GetTarget ()
	{
		float aggro;
		return entity.threat.GetMostThreateningEntityMatching (e => { return !e.dead && !e.inAir; }, out aggro) as GameEntity;
	}

	public override bool Process ()
	{
		if(usingTool)
			tool.ProcessPuke ();

		return base.Process ();
	}
}
