/*
 * Represents standing in a toxic gas cloud, dealing corrosion damage for a given duration without
 * global stacking. A second constructor scales the per-tick damage by an event level. Process
 * advances its own timers, applies damage each tick interval on non-client peers, and flags
 * removal after the duration. Serialize sends the tick amount and duration, and Deserialize reads
 * them back.
 */
using UnityEngine;

public class SE_PoisonousGas : SE_HealthOverTime
{
	public SE_PoisonousGas(GameEntity parent, GameEntity caster, float tick, float effectDuration) : base(parent, caster, tick, effectDuration, 1f, DamageType.corrosion)
	{
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
        this.statusEffectIconName = "SEIcon_PoisonousGas";
		this.effectType = StatusEffectType.poisonousGas;
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, true, false, 
            false, false, false, 
            false, true, false, false, 
            false, false, false, false,
            true, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Poisonous Gas");
		string damageText = red + tick.ToString() + white;
		this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Inside toxic gas cloud! Taking {0} amount of corrosion damage per second. Lasts for {1}s."),
                damageText, effectDuration.ToString());
        this.effectPrefab = MonoSingleton<EffectContainer>.instance.poisonousGasPrefab;
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.poisonPrefab;
	}
    /// <summary>
    /// Multiplies the damage before the main constructor runs, so the description shows the scaled
    /// value. For example, tick 3 at eventLevel 2 deals 6 per tick, and eventLevel 0 deals 0.
    /// </summary>
    public SE_PoisonousGas(GameEntity parent, GameEntity caster, float tick, float effectDuration, int eventLevel) : this(parent, caster, tick*eventLevel, effectDuration)
	{
	}
	

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		this.bkb += Time.deltaTime;
		base.timeSinceStartup += Time.deltaTime;
		// Resetting bkb to zero drops the time past the threshold, so ticks can drift a little
		// later than 1/ticksPerSecond.
		if (this.bkb > 1f / this.ticksPerSecond)
		{
			this.bkb = 0f;
			// The only gate on damage here is that this peer is not a client; no liveness check is
			// made.
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				this.parentEntity.OnDamage(this.casterEntity, null, this.tickAmount, this.damageType, false, true, null);
			}
		}
		if (base.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
			return;
		}
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        // tickAmount already includes any eventLevel scaling, and Deserialize uses the
        // four-argument constructor, so the level is not applied a second time.
        p.Write(tickAmount);
        p.Write(duration);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_PoisonousGas(parent, caster, tick, duration);
    }
}
