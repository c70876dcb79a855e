/// <summary>
/// Grants a fire-rate buff through StatMultiplyEffect, passing 10 and one multiplier for the
/// entity's fireRateMultiplier stat. The multiplier depends on the caster: 1.5 for an NPC, 1.2 for
/// a player caster with marine_X achieved, and otherwise 1, which leaves the rate unchanged.
/// Process flags removal once timeSinceStartup exceeds duration.
/// </summary>
public class SE_Frenzy : StatMultiplyEffect
{
    public SE_Frenzy(GameEntity parent, GameEntity caster) : base(parent, caster, 10f, new float[]
    {
        (caster.isNPC ? 1.5f : (caster.techs.marine_X.achieved ? 1.2f : 1f))
    }, new StatusModifyEffect[]
    {
        parent.actualStatics.fireRateMultiplier
    })
    {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.frenzy;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Frenzy";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Frenzy");
        effectPrefab = MonoSingleton<EffectContainer>.instance.frenzyPrefab;
        statusEffectDescription = Language.GetTranslationByOriginal("Blocks incapacitating status effects for 10 seconds.");
        // The 20% line is chosen whenever the caster is not an NPC or has marine_X achieved. The
        // 50% line is chosen only for an NPC caster without marine_X.
        if (!caster.isNPC || caster.techs.marine_X.achieved)
        {
            statusEffectDescription += Language.GetTranslationByOriginal("Increases attack/fire rate by 20%.");
        }
        else if (caster.isNPC)
        {
            statusEffectDescription += Language.GetTranslationByOriginal("Increases attack/fire rate by 50%.");
        }
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Frenzy(parent, caster);
    }
}
