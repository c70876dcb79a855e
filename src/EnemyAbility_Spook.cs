/*
 * Enemy ability that frightens one hostile target. StartUsing spawns the fear effect on the
 * caster. Use, off the client, gives a non-null target SE_Fear with 10f. CanBeUsedOn skips targets
 * that already carry fear.
 */
using UnityEngine;

public class EnemyAbility_Spook : EnemyAbilityHandler
{
	public EnemyAbility_Spook (GameEntity parent) : base(parent) {
		range = 2;
		hasTarget = true;
		cooldownTime = 7;
		executionTime = 0.5f;
		stationaryTime = 1f;
		usageType = ToolUsage.enemy_spook;
		aiTaskIDs = new int[] { EnemyAITask.spook };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
		return !target.dead && !target.incapacitated && target.targetable
			&& !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.fear);
	}

	public override void StartUsing (GameEntity caster) {
		base.StartUsing(caster);

		EntityEffect.Create(caster, MonoSingleton<EffectContainer>.instance.robotGhostFearPrefab);
	}

	public override void Use (GameEntity caster, GameEntity target) {
		base.Use(caster, target);
		StopUsing(caster, true);

		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		if(target != null) {
			target.actualStatics.AddNewStatusEffect(new SE_Fear(target, caster, 10f));
		}
	}
}
