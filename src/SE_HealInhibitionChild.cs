/*
 * The per-target half of the heal inhibition aura. It stores the amount it was given, and each
 * Process removes it once the target leaves the caster's horizontal range, or the caster dies, is
 * disabled or no longer carries a heal inhibition aura. Its Process does not call the base
 * Process.
 */
using UnityEngine;

public class SE_HealInhibitionChild : AuraEffectChild
{
	float inhibitionAmount;

	public SE_HealInhibitionChild(GameEntity parent, GameEntity caster, float auraRange, float inhibAmount) : base(parent, caster, auraRange)
	{
		effectType = StatusEffectType.healInhibitionChild;

		stackAmount = 1;
		effectGlobalStacking = true;

		statusEffectIconName = "SEIcon_Catatonic";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, false, false, false, false, false, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Heal Inhibition");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Healing effectiveness is reduced by {0}."), (100.0f * inhibAmount).ToString("N0") + "%");

		inhibitionAmount = inhibAmount;

		useHorizontalDistance = true;
	}

	public float amount
	{
		get
		{
			return inhibitionAmount;
		}
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		// Only x positions count: with range 3, the caster at x 10 and the target at x 13.5, the
		// gap of 3.5 ends the effect.
		float dist = Mathf.Abs(parentEntity.transform.position.x - casterEntity.transform.position.x);
		if (dist > range || casterEntity.dead || casterEntity.disabled || !casterEntity.actualStatics.HasDebuffOfType(StatusEffectType.healInhibitionAura))
		{
			toBeRemoved = true;
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(range);
		p.Write(inhibitionAmount);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Reads range and then amount, the order in which Serialize writes them.
		float auraRange = p.ReadFloat();
		float inhibAmount = p.ReadFloat();

		return new SE_HealInhibitionChild(parent, caster, auraRange, inhibAmount);
	}
}
