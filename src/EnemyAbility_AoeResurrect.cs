/*
 * Revives dead friendly entities near the user, gated by a blood bank that the drain-blood ability
 * on the same entity fills. A coroutine started in the constructor polls once per frame until that
 * ability is found. Until then, and while the bank is below its threshold, this ability reports
 * itself as in cooldown. On use it revives nearby allies and then empties the bank.
 */
using UnityEngine;
using System.Collections;

public class EnemyAbility_AoeResurrect : EnemyAbilityHandler
{
	private EnemyAbility_DrainBlood drainBlood;

	public EnemyAbility_AoeResurrect(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		cooldownTime = 6.5f;
		range = 1f;
		executionTime = 1.5f;
		stationaryTime = 1.5f;
		castBarVisible = true;
		usageType = ToolUsage.enemy_aoe_resurrect;
		aiTaskIDs = new int[1] { EnemyAITask.aoeResurrect };

		parent.StartCoroutine(GetBloodDrainAbility(parent));
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return target.dead && !target.disabled && user.IsFriendly(target) && !target.HasResurrectingAbilities();
	}

	public override bool IsInCooldown()
	{
		// Reports cooldown while the drain ability is missing or has not banked enough blood, so
		// the task cannot be picked too early.
		return base.IsInCooldown() || drainBlood == null || !drainBlood.canResurrect;
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction((int)EntityAnimation.specialState1);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, true);

		if (drainBlood == null)
		{
			Debug.LogError("EnemyAbility_AoeResurrect must have EnemyAbility_DrainBlood to go with it! (Entity: " + parent.name + ")");
			return;
		}

		user.currentRoom.ForEachEntity(ResurrectIfDeadAndCloseEnough);
		drainBlood.ResetBloodBank();
		EntityEffect.Create(user, EffectContainer.instance.bloodBankerAoeHealPrefab);
	}

	private void ResurrectIfDeadAndCloseEnough(Entity entity)
	{
		GameEntity ge = entity as GameEntity;
		if (!entity.dead || !parent.IsFriendly(entity) || ge.HasResurrectingAbilities()) { return; }
		if (Vector2.Distance(parent.transform.position, entity.transform.position) > range) { return; }
		// Revived allies return with half of their total max health; allies in range that cannot
		// be revived still get the defib effect.
		if (ge.CanBeRevived()) { ge.Revive(parent, 0.5f * ge.actualStatics.TotalMaxHealth()); }

		EntityEffect.Create(ge, EffectContainer.instance.enemyDefibPrefab);
	}

	private IEnumerator GetBloodDrainAbility(GameEntity entity)
	{
		do
		{
			drainBlood = entity.GetToolUsage<EnemyAbility_DrainBlood>();
			yield return null;
		} while (drainBlood == null);
		yield break;
	}
}
