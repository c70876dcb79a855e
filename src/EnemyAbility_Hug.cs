/*
 * Grab-and-slam attack: starting the cast begins a special animation, and 1.6 seconds later, if
 * the cast is still running, it attaches the target to the user's grip point and incapacitates it.
 * When the cast completes, the user attacks and is invincible for 0.85 seconds. Then it releases
 * the target and deals 60% of the target's total max health as physical damage. grabbedEntity
 * holds the shared state, and ReleaseTarget restores the target and clears it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class EnemyAbility_Hug : EnemyAbilityHandler
{
	private GameEntity grabbedEntity;

	public EnemyAbility_Hug(GameEntity parent) : base(parent)
	{
		range = 0.1f;
		hasTarget = true;
		targetRequiredBeforeUsing = true;
		cooldownTime = 10.0f; 
		executionTime = 6.0f;
		stationaryTime = 3.5f;
		castBarVisible = true;

		usageType = ToolUsage.enemy_hug;
		aiTaskIDs = new int [] { EnemyAITask.hug };

		parent.OnEntityDeath += OnEntityDeath;
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.disabled && !target.incapacitated && !user.IsFriendly(target);
	}

	public override void StartUsing(GameEntity user, GameEntity target)
	{
		base.StartUsing(user, target);
		grabbedEntity = target;

		if (user.entityAnimator != null)
		{
			user.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, true);
		}

		user.StartCoroutine(GrabTargetSometimeInTheFuture());
	}

	public override void StopUsing(GameEntity user, bool usedTool = false)
	{
		base.StopUsing(user, usedTool);
		// An interrupted or cancelled cast releases the target right away; a completed cast keeps
		// holding it until the slam coroutine releases it.
		if (usedTool == false)
		{
			ReleaseTarget();
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(parentEntity, true);

		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAttack();
		}

		user.StartCoroutine(ReleaseTargetSometimeInTheFutureAfterJump());
	}

	private void GrabTarget()
	{
		if (grabbedEntity == null) { return; }

		grabbedEntity.AttachToTransform(parentEntity.weaponGripPoint.transform, new Vector3(0f, 0f, -0.01f), () => parentEntity.IsFacingLeft());
		grabbedEntity.SetState(Entity.State.incapacitated, true);
	}

	private void ReleaseTarget()
	{
		if (grabbedEntity == null) { return; }

		grabbedEntity.DetachFromTransform();
		grabbedEntity.SetState(Entity.State.incapacitated, false);
		grabbedEntity = null;

		if (parentEntity.entityAnimator != null)
		{
			parentEntity.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, false);
		}
	}

	private IEnumerator GrabTargetSometimeInTheFuture()
	{
		yield return new WaitForSeconds(1.6f);

		if (beingUsed)
		{
			GrabTarget();
		}
	}

	private IEnumerator ReleaseTargetSometimeInTheFutureAfterJump()
	{
		parentEntity.SetInvincible(true);
		yield return new WaitForSeconds(0.85f);
		LandingPartyCamera.instance.ShakeCamera(0.05f, 0.5f);

		// The target is captured before ReleaseTarget clears grabbedEntity so the damage still
		// reaches it; a 300-health target takes 180.
		GameEntity target = grabbedEntity;
		ReleaseTarget();
		target.OnDamage(parentEntity, null, 0.6f * target.actualStatics.TotalMaxHealth(), DamageType.physical, false, false);

		parentEntity.SetInvincible(false);
	}

	private void OnEntityDeath(Entity entity, Entity killer)
	{
		// Dying mid-cast stops the ability as not used, which releases any grabbed target.
		if (beingUsed)
		{
			StopUsing(parentEntity);
		}
	}
}
