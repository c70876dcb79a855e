/*
 * Sets duration to 0 and never flags itself for removal in Process. About once a second it rolls
 * for a 2% chance to remove status effects that match a corrosion-group filter. Only a non-client
 * instance rolls and removes. Every side moves lastTick forward, so the timing stays close to one
 * second.
 */
using UnityEngine;
using System;

public class SE_DilutorComplex : StatusEffect {
	private float lastTick;

	public SE_DilutorComplex(GameEntity parent, GameEntity caster) : base (parent, caster) {
		this.duration = 0f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.dilutorComplex;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_DilutorComplex";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Has a 2% chance to remove a corrosion based status effect from the entity every second.");      
		this.statusEffectGroup = new StatusEffectGroupContainer(false,true,false,false,false,false,false,true,false,false,false,false,false,false,false,false);  
		this.statusEffectName = Language.GetTranslationByOriginal("Dilutor Complex");
		// Starting the clock at construction delays the first roll by a little over one second.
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
		// A long stall still gives only one roll, because lastTick is set to the current time
		// instead of stepping by one second.
		if (Time.time - lastTick > 1f) {
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				// The int overload of Random.Range yields 0 to 99, so 2 of the 100 values pass.
				if (UnityEngine.Random.Range(0,100) < 2) {
					// This filter's flags differ from the effect's own group, so the effect is not
					// among those it removes.
					this.parentEntity.actualStatics.RemoveStatusEffectStrictGroupMatch(new StatusEffectGroupContainer(false,true,false,false,false,false,true,false,false,false,false,false,false,false,false,false));
				}
			}

			lastTick = Time.time;
		}
		

	}


	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_DilutorComplex(parent,caster);
	}

}
