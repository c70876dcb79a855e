/*
 * Hides and incapacitates the target for one second, then moves it near the caster. Activate sets
 * the incapacitated state and full cloak and spawns an effect. After one second, the server places
 * the target 1.5 to 2.5 units to the caster's left or right, applies the debuff chosen by the
 * constructor arguments, and flags removal. Destroy then restores the state and cloak alpha and
 * spawns the effect again.
 */
using UnityEngine;

public class SE_ChaoticMassTunneling : StatusEffect
{
	StatusEffectType randomDebuffType;
	float randomDebuffDamage;

	/// <summary>
	/// The defaults select no debuff: any type other than heatVibrations or subzeroChill falls to
	/// the error branch when the teleport happens.
	/// </summary>
	public SE_ChaoticMassTunneling(GameEntity parent, GameEntity caster, StatusEffectType randomDebuff = StatusEffectType.numEffects, float debuffDamage = 0)
		: base(parent, caster)
	{
		effectType = StatusEffectType.chaoticMassTunneling;
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_ChaoticMassTunneling";
		statusEffectDescription = Language.GetTranslationByOriginal("The entity is being teleported to a random position.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Chaotic Mass Tunneling");
		randomDebuffType = randomDebuff;
		randomDebuffDamage = debuffDamage;
		this.duration = 1f;
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		base.Process();

		// Clients never move the entity or add debuffs here; position and debuffs come from the
		// server.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		if (timeSinceStartup >= duration)
		{
			//random position near caster
			Vector3 pos = casterEntity.transform.position;
			// The host keeps its own height, so only its x position changes.
			pos.y = parentEntity.transform.position.y;
			// For example, with the caster at x 10, a coin flip for the negative side and a roll
			// of 2.0 give x 8.
			pos.x += Utils.FlipCoin() ? -1f * Random.Range(1.5f, 2.5f) : Random.Range(1.5f, 2.5f);
			parentEntity.SetPosition(pos);

			//random debuff (fire or ice)
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				switch (randomDebuffType)
				{
				case StatusEffectType.heatVibrations:
					parentEntity.actualStatics.AddNewStatusEffect(new SE_HeatVibrations(parentEntity, casterEntity, randomDebuffDamage));
					break;

				case StatusEffectType.subzeroChill:
					parentEntity.actualStatics.AddNewStatusEffect(new SE_SubzeroChill(parentEntity, casterEntity, randomDebuffDamage));
					break;
				
				default: 
					Debug.LogError("Invalid random debuff type defined in SE_ChaoticMassTunneling!");
					break;
				}
			}
			// Removal is flagged only after the teleport, so Destroy's restore runs once the
			// entity has moved.
			toBeRemoved = true;
		}
	}

	public override void Activate()
	{
		base.Activate();
		parentEntity.SetState(Entity.State.incapacitated, true);
		// A minimum cloak alpha of 0 lets the entity vanish fully while tunneling; Destroy sets it
		// back to 0.2.
		parentEntity.tintEntity.SetMinCloakAlpha(0f);
		parentEntity.ApplyStealthEffect(true, true, false);
		EntityEffect.Create(parentEntity, MonoSingleton<EffectContainer>.instance.droneDeathPrefab);

	}

	public override void Destroy()
	{
		base.Destroy();
		parentEntity.SetState(Entity.State.incapacitated, false);
		parentEntity.tintEntity.SetMinCloakAlpha(0.2f);
		parentEntity.ApplyStealthEffect(false, true, false);
		EntityEffect.Create(parentEntity, MonoSingleton<EffectContainer>.instance.droneDeathPrefab);

	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Because of the default arguments, a deserialized copy has no debuff choice, but clients
		// return before reaching the switch.
		return new SE_ChaoticMassTunneling(parent, caster);
	}
}
