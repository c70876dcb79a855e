/*
 * Short-range radiation burst: starting the cast sets a special animation state and spawns a cloud
 * effect. On use, every living, non-incapacitated entity that is not meant to be friendly and is
 * within range on the x axis gets radiation poisoning. The animation state is then cleared, and
 * the cloud is destroyed 1.5 seconds later with a further 1 second delay.
 */
using UnityEngine;
using System.Collections;

public class EnemyAbility_RadioactiveFart : EnemyAbilityHandler
{
	private GameObject fartEffect;

	public EnemyAbility_RadioactiveFart(GameEntity parent) : base(parent)
	{
		range = 0.8f;
		hasTarget = false;
		cooldownTime = 8.0f;
		executionTime = 0.5f;
		stationaryTime = 1.0f;

		castBarVisible = false;
		isInterrutable = false;

		usageType = ToolUsage.enemy_radioactive_fart;
		aiTaskIDs = new int[1] { EnemyAITask.radioactiveFart };
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);

		if (parent.entityAnimator != null)
		{
			parent.entityAnimator.SetSpecialState((int)EntityAnimation.specialState2, true);
		}

		fartEffect = EntityEffect.Create(caster, EffectContainer.instance.gancherFartPrefab);
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		StopUsing(caster, true);
		caster.currentRoom.ForEachEntity(PoisonFart);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.SetSpecialState((int)EntityAnimation.specialState2, false);
		}

		caster.StartCoroutine(DestroyFartEffectSometimeInTheFuture());
	}

	private IEnumerator DestroyFartEffectSometimeInTheFuture()
	{
		yield return new WaitForSeconds(1.5f);

		if (fartEffect != null)
		{
			EntityEffect.DestroyEffect(fartEffect, 1.0f);
			fartEffect = null;
		}
	}

	private void PoisonFart(Entity entity)
	{
		if (entity.dead || entity.incapacitated || parentEntity.IsSupposedToBeFriendly(entity)) { return; }
		// Only horizontal distance counts, so height differences do not keep a target out of
		// range.
		float distance = Mathf.Abs(parentEntity.transform.position.x - entity.transform.position.x);
		if (distance > range) { return; }
		GameEntity ge = entity as GameEntity;
		const float radiationTime = 10.0f;
		// Total dose is 45 per user level spread over 10 seconds: a level 4 user gives 180 in
		// total, an intensity of 18.
		float radiationIntensity = (1.0f / radiationTime) * (45 * parentEntity.stats.level);
		ge.actualStatics.AddNewStatusEffect(new SE_RadiationPoisoning(ge, parentEntity, radiationIntensity, radiationTime));
	}
}
