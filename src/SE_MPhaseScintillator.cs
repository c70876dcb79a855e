using UnityEngine;

/// <summary>
/// Periodic aura that heals nearby crew other than the parent; duration 0 means it has no time
/// limit.
/// </summary>
public class SE_MPhaseScintillator : StatusEffect {
	private float tickAmount;
	private float nextTick;
	

	public SE_MPhaseScintillator(GameEntity parent, GameEntity caster, float tick) : base(parent, caster) {
		this.effectType = StatusEffectType.mphaseScintillator;
		this.stackAmount = 1;
		this.tickAmount = tick;
		this.duration = 0f;
		this.effectGlobalStacking = true;
		this.statusEffectIconName = "SEIcon_MPhaseScintillator";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,true,false,false,true,true,false,false,false,false,true,false,false);
		this.statusEffectName = Language.GetTranslationByOriginal("M-Phase Scintillator");
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Heals nearby allies for {0} on random intervals."), green + tick.ToString("N0") + white);
		AddStatusEffectGroupsToDescription();
	}
	
	private float GetNextTickTime() {
		// Next heal comes 1 to 12 seconds later, sum of two uniform ranges, so middle values are
		// more likely.
		return Time.time + 1f + Random.Range(0f,7f) + Random.Range(0f,4f);
	}
	
	public override void Process() {
		base.Process();
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}
		// nextTick starts at 0, so the first heal happens on the first server update.
		if(Time.time > this.nextTick) {
			this.nextTick = this.GetNextTickTime();	
			if (this.tickAmount > 0) {
				float healAmount = this.tickAmount;
				// Caster's aura multiplier adds on top; tick 10 with multiplier 0.2 heals 12.
				healAmount *= (1f + this.casterEntity.actualStatics.TotalAuraEffectMultiplier());
				foreach(GameEntity g_crew in MonoSingleton<LandingPartyHandler>.instance.crew) {
					if (g_crew != this.parentEntity) {
						// Nearby means within 0.7 units horizontally; vertical distance is
						// ignored.
						if ((Mathf.Abs(g_crew.transform.position.x - this.parentEntity.transform.position.x)<0.7f && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)) {
            				g_crew.OnHeal(this.casterEntity,healAmount,false,false,false);
            			}	
					}
				}
			}
		}
		
		// Skipped while duration is 0; otherwise expires after the set duration.
		if (this.duration != 0 && this.timeSinceStartup > this.duration){
			this.toBeRemoved = true;
			return;
		}
		// Also ends when its carrier dies.
		if (this.parentEntity.dead) {
			this.toBeRemoved = true;
		}
	}
	
	public override void Serialize(NetPacket p){
		base.Serialize(p);
		p.Write(this.tickAmount);
	}
	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		float t_tickAmount = p.ReadFloat();
		return new SE_MPhaseScintillator(parent, caster, t_tickAmount);
	}
}
