/*
 * Channeled drain: starting the cast spawns a suck effect and a beam to the target. While
 * channeling, IsReadyToUse turns the caster toward the target, applies a tick twice per second,
 * and ends the channel once executionEnds passes. Each tick heals the caster and damages the
 * target by the same amount and adds that amount to a blood bank. The resurrect ability reads the
 * bank through canResurrect and empties it with ResetBloodBank.
 */
using UnityEngine;

public class EnemyAbility_DrainBlood : EnemyAbilityHandler
{
	private float ticksPerSecond;
	private float nextTick;
	private GameEntity toolTarget;
	private GameObject suckEffect;
	private BeamAnimator suckBeam;
	
	private float bloodDrainAmount;

	public EnemyAbility_DrainBlood(GameEntity parent) : base(parent)
	{
		usageType = ToolUsage.enemy_drain_blood;
		hasTarget = true;
		targetRequiredBeforeUsing = true;
		isChanneling = true;
		useInCombatOnly = true;
		range = 1.5f;
		cooldownTime = 2.0f;
		executionTime = 5.0f;
		ticksPerSecond = 2.0f;
		stationaryTime = 1.0f;
		castBarVisible = true;
		aiTaskIDs = new int[1] { EnemyAITask.drainBlood };
	}

	#region properties
	public bool canResurrect
	{
		// True once the bank holds at least 4.5% of this entity's own total max health; with 200
		// max health that is 9 banked points.
		get { return bloodDrainAmount >= 0.045f * parent.actualStatics.TotalMaxHealth(); }
	}
	#endregion

	public void ResetBloodBank()
	{
		bloodDrainAmount = 0.0f;
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
        if (!user.threat.IsStillAggroing(target) && !user.IsWithinAggroRange(target)) { return false; }
		return (!target.dead && !target.disabled && target.targetable && !user.IsFriendly(target));
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);
		// Sets the window that IsReadyToUse checks, ending executionPeriod seconds after this
		// call.
		executionStarted = Time.time;
		executionEnds = executionStarted + executionPeriod;
	}

	public override void StartUsing(GameEntity caster, GameEntity target)
	{
		base.StartUsing(caster, target);
		nextTick = Time.time + 1 / ticksPerSecond;

		if (parent.entityAnimator != null)
		{
			parent.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, true);
		}

		suckEffect = EntityEffect.Create(caster, EffectContainer.instance.bloodBankerSuckPrefab);
		suckBeam = BeamAnimator.CreateBeam(EffectContainer.instance.bloodTransfusionBeamPrefab, caster, target);
	}

	public override void StopUsing(GameEntity caster, bool usedTool = false)
	{
		base.StopUsing(caster, usedTool);
		
		if (parent.entityAnimator != null)
		{
			parent.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, false);
		}

		if (suckEffect != null)
		{
			EntityEffect.DestroyEffect(suckEffect, 1.0f);
			suckEffect = null;
		}

		if (suckBeam != null)
		{
			suckBeam.FadeOut(0.25f);
			GameObject.Destroy(suckBeam.gameObject, 1.0f);
			suckBeam = null;
		}
	}


	public void SetToolTarget(GameEntity entity)
	{
		toolTarget = entity;
	}

	public override bool IsReadyToUse()
	{
		// A dead target reports ready at once, ending the channel without another tick.
		if (toolTarget != null && toolTarget.dead)
		{
			return true;
		}

		parent.TurnTowards(toolTarget.transform.position);

		if (Time.time > nextTick) { ProcessTick(); }
		return (Time.time > executionEnds);
	}

	private void ProcessTick()
	{
		// Each tick moves 6% of the target's total max health: a 500-health target loses 30, the
		// caster is healed by 30, and 30 is added to the bank.
		float healAmount = 0.06f * toolTarget.actualStatics.TotalMaxHealth();
		parentEntity.OnHeal(parent, healAmount);
		toolTarget.OnDamage(parent, null, healAmount, DamageType.physical, false, true);
		bloodDrainAmount += healAmount;
		nextTick = Time.time + 1 / ticksPerSecond;
	}
}
