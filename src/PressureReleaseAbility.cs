/*
 * Knocks back NPCs around the user with a strength that falls off linearly with distance. The room
 * scan and the knockback run only where NetworkManager is not a client, while the effect and the
 * sound play everywhere.
 */
using UnityEngine;

// Tool ability to invoke an aoe knockback
public class PressureReleaseAbility : CharacterAbilityHandler
{
	// Variables ---------------------------------------------------

	float knockbackStrength;
	GameEntity userEntity;
	Vector3 effectPosition;

	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public PressureReleaseAbility(ToolUsageHandler tool, GameEntity parent) : base( parent)
	{
		this.cooldownTime = 7.5f;
		this.hasTarget = false;
		this.range = 0.9f;
		this.knockbackStrength = 1.5f;
		this.characterAbility = CharacterAbility.pressureRelease;
		this.abilityName = Language.GetTranslationByOriginal("Pressure Release");
		this.skillBarIconSprite = "Medic_PressureRelease";
		this.abilityDescription = Language.GetTranslationByOriginal("Releases excess pressure from an M-Phase Booster which causes an AoE knockback.");
	}

	/// <summary>
	/// Use this class instance to use given ability.
	/// </summary>
	public override void Use(GameEntity user)
	{
		base.Use(user);

		StopUsing( user, true);

		// Stored so that the per-entity callback can read the user and the origin point.
		this.userEntity = user;
		this.effectPosition = user.transform.position;            
		
		if (!NetworkManager.instance.isClient)
		{
			user.currentRoom.ForEachEntity(ProcessPressureRelease, true, true);
		}

		EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.pressureReleasePrefab);
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_pressureRelease, user.gameObject);
	}

	void ProcessPressureRelease(Entity e)
	{
		GameEntity entity = (GameEntity)e;
		// Only living NPCs are pushed, and every non-NPC entity is skipped whatever its side.
		if ((!entity.isNPC) || (entity.dead))
			return;

		float distance = Vector2.Distance((Vector2)this.effectPosition, (Vector2)entity.transform.position);
		if (distance < this.range)
		{
			// Force scales from 1.5 at the centre down to 0 at range 0.9. For example, at a
			// distance of 0.45 it is (1 - 0.5) * 1.5 = 0.75.
			float force = (1f - distance / this.range) * knockbackStrength;
			entity.OnMeleeKnockback(this.userEntity, this.userEntity.weapon, force, false);
		}
	}
}
