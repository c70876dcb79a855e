/*
 * Uses the drone ability as a static tool. Process skips it while the ability is idle and not
 * holding the mimic still, whenever the current target is not an engineer.
 */
using UnityEngine;

public class EnemyAITask_MimicDrones : GameEntityAITask_UseStaticTool<EnemyAbility_MimicDrones> {

	public EnemyAITask_MimicDrones(EntityAI ai):base(ai) {
		taskType = EnemyAITask.mimicDrones;
	}

	public override string GetDescription() { return "Spawning drones"; }

	public override bool Process() {
		if(!tool.beingUsed && !tool.ShouldStayStationary() && entity.target != null && entity.target.stats.characterClass != CharacterClass.engineer) return false;
		return base.Process();
	}

}
