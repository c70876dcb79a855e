/// <summary>
/// Ten-second buff that scales fire rate by 1.5 and both minimum and maximum damage by 1.25. Each
/// factor is paired with the stat at the same index, and Process only ends the effect when the
/// timer runs out.
/// </summary>
public class SE_BloodLust : StatMultiplyEffect
{
    public SE_BloodLust(GameEntity parent, GameEntity caster) : base(parent, caster, 10f, new float[] { 1.5f, 1.25f, 1.25f },
        new StatusModifyEffect[] { parent.actualStatics.fireRateMultiplier, parent.actualStatics.minDmgMultiplier, parent.actualStatics.maxDmgMultiplier})
	{
		effectType = StatusEffectType.bloodLust;
		stackAmount = 1;
        effectGlobalStacking= false;
		statusEffectIconName= "SEIcon_Frenzy";
		statusEffectGroup= new StatusEffectGroupContainer( false, false, false, true, false, false, false, true, true, false, false, false, false, false, false, true );
		statusEffectName= Language.GetTranslationByOriginal("Blood Lust");
		statusEffectDescription= Language.GetTranslationByOriginal("Increases attack speed and damage.");
		AddStatusEffectGroupsToDescription();
		indicatorPrefab = EffectContainer.instance.bloodlustPrefab;
    }

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

        base.Process();

		// The test is strictly greater, so the effect survives a frame where elapsed time equals
		// exactly ten seconds and ends on the next one.
		if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
		}

	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// No fields are read, because the constructor restores the fixed factors and duration.
		return new SE_BloodLust(parent, caster);
	}
}
