/*
 * Enemy ability that places a mind-control status effect on a hostile target after a 3.5 second
 * non-interruptible cast shown with special action 2.
 */
using UnityEngine;

public class EnemyAbility_MindControl : EnemyAbilityHandler
{
	public EnemyAbility_MindControl(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		range = 3f;
		cooldownTime = 18f;
		executionTime = 3.5f;
		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_mind_control;
		aiTaskIDs = new int[1] { EnemyAITask.mindControl };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		if (!target.dead && !target.incapacitated && !user.IsFriendly(target))
		{
			// A target already carrying a mind-control debuff is rejected, so the effects do not
			// stack.
			return !target.actualStatics.HasDebuffOfType(StatusEffectType.mindControl);
		}
		return false;
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction(2);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// Only the host adds the effect, with the user passed as its source together with 15f.
			target.actualStatics.AddNewStatusEffect(new SE_MindControl(target, user, 15f));
		}
	}
}
