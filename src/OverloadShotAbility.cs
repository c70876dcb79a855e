/*
 * Fires a projectile at the target and applies the damage when it arrives, through the
 * OnOverloadShotHit callback. CanBeUsed delegates to CanBeUsedOn, which records in
 * associatedSniper the caster with the largest snipersAim stack. Use consumes stacks right after
 * launching, before the hit lands. With marine_IV, the hit also splashes to hostile entities near
 * the target. The target and damage are stored in fields so the per-entity callback
 * DealSplashDamage can read them, and the target field is cleared afterwards. Without that tech,
 * only an explosion visual is spawned.
 */
using UnityEngine;

public class OverloadShotAbility : CharacterAbilityHandler
{
	/// <summary>
	/// Set by CanBeUsedOn and read by Use to pick the stack to consume.
	/// </summary>
	private GameEntity associatedSniper;

	/// <summary>
	/// Radius around the primary target within which splash damage falls off linearly to zero.
	/// </summary>
	private float splashDamageRange;

	/// <summary>
	/// Full hit damage copied from OnOverloadShotHit so DealSplashDamage can scale it by distance.
	/// </summary>
	private float splashDamage;

	/// <summary>
	/// Holds the primary target only during the splash pass; DealSplashDamage skips it and measures
	/// distance from it.
	/// </summary>
	private GameEntity currentTarget;

	public OverloadShotAbility(GameEntity parent)
		: base(parent)
	{
		cooldownTime = 10f;
		hasTarget = true;
		stationaryTime = 1f;
		characterAbility = CharacterAbility.overloadShot;
		statusEffectStackRequirement = 4;
		statusEffectStackType = StatusEffectType.strikeCombination;
		abilityName = Language.GetTranslationByOriginal("Overload Shot");
		skillBarIconSprite = "Overload Shot";
		abilityFlags = CharacterAbilityFlags.offensive;
		splashDamageRange = 0.5f;
		string description = "Overloads the weapon and fires a powerful shot dealing 700% weapon max damage.";
		string requirementText = string.Format(Language.GetTranslationByOriginal("Requires {0} Strike Combinations."), statusEffectStackRequirement);
		string splashText = Language.GetTranslationByOriginal("Damage splashes to nearby enemies.");
		string splashDescription = $"{description} {splashText}";
		// The splash sentence appears only if marine_IV is achieved at construction.
		if (parent.techs.marine_IV.achieved)
		{
			abilityDescription = $"{splashDescription}\n\n{requirementText}";
		}
		else
		{
			abilityDescription = $"{description}\n\n{requirementText}";
		}
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		int sniperStackCount = 0;
		associatedSniper = null;
		if (user.techs.marine_I.achieved && target.actualStatics != null)
		{
			foreach (System.Collections.Generic.KeyValuePair<GameEntity, System.Collections.Generic.List<StatusEffect>> sortedStatusEffect in target.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim])
			{
				if (sortedStatusEffect.Value.Count > sniperStackCount)
				{
					sniperStackCount = sortedStatusEffect.Value.Count;
					associatedSniper = sortedStatusEffect.Key;
				}
			}
		}
		// This check also needs actualStatics to be non-null, so a target without it is rejected.
		return !target.dead && target.targetable && !user.IsFriendly(target) && target.actualStatics != null && (target.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement || sniperStackCount >= statusEffectStackRequirement);
	}

	public override bool CanBeUsed(GameEntity user)
	{
		if (user.target == null || user.incapacitated)
		{
			return false;
		}
		GameEntity targetEntity = (GameEntity)user.target;
		if (!CanBeUsedOn(user, targetEntity))
		{
			return false;
		}
		return !IsInCooldown();
	}

	public override float GetRange(GameEntity user)
	{
		// Range follows the primary weapon's total range.
		return user.actualStatics.TotalRange(user.weapon.actualStats);
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user);
		user.TurnTowards(user.IsToTheLeft(target));
		Weapon weapon = user.weapon;
		weapon.ResetWeaponTimers();
		AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.overloadShot);
		LandingPartyCamera.instance.ShakeCamera(0.04f, 0.5f);
		GameObject shotObject = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.overloadShotPrefab, user.transform.position, Quaternion.identity);
		// The bullet travels from the user's mid-height to the target's mid-height with a value of
		// 8, and calls OnOverloadShotHit when it arrives.
		shotObject.GetComponent<SimpleBulletTweener>().SetupBullet(user, new Vector3(0f, user.entityHeight / 2f, 0f), target, new Vector3(0f, target.entityHeight / 2f, 0f), 8f, OnOverloadShotHit, true);
		if (weapon.tweenHandler != null)
		{
			weapon.tweenHandler.FireTweener(user, weapon.instance, weapon);
		}
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// Stacks are consumed at launch, so they are gone even if the hit is later blocked.
			if (target.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) < stackRequirement && associatedSniper != null)
			{
				if ((bool)target && target.actualStatics != null)
				{
					target.actualStatics.ConsumeStatusEffectsFromStack(associatedSniper, StatusEffectType.snipersAim, statusEffectStackRequirement);
				}
			}
			else if ((bool)target && target.actualStatics != null)
			{
				target.actualStatics.ConsumeStatusEffectsFromStack(user, statusEffectStackType, statusEffectStackRequirement);
			}
		}
	}

	private void OnOverloadShotHit(GameEntity user, GameEntity target)
	{
		bool hasSplash = user.techs.marine_IV.achieved;
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			Weapon weapon = user.weapon;
			// Example: min 10, max 20 and fire rate 1 give 7 * 15 * 1 = 105 damage.
			float damage = 7f * ((user.actualStatics.TotalMaxDmg(weapon.actualStats) + user.actualStatics.TotalMinDmg(weapon.actualStats)) / 2f) * user.actualStatics.TotalFireRate(weapon.actualStats);
			bool blocked = target.actualStatics != null && target.actualStatics.TotalBlockChance() == 1f && target.IsInFront(user);
			if (!blocked)
			{
				target.OnDamage(user, weapon, damage, DamageType.physical);
				user.ProcessWeaponElementalDamage(target, weapon, 0f, 3f);
				weapon.actualStats.ApplyOnWeaponHitModifiers(user, target);
				target.PushBackToolsAndReloads(0.3f);
			}
			else if (!target.hideDropletMessages)
			{
				MessageDisplay.instance.AddDropletLabel(target, user.transform.position.x < target.transform.position.x, Language.GetTranslationByOriginal("Blocked"), new Color(0.1f, 0.1f, 0.9f));
			}
			// Splash depends only on the tech, so it runs even when the primary hit was blocked.
			currentTarget = target;
			splashDamage = damage;
			if (hasSplash)
			{
				target.currentRoom.ForEachEntity(DealSplashDamage, true, true);
			}
			currentTarget = null;
		}
		if (hasSplash)
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// The explosion's damage scales with the user's base level at 200 per level.
				MonoSingleton<ExplosionHandler>.instance.CreateExplosion(user, target.transform.position + new Vector3(0f, target.entityHeight / 2f, 0f), ExplosionDamageSpot.feet, ExplosionType.overloadExplosion3, user.actualStatics.baseStats.level * 200f, 0.65f, DamageType.fire, 1.5f, 0.075f);
			}
		}
		else
		{
			Object.Instantiate(MonoSingleton<ExplosionHandler>.instance.explosionPrefabs[(int)ExplosionType.overloadExplosion1], target.transform.position + new Vector3(0f, target.entityHeight / 2f, 0f), Quaternion.identity);
		}
	}

	private void DealSplashDamage(Entity ent)
	{
		GameEntity entity = (GameEntity)ent;
		if (entity == currentTarget || entity.dead || entity.incapacitated || parentEntity.IsFriendly(entity))
		{
			return;
		}
		float distance = Vector2.Distance(currentTarget.transform.position, entity.transform.position);
		if (!(distance > splashDamageRange))
		{
			bool blocked = entity.actualStatics != null && entity.actualStatics.TotalBlockChance() == 1f && entity.IsInFront(parentEntity);
			if (!blocked)
			{
				// Example: with range 0.5, an entity 0.25 away takes (1 - 0.25 / 0.5) = half the
				// damage, and one exactly 0.5 away takes none.
				entity.OnDamage(parentEntity, parentEntity.weapon, (1f - distance / splashDamageRange) * splashDamage, DamageType.physical);
			}
		}
	}
}
