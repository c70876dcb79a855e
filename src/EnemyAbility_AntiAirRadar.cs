/*
 * Passive enemy ability that, on equip, gives the user an anti-air radar status effect unless one
 * of that type is already present.
 */
using UnityEngine;

public class EnemyAbility_AntiAirRadar : EnemyAbilityHandler
{
	public EnemyAbility_AntiAirRadar(GameEntity parent) : base(parent)
	{
		hasTarget = false;
		isPassive = true;
		usageType = ToolUsage.enemy_antiair_radar;
	}

	public override void Equip(GameEntity user)
	{
		if (!user.actualStatics.HasDebuffOfType(StatusEffectType.antiAirRadar))
		{
			user.actualStatics.AddNewStatusEffect(new SE_AntiAirRadar(user, user));
		}
	}
}
