using UnityEngine;

// Tool ability to create an electric discharge, which hits nearby enemies causing physical damage and paralyzing them for 3 seconds
public class ElectricDischargeAbility : CharacterAbilityHandler
{
	// Variables ---------------------------------------------------

	GameEntity userEntity;
	Vector3 effectPosition;
	float shockDamage;

	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public ElectricDischargeAbility(ToolUsageHandler tool, GameEntity parent) : base( parent)
	{
		this.cooldownTime = 15.0f;
		this.hasTarget = false;
		this.range = 0.6f;
		this.characterAbility = CharacterAbility.electricDischarge;
		this.abilityName = Language.GetTranslationByOriginal("Electric Discharge");
		this.skillBarIconSprite = "Medic_ElectricDischarge";
		this.abilityDescription = Language.GetTranslationByOriginal("An electric discharge from a defibrillator, which paralyzes closeby enemies for 3 seconds.");        
	}

	/// <summary>
	/// Use this class instance to use given ability.
	/// </summary>
	public override void Use(GameEntity user)
	{
		base.Use(user);

		StopUsing(user, true);

		// The damage scales with level: a level 4 user deals 40 physical damage.
		shockDamage = 10f * user.stats.level;
		this.userEntity = user;
		this.effectPosition = user.transform.position;            
		
		// Clients only play the visual and sound. Damage and paralysis are applied on the host.
		if (!NetworkManager.instance.isClient)
		{
			user.currentRoom.ForEachEntity(ProcessElectricDischarge, true, true);
		}

		EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.electricDischargePrefab);
		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.electricDischarge);        
	}

	void ProcessElectricDischarge(Entity e)
	{
		GameEntity entity = (GameEntity)e;
		//Attacker can't trigger itself in network game (races between network messages unnecessary also)
		if ((entity.dead) || (this.userEntity.IsFriendly(entity)))
			return;

		// The centre is the user's position at the moment of use, saved in Use, and the distance
		// is measured in 2D only.
		float distance = Vector2.Distance((Vector2)this.effectPosition, (Vector2)entity.transform.position);
		if (distance < this.range)
		{
			entity.actualStatics.AddNewStatusEffect(new SE_ElectricDischargeParalysis(entity, this.userEntity), false);
			entity.OnDamage(this.userEntity, null, shockDamage, DamageType.physical, false, true);            

			// The effect is parented to the hit entity so it follows the entity as it moves.
			GameObject effect = Object.Instantiate(MonoSingleton<EffectContainer>.instance.droneDeathPrefab, entity.transform.position, Quaternion.identity);
			effect.transform.parent = entity.transform;
		}
	}
}
