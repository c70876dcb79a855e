/*
 * Puts an entity to sleep for eight seconds: Activate sets its incapacitated state, Destroy clears
 * it after the base teardown, and Process runs the timer and fires the counter reaction once.
 * Deserialize rebuilds the effect from parent and caster alone, because the class adds no fields
 * of its own to the packet.
 */
using UnityEngine;

public class SE_Asleep : StatusEffect
{
    GameObject particleEffect;

    public SE_Asleep(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 8f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.sleep;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Lethargy";
        // duration is set to eight just above, so the text reads 8 seconds.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("The entity is asleep for {0} seconds."), duration.ToString("N0"));
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, true, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Sleeping");
        indicatorPrefab = EffectContainer.instance.sleepPrefab;
    }

    protected override StatusEffect CounterConstructor()
    {
        // The counter effect puts the caster to sleep, with the original sleeper recorded as its
        // caster.
        return new SE_Asleep(caster, parentEntity);
    }

    public override void Activate()
    {
        base.Activate();

        parentEntity.SetState(GameEntity.State.incapacitated, true);
    }

    public override void Destroy()
    {
        base.Destroy();
        parentEntity.SetState(GameEntity.State.incapacitated, false);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }

        base.Process();

        // The flag limits the counter reaction to the first processed frame instead of firing it
        // every frame.
        if (!hasCounterReacted)
        {
            CounterReact();
            hasCounterReacted = true;
        }

        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
            return;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_Asleep(parent, caster);
    }
}
