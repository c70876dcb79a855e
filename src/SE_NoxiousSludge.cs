/*
 * Corrosion damage over time with stackAmount 3. It is built on SE_HealthOverTime but runs its own
 * tick loop, and it sends its tick amount and duration over the network.
 */
using UnityEngine;

public class SE_NoxiousSludge : SE_HealthOverTime
{
	public SE_NoxiousSludge(GameEntity parent, GameEntity caster, float tick, float effectDuration) : base(parent, caster, tick, effectDuration, 1f, DamageType.corrosion)
	{
		this.stackAmount = 3;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_NoxiousSludge";
		this.effectType = StatusEffectType.noxiousSludge;
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, false, false, false, false, false, false, true, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Noxious Sludge");
		// The shown total is tick × duration; for example, tick 5 over 6 s reads 30.
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} corrosive damage in {1} s per application."), red + (tick * effectDuration).ToString("N0") + white, blue + effectDuration + white);
		base.AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.poisonPrefab;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		// Replaces base.Process: bkb collects the time elapsed since the last tick, alongside the
		// overall timer.
		this.timeSinceStartup += Time.deltaTime;
		this.bkb += Time.deltaTime;
		if (this.bkb > 1f / this.ticksPerSecond)
		{
			// Reset to zero, so time past the threshold is not carried into the next tick.
			this.bkb = 0f;
			// Only non-clients apply the damage, and only while the victim is alive; the timers
			// still run everywhere.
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
		p.Write(this.tickAmount);
		p.Write(this.duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick = p.ReadFloat();
		float effectDuration = p.ReadFloat();
		return new SE_NoxiousSludge(parent, caster, tick, effectDuration);
	}
}
