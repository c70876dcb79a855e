/*
 * A passive skill that gives its owner a pulsating status effect, created with a value of 3, when
 * activated.
 */
using UnityEngine;

public class Pulsating : EnemySkillHandler {
	public Pulsating(GameEntity parent) : base(parent) {
		hasTarget = false;
		isPassive = true;
		enemySkill = EnemySkill.pulsating;
	}

	public override void Activate(GameEntity parent) {
		// Skipped while such an effect is active, so activations never stack it.
		if (!parent.actualStatics.HasDebuffOfType(StatusEffectType.pulsatingEffect)) {
			SE_PulsatingEffect newDebuff = new SE_PulsatingEffect(parent, parent, 3f);
			parent.actualStatics.AddNewStatusEffect(newDebuff, false);
		}
	}
}
