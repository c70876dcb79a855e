/*
 * Bleed-style health-over-time effect lasting 15 seconds. On each tick it damages its parent by
 * the tick amount, but only while the parent is alive and walking, and only where the local peer
 * is not a client. Process handles ticking and expiry itself. Only the tick amount is serialized,
 * because the duration is fixed by the constructor.
 */
using UnityEngine;

public class SE_BoneSpikes : SE_HealthOverTime
{
	public SE_BoneSpikes(GameEntity parent, GameEntity caster, float tick)
		: base(parent, caster, tick, 15f, 1f, DamageType.physical)
	{
		stackAmount = 1;
		effectGlobalStacking = false;
		statusEffectIconName = "SEIcon_BoneSpikes";
		effectType = StatusEffectType.boneSpikes;
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false, false, false, false, false, true, false);
		statusEffectName = Language.GetTranslationByOriginal("Bone Spikes");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} physical damage every second while walking. Lasts 15 seconds."), red + tick + white);
		AddStatusEffectGroupsToDescription();
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.bleedPrefab;
	}

	protected override StatusEffect CounterConstructor()
	{
		return new SE_BoneSpikes(caster, parentEntity, tickAmount);
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
		timeSinceStartup += Time.deltaTime;
		bkb += Time.deltaTime;
		// bkb accumulates frame time and is reset to 0 once it passes 1/ticksPerSecond. Any
		// surplus past the interval is dropped rather than carried over, so a frame 0.3 seconds
		// over the interval does not shorten the next one.
		if (bkb > 1f / ticksPerSecond)
		{
			bkb = 0f;
			if (!parentEntity.dead && !NetworkManager.instance.isClient && parentEntity.walking)
			{
				parentEntity.OnDamage(casterEntity, null, tickAmount, damageType);
			}
		}
		if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
	{
		return new SE_BoneSpikes(randomEntity, caster, tickAmount);
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(tickAmount);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick = p.ReadFloat();
		return new SE_BoneSpikes(parent, caster, tick);
	}
}
