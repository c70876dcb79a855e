/*
 * Health-over-time effect lasting 60 seconds that, at random intervals, paralyzes its parent for 3
 * seconds and then damages it by the tick amount. Process runs the timing itself. Only the tick
 * amount is serialized, since the duration and interval are set in the constructor.
 */
using UnityEngine;

public class SE_LethalSpinalSpasms : SE_HealthOverTime
{
	public SE_LethalSpinalSpasms(GameEntity parent, GameEntity caster, float tick)
		: base(parent, caster, tick, 60f, 1f, DamageType.physical)
	{
		stackAmount = 1;
		effectGlobalStacking = false;
		statusEffectIconName = "SEIcon_LethalSpineSpasms";
		effectType = StatusEffectType.lethalSpinalSpasms;
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, true, true, false, false, false, true, false, false, false, true, false);
		statusEffectName = Language.GetTranslationByOriginal("Lethal Spinal Spasms");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} physical damage on random intervals and after each tick incapacitates for 3s."), red + tick.ToString("N0") + white);
		AddStatusEffectGroupsToDescription();
		// ticksPerSecond is 1 over a value from 4 to 12, so each wait lasts 4 to 12 seconds. For
		// example, a roll of 8 gives 0.125 per second and an 8-second wait. It is re-rolled after
		// every tick.
		ticksPerSecond = 1f / Random.Range(4f, 12f);
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.spasmPrefab;
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
		timeSinceStartup += Time.deltaTime;
		bkb += Time.deltaTime;
		if (bkb > 1f / ticksPerSecond)
		{
			bkb = 0f;
			ticksPerSecond = 1f / Random.Range(4f, 12f);
			// Neither the paralysis nor the damage is applied on a client or to a dead parent, but
			// the interval is still re-rolled.
			if (!parentEntity.dead && !NetworkManager.instance.isClient)
			{
				parentEntity.actualStatics.AddNewStatusEffect(new SE_Paralyzed(parentEntity, caster, 3f));
				parentEntity.OnDamage(casterEntity, null, tickAmount, damageType);
			}
		}
		if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(tickAmount);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick = p.ReadFloat();
		return new SE_LethalSpinalSpasms(parent, caster, tick);
	}
}
