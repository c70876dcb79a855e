/*
 * Sets duration to 0 and never flags itself for removal in Process. About once a second it rolls a
 * 2% chance to strip status effects that match a fire-group filter. The roll and the removal run
 * only when this instance is not a client. lastTick updates on every side, so the one-second
 * cadence holds everywhere.
 */
using UnityEngine;
using System;

public class SE_CoolingSystem : StatusEffect {
	private float lastTick;

	public SE_CoolingSystem(GameEntity parent, GameEntity caster) : base (parent, caster) {
		this.duration = 0f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.coolingSystem;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_CoolingSystem";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Has a 2% chance to remove a fire based status effect from the entity every second.");      
		this.statusEffectGroup = new StatusEffectGroupContainer(true,false,false,false,false,false,false,true,false,false,false,false,false,false,false,false);  
		this.statusEffectName = Language.GetTranslationByOriginal("Cooling System");
		// Because the clock starts at construction, the first roll comes a little over one second
		// after the effect is created.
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
		// Elapsed time is measured against Time.time, and lastTick is reset to the current time. A
		// long frame therefore gives one roll, not several.
		if (Time.time - lastTick > 1f) {
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				// With int arguments, Random.Range excludes 100 and returns 0 to 99. Only 0 and 1
				// pass, which is 2 in 100.
				if (UnityEngine.Random.Range(0,100) < 2) {
					this.parentEntity.actualStatics.RemoveStatusEffectStrictGroupMatch(new StatusEffectGroupContainer(true,false,false,false,false,false,true,false,false,false,false,false,false,false,false,false));
				}
			}

			lastTick = Time.time;
		}
		

	}


	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_CoolingSystem(parent,caster);
	}

}
