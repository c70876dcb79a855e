/*
 * Runs the assassinate ability against the most threatening entity it can be used on, with no
 * range filter applied here.
 */
using UnityEngine;

public class EnemyAITask_MimicAssassinate : GameEntityAITask_UseToolOnTarget<EnemyAbility_MimicAssassinate> {

	public EnemyAITask_MimicAssassinate(EntityAI ai):base(ai) {
		taskType = EnemyAITask.mimicAssassinate;
	}

	public override string GetDescription() { return "Assassinating"; }

	protected override GameEntity GetTarget() {
		float threatLevel;
		return (GameEntity)entity.threat.GetMostThreateningEntityMatching(delegate(Entity _e) {
			return CanUseToolOn((GameEntity)_e);
		}, out threatLevel);
	}

	public override bool Process() {
		// If the ability is idle and not holding the mimic in place, any target that is not a
		// scout makes Process return false without running the base task.
		if(!tool.beingUsed && !tool.ShouldStayStationary() && entity.target != null && entity.target.stats.characterClass != CharacterClass.scout) return false;
		return base.Process();
	}

}
