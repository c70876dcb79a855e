/*
 * A self-cast ability that consumes stacks on the user's target and applies SE_SuppressiveFire to
 * the user with a value of 1.6. CanBeUsed requires either the user's own strikeCombination stack
 * or the largest per-caster list at index 122 of the target's caster-sorted effects to reach 3. It
 * records that list's caster in associatedSniper for Use to read. Only stack consumption is
 * limited to non-client instances; the status effect and sound run on every instance.
 */
using UnityEngine;

public class SuppressiveFireAbility : CharacterAbilityHandler
{
	/// <summary>
	/// Set by CanBeUsed and read by Use.
	/// </summary>
	private GameEntity associatedSniper;

	public SuppressiveFireAbility(GameEntity parent)
		: base(parent)
	{
		cooldownTime = 15f;
		hasTarget = false;
		characterAbility = CharacterAbility.suppressiveFire;
		statusEffectStackRequirement = 3;
		statusEffectStackType = StatusEffectType.strikeCombination;
		abilityName = Language.GetTranslationByOriginal("Suppressive Fire");
		skillBarIconSprite = "SuppressiveFire";
		string description = Language.GetTranslationByOriginal("Protects crew members in front of the marine with suppressive fire reducing damage taken by 50%.");
		string upgradedDescription = Language.GetTranslationByOriginal("Protects crew members in front of the marine with suppressive fire reducing damage taken by 50%, while decreases the movement speed and increases tool/ability use and reload times of enemies in front of the marine.");
		string requirementText = string.Format(Language.GetTranslationByOriginal("Requires {0} Strike Combinations."), statusEffectStackRequirement);
		// The upgraded text is chosen once, at construction, by the marine_XII tech.
		abilityDescription = (parent.techs.marine_XII.achieved ? upgradedDescription : description);
		abilityDescription = abilityDescription + "\n\n" + requirementText;
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// The target comes from the owning entity, not from the user argument.
			GameEntity targetEntity = (GameEntity)parent.target;
			// The associatedSniper's stack is consumed only when the user's own stack is short and
			// a caster was recorded.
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
		}
		// Applied outside the non-client check, so every instance adds it.
		user.actualStatics.AddNewStatusEffect(new SE_SuppressiveFire(user, user, 1.6f));
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_suppressiveFire, user.gameObject);
	}

	public override bool CanBeUsed(GameEntity user)
	{
		if (user.incapacitated)
		{
			return false;
		}
		int sniperStackCount = 0;
		associatedSniper = null;
		if (user.techs.marine_I.achieved && user.target != null)
		{
			// Keeps the caster with the most entries at index 122; only a strictly larger count
			// replaces the pick.
			foreach (System.Collections.Generic.KeyValuePair<GameEntity, System.Collections.Generic.List<StatusEffect>> sortedStatusEffect in ((GameEntity)user.target).actualStatics.casterSortedStatusEffects[122])
			{
				if (sortedStatusEffect.Value.Count > sniperStackCount)
				{
					sniperStackCount = sortedStatusEffect.Value.Count;
					associatedSniper = sortedStatusEffect.Key;
				}
			}
		}
		// Either stack reaching 3 allows use, and the cooldown is checked only then.
		if (user.target != null && (((GameEntity)user.target).actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement || sniperStackCount >= statusEffectStackRequirement))
		{
			return !IsInCooldown();
		}
		return false;
	}
}
