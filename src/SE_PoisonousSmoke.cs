/*
 * Deals physical damage at the base tick interval while the parent stays inside a smoke gas trap's
 * range. It ends when the parent leaves that range or the trap raises OnDestroySelf. Process
 * returns on clients before touching any timer. On a client, therefore, bkb and timeSinceStartup
 * stay still, and the range check never runs.
 */
using UnityEngine;

public class SE_PoisonousSmoke : SE_HealthOverTime {
    private TrapSmokeFlyGas gasTrap;

    public SE_PoisonousSmoke (GameEntity parent, GameEntity caster, float tick, TrapSmokeFlyGas trap) : base (parent,caster,tick,0,1,DamageType.physical) {
		
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_PoisonousSmoke";
		this.effectType = StatusEffectType.poisonousSmoke;
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,true,false,false,false,false,false,false,false,true,false);
		this.statusEffectName = Language.GetTranslationByOriginal("Poisonous Smoke");
		// The description formats the tick with N0, so a value of 2.6 shows as 3.
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Entity is inside a poisonous smoke cloud, which causes {0} damage per second."),red + tickAmount.ToString("N0") + white);
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.poisonPrefab;

		// A null trap skips both the OnDestroySelf subscription and the range check in Process.
		if (trap != null) {
			this.gasTrap = trap;
			gasTrap.OnDestroySelf += this.OnTrapDestroy;
		}
		
	}
	
	public override void Process() {
		if (this.toBeRemoved){
			return;
		}
		
		// Clients stop here, so on a client only the OnTrapDestroy handler can set toBeRemoved.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}
		
		this.bkb += Time.deltaTime;
		this.timeSinceStartup += Time.deltaTime;
		// bkb is zeroed on each hit, so time beyond 1/ticksPerSecond is discarded rather than
		// carried over.
		if (this.bkb > 1f/this.ticksPerSecond) {
			this.bkb = 0f;
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient ){
				this.parentEntity.OnDamage(this.casterEntity,null,this.tickAmount,this.damageType,false,true,null);
			}
		}
		if (this.gasTrap != null && !this.gasTrap.IsInTrapRange(this.parentEntity)) {
			this.toBeRemoved = true;
		}
	}

	private void OnTrapDestroy(Trap trap) {
		this.toBeRemoved = true;
	}
	
	/// <summary>
	/// Order must match Deserialize; the trap id is written last and read as a byte, the invalid
	/// id when there is no trap.
	/// </summary>
	public override void Serialize(NetPacket p){
		base.Serialize(p);
		p.Write(this.tickAmount);
		p.Write(this.gasTrap != null ? this.gasTrap.id : NetObject.InvalidID);
	}
	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		float t_tick = p.ReadFloat();
		byte b_gasTrap = p.ReadByte();
		// The as cast gives null when the looked-up object is not a TrapSmokeFlyGas, and the
		// constructor then skips the subscription.
		TrapSmokeFlyGas t_backupGasTrap = Singleton<NetObjectManager<Trap>>.instance.GetObject(b_gasTrap) as TrapSmokeFlyGas;
		return new SE_PoisonousSmoke(parent,caster,t_tick,t_backupGasTrap);
	}
}
