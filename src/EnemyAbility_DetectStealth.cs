/*
 * Lets an enemy reveal a cloaked, hostile, non-NPC target: when the cast completes, the non-client
 * side turns off the target's stealth effect.
 */
using UnityEngine;

public class EnemyAbility_DetectStealth : EnemyAbilityHandler
{
	public EnemyAbility_DetectStealth(GameEntity parent) : base(parent)
	{
		hasTarget = true;
		range = 0.5f;
		cooldownTime = 10f;
		executionTime = 1f;
		stationaryTime = 1f;

		castBarVisible = false;
		isInterrutable = false;

		usageType = ToolUsage.enemy_detect_stealth;
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		if (target.dead || target.disabled || target.isNPC) { return false; }
		if (!target.cloaked) { return false; }
		if (user.IsFriendly(target)) { return false; }

		// When the target has achieved this tech, detection also requires being strictly closer
		// than 0.5 units; without it, any cloaked hostile target that passes the checks above
		// qualifies.
		if (target.techs.illusionIndNeuAda.achieved)
		{
			return Vector2.Distance((Vector2)user.transform.position, (Vector2)target.transform.position) < 0.5f;
		}

		return true;
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing (user);

		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction((int)EntityAnimation.specialState1);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, true); //required for StatBar to be updated properly

		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			target.ApplyStealthEffect(false);
		}
	}
}
