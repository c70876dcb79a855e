/*
 * Timed stat buffs and debuffs that adjust shared StatusModifyEffect values. StatModifyEffect adds
 * each modifyAmount[i] to modContainer[i].value in its constructor and subtracts it in
 * RemoveEffect. StatMultiplyEffect multiplies in Activate and divides in RemoveEffect. Both call
 * RemoveEffect from Process at expiry and from Destroy, and the effectRemoved flag makes the undo
 * happen only once. The SE_ classes build the arrays from their holder's stats and set the name,
 * icon and description.
 */
using UnityEngine;

public class StatModifyEffect : StatusEffect
{
    /// <summary>
    /// Parallel to modContainer: entry i is applied to modContainer[i], so this array must be at
    /// least as long as modContainer.
    /// </summary>
    protected float[] modifyAmount;
    protected StatusModifyEffect[] modContainer;
    /// <summary>
    /// Set once the modifiers are undone; it stops a second undo when both expiry and Destroy run.
    /// </summary>
    protected bool effectRemoved;

    public StatModifyEffect(GameEntity parent, GameEntity caster, 
        float effectDuration, float[] amount, StatusModifyEffect[] value) : base(parent, caster)
    {
        duration = effectDuration;
        timeSinceStartup = 0;
        modifyAmount = amount;
        modContainer = value;
        effectType = StatusEffectType.statModifyEffect;
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "lolicon";
        statusEffectName = Language.GetTranslationByOriginal("Generic Stat Modify Effect");
        // Applied at construction rather than in Activate, so the stat changes as soon as the
        // object exists. For example, amount 5 on a value of 20 makes it 25 until RemoveEffect
        // restores 20.
        for (var i = 0; i < modContainer.Length; i++)
        {
            modContainer[i].value += modifyAmount[i];
        }
        
    }
    
    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        // This method does not advance timeSinceStartup itself.
        base.Process();
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
            RemoveEffect();
            return;
        }
    }
    
    /// <summary>
    /// Undoes the modifier when the effect is destroyed before it expires. After an expiry,
    /// RemoveEffect has already run and this call does nothing.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
        RemoveEffect();
    }

    public void RemoveEffect()
    {
        if (!effectRemoved)
        {
            for (var i = 0; i < modContainer.Length; i++)
            {
                modContainer[i].value -= modifyAmount[i];
            }
            effectRemoved = true;
        }
    }
}


public class StatMultiplyEffect : StatusEffect
{
    protected float[] modifyAmount;
    protected StatusModifyEffect[] modContainer;
    protected bool effectRemoved;

    public StatMultiplyEffect(GameEntity parent, GameEntity caster, 
        float effectDuration, float[] amount, StatusModifyEffect[] value) : base(parent, caster)
    {
        duration = effectDuration;
        timeSinceStartup = 0;
        modifyAmount = amount;
        modContainer = value;
        effectType = StatusEffectType.statMultiplyEffect;
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "lolicon";
        statusEffectName = Language.GetTranslationByOriginal("Generic Stat Modify Effect");
    }

    public override void Activate()
    {
        base.Activate();
        // Applied on activation, unlike the additive version. For example, factor 1.5 on 20 gives
        // 30, and RemoveEffect divides it back to 20.
        for (var i = 0; i < modContainer.Length; i++)
        {
            modContainer[i].value *= modifyAmount[i];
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
            RemoveEffect();
            return;
        }
    }
    
    public override void Destroy()
    {
        base.Destroy();
        RemoveEffect();
    }

    /// <summary>
    /// Reverses the multiply by dividing each value by its factor, once.
    /// </summary>
    public void RemoveEffect()
    {
        if (!effectRemoved)
        {
            for (var i = 0; i < modContainer.Length; i++)
            {
                modContainer[i].value /= modifyAmount[i];
            }
            effectRemoved = true;
        }
    }
}


public class SE_StimpackInjection : StatModifyEffect
{
    private float speedBoost;
    /// <summary>
    /// If the caster has the seleOxidInhib tech, the stimpack also adds twice the holder's base
    /// stamina to its stamina modifier, which the description shows as a 200% bonus; for example,
    /// base stamina 30 adds 60. Without the tech, only speedBonus is added to speed. Duration is
    /// fixed at 20 s.
    /// </summary>
    public SE_StimpackInjection(GameEntity parent, GameEntity caster, float speedBonus)
        : base(parent, caster, 20f,
            caster.techs.seleOxidInhib.achieved ? new[] 
            {
                speedBonus, 
                2 * parent.actualStatics.baseStats.stamina
            } 
            : new[] 
            { 
                speedBonus 
            },
            caster.techs.seleOxidInhib.achieved ? new []
            {
                parent.actualStatics.speedStatusEffect,
                parent.actualStatics.staminaStatusEffect
            } 
            : new [] 
            {
                parent.actualStatics.speedStatusEffect
            }
        )
    {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.stimpackInjection;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_StimpackInjection";
        statusEffectName = Language.GetTranslationByOriginal("Stimpack Injection");
        statusEffectGroup = new StatusEffectGroupContainer(
            false,
            false,
            false,
            false,
            false,
            true,
            false,
            true,
            true,
            false,
            false,
            false,
            false,
            false, 
            false, 
            true
        );
        // The speed bonus is shown with one decimal, e.g. 5 displays as +5.0.
        string bonusString = "+[56C25B]" + speedBonus.ToString("N1") + white;
        string singleDescription = string.Format(Language.GetTranslationByOriginal("{0} bonus to speed."), bonusString);
        string multipleDescription = string.Format(Language.GetTranslationByOriginal("{0} bonus to speed and 200% bonus to base stamina."), bonusString);
        // Checks the caster's tech again here, so the description matches the arrays chosen in the
        // base call.
        statusEffectDescription = caster.techs.seleOxidInhib.achieved ? multipleDescription : singleDescription;
        AddStatusEffectGroupsToDescription();
        speedBoost = speedBonus;
        indicatorPrefab = EffectContainer.instance.speedBuffPrefab;
        effectCastPrefab = EffectContainer.instance.stimPackPrefab;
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
            RemoveEffect();
            return;
        }
    }

    /// <summary>
    /// Only speedBonus is sent. The receiver recomputes the stamina part from the caster's tech and
    /// the holder's base stamina as it sees them.
    /// </summary>
    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(speedBoost);
    }
    
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float speedBoost = p.ReadFloat();
        return new SE_StimpackInjection(parent, caster, speedBoost);
    }
}

public class SE_Weakness : StatModifyEffect
{
    private float effectAmount;

    /// <summary>
    /// The amount is negated before being added, so amount 4 lowers strength by 4 and RemoveEffect
    /// adds it back.
    /// </summary>
    public SE_Weakness(GameEntity parent, GameEntity caster, 
        float effectDuration, float amount)
        : base(parent, caster, effectDuration, new float[] { -amount },
        new StatusModifyEffect[] { parent.actualStatics.strengthStatusEffect})
    {
        effectType = StatusEffectType.weakness;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_Weakness";
        statusEffectGroup = new StatusEffectGroupContainer(
            false,
            false,
            false,
            false,
            true,
            false,
            true,
            false,
            true,
            false,
            false,
            false,
            false,
            false, 
            false, 
            true
        );
        statusEffectName = Language.GetTranslationByOriginal("Weakness");
        string amountString = red + amount.ToString("N0") + white;
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases strength by {0}."), amountString);
        AddStatusEffectGroupsToDescription();
        effectAmount = amount;
        indicatorPrefab = EffectContainer.instance.damageDebuffPrefab;
    }

    /// <summary>
    /// Builds the same weakness with holder and caster swapped, placing it on the original caster
    /// with this effect's duration and amount.
    /// </summary>
    protected override StatusEffect CounterConstructor()
    {
        return new SE_Weakness(caster, parentEntity, duration, effectAmount);
    }

    /// <summary>
    /// Copies duration and amount onto another entity, with its timer starting from zero.
    /// </summary>
    public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
    {
        return new SE_Weakness(randomEntity, caster, duration, effectAmount);
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
        p.Write(effectAmount);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        float amount = p.ReadFloat();
        return new SE_Weakness(parent, caster, duration, amount);
    }
}

public class SE_ACMOptimization : StatModifyEffect
{
    /// <summary>
    /// The speed bonus is 20% of the holder's speed stat with a floor of 10, for 8 s. Speed 30
    /// gives max(6, 10) = 10, and speed 80 gives 16. The description recomputes the same
    /// expression.
    /// </summary>
    public SE_ACMOptimization(GameEntity parent, GameEntity caster)
        : base(parent, caster, 8f,
            new[] { Mathf.Max(0.2f * parent.stats.speed, 10f) },
        new StatusModifyEffect[] { parent.actualStatics.speedStatusEffect })
    {
        effectType = StatusEffectType.ACMOptimization;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_ACMOptimization";
        statusEffectGroup = new StatusEffectGroupContainer(
            false,
            false,
            false,
            false,
            true,
            false,
            false,
            true,
            true,
            false,
            false,
            false,
            false,
            false, 
            false, 
            true
        );
        statusEffectName = Language.GetTranslationByOriginal("Optimized Articular Capsule Membranes");
        statusEffectDescription = "+[56C25B]" + Mathf.Max(0.2f * parent.stats.speed, 10f).ToString("N1") + "[FFFFFF] bonus to speed.";
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.speedBuffPrefab;
        effectPrefab = EffectContainer.instance.acmOptimizationPrefab;
    }

    protected override StatusEffect CounterConstructor()
    {
        return new SE_ACMOptimization(caster, parentEntity);
    }

    public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
    {
        return new SE_ACMOptimization(randomEntity, caster);
    }

    /// <summary>
    /// Nothing is read from the packet; the bonus is recomputed from the holder's speed on the
    /// receiving side.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_ACMOptimization(parent, caster);
    }
}
