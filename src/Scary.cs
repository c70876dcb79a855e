/*
 * An enemy skill that, every 10 seconds, may frighten each crew member within 1.3 units in the
 * user's room.
 */
using UnityEngine;

public class Scary : EnemySkillHandler {
	public Scary(GameEntity parent) : base(parent) {
		cooldownTime = 10f;
		executionTime = 1.0f;
		range = 1.3f;
		hasTarget = false;
		enemySkill = EnemySkill.scary;
		aiTaskID = 507;
	}

	public override void Use(GameEntity user) {
		base.Use(user);
		StopUsing(user, false);
		cooldownEnds = Time.time + cooldownTime;

		foreach (GameEntity other in user.currentRoom.entities) {
			if (!other.IsType(GameEntityType.crewMember)) {
				continue;
			}
			float dst = Vector2.Distance(other.transform.position, user.transform.position);
			if (dst < range) {
				CauseFear(user, other);
			}
		}
	}

	void CauseFear(GameEntity user, GameEntity target) {
		// The chance is the user's level plus intelligence over twice the target's; equal sides
		// give 0.5, and a user with double the target's sum always succeeds.
		float chanceOfsuccess = (user.stats.level + user.actualStatics.ActualIntelligence()) /
			(2.0f * (target.stats.level + target.actualStatics.ActualIntelligence()));

		if (Random.Range(0.0f, 1.0f) < chanceOfsuccess) {
			// An existing fear is neither refreshed nor stacked.
			if (!target.actualStatics.HasDebuffOfType(StatusEffectType.fear)) {
				SE_Fear newDebuff = new SE_Fear(target, user, 10.0f);
				target.actualStatics.AddNewStatusEffect(newDebuff, false);
			}
		}
	}
}
