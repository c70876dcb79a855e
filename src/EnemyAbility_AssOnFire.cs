/*
 * Close-range channelled enemy attack (range 0.4, 2.5 seconds, not interruptible) that holds
 * animator special state 1 from StartUsing until StopUsing. StartUsing also readies the user's
 * AreaDamageEffect with its weapon and current room. Use only ends usage, so no damage is computed
 * in this class.
 */
using UnityEngine;

public class EnemyAbility_AssOnFire : EnemyAbilityHandler
{
	public EnemyAbility_AssOnFire(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		range = 0.4f;
		cooldownTime = 5f;
		executionTime = 2.5f;
		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_ass_on_fire;
		aiTaskIDs = new int[1] { EnemyAITask.assOnFire };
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
		// Turns the left arm 90 degrees about the z axis while the ability starts.
		user.leftArm.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.SetSpecialState(1, true);
		}
		AreaDamageEffect areaDamageEffect = user.GetComponent<AreaDamageEffect>();
		// Setup runs only when the component exists and the weapon's stats carry area damage
		// properties; without them the ability still plays its animation.
		if (areaDamageEffect != null && user.weapon.actualStats.baseStats.areaDamageEffectProperties != null)
		{
			areaDamageEffect.SetupEffect(user.weapon, user.currentRoom);
		}
	}

	public override void StopUsing(GameEntity user, bool usedTool = false)
	{
		base.StopUsing(user, usedTool);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.SetSpecialState(1, false);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
	}
}
