/*
 * Captain variant of the shout-orders ability: reuses the shared area shout, but with its own
 * usage type, AI task and yellow cast effect, and ConstructBuff adds an SE_CaptainsOrders sourced
 * from the caster.
 */
using UnityEngine;

public class EnemyAbility_CaptainsOrders : EnemyAbility_ShoutOrders
{
	public EnemyAbility_CaptainsOrders (GameEntity parent) : base(parent) {
		usageType = ToolUsage.enemy_captains_orders;
		aiTaskIDs = new int[] { EnemyAITask.shoutCaptainsOrders };

		// The base CanBeUsedOn checks this type to skip allies that already carry the buff.
		buffType = StatusEffectType.captainsOrders;
		buffCastPrefab = MonoSingleton<EffectContainer>.instance.enemyShoutYellowPrefab;
	}

	protected override void ConstructBuff (GameEntity caster, GameEntity target) {
		target.actualStatics.AddNewStatusEffect(new SE_CaptainsOrders(target, caster));
	}
}
