/*
 * Enemy ability that bites one target repeatedly. Use plays the attack animation on every peer.
 * Only the non-client side locks the user onto the target and starts a coroutine that deals damage
 * in timed ticks.
 */
using System.Collections;
using UnityEngine;

public class EnemyAbility_BiteFace : EnemyAbilityHandler
{
	public EnemyAbility_BiteFace (GameEntity parent) : base(parent) {
		range = 0.2f;
		hasTarget = true;
		cooldownTime = 0;
		executionTime = 0f;
		stationaryTime = 2;
		usageType = ToolUsage.enemy_bite_face;
		aiTaskIDs = new int[] { EnemyAITask.biteFace };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
	}

	public override void Use (GameEntity user, GameEntity target) {
		base.Use(user, target);
		StopUsing(user, true);

		if(user.entityAnimator != null) {
			user.entityAnimator.TriggerSpecialAttack();
		}

		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			user.SetOverrideTargetEntity(target);

			user.StartCoroutine(BiteFace(user, target));
		}
	}

	IEnumerator BiteFace (GameEntity user, GameEntity target) {
		float biteDamage = 25 * user.stats.level;
		int ticks = 4;

		// The do-while checks ticks-- after each bite, so the body runs five times (ticks 4, 3, 2,
		// 1, 0), one every 0.25 s; at level 2 that is 5 × 50 = 250 damage if neither side dies.
		do {
			yield return new WaitForSeconds(0.25f);

			// Ends early if either entity dies during a wait, so no further damage is dealt once
			// one of them is dead.
			if(user.dead || target.dead) {
				yield break;
			}

			target.OnDamage(user, null, biteDamage, DamageType.physical, false, true);
			user.TurnTowards(user.IsToTheLeft(target));
		} while(ticks-- > 0);
	}
}
