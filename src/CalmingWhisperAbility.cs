using UnityEngine;

// Tool ability to make the medic lose all threat generation for a short period of time
public class CalmingWhisperAbility : CharacterAbilityHandler
{
	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public CalmingWhisperAbility( GameEntity parent) : base( parent)
	{
		this.cooldownTime = 20.0f;
		this.hasTarget = false;        
		this.characterAbility = CharacterAbility.calmingWhisper;
		this.abilityName = Language.GetTranslationByOriginal("Calming Whisper");
		this.skillBarIconSprite = "Medic_CalmingWhisper";
		this.abilityDescription = Language.GetTranslationByOriginal("Medic loses all threat for 10 seconds.");
		this.abilityFlags = CharacterAbilityFlags.panic;
	}

	public override bool CanBeUsed(GameEntity user)
	{
		// It cannot be used when the user is the last member alive, since dropping all threat
		// would leave nobody else for enemies to target.
		if (MonoSingleton<LandingPartyHandler>.instance.GetLandingPartyMembersAlive() <= 1)
			return false;

		return !IsInCooldown();
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);

		StopUsing(user, true);

		// Checked again at use time because members may have died between the check and the use.
		if (MonoSingleton<LandingPartyHandler>.instance.GetLandingPartyMembersAlive() > 1)
			user.actualStatics.AddNewStatusEffect(new SE_WhiteFlag(user, user), false);

		// With the tech unlocked, crew other than the user within 0.9 on x get their tool and
		// every ability cooldown reset.
		if (user.techs.medic_IX.achieved)
		{
			foreach (Character ch in MonoSingleton<LandingPartyHandler>.instance.crew)
			{
				if (ch != user)
				{
					// Only the horizontal distance is compared, so height differences are ignored.
					if (Mathf.Abs(ch.transform.position.x - user.transform.position.x) < 0.9f)
					{
						if (ch.tool != null)
							ch.tool.ResetCooldown();
						for (int i = 0; i < ch.abilityArray.Length; i++)
						{
							CharacterAbilityHandler ability = ch.abilityArray[i];
							if (ability == null)
								continue;
							ability.ResetCooldown();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Is this ability helpful for a given target entity.
	/// </summary>
	/// <param name="target">Target entity</param>
	/// <returns>True if this ability is somewhat helpful for target entity.</returns>
	public override bool IsHelpfulFor(GameEntity target)
	{
		// It is only ever helpful for the caster itself, and only while the caster can act.
		if (!this.CanBeUsed(parentEntity) || parentEntity.incapacitated || parentEntity.dead || target.incapacitated || target.dead || parentEntity.GetState(Entity.State.unableToUseTools) ||
			parentEntity.stopAllTasks)
			return false;        

		return target == this.parentEntity;
	}
}
