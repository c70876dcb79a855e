/*
 * Strikes the target once with each equipped weapon, then consumes the stacks that made the
 * ability usable. Each hit deals twice the weapon's average damage times its fire rate. CanBeUsed
 * delegates to CanBeUsedOn, which also records in associatedSniper the caster with the largest
 * snipersAim stack on the target; Use reads that field when choosing the stack to consume. Techs
 * read in the constructor shape the description, and the same techs, read again in Use, decide
 * whether the target is overwhelmed and whether its tools and reloads are interrupted or only
 * pushed back.
 */
using UnityEngine;

public class DualStrikeAbility : CharacterAbilityHandler
{
	/// <summary>
	/// Set by CanBeUsedOn and read by Use; stays null without marine_I or when the target has no
	/// snipersAim stack.
	/// </summary>
	private GameEntity associatedSniper;

	public DualStrikeAbility(GameEntity parent)
		: base(parent)
	{
		cooldownTime = 10f;
		hasTarget = true;
		stationaryTime = 1f;
		characterAbility = CharacterAbility.dualStrike;
		statusEffectStackRequirement = 3;
		statusEffectStackType = StatusEffectType.strikeCombination;
		abilityName = Language.GetTranslationByOriginal("Dual Strike");
		skillBarIconSprite = "Dual Strike";
		abilityFlags = CharacterAbilityFlags.offensive;
		// The description is built once here, so techs gained after construction change what Use
		// does but not this text.
		if (parent.techs.marine_V.achieved)
		{
			abilityDescription = Language.GetTranslationByOriginal("Attacks the target with both weapons with 200% increased damage. Overwhelms the target.");
		}
		else
		{
			abilityDescription = Language.GetTranslationByOriginal("Attacks the target with both weapons with 200% increased damage.");
		}
		if (parent.techs.marine_VII.achieved)
		{
			abilityDescription = abilityDescription + " " + Language.GetTranslationByOriginal("Also interrupts tools, abilities and weapon reloads.");
		}
		string requirementText = string.Format(Language.GetTranslationByOriginal("Requires {0} Strike Combinations."), statusEffectStackRequirement);
		abilityDescription += $"\n\n{requirementText}";
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		int sniperStackCount = 0;
		associatedSniper = null;
		// Picks the caster with the longest snipersAim list; only a strictly larger count replaces
		// the current pick.
		if (user.techs.marine_I.achieved)
		{
			foreach (System.Collections.Generic.KeyValuePair<GameEntity, System.Collections.Generic.List<StatusEffect>> sniperStacks in target.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim])
			{
				if (sniperStacks.Value.Count > sniperStackCount)
				{
					sniperStackCount = sniperStacks.Value.Count;
					associatedSniper = sniperStacks.Key;
				}
			}
		}
		// The target must be the user's current target, alive, targetable and hostile, and either
		// stack must reach 3.
		return target == user.target && !target.dead && target.targetable && !user.IsFriendly(target) && (target.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement || sniperStackCount >= statusEffectStackRequirement);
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
		// A fixed melee reach that does not depend on weapon stats.
		return 0.5f;
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user);
		user.TurnTowards(user.IsToTheLeft(target));
		Weapon weapon = user.weapon;
		Weapon secondaryWeapon = user.secondaryWeapon;
		// Both weapon timers are reset before the strikes, and a missing weapon is skipped at each
		// step.
		weapon?.ResetWeaponTimers();
		secondaryWeapon?.ResetWeaponTimers();
		EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.dualStrikePrefab);
		if (weapon != null)
		{
			// ProcessMeleeAttack and the sounds run on every instance; the damage below is applied
			// only when not a client.
			user.ProcessMeleeAttack(user.weapon);
			AudioHandler.instance.PlayWeaponFireSound(weapon, user);
		}
		if (secondaryWeapon != null)
		{
			user.ProcessMeleeAttack(user.secondaryWeapon);
			AudioHandler.instance.PlayWeaponFireSound(secondaryWeapon, user);
		}
		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.dualStrike);
		LandingPartyCamera.instance.ShakeCamera(0.09f, 0.5f);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// A block chance of exactly 1 with the target facing the user blocks both weapon hits
			// together, and a Blocked label is shown instead.
			bool blocked = target.actualStatics != null && target.actualStatics.TotalBlockChance() == 1f && target.IsInFront(user);
			if (!blocked)
			{
				if (weapon != null)
				{
					// Example: min 8, max 12 and fire rate 1.5 give 2 * 10 * 1.5 = 30 damage for
					// this weapon.
					float damageToDeal = 2f * ((user.actualStatics.TotalMaxDmg(weapon.actualStats) + user.actualStatics.TotalMinDmg(weapon.actualStats)) / 2f) * user.actualStatics.TotalFireRate(weapon.actualStats);
					target.OnDamage(user, weapon, damageToDeal, DamageType.physical);
					user.ProcessWeaponElementalDamage(target, weapon, 0f, 2f);
					weapon.actualStats.ApplyOnWeaponHitModifiers(user, target);
				}
				if (secondaryWeapon != null)
				{
					float damageToDeal2 = 2f * ((user.actualStatics.TotalMaxDmg(secondaryWeapon.actualStats) + user.actualStatics.TotalMinDmg(secondaryWeapon.actualStats)) / 2f) * user.actualStatics.TotalFireRate(secondaryWeapon.actualStats);
					target.OnDamage(user, secondaryWeapon, damageToDeal2, DamageType.physical);
					user.ProcessWeaponElementalDamage(target, secondaryWeapon, 0f, 2f);
					secondaryWeapon.actualStats.ApplyOnWeaponHitModifiers(user, target);
				}
				if (user.techs.marine_V.achieved)
				{
					target.actualStatics.AddNewStatusEffect(new SE_Overwhelmed(target, user));
				}
				// With marine_VII, interruptable tools and reloads are stopped outright; without
				// it they are only pushed back by 0.3.
				if (user.techs.marine_VII.achieved)
				{
					if (target.usingTool && target.toolBeingUsed != null && target.toolBeingUsed.interruptable)
					{
						target.toolBeingUsed.Interrupt(target);
					}
					// A target without a weapon has no reload to interrupt.
					if (target.weapon != null && target.weapon.reloading)
					{
						target.weapon.InterruptReload();
					}
				}
				else
				{
					target.PushBackToolsAndReloads(0.3f);
				}
			}
			else if (!target.hideDropletMessages)
			{
				MessageDisplay.instance.AddDropletLabel(target, user.transform.position.x < target.transform.position.x, Language.GetTranslationByOriginal("Blocked"), new Color(0.1f, 0.1f, 0.9f));
			}
			// Stacks are consumed whether or not the strike was blocked; the sniper stack is used
			// only when the user's own stack is short.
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
}
