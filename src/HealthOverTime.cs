/*
 * A base effect that heals or damages its holder on a fixed tick, plus two healing subclasses.
 * SE_HealthOverTime.Process adds frame time to bkb, and once bkb exceeds 1/ticksPerSecond it
 * applies one tick. A positive tickAmount heals, while zero or negative goes through OnDamage, and
 * both happen only on the host. Nanobots and Medkit reuse that Process unchanged and set bkb to
 * float.MaxValue in Activate, so the first tick fires on the first Process after activation.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SE_HealthOverTime : StatusEffect
{

    protected float tickAmount;
    protected float ticksPerSecond;
    protected DamageType damageType;
    /// <summary>
    /// Seconds accumulated since the last tick, compared against 1/ticksPerSecond.
    /// </summary>
    protected float bkb;
    /// <summary>
    /// Passed through to OnHeal. None of the constructors here set it, so it is false by default.
    /// </summary>
    protected bool isConsumableHeal;

    public SE_HealthOverTime(GameEntity parent, GameEntity caster, float tick,
        float effectDuration, float ticksInSecond = 1f, DamageType effectDamageType = DamageType.physical)
        : base(parent, caster)
    {
        tickAmount = tick;
        ticksPerSecond = ticksInSecond;
        duration = effectDuration;
        damageType = effectDamageType;
        bkb = 0;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.healthOverTime;
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "lolicon2";
        statusEffectName = Language.GetTranslationByOriginal("Generic Health Over Time");
    }

    public float tickRate
    {
        get { return ticksPerSecond; }
    }

    public override void Process()
    {
        base.Process();
        bkb += Time.deltaTime;
        if (bkb > 1f/ticksPerSecond)
        {
            bkb = 0f;

            if (tickAmount > 0.0f)
            {
                float healAmount = tickAmount;
                // With the neuroCognRepair tech on the caster, each heal tick on a non-NPC has a
                // 1/(60 × ticksPerSecond) chance to remove status effects matching the given group
                // container. At one tick per second that chance is 1/60 per tick, about one
                // success a minute. A null caster, as with SE_Medkit, skips this branch.
                if (casterEntity != null && casterEntity.techs != null && casterEntity.techs.neuroCognRepair.achieved && !parentEntity.isNPC)
                {
                    float chanceToRemoveEffect = 1f/(60*ticksPerSecond);
                    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    {
                        if (Random.Range(0f, 1f) < chanceToRemoveEffect)
                        {
                            parentEntity.actualStatics.RemoveStatusEffectGroupMatch(new StatusEffectGroupContainer(
                                false, 
                                false,
                                false,
                                true,
                                false, 
                                false, 
                                true, 
                                false, 
                                false,
                                false, 
                                false, 
                                false, 
                                false, 
                                false, 
                                false, 
                                false
                            ));
                        }
                    }
                }

                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    parentEntity.OnHeal(casterEntity, healAmount, false, isConsumableHeal, false);
            }
            else
            {
                if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false);
            }
        }
        // A duration of zero means the effect never expires here. This method does not advance
        // timeSinceStartup itself.
        if (duration != 0 && this.timeSinceStartup > duration)
        {
            toBeRemoved = true;
            return;
        }
    }
}

public class SE_Nanobots : SE_HealthOverTime
{
    public SE_Nanobots(GameEntity parent, GameEntity caster, float tick,
        float effectDuration)
        : base(parent, caster, tick, effectDuration, 1f)
    {
        effectType = StatusEffectType.nanobots;
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_Nanobots";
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
            true, 
            false, 
            false
        );
        statusEffectName = Language.GetTranslationByOriginal("Nanobot Injection");
        string healAmount = green + (tick * effectDuration).ToString("N0") + white;
        string time = blue + effectDuration.ToString("N0") + white;
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Heals target for {0} in {1}s."), healAmount, time);
        AddStatusEffectGroupsToDescription();
        // NPC holders get the enemy heal visual; other holders get the regular one.
        effectPrefab = parent.isNPC ? EffectContainer.instance.enemyHealDotPrefab : EffectContainer.instance.healDotPrefab;
        AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.nanobotInjection);
    }

    public override void Activate()
    {
        base.Activate();
        parentEntity.tintEntity.ApplyTintOverTime(Color.green, 0.75f);
        bkb = float.MaxValue;
    }

    /// <summary>
    /// Writes tick then duration, matching the read order in Deserialize.
    /// </summary>
    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }

    /// <summary>
    /// Counts the whole ticks left, truncating any partial one, and checks whether they reach max
    /// health. Example: health 40, max 100, duration 10, 4.5 s elapsed, 1 tick/s, tick 10. That
    /// gives (int)5.5 = 5 ticks, and 40 + 50 = 90 &lt; 100, so the result is false.
    /// </summary>
    public bool WillHealToMaxHealth()
    {
        float health = parentEntity.actualStatics.health;
        float maxHealth = parentEntity.actualStatics.TotalMaxHealth();
        int remainingTicks = (int) ((duration - timeSinceStartup) * ticksPerSecond);

        return health + remainingTicks * tickAmount >= maxHealth;
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_Nanobots(parent, caster, tick, duration);
    }
}

public class SE_Medkit : SE_HealthOverTime
{
    private GameObject particleEffect;

    /// <summary>
    /// Heals a tenth of the holder's total max health per second for 10 s, computed once at
    /// construction; for example, max 250 gives 25 per tick. The caster is null.
    /// </summary>
    public SE_Medkit(GameEntity parent)
        : base(parent, null, parent.actualStatics.TotalMaxHealth() / (10), (10), 1.0f)
    {
        effectType = StatusEffectType.medkit;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_Medkit";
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
            true, 
            false, 
            false
        );
        statusEffectName = Language.GetTranslationByOriginal("Medkit");
        string time = "[0090DA]" + "10" + "[FFFFFF]";
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Heals the target for 100% of total health in {0}s."), time);
        AddStatusEffectGroupsToDescription();
        effectCastPrefab = EffectContainer.instance.healMedkitPrefab;
        effectPrefab = EffectContainer.instance.healDotPrefab;
        AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.nanobotInjection);
    }

    public override void Activate()
    {
        base.Activate();
        parentEntity.tintEntity.ApplyTintOverTime(Color.green, 0.75f);
        bkb = float.MaxValue;
    }

    /// <summary>
    /// Reads nothing from the packet, because the medkit inherits Serialize without adding fields.
    /// It recomputes its tick from the holder's current max health.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Medkit(parent);
    }
}
