/*
 * Applies a physical damage-over-time effect. Casters that are not NPCs and have the
 * algOptNewcomAgent tech get double the duration. Process advances its own timers without calling
 * base.Process, deals one damage tick each interval on non-client peers while the parent is alive,
 * and flags removal after the duration. Serialize sends the undoubled duration and the tick
 * amount, which Deserialize feeds back into the constructor.
 */
using UnityEngine;

public class SE_NerveGas : SE_HealthOverTime
{
    private float givenDuration;

	public SE_NerveGas(GameEntity parent, GameEntity caster, float tick, float effectDuration) : base(parent, caster, tick, effectDuration, 1f, DamageType.physical)
	{
		this.stackAmount = 1;
		this.effectGlobalStacking = true;
        this.statusEffectIconName = "SEIcon_Nervegas";
		this.effectType = StatusEffectType.nerveGas;
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, true, 
            true, false, false, false, 
            false, false, false, false,
            true, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Nerve Gas");
        // The doubled duration is the one the description shows. The given duration is kept for
        // Serialize, as a client rebuilding the effect doubles it the same way.
        givenDuration = effectDuration;
        // The caster must be non-null here. For example, a 6s effect from a qualifying player
        // caster becomes 12s, and the description shows 12.
        if(!caster.isNPC && caster.techs.algOptNewcomAgent.achieved){
            duration *= 2f;
        }
		string damageText = red + tick.ToString() + white;
		this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Decreases movement speed, reloading speed and fire rate by 40%. Does {0} amount of physical damage per second. Lasts for {1}s."),
                damageText, duration.ToString());
        this.effectPrefab = MonoSingleton<EffectContainer>.instance.nerveGasEffect;
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.nerveGasPrefab;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.timeSinceStartup += Time.deltaTime;
		this.bkb += Time.deltaTime;
		// Resetting bkb to zero discards leftover time, so intervals can run slightly longer than
		// 1/ticksPerSecond.
		if (this.bkb > 1f / this.ticksPerSecond)
		{
			this.bkb = 0f;
			// Damage is dealt only by non-client peers and skips a dead parent, but the tick timer
			// resets either way.
			if (!this.parentEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				this.parentEntity.OnDamage(this.casterEntity, null, this.tickAmount, this.damageType, false, true, null);
			}
		}
		// Compares against the possibly doubled duration, not givenDuration.
		if (base.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
			return;
		}
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(givenDuration);
    }
    /// <summary>
    /// Reads tick then duration, matching Serialize, and runs the constructor again so the doubling
    /// is recomputed on this side.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_NerveGas(parent, caster, tick, duration);
    }
}
