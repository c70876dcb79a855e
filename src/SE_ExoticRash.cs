/*
 * Deals physical damage at a fixed tick rate for a set duration, using its own timer in Process
 * instead of calling the inherited one. Damage is applied only off-client and is skipped while the
 * entity is dead. The effect flags itself for removal once its lifetime passes.
 */
using UnityEngine;

public class SE_ExoticRash : SE_HealthOverTime
{
    public SE_ExoticRash(GameEntity parent, GameEntity caster, float tick, float effectDuration) : base(parent, caster, tick, effectDuration, 1f, DamageType.physical)
    {
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_DermatologicalTrouble";
        effectType = StatusEffectType.exoticRash;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false,
            false, false, false, false, true, false);
        statusEffectName = Language.GetTranslationByOriginal("Dermatological Trouble");
        // Example: a tick of 5 and a duration of 4 show 20 damage in 4 s.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} physical damage in {1} s."),
            red + (tick * effectDuration).ToString("N0") + white,
            blue + effectDuration + white);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.bleedPrefab;
    }

    public override void Process()
    {
        if (!toBeRemoved)
        {
            timeSinceStartup += Time.deltaTime;
            // Both timers advance by frame time; bkb counts the time since the last tick.
            bkb += Time.deltaTime;

            if (bkb > 1.0f / ticksPerSecond)
            {
                // Reset to 0 rather than reduced by the interval, so leftover time past the
                // threshold is dropped each tick.
                bkb = 0;
                if (!parentEntity.dead)
                {
                    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    {
                        parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false, true);
                    }
                }
            }

            if (timeSinceStartup > duration)
            {
                toBeRemoved = true;
                return;
            }
        }
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        // Deserialize reads these two values back as tick and duration, in this order.
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();

        return new SE_ExoticRash(parent, caster, tick, duration);
    }
}
