/*
 * Grants pain suppression to a friendly, non-NPC character. SelectAbilityTarget takes the hovered
 * character. A client sends it to the server, while a host stores it with SetTargetCharacter and
 * calls Activate, which queues the action when close or adds an approach task. Use applies the
 * effect and then clears targetCharacter, so a stored target lasts for one use only.
 */
using UnityEngine;

// Tool ability to reduce all damage to target entity by 90%
public class PainSuppressionAbility : CharacterAbilityHandler
{
	// Variables ---------------------------------------------------

	Character targetCharacter;

	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public PainSuppressionAbility(GameEntity parent) : base(parent)
	{
		this.cooldownTime = 120.0f;
		this.hasTarget = true;
		this.hasTargetPos = true;
		this.range = 1.2f;
		this.characterAbility = CharacterAbility.painSuppression;
		this.defaultCursorType = CursorType.healGrey;
		this.hoverCursorType = CursorType.healGreen;
		this.abilityName = Language.GetTranslationByOriginal("Pain Suppression");
		this.skillBarIconSprite = "PainSuppression";
		this.abilityDescription = Language.GetTranslationByOriginal("Reduces all damage to target entity by 90% for 8 seconds.");
		this.abilityFlags = CharacterAbilityFlags.panic | CharacterAbilityFlags.assist;
	}

	public override bool CanBeUsed(GameEntity user)
	{
		return !IsInCooldown();
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Decoys are excluded even when they are friendly.
		return !target.dead && !target.incapacitated && user.IsFriendly(target) && !target.IsType(GameEntityType.decoy);
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		bool actionSucceeded = false;
		base.Use(user, target);

		// NPCs and dead or missing targets get nothing, and StopUsing reports failure for them.
		if (target != null && !target.dead && !target.isNPC)
		{
			// When targetCharacter is set, it takes precedence over the target passed in.
			GameEntity usingCharacter = targetCharacter ?? target;

			usingCharacter.actualStatics.AddNewStatusEffect(new SE_PainSuppression(target, user), false);
			actionSucceeded = true;
		}
		StopUsing( user, actionSucceeded);
		targetCharacter = null;
	}

	/// <summary>
	/// Sets the target character
	/// </summary>
	public void SetTargetCharacter(Character target)
	{
		targetCharacter = target;
	}

	/// <summary>
	/// Activates this ability according to current target character.
	/// </summary>
	public override void Activate(GameEntity user)
	{
		if (targetCharacter == null || targetCharacter.dead || targetCharacter.isNPC)
			return;

		Character character = (Character)user;
		character.RemoveAllControlTasks();

		float range = GetRange(user);
		// Distance is measured to the target's edge and clamped at zero. For example, centres 1.5
		// apart with a hitRadius of 0.4 give 1.1, which is under the range of 1.2, so the action
		// is queued at once.
		float distance = Mathf.Max(0f, Vector2.Distance((Vector2)user.transform.position, (Vector2)targetCharacter.transform.position) - targetCharacter.stats.hitRadius);
		if (distance < range)
		{
			character.actionQueue.AddAbilityAction(this, targetCharacter);
		}
		else
		{
			CharacterAITask_UseAbilityOnTarget useCharacterAbilityTask = new CharacterAITask_UseAbilityOnTarget(user.ai, this, targetCharacter, 0.9f * this.range, this.range, this.stationaryTime);
			user.ai.AddTask(useCharacterAbilityTask, 100, true);
		}
	}    

	public override void RequestUse(GameEntity user, int abilityIndex)
	{
		// Sends the stored targetCharacter, so SetTargetCharacter must have run first for a target
		// to be included.
		ClientSend.EntitySync.RequestUseAbility((Character)user, targetCharacter, abilityIndex);
	}

	public override bool SelectAbilityTarget(out Vector3 clickPos)
	{
		Character targetedCharacter = MonoSingleton<CombatUI>.instance.hoveredCharacter;
		// The user here is the UI's selected character, not parentEntity.
		Character character = MonoSingleton<CombatUI>.instance.selectedCharacter;
		clickPos = Vector3.zero;
		if (character != null && !character.dead)
		{
			if (targetedCharacter != null && !targetedCharacter.dead)
			{
				// Clients skip the local cooldown check, while hosts activate only when the
				// ability is not in cooldown.
				if (NetworkManager.instance.isClient)
				{
					clickPos = targetedCharacter.transform.position;
					ClientSend.EntitySync.ActivatePainSuppression(character, targetedCharacter);
					return true;
				}
				else if (!IsInCooldown())
				{
					this.SetTargetCharacter(targetedCharacter);
					Activate(character);
					clickPos = targetedCharacter.transform.position;
					return true;
				}
			}
		}

		return false;
	}
}
