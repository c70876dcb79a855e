/*
 * Sergeant variant of the shout-orders ability with its own usage type, AI task and red cast
 * effect; ConstructBuff adds an SE_SergeantsOrders sourced from the caster.
 */
using UnityEngine;

public class EnemyAbility_SergeantsOrders : EnemyAbility_ShoutOrders
{
	public EnemyAbility_SergeantsOrders (GameEntity parent) : base(parent) {
		usageType = ToolUsage.enemy_sergeants_orders;
		aiTaskIDs = new int[] { EnemyAITask.shoutSergeantsOrders };

		buffType = StatusEffectType.sergeantsOrders;
		buffCastPrefab = MonoSingleton<EffectContainer>.instance.enemyShoutRedPrefab;
	}

	protected override void ConstructBuff (GameEntity caster, GameEntity target) {
		target.actualStatics.AddNewStatusEffect(new SE_SergeantsOrders(target, caster));
	}
}
