/*
 * Picks the slap target: the most threatening entity the tool can be used on, and only if its x-y
 * distance from the cyborg's current position is within the tool's range.
 */
using UnityEngine;

public class EnemyAITask_CyborgMeleeSlap : GameEntityAITask_UseToolOnTarget<EnemyAbility_CyborgMeleeSlap> {

	public EnemyAITask_CyborgMeleeSlap(EntityAI ai):base(ai) {
		taskType = EnemyAITask.cyborgMeleeSlap;
	}

	public override string GetDescription() { return "Slapping"; }

	protected override GameEntity GetTarget() {
		Vector3 p = entity.transform.position;
		float threatLevel;
		return (GameEntity)entity.threat.GetMostThreateningEntityMatching(delegate(Entity _e) {
			return CanUseToolOn((GameEntity)_e) && Vector2.Distance(_e.transform.position, p) < tool.toolRange;
		}, out threatLevel);
	}
}
