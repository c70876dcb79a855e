/*
 * Applies radiation damage over time tied to a trap. It ticks at a fixed rate while the entity
 * stays in the trap's range, and it ends when the entity leaves or the trap raises OnDestroySelf.
 * Process drives its own tick timer and startup time instead of calling base.Process. Serialize
 * and Deserialize carry the tick amount and the trap id so a peer can bind to the same trap.
 */
using UnityEngine;

public class SE_RadioactiveShit : SE_HealthOverTime
{
    private Trap radioactiveShit;

    public SE_RadioactiveShit(GameEntity parent, GameEntity caster, float tick, Trap trap) : base(parent, caster, tick, 0f, 1f, DamageType.radiation)
    {
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_RadioactiveTrap";
        effectType = StatusEffectType.radioactiveShit;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, true, false);
        statusEffectName = Language.GetTranslationByOriginal("Radioactive Goo");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Walking on radioactive goo causes {0} radiation damage per second."), red + tick + white);
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.radiationDotPrefab;
        // With no trap, neither the range check in Process nor OnTrapDestroy can end the effect.
        if (trap != null)
        {
            radioactiveShit = trap;
            radioactiveShit.OnDestroySelf += OnTrapDestroy;
        }
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        bkb += Time.deltaTime;
        timeSinceStartup += Time.deltaTime;
        // The accumulator resets to 0 instead of subtracting the interval, so any overshoot is
        // dropped. At one tick per second, frames adding up to 1.02s fire one tick and the next
        // count starts from zero.
        if (bkb > 1f / ticksPerSecond)
        {
            bkb = 0f;
            // Only a non-client applies the damage, while the tick visual below plays on every
            // peer.
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false, true, null);
            }
            EntityEffect.Create(parentEntity, MonoSingleton<EffectContainer>.instance.radioactiveShitTickPrefab);
        }
        if (radioactiveShit != null && !radioactiveShit.IsInTrapRange(parentEntity))
        {
            toBeRemoved = true;
        }
    }

    private void OnTrapDestroy(Trap trap)
    {
        toBeRemoved = true;
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(radioactiveShit.id);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        // The fields are read in the order Serialize writes them: the tick amount first, then the
        // trap id as a byte.
        float tick = p.ReadFloat();
        byte trapId = p.ReadByte();
        Trap trap = Singleton<NetObjectManager<Trap>>.instance.GetObject(trapId);
        return new SE_RadioactiveShit(parent, caster, tick, trap);
    }
}
