/// <summary>
/// Buffs an entity for 5 seconds by passing one multiplier to the base stat effect for both its
/// fire rate and reload time stats. The effect ends early whenever the entity also carries a
/// rapidFire effect, so the two are not kept together.
/// </summary>
public class SE_BurstAttack : StatMultiplyEffect
{
	float multiplier;

	public SE_BurstAttack(GameEntity parent, GameEntity caster, float multiplier) : base(parent, caster, 5.0f, new float[] {multiplier, multiplier}, new StatusModifyEffect[] {parent.actualStatics.fireRateMultiplier, parent.actualStatics.reloadTimeMultiplier})
	{
		effectType = StatusEffectType.burstAttack;
		stackAmount = 1;
		effectGlobalStacking = false;
		statusEffectIconName = "SEIcon_BurstAttack";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, true, false, false, true, true, false,
			false, false, false, false, false, true);
		statusEffectName = Language.GetTranslationByOriginal("Burst Attack");

		this.multiplier = multiplier;
		// The shown percentage is 100 × (1 − multiplier); a multiplier of 0.8 shows 20.
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases attack rate and reload time by {0}%."), red + (100.0f * (1.0f - multiplier)).ToString("N0") + white);
	}

	public override void Process()
	{
		base.Process();

		if (parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.rapidFire))
		{
			toBeRemoved = true;
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// Only the multiplier is appended; Deserialize reads it back and rebuilds the stat lists
		// from the parent.
		p.Write(multiplier);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float multiplier = p.ReadFloat();

		return new SE_BurstAttack(parent, caster, multiplier);
	}
}
