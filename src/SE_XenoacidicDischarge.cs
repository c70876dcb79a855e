/*
 * Corrosive damage over time with a caller-set tick amount and duration. Process does not call
 * base.Process; it advances the timer itself, expires at or after the duration, and deals a tick
 * on the server whenever the accumulator passes one tick interval. The tick and duration are
 * written in the same order that Deserialize reads them.
 */
using UnityEngine;

public class SE_XenoacidicDischarge : SE_HealthOverTime
{
    public SE_XenoacidicDischarge(GameEntity parent, GameEntity caster, float tick, float effectDuration) : base(parent, caster, tick, effectDuration, 1f, DamageType.corrosion)
	{
		stackAmount = 1;
        effectGlobalStacking = false;
		statusEffectIconName= "SEIcon_ToxicResidue";
		effectType = StatusEffectType.xenoacidicDischarge;
		statusEffectGroup= new StatusEffectGroupContainer( false, true, false, false, false, false, true, false, false, false, false, false, false, false, true, false );
		statusEffectName= Language.GetTranslationByOriginal("Xenoacidic Discharge");
        // The text shows total damage as tick times duration; for example, 12 per tick over 5
        // seconds reads 60.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Causes massive corrosive damage ({0} over {1} seconds)."), red + (tick * effectDuration).ToString("N0") + white, blue + effectDuration + white);
		AddStatusEffectGroupsToDescription();
		indicatorPrefab = EffectContainer.instance.poisonPrefab;
	}

    /// <summary>
    /// Like the base class, this override marks the effect for removal after its duration.
    /// </summary>
    public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
		timeSinceStartup += Time.deltaTime;
		// Expiry is checked before damage, so no tick lands on the frame the duration is reached.
		// Because the test is >=, the effect ends at exactly the duration.
		if (timeSinceStartup >= duration)
		{
			toBeRemoved = true;
			return;
		}
		bkb += Time.deltaTime;
		if (bkb > 1f / ticksPerSecond)
		{
			bkb = 0.0f;
			if (!NetworkManager.instance.isClient && !parentEntity.dead)
			{
				parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false, true, null);
			}
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(tickAmount);
		p.Write(duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick = p.ReadFloat();
		float duration = p.ReadFloat();
		
		return new SE_XenoacidicDischarge(parent, caster, tick, duration);
	}
}
