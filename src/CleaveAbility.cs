/*
 * Deals a fixed multiple of the user's weapon damage to every hostile, living, non-incapacitated
 * entity near the user in the current room. CanBeUsed checks the stack requirement against the
 * user's target. It also records in associatedSniper the caster with the largest snipersAim stack
 * on that target, which Use later reads to choose which stack to consume, so CanBeUsed must run
 * before Use. Damage is rolled once in Use and kept in cleaveDamage for the per-entity callback
 * ProcessCleaveAttack.
 */
using UnityEngine;

public class CleaveAbility : CharacterAbilityHandler
{
	/// <summary>
	/// Caster with the largest snipersAim stack on the target, set by CanBeUsed and read by Use;
	/// null without the marine_I tech or when no such stack exists.
	/// </summary>
	private GameEntity associatedSniper;

	/// <summary>
	/// Rolled once per Use and shared by every ProcessCleaveAttack call, so every entity hit by one
	/// cleave takes the same amount.
	/// </summary>
	private float cleaveDamage;

	public CleaveAbility(GameEntity parent)
		: base(parent)
	{
		cooldownTime = 6f;
		hasTarget = false;
		range = 0.4f;
		characterAbility = CharacterAbility.cleave;
		statusEffectStackRequirement = 4;
		statusEffectStackType = StatusEffectType.strikeCombination;
		abilityName = Language.GetTranslationByOriginal("Cleave");
		skillBarIconSprite = "Cleave";
		string description = "Inflicts 300% weapon damage to closeby targets.";
		string requirementText = string.Format("Requires {0} Strike Combinations.", statusEffectStackRequirement);
		abilityDescription = $"{description}\n\n{requirementText}";
		abilityFlags = CharacterAbilityFlags.offensive;
	}

	public override bool CanBeUsed(GameEntity user)
	{
		if (user.incapacitated)
		{
			return false;
		}
		// Keeps the longest per-caster snipersAim list; only a strictly larger count replaces the
		// pick, so ties keep the first found. Example: lists of 2 and 5 give sniperStackCount 5
		// and the second caster.
		int sniperStackCount = 0;
		associatedSniper = null;
		if (user.techs.marine_I.achieved && user.target != null)
		{
			foreach (System.Collections.Generic.KeyValuePair<GameEntity, System.Collections.Generic.List<StatusEffect>> sortedStatusEffect in ((GameEntity)user.target).actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim])
			{
				if (sortedStatusEffect.Value.Count > sniperStackCount)
				{
					sniperStackCount = sortedStatusEffect.Value.Count;
					associatedSniper = sortedStatusEffect.Key;
				}
			}
		}
		// Either the user's own strikeCombination stack or the best snipersAim stack can meet the
		// requirement of 4; the cooldown is checked only once one of them does.
		if (user.target != null && (((GameEntity)user.target).actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement || sniperStackCount >= statusEffectStackRequirement))
		{
			return !IsInCooldown();
		}
		return false;
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user);
		InventoryWeaponItem actualStats = user.weapon.actualStats;
		// Example: a roll of 10 between min and max damage and a fire rate of 1.5 give 3 * 10 *
		// 1.5 = 45 damage.
		cleaveDamage = 3f * Random.Range(user.actualStatics.TotalMinDmg(actualStats), user.actualStatics.TotalMaxDmg(actualStats)) * user.actualStatics.TotalFireRate(actualStats);
		LandingPartyCamera.instance.ShakeCamera(0.06f, 0.5f);
		GameEntity targetEntity = (GameEntity)parent.target;
		// Stack consumption and damage run only when not a client, while the effect and sound
		// below run on every instance.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// The snipersAim stack is consumed only when the user's own stack is short and a
			// sniper was recorded; otherwise the user's own stack is consumed.
			if (targetEntity.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) < stackRequirement && associatedSniper != null)
			{
				if ((bool)targetEntity && targetEntity.actualStatics != null)
				{
					targetEntity.actualStatics.ConsumeStatusEffectsFromStack(associatedSniper, StatusEffectType.snipersAim, statusEffectStackRequirement);
				}
			}
			else if ((bool)targetEntity && targetEntity.actualStatics != null)
			{
				targetEntity.actualStatics.ConsumeStatusEffectsFromStack(user, statusEffectStackType, statusEffectStackRequirement);
			}
			user.currentRoom.ForEachEntity(ProcessCleaveAttack, true, true);
		}
		EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.cleavePrefab);
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_cleave, user.gameObject);
	}

	private void ProcessCleaveAttack(Entity e)
	{
		GameEntity entity = (GameEntity)e;
		if (!parentEntity.IsFriendly(entity) && !entity.dead && !entity.incapacitated)
		{
			float distance = Vector2.Distance(parentEntity.transform.position, entity.transform.position);
			// An entity exactly at range is still hit, because only a strictly greater distance is
			// excluded.
			if (!(distance > range))
			{
				// Only a block chance of exactly 1 combined with facing the attacker stops the
				// hit; lower block chances are not rolled here.
				bool blocked = entity.actualStatics != null && entity.actualStatics.TotalBlockChance() == 1f && entity.IsInFront(parentEntity);
				if (!blocked)
				{
					entity.OnDamage(parentEntity, parentEntity.weapon, cleaveDamage, DamageType.physical);
					entity.PushBackToolsAndReloads(0.3f);
				}
			}
		}
	}

	public override bool IsHelpfulFor(GameEntity target)
	{
		if (parentEntity.incapacitated || parentEntity.dead || target != parentEntity.target || parentEntity.GetState(Entity.State.unableToUseTools) || parentEntity.stopAllTasks)
		{
			return false;
		}
		if (!CanBeUsed(parentEntity))
		{
			return false;
		}
		// Distance is measured to the edge of the target's hit radius and clamped at zero, so an
		// overlapping target counts as 0.
		float distance = Mathf.Max(0f, Vector2.Distance(parentEntity.transform.position, target.transform.position) - target.stats.hitRadius);
		return distance < GetRange(parentEntity);
	}
}
