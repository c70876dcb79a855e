/*
 * Enemy melee ability that hits every hostile within 0.5 units around the user. CanBeUsed needs
 * the user uncloaked and a crew member in range. StartUsing plays the special attack. Use, off the
 * client, applies a weapon-damage roll to each qualifying entity in the room.
 */
using UnityEngine;

public class EnemyAbility_ScytheCleave : EnemyAbilityHandler
{
	public EnemyAbility_ScytheCleave(GameEntity parent) : base(parent) {
		hasTarget = false;
		cooldownTime = 5;
		executionTime = 1;
		stationaryTime = 1;
		range = 0.5f;
		usageType = ToolUsage.enemy_scythe_cleave;
		aiTaskIDs = new int[] { EnemyAITask.scytheCleave };
	}

	public override bool CanBeUsed() {
		return !parentEntity.cloaked && this.IsSomeoneWithinRange();
	}

	public override void StartUsing (GameEntity caster) {
		base.StartUsing(caster);

		if(caster.entityAnimator != null) {
			caster.entityAnimator.TriggerSpecialAttack();
		}
	}

	public override void Use (GameEntity user) {
		base.Use(user);
		StopUsing(user, true);

		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		Vector3 myPos = user.transform.position;
		user.currentRoom.ForEachEntity(delegate(Entity e) {
			GameEntity target = (GameEntity)e;

			if(!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && Vector2.Distance(target.transform.position, myPos) < range) {
				// The damage is a random value between the user's total min and max damage for its
				// weapon stats, rolled separately for each target.
				target.OnDamage(user, user.weapon, Random.Range(user.actualStatics.TotalMinDmg(user.weapon.actualStats), user.actualStatics.TotalMaxDmg(user.weapon.actualStats)), DamageType.physical, false, true);
			}
		});
	}

	bool IsSomeoneWithinRange() {
		Vector3 myPos = parentEntity.transform.position;

		foreach(Character c in MonoSingleton<LandingPartyHandler>.instance.crew) {
			// Only horizontal distance counts here, while Use measures full 2D distance.
			if(Mathf.Abs(myPos.x - c.transform.position.x) < range) {
				return true;
			}
		}
		return false;
	}
}
