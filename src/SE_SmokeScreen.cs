/*
 * Puts an entity to sleep while it stands in a smoke bomb trap's cloud: Activate sets the
 * incapacitated state and Destroy clears it. On a non-client, Process runs a tick timer that deals
 * physical damage only when the caster has engineer_II achieved, and it flags removal once the
 * entity leaves the trap's range. The trap's OnDestroySelf also ends the effect. Serialize and
 * Deserialize carry the tick amount and the trap id.
 */
using UnityEngine;

public class SE_SmokeScreen : SE_HealthOverTime
{
    private TrapSmokeBomb smokeBomb;

    public SE_SmokeScreen(GameEntity parent, GameEntity caster, float tick, TrapSmokeBomb trap) : base(parent, caster, tick, 0f, 1f, DamageType.physical)
    {
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_DeadlyVapors";
        effectType = StatusEffectType.smokeScreen;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, true, false);
        statusEffectName = Language.GetTranslationByOriginal("Smoke Cover");
        statusEffectDescription = Language.GetTranslationByOriginal("Entity is inside a smoke screen, which has put them to sleep.");
        // The damage sentence is added under the same engineer_II condition that Process uses to
        // deal damage.
        if (caster != null && caster.techs.engineer_II.achieved)
        {
            statusEffectDescription = statusEffectDescription + " " + string.Format(Language.GetTranslationByOriginal("This also causes {0} damage per second."), red + tickAmount.ToString("N0") + white);
        }
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.sleepPrefab;
        // Without a trap, neither the range check nor the destroy event can end the sleep.
        if (trap != null)
        {
            smokeBomb = trap;
            smokeBomb.OnDestroySelf += OnTrapDestroy;
        }
    }

    public override void Activate()
    {
        base.Activate();
        parentEntity.SetState(Entity.State.incapacitated, true);
    }

    public override void Destroy()
    {
        base.Destroy();
        parentEntity.SetState(Entity.State.incapacitated, false);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        bkb += Time.deltaTime;
        timeSinceStartup += Time.deltaTime;
        // The accumulator resets to 0 on each tick, which drops any time beyond the interval.
        if (bkb > 1f / ticksPerSecond)
        {
            bkb = 0f;
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && casterEntity.techs.engineer_II.achieved)
            {
                parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false, true, null);
            }
        }
        if (smokeBomb != null && !smokeBomb.IsInTrapRange(parentEntity))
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
        p.Write(smokeBomb.id);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        byte trapId = p.ReadByte();
        Trap trap = Singleton<NetObjectManager<Trap>>.instance.GetObject(trapId);
        // A trap of any other type casts to null, which leaves the effect with no trap.
        TrapSmokeBomb smokeBomb = trap as TrapSmokeBomb;
        return new SE_SmokeScreen(parent, caster, tick, smokeBomb);
    }
}
