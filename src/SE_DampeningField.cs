/*
 * Sets duration to 0 and never flags itself for removal in Process. Roughly every second, on the
 * non-client side only, it has a 2% chance to remove status effects that match a radiation-group
 * filter. lastTick is refreshed on every side after each check, which keeps the interval near one
 * second.
 */
using UnityEngine;
using System;

public class SE_DampeningField : StatusEffect {
	private float lastTick;

	public SE_DampeningField(GameEntity parent, GameEntity caster) : base (parent, caster) {
		this.duration = 0f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.dampeningField;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_DampeningField";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Has a 2% chance to remove a radiation based status effect from the entity every second.");      
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,true,false,false,false,false,true,false,false,false,false,false,false,false,false);  
		this.statusEffectName = Language.GetTranslationByOriginal("Dampening Field");
		// The first check falls just over one second after construction, because the clock starts
		// here.
		this.lastTick = Time.time;
	}

	public override void Destroy() {
		base.Destroy();
	}
	
	public override void Process() {
		if (this.toBeRemoved){
			return;
		}
		
		base.Process();
		// A single long frame yields one roll, because lastTick jumps to the current time rather
		// than advancing by one second.
		if (Time.time - lastTick > 1f) {
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				// Integer Random.Range(0,100) returns 0 to 99, so only results 0 and 1 trigger the
				// removal.
				if (UnityEngine.Random.Range(0,100) < 2) {
					// The filter sets a different flag pattern from this effect's own group, so
					// the effect does not select itself.
					this.parentEntity.actualStatics.RemoveStatusEffectStrictGroupMatch(new StatusEffectGroupContainer(false,false,true,false,false,false,true,false,false,false,false,false,false,false,false,false));
				}
			}

			lastTick = Time.time;
		}
		

	}


	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_DampeningField(parent,caster);
	}

}
