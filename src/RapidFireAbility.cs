/*
 * A self-cast ability that reloads both weapons so they can fire at once, sets the user's
 * firingRapidly flag, consumes stacks on the user's target and applies SE_RapidFire. CanBeUsed
 * accepts either the user's own strikeCombination stack or the largest snipersAim stack, and
 * records that caster in associatedSniper for Use to read. CanBeUsedOn, which IsHelpfulFor calls,
 * checks only the user's own stack. The reloads and flag happen on every instance, while stack
 * consumption and the status effect happen only when not a client.
 */
using UnityEngine;

public class RapidFireAbility : CharacterAbilityHandler
{
	/// <summary>
	/// Set by CanBeUsed and read by Use.
	/// </summary>
	private GameEntity associatedSniper;

	public RapidFireAbility(GameEntity parent)
		: base(parent)
	{
		cooldownTime = 20f;
		hasTarget = false;
		characterAbility = CharacterAbility.rapidFire;
		statusEffectStackRequirement = 5;
		statusEffectStackType = StatusEffectType.strikeCombination;
		abilityName = Language.GetTranslationByOriginal("Rapid Fire");
		skillBarIconSprite = "Rapid Fire";
		string description = Language.GetTranslationByOriginal("Quickly unleashes one clip worth of bullets on the target with 120% damage increase.");
		string requirementText = string.Format(Language.GetTranslationByOriginal("Requires {0} Strike Combinations."), statusEffectStackRequirement);
		abilityDescription = $"{description}\n\n{requirementText}";
		abilityFlags = CharacterAbilityFlags.offensive;
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && target.targetable && !user.IsFriendly(target) && target.actualStatics != null && target.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement;
	}

	public override bool IsHelpfulFor(GameEntity target)
	{
		// An ability with no flags is never reported as helpful.
		if (abilityFlags == CharacterAbilityFlags.none)
		{
			return false;
		}
		if (IsInCooldown() || parentEntity.incapacitated || parentEntity.dead || target.incapacitated || target.dead || parentEntity.GetState(Entity.State.unableToUseTools) || parentEntity.stopAllTasks)
		{
			return false;
		}
		// Only the user's current target can qualify.
		if (target != parentEntity.target)
		{
			return false;
		}
		float distance = Mathf.Max(0f, Vector2.Distance(parentEntity.transform.position, target.transform.position) - target.stats.hitRadius);
		// The target must be an NPC, carry enough of the user's own stack, and lie within the
		// shorter weapon range, measured to its hit radius edge.
		return target.isNPC && CanBeUsedOn(parentEntity, target) && distance < GetRange(parentEntity);
	}

	public override float GetRange(GameEntity user)
	{
		// Takes the shorter of the two weapon ranges, so both weapons can reach the target.
		return Mathf.Min(user.actualStatics.TotalRange(user.weapon.actualStats), user.actualStatics.TotalRange(user.secondaryWeapon.actualStats));
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user);
		user.weapon.ReloadWeapon(canFireImmediately: true);
		user.secondaryWeapon.ReloadWeapon(canFireImmediately: true);
		((Character)user).firingRapidly = true;
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			GameEntity targetEntity = (GameEntity)user.target;
			// The recorded sniper's stack is consumed only when the user's own stack is short.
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
			user.actualStatics.AddNewStatusEffect(new SE_RapidFire(user, user));
		}
	}

	public override bool CanBeUsed(GameEntity user)
	{
		if (user.incapacitated)
		{
			return false;
		}
		int sniperStackCount = 0;
		associatedSniper = null;
		// Keeps the caster with the longest snipersAim list; ties keep the first found.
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
		// The stack requirement here is 5.
		if (user.target != null && (((GameEntity)user.target).actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement || sniperStackCount >= statusEffectStackRequirement))
		{
			return !IsInCooldown();
		}
		return false;
	}
}
