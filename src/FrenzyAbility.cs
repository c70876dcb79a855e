/*
 * A self-cast ability with no stack requirement. It applies SE_Frenzy to the user, strips matching
 * status effects from the user, then visits every entity in the room. Nearby friendly player
 * characters are healed, and with marine_XI, nearby small, grounded hostile NPCs are feared.
 * Status changes and healing happen only when not a client, while the cast and heal visuals run on
 * every instance. ProcessFrenzy measures distance from the user and uses the range set in the
 * constructor.
 */
using UnityEngine;

public class FrenzyAbility : CharacterAbilityHandler
{
	public FrenzyAbility(GameEntity parent)
		: base(parent)
	{
		cooldownTime = 15f;
		hasTarget = false;
		range = 1.2f;
		characterAbility = CharacterAbility.frenzy;
		abilityName = Language.GetTranslationByOriginal("Battle Frenzy");
		skillBarIconSprite = "Frenzy";
		abilityFlags = CharacterAbilityFlags.assist | CharacterAbilityFlags.offensive;
		abilityDescription = Language.GetTranslationByOriginal("Removes and blocks incapacitating status effects for 10 seconds and heals nearby characters for 10% of their total health.");
		if (parent.techs.marine_X.achieved)
		{
			abilityDescription = abilityDescription + " " + Language.GetTranslationByOriginal("Increases attack/fire rate by 20%.");
		}
		if (parent.techs.marine_XI.achieved)
		{
			abilityDescription = abilityDescription + " " + Language.GetTranslationByOriginal("Also fears nearby enemies.");
		}
	}

	public override bool CanBeUsed(GameEntity user)
	{
		// Only the cooldown gates use; incapacitation and tool-lock are checked in IsHelpfulFor,
		// not here.
		return !IsInCooldown();
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			user.actualStatics.AddNewStatusEffect(new SE_Frenzy(user, user));
			// Removes effects matching this loose group mask: the snare and incapacitating groups.
			user.actualStatics.RemoveStatusEffectLooseGroupMatch(new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, true, true, false, false, false, false, false));
		}
		user.currentRoom.ForEachEntity(ProcessFrenzy, true, true);
		EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.frenzyCastPrefab);
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.battleFrenzy, user.gameObject);
	}

	private void ProcessFrenzy(Entity ent)
	{
		GameEntity entity = (GameEntity)ent;
		if (entity.dead)
		{
			return;
		}
		float distance = Vector2.Distance(parentEntity.transform.position, entity.transform.position);
		// Friendly non-NPC entities within range are healed; the user matches this test too.
		if (!entity.isNPC && parentEntity.IsFriendly(entity) && distance < range)
		{
			// Example: max health 200 and a healing bonus of 30 give 0.1 * 200 + 30 / 15 = 22
			// healing.
			float healAmount = 0.1f * entity.actualStatics.TotalMaxHealth() + parent.actualStatics.TotalHealingBonus() / 15f;
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				ent.OnHeal(parentEntity, healAmount);
			}
			EntityEffect.Create(entity, MonoSingleton<EffectContainer>.instance.frenzyHealPrefab);
			entity.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f);
		}
		else if (parent.techs.marine_XI.achieved && entity.isNPC && !parentEntity.IsFriendly(entity) && !entity.inAir && distance < range && !entity.IsType(GameEntityType.largeEnemyTypeTags) && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			entity.actualStatics.AddNewStatusEffect(new SE_Fear(entity, parentEntity, 8f));
		}
	}

	public override bool IsHelpfulFor(GameEntity target)
	{
		if (IsInCooldown() || parentEntity.incapacitated || parentEntity.dead || target.dead || parentEntity.GetState(Entity.State.unableToUseTools) || parentEntity.stopAllTasks)
		{
			return false;
		}
		// The user is always a valid recipient, so the friendliness and range check below applies
		// only to others.
		if (target == parentEntity)
		{
			return true;
		}
		float distance = Mathf.Max(0f, Vector2.Distance(parentEntity.transform.position, target.transform.position) - target.stats.hitRadius);
		return parentEntity.IsFriendly(target) && distance < GetRange(parentEntity);
	}
}
