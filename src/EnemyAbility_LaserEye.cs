/*
 * Channelled enemy laser ability with range 3 and 5 seconds of non-interruptible execution against
 * living, non-incapacitated hostile targets. StartUsing plays the special attack animation and
 * readies the user's AreaDamageEffect when the weapon's stats carry area damage properties. Use
 * only ends usage, so no damage is computed in this class.
 */
using UnityEngine;

public class EnemyAbility_LaserEye : EnemyAbilityHandler
{
	public EnemyAbility_LaserEye(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		range = 3f;
		cooldownTime = 12f;
		executionTime = 5f;
		stationaryTime = 1.5f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_laser_eye;
		aiTaskIDs = new int[1] { EnemyAITask.laserEyeSurgery };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		if (!target.dead && !target.incapacitated)
		{
			return !user.IsFriendly(target);
		}
		return false;
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAttack();
		}
		AreaDamageEffect areaDamageEffect = user.GetComponent<AreaDamageEffect>();
		if (areaDamageEffect != null && user.weapon.actualStats.baseStats.areaDamageEffectProperties != null)
		{
			areaDamageEffect.SetupEffect(user.weapon, user.currentRoom);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
	}
}
