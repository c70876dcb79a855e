/*
 * Deals physical damage once per second while the parent stays within a goo trap's range. It keeps
 * its own tickDamage and timeSinceLastTick fields rather than the base tick fields. The effect
 * ends when the parent leaves range or the trap raises OnDestroySelf. Tick damage, then the trap
 * id as a byte, travel over the network.
 */
using UnityEngine;

public class SE_FlyMindGoo : SE_HealthOverTime{
	private Trap goo;
	/// <summary>
	/// Holds the constructor's tick; it is used both for damage and for Serialize.
	/// </summary>
	private float tickDamage;
	/// <summary>
	/// This starts at 0, so the first hit lands one second after the effect begins, not at once.
	/// </summary>
	private float timeSinceLastTick;
	
	
	public SE_FlyMindGoo (GameEntity parent, GameEntity caster, float tick, Trap trap) : base (parent,caster,tick,0,1,DamageType.physical) {
		
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_FlymindGoo";
		this.effectType = StatusEffectType.flyMindGoo;
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,true,false,true,false,false,false,false,false,false,false,true,false);
		this.statusEffectName = Language.GetTranslationByOriginal("Fly Mind Goo");
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Walking on Fly Mind goo does {0} damage per second."),red + tick.ToString() + white);      
		
		this.tickDamage = tick;
		if (trap != null) {
			this.goo = trap;
			goo.OnDestroySelf += this.OnTrapDestroy;
		}
	}
	
	public override void Process (){
		if (this.toBeRemoved){
			return;
		}
		this.timeSinceLastTick += Time.deltaTime;
		this.timeSinceStartup += Time.deltaTime;
		// At 60 frames per second, with deltaTime near 0.0167, the hit lands on about the 60th
		// frame. Setting the field to zero drops any overshoot.
		if (this.timeSinceLastTick >= 1.0f) {
			this.timeSinceLastTick = 0f;
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient){
				// The damage type is fixed to physical here rather than read from damageType.
				this.parentEntity.OnDamage(this.casterEntity,null,this.tickDamage,DamageType.physical,false,true,null);
			}
		}
		
		// Checked every frame, so stepping out of the goo removes the effect straight away.
		if (this.goo != null && !this.goo.IsInTrapRange(this.parentEntity)) {
			this.toBeRemoved = true;
		}
	}
	
	private void OnTrapDestroy(Trap trap) {
		this.toBeRemoved = true;
	}
	
	public override void Serialize(NetPacket p){
		base.Serialize(p);
		p.Write(this.tickDamage);
	    p.Write(this.goo.id);
	}
	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		float t_tick = p.ReadFloat();
		byte b_goo = p.ReadByte();
		// The looked-up trap goes to the constructor, which skips the subscription if it is null.
		Trap t_backupGoo = Singleton<NetObjectManager<Trap>>.instance.GetObject(b_goo);
		return new SE_FlyMindGoo(parent,caster,t_tick,t_backupGoo);
	}

}
