/*
 * Status effect that, for 20 seconds, applies a new Confused effect to its parent at random
 * intervals, only where the local peer is not a client. The ticksPerSecond field holds a rate, so
 * the wait between ticks is its reciprocal, and it is re-rolled after each tick.
 */
using UnityEngine;

public class SE_IntenseTinnitus : StatusEffect
{
    private float ticksPerSecond;
    private float timeSinceLastTick;

    public SE_IntenseTinnitus(GameEntity parent, GameEntity caster)
        : base(parent, caster)
    {
        duration = 20f;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_IntenseTinnitus";
        effectType = StatusEffectType.intenseTinnitus;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, true, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Intense Tinnitus");
        statusEffectDescription = Language.GetTranslationByOriginal("Target's hearing is impaired by a painful noise which confused the entity.");
        AddStatusEffectGroupsToDescription();
        // The rate is 1 over a value from 2 to 5, so the first Confused arrives after 2 to 5
        // seconds. For example, a roll of 4 gives 0.25 per second and a 4-second wait.
        ticksPerSecond = 1f / Random.Range(2f, 5f);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        timeSinceLastTick += Time.deltaTime;
        if (timeSinceLastTick > 1f / ticksPerSecond)
        {
            timeSinceLastTick = 0f;
            // Later waits range from 6 to 12 seconds.
            ticksPerSecond = 1f / Random.Range(6f, 12f);
            if (!NetworkManager.instance.isClient)
            {
                parentEntity.actualStatics.AddNewStatusEffect(new SE_Confused(parentEntity, casterEntity));
            }
        }
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_IntenseTinnitus(parent, caster);
    }
}
