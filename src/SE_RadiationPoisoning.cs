/*
 * Radiation damage over time with stackAmount 30. It uses the same hand-written tick loop as the
 * other SE_HealthOverTime effects here and sends its tick amount and duration over the network.
 */
using UnityEngine;

public class SE_RadiationPoisoning : SE_HealthOverTime
{
	public SE_RadiationPoisoning(GameEntity parent, GameEntity caster, float tick, float effectDuration) : base(parent, caster, tick, effectDuration, 1f, DamageType.radiation)
	{
		this.stackAmount = 30;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_RadiationPoisoning";
		this.effectType = StatusEffectType.radiationPoisoning;
		this.statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, true, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Radiation Poisoning");
		// The description shows tick × duration per application; for example, tick 3 over 8 s
		// reads 24.
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} radiation damage in {1} s per application (stacks up to 30 times)."), red + (tick * effectDuration).ToString("N0") + white, blue + effectDuration + white);
		base.AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.radiationDotPrefab;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		this.timeSinceStartup += Time.deltaTime;
		this.bkb += Time.deltaTime;
		// bkb times the gap between ticks; after a tick it restarts from zero, dropping any
		// overshoot.
		if (this.bkb > 1f / this.ticksPerSecond)
		{
			this.bkb = 0f;
			// Damage is applied only by non-clients and is skipped once the victim is dead.
			if (!this.parentEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				this.parentEntity.OnDamage(this.casterEntity, null, this.tickAmount, this.damageType, false, true, null);
			}
		}
		if (this.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// Written as tick amount, then duration; Deserialize must read them back in that order.
		p.Write(this.tickAmount);
		p.Write(this.duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick = p.ReadFloat();
		float effectDuration = p.ReadFloat();
		return new SE_RadiationPoisoning(parent, caster, tick, effectDuration);
	}
}
