/*
 * Defines two 10-second buffs that each pass one movement stat to a base effect class, then flag
 * themselves for removal once their time is up. SE_MedicsFlow pairs 1.5 with
 * movementSpeedMultiplier through StatMultiplyEffect. SE_SteadyHands pairs 0.6 with
 * movementSpeedStatusEffect through StatModifyEffect. Neither class adds fields to Serialize, so
 * each Deserialize rebuilds its effect from parent and caster alone.
 */
using UnityEngine;

public class SE_MedicsFlow : StatMultiplyEffect {
	/// <summary>
	/// The base call gets the duration 10 and two arrays passed side by side, with one value for
	/// each stat listed.
	/// </summary>
	public SE_MedicsFlow (GameEntity parent, GameEntity caster) : base (parent,caster, 10f, new float[]{1.5f}, new StatusModifyEffect[]{parent.actualStatics.movementSpeedMultiplier}) {
		
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.medicsFlow;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_MedicsFlow";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,false,true,true,false,false,false,false,false,false,true);
		this.statusEffectName = Language.GetTranslationByOriginal("Medic's flow");
		this.effectPrefab = MonoSingleton<EffectContainer>.instance.frenzyPrefab;
		this.statusEffectDescription = Language.GetTranslationByOriginal("Increases movement speed by 50%");
	}
	
	/// <summary>
	/// Once toBeRemoved is set, this returns before base.Process. The test is strictly
	/// greater-than, so removal comes on the first call after more than 10 seconds.
	/// </summary>
	public override void Process() {
		if (this.toBeRemoved){
			return;
		}
		base.Process();
		if (this.timeSinceStartup > this.duration) {
			this.toBeRemoved = true;
		}
	}
	
	/// <summary>
	/// The packet is not read, because this class writes nothing beyond the base fields.
	/// </summary>
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_MedicsFlow(parent,caster);
	}
}

public class SE_SteadyHands : StatModifyEffect {
	/// <summary>
	/// This class derives from StatModifyEffect, not the multiplier base, so 0.6 is handed to
	/// movementSpeedStatusEffect as a modifier value.
	/// </summary>
	public SE_SteadyHands (GameEntity parent, GameEntity caster) : base (parent,caster, 10f, new float[]{0.6f}, new StatusModifyEffect[]{parent.actualStatics.movementSpeedStatusEffect}) {
		
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.medicsFlow;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_SteadyHands";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,false,true,true,false,false,false,false,false,false,true);
		this.statusEffectName = Language.GetTranslationByOriginal("Steady Hands");
		this.effectPrefab = MonoSingleton<EffectContainer>.instance.frenzyPrefab;
		this.statusEffectDescription = Language.GetTranslationByOriginal("Increases tool use speed by 30%");
	}
	
	public override void Process() {
		if (this.toBeRemoved){
			return;
		}
		base.Process();
		if (this.timeSinceStartup > this.duration) {
			this.toBeRemoved = true;
		}
	}
	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_SteadyHands(parent,caster);
	}
}
