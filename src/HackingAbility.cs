/*
 * Lets a character hack an IHackable target, such as a door, device or entity, that is chosen
 * under the cursor. SelectAbilityTarget stores the target with SetHackable and either sends it to
 * the server or calls Activate, which adds a jetpack or on-foot AI task to approach within range.
 * StartUsing takes the execution time from the target and starts the hack. Use then rolls against
 * the target's success chance on the non-client side. The stored hackable is cleared at the end of
 * every Use, so each use needs a fresh SetHackable.
 */
using UnityEngine;

// Tool ability to enable hacking of doors, electronic devices or mines
public class HackingAbility : CharacterAbilityHandler
{
	// Parameters --------------------------------------------------

	const float ObjectHackingRange = 0.4f;
	const float EntityHackingRange = 1.8f;

	// Variables ---------------------------------------------------

	IHackable hackable;	

	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public HackingAbility( GameEntity parent) : base( parent)
	{
		this.cooldownTime = 20.0f;
		this.hasTarget = false;
		this.hasTargetPos = true;
		this.range = ObjectHackingRange;		
		this.characterAbility = CharacterAbility.hacking;
		this.defaultCursorType = CursorType.hackGrey;
		this.hoverCursorType = CursorType.hackColor;
		this.abilityName = Language.GetTranslationByOriginal("Hacking");
		this.skillBarIconSprite = "Engineer_Hacking";
		this.abilityDescription = Language.GetTranslationByOriginal("Hack locked doors, mechanical enemies or mines.");
	}

	/// <summary>
	/// Gets range of ability.
	/// </summary>
	public override float GetRange(GameEntity user)
	{		
		// Entity targets use 1.8, and everything else, including having no target, uses 0.4.
		return (this.hackable != null && this.hackable.hackableType == HackableType.entity) ? EntityHackingRange : ObjectHackingRange;
	}

	/// <summary>
	/// Begins use this ability.
	/// </summary>
	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);

		// If the target is no longer hackable, the use is stopped as unsuccessful and OnHackStart
		// is not called.
		if (this.hackable != null && this.hackable.IsHackable())
		{
			this.executionTime = this.hackable.GetHackTime(user);
			this.executionEnds = this.executionStarted + this.executionPeriod;

			this.hackable.OnHackStart(user);
		}
		else
		{
			StopUsing(user, false);
			Debug.Log("Hackable doesn't appear to be hackable!");
		}
	}

	/// <summary>
	/// Use this class instance to use given ability.
	/// </summary>
	public override void Use(GameEntity user)
	{
		base.Use(user);

		StopUsing( user, true);

		if (!NetworkManager.instance.isClient && this.hackable != null)
		{
			if (hackable.IsHackable())
			{
				// The hack succeeds when a uniform roll between 0 and 1 falls below the chance, so
				// a chance of 0.7 succeeds on about 70% of rolls.
				if (Random.Range(0f, 1f) < this.hackable.GetHackSuccessChance(user))
					this.hackable.OnHack(user);
				else
				{
					this.hackable.OnHackFailed(user);
					// A failed hack sets the cooldown to end 5 seconds from now, replacing any
					// cooldown end that was set before.
					cooldownEnds = Time.time + 5f;
				}
			}
			else
				this.hackable.OnHackCancelled(user);
		}

		// Cleared on clients and hosts alike, including when no roll happened.
		this.hackable = null;
	}

	/// <summary>
	/// Sets the hackable target.
	/// </summary>
	public void SetHackable(IHackable hackableObject)
	{
		this.hackable = hackableObject;            
	}

	/// <summary>
	/// Activates this ability according to current target.
	/// </summary>
	public override void Activate( GameEntity user)
	{
		if (hackable != null && hackable.IsHackable())
		{
			float range = GetRange(user);

			Character character = (Character)user;
			character.RemoveAllControlTasks();

			if (character.hasJetpack)
			{
				// Both tasks aim to stop at 0.75 of range and get the full range as the second
				// distance. That gives 1.35 and 1.8 for entity targets, or 0.3 and 0.4 for
				// objects.
				HackerAITask_JetpackHack jetpackHackTask = new HackerAITask_JetpackHack(user.ai, this, hackable, 0.75f * range, range);
				user.ai.AddTask(jetpackHackTask, 100, true);
			}
			else
			{
				CharacterAITask_UseHackingAbility useHackableTask = new CharacterAITask_UseHackingAbility(user.ai, this, hackable, 0.75f * range, range);
				user.ai.AddTask(useHackableTask, 100, true);
			}
		}
	}

	public override bool OnHoverObject(GameObject obj)
	{
		// Ignores obj and checks the hackable that CombatUI reports under the cursor.
		return MonoSingleton<CombatUI>.instance.hoveredHackable != null && MonoSingleton<CombatUI>.instance.hoveredHackable.IsHackable();
	}

	public override bool SelectAbilityTarget(out Vector3 clickPos)
	{
		IHackable hackableObject = MonoSingleton<CombatUI>.instance.hoveredHackable;
		clickPos = Vector3.zero;
		if (hackableObject != null && hackableObject.IsHackable())
		{
			Character character = this.parentEntity as Character;
			if (character != null && !character.dead && !character.incapacitated)
			{
				this.SetHackable(hackableObject);
				clickPos = hackableObject.hackablePosition;

				if (NetworkManager.instance.isClient)
					ClientSend.EntitySync.ActivateHacking(character, hackableObject);
				else
					Activate(character);

				return true;
			}
		}

		return false;
	}
}
