/*
 * Applies a corrosion damage-over-time effect to entities that are not mechanical, robot, turret
 * or drone types. Process runs each frame: it advances its own timers without calling
 * base.Process, applies one damage tick each time the tick timer passes the tick interval, and
 * flags the effect for removal once the run time exceeds the duration. Damage is dealt only where
 * the NetworkManager is not a client. Serialize writes the tick amount and duration, and
 * Deserialize reads them back in the same order.
 */
using UnityEngine;

public class SE_BiocidalToxicant : SE_HealthOverTime
{
	/// <summary>
	/// The 12f passed to the base matches the "Lasts for 12s" text below, so callers cannot set the
	/// duration. The tick value is shown in the description as the damage per second.
	/// </summary>
	public SE_BiocidalToxicant(GameEntity parent, GameEntity caster, float tick) : base(parent, caster, tick, 12f, 1f, DamageType.corrosion)
	{
		this.stackAmount = 1;
		this.effectGlobalStacking = true;
        this.statusEffectIconName = "SEIcon_BiocidalToxicant";
		this.effectType = StatusEffectType.biocidalToxicant;
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, true, 
            true, false, false, false,
            false, false, false, false,
            true, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Biocidal Toxicant");
		string damageText = red + tick.ToString() + white;
		this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Decreases effectiveness of heals by 50%. Does {0} amount of corrosive damage per second. Lasts for 12s."),
                damageText);
        this.effectPrefab = MonoSingleton<EffectContainer>.instance.nerveGasEffect;
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.healDebuffPrefab;

        // The field initializer below runs before this constructor body, so this assignment
        // decides the final value. An entity of any one of the four listed types never takes
        // damage from this effect.
        isAllowedToDamage = !parentEntity.IsType(GameEntityType.mechanical) &&
                            !parentEntity.IsType(GameEntityType.robot) &&
                            !parentEntity.IsType(GameEntityType.turret) &&
                            !parentEntity.IsType(GameEntityType.drone);
	}
    private bool isAllowedToDamage = true;
	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.timeSinceStartup += Time.deltaTime;
		this.bkb += Time.deltaTime;
		// With ticksPerSecond of 2, a tick fires once bkb exceeds 0.5s. Resetting bkb to zero
		// drops any time past that threshold, so intervals can run a little longer than
		// 1/ticksPerSecond.
		if (this.bkb > 1f / this.ticksPerSecond)
		{
			this.bkb = 0f;
			// Damage is applied only on a non-client peer and only while the parent is alive. The
			// tick timer still resets on clients and on excluded entity types.
			if (!this.parentEntity.dead && this.isAllowedToDamage && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				this.parentEntity.OnDamage(this.casterEntity, null, this.tickAmount, this.damageType, false, true, null);
			}
		}
		// Expiry is checked after the tick, so a final tick can land on the same frame the effect
		// is flagged. Later calls return at the toBeRemoved check at the top.
		if (base.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
			return;
		}
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }
    /// <summary>
    /// Reads the two floats in the same order Serialize wrote them.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_BiocidalToxicant(parent, caster, tick);
    }
}
