/*
 * Deals corrosion damage to the parent at a fixed tick interval until its duration runs out.
 * Process replaces the base version entirely with its own timer pair: bkb measures time since the
 * last hit, and timeSinceStartup measures time since the start. Tick amount and duration are the
 * extra fields sent over the network.
 */
using UnityEngine;

public class SE_ChemicalBurns : SE_HealthOverTime {
	public SE_ChemicalBurns (GameEntity parent, GameEntity caster, float tick, float effectDuration) : base (parent,caster,tick,effectDuration,1,DamageType.corrosion) {
		this.stackAmount = 1;
		this.effectGlobalStacking = true;
		this.statusEffectIconName = "SEIcon_Burning";
		this.effectType = StatusEffectType.chemicalBurns;
		this.statusEffectGroup = new StatusEffectGroupContainer(false,true,false,false,false,false,true,false,false,false,false,false,false,false,true,false);
		this.statusEffectName = Language.GetTranslationByOriginal("Chemical Burns");
		// The shown total is tick times effectDuration; for example, 4 and 2.5 give 10.
		string colorValue = red + (tick * effectDuration).ToString("N0") + white;
		string colorValue2 = blue + effectDuration + white;
		this.statusEffectDescription = string.Format("Does {0} fire damage in {1} s.",colorValue,colorValue2);
		AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.burnPrefab;
		
		this.effectPrefab = MonoSingleton<EffectContainer>.instance.nerveGasEffect;
		
	}
	
	public override void Process() {
		if (!this.toBeRemoved){
			this.timeSinceStartup += Time.deltaTime;
			// bkb is set back to zero on each hit instead of being reduced, so time beyond the
			// interval is dropped.
			this.bkb += Time.deltaTime;
			if (this.bkb > 1f/this.ticksPerSecond) {
				this.bkb = 0f;
				// Damage is dealt only when this instance is not a client, and only to a living
				// parent. Clients still advance both timers, so they reach removal too.
				if (!this.parentEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
					this.parentEntity.OnDamage(this.casterEntity,null,this.tickAmount,this.damageType,false,true,null);
				}
				
			}
			// Removal is checked after the tick, so the frame that passes the duration can still
			// deal one hit.
			if (this.timeSinceStartup > this.duration){
				this.toBeRemoved = true;
			}
		}
	}
	
	/// <summary>
	/// Writes tick, then duration; Deserialize reads them in that order.
	/// </summary>
	public override void Serialize(NetPacket p){
		base.Serialize(p);
		p.Write(this.tickAmount);
		p.Write(this.duration);
	}
	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		float t_tick = p.ReadFloat();
		float t_duration = p.ReadFloat();
		return new SE_ChemicalBurns(parent,caster,t_tick,t_duration);
	}
}
