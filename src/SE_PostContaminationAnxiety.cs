/*
 * Radiation-typed effect that drains morale instead of health on each tick for the given duration.
 * It can be countered back onto its caster or spread to other entities with the same tick amount
 * and duration.
 */
using UnityEngine;

public class SE_PostContaminationAnxiety : SE_HealthOverTime
{
	public SE_PostContaminationAnxiety(GameEntity parent, GameEntity caster, float tick, float effectDuration) : base(parent, caster, tick, effectDuration, 1f, DamageType.radiation)
	{
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_PostContaminationAnxiety";
		this.effectType = StatusEffectType.postContaminationAnxiety;
		this.statusEffectGroup = new StatusEffectGroupContainer(false, false, true, true, false, false, true, false, false, false, false, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Post-Contamination Anxiety");
		// The morale total shown is tick × duration; for example, 2 per tick over 10 s reads 20.
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases {0} morale in {1} s."), red + (tick * effectDuration).ToString("N0") + white, blue + effectDuration + white);
		base.AddStatusEffectGroupsToDescription();
	}

	protected override StatusEffect CounterConstructor()
	{
		// Caster and victim swap: the counter drains the original caster's morale with the same
		// tick amount and duration.
		return new SE_PostContaminationAnxiety(this.caster, this.parentEntity, this.tickAmount, this.duration);
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		this.timeSinceStartup += Time.deltaTime;
		this.bkb += Time.deltaTime;
		// Fires once bkb exceeds 1 / ticksPerSecond, then restarts from zero.
		if (this.bkb > 1f / this.ticksPerSecond)
		{
			this.bkb = 0f;
			// Unlike the damage variants, there is no client check here, so morale is also changed
			// on clients running this effect.
			if (!this.parentEntity.dead)
			{
				this.parentEntity.actualStatics.ModifyMorale(-this.tickAmount);
			}
		}
		if (this.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
	{
		return new SE_PostContaminationAnxiety(randomEntity, caster, this.tickAmount, this.duration);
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
		return new SE_PostContaminationAnxiety(parent, caster, tick, effectDuration);
	}
}
