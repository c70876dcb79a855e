/*
 * Health-over-time effect that, on each tick, damages its parent by the tick amount and heals the
 * caster by the health the parent actually lost. Process runs the ticking and expiry itself.
 * Serialize and Deserialize carry the tick amount and duration, so remote copies are rebuilt with
 * the same values.
 */
using UnityEngine;

public class SE_BloodTransfusion : SE_HealthOverTime
{
	public SE_BloodTransfusion(GameEntity parent, GameEntity caster, float tick, float effectDuration)
		: base(parent, caster, tick, effectDuration, 1f, DamageType.physical)
	{
		stackAmount = 1;
		effectGlobalStacking = true;
		statusEffectIconName = "SEIcon_BloodTransfusion";
		effectType = StatusEffectType.bloodTransfusion;
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false, false, false, false, false, true, false);
		statusEffectName = Language.GetTranslationByOriginal("Blood Transfusion");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Leeches {0} health from the target to the caster. Effect lasts for {0}s."), red + tick.ToString("N0") + white, effectDuration);
		AddStatusEffectGroupsToDescription();
	}

	/// <summary>
	/// Swaps the roles: the returned effect drains the original caster and heals the original
	/// parent, keeping the same tick amount and duration.
	/// </summary>
	protected override StatusEffect CounterConstructor()
	{
		return new SE_BloodTransfusion(caster, parentEntity, tickAmount, duration);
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
			// Health is sampled before the damage, so the heal equals the real loss. For example,
			// 100 before and 93 after heals the caster by 7, even if the tick amount was 10.
			float health = parentEntity.actualStatics.health;
			// Damage and heal run only when this peer is not a client, but the tints below run on
			// every peer.
			if (!NetworkManager.instance.isClient)
			{
				parentEntity.OnDamage(parentEntity, null, tickAmount, damageType);
				caster.OnHeal(parentEntity, health - parentEntity.actualStatics.health);
			}
			parentEntity.tintEntity.ApplyTintOverTime(Color.red, 0.75f, false, 1.2f, false, true);
			caster.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f, false, true);
		}
		if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
	{
		return new SE_BloodTransfusion(randomEntity, caster, tickAmount, duration);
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
		float effectDuration = p.ReadFloat();
		return new SE_BloodTransfusion(parent, caster, tick, effectDuration);
	}
}
