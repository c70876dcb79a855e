/*
 * Deals fire damage at each tick while the parent stays within a trap's range. It ends when the
 * parent leaves that range or the trap raises OnDestroySelf. Serialize writes the tick amount and
 * the trap id. Deserialize looks the trap up by that id in NetObjectManager<Trap> and passes it to
 * the constructor.
 */
using UnityEngine;

public class SE_FireTrap : SE_HealthOverTime {
	private Trap fireTrap;
	
	
	/// <summary>
	/// The base gets a duration of 0, and Process here never compares against the duration, so only
	/// the trap checks end the effect.
	/// </summary>
	public SE_FireTrap (GameEntity parent, GameEntity caster, float tick,Trap trap) : base (parent,caster,tick,0,1,DamageType.fire) {
		
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_Burning";
		this.effectType = StatusEffectType.fireTrap;
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,true,false,false,false,true,false,false,false,false,false,false,false,true,false);
		this.statusEffectName = Language.GetTranslationByOriginal("Fire");
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Walking on fire causes {0} fire damage per second."),red + tick.ToString() + white);
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.burnPrefab;
		// With a null trap, no handler is registered and the range check in Process is skipped.
		if (trap != null) {
			this.fireTrap = trap;
			// The event subscription lets the trap reach this effect, and OnTrapDestroy flags
			// removal when the trap destroys itself.
			fireTrap.OnDestroySelf += this.OnTrapDestroy;
		}
	}
	
	public override void Process() {
		if (this.toBeRemoved){
			return;
		}
		this.bkb += Time.deltaTime;
		this.timeSinceStartup += Time.deltaTime;
		if (this.bkb > 1f/this.ticksPerSecond) {
			this.bkb = 0f;
			// Only non-clients apply damage; clients still advance bkb and timeSinceStartup.
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient){
				this.parentEntity.OnDamage(this.casterEntity,null,this.tickAmount,this.damageType,false,true,null);
			}
		}
		
		// The range check runs every frame, not only on damage ticks, so leaving the fire ends the
		// effect at once.
		if (this.fireTrap != null && !this.fireTrap.IsInTrapRange(this.parentEntity)) {
			this.toBeRemoved = true;
		}
	}
	
	private void OnTrapDestroy(Trap trap) {
		this.toBeRemoved = true;
	}

	public override void Serialize(NetPacket p){
		base.Serialize(p);
		p.Write(this.tickAmount);
	    p.Write(this.fireTrap.id);
	}
	
	/// <summary>
	/// The trap id is read as a single byte after the tick float.
	/// </summary>
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		float t_tick = p.ReadFloat();
		byte b_fireTrap = p.ReadByte();
		Trap t_backupFireTrap = Singleton<NetObjectManager<Trap>>.instance.GetObject(b_fireTrap);
		return new SE_FireTrap(parent,caster,t_tick,t_backupFireTrap);
	}
	
}
