/*
 * Status effect that, at random intervals, damages its parent by 1 to 4 percent of its total max
 * health. It only deals damage where the local peer is not a client, and never to a dead parent.
 * Process keeps only its own tick timer and does not call the base Process.
 */
using UnityEngine;

public class SE_SelfHarming : StatusEffect
{
    private float timeSinceLastTick = 0f;

    private float ticksPerSecond;

    public SE_SelfHarming(GameEntity parent, GameEntity caster)
        : base(parent, caster)
    {
        duration = 0f;
        stackAmount = 3;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_SelfHarming";
        effectType = StatusEffectType.self_harming;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, false, false, false, false, true, false);
        statusEffectName = Language.GetTranslationByOriginal("Self-harming");
        statusEffectDescription = Language.GetTranslationByOriginal("Target seems suicidal.");
        AddStatusEffectGroupsToDescription();
        // The rate is 0.1 to 2 per second, so waits run from 0.5 to 10 seconds. It is re-rolled on
        // each tick, even when the parent is dead.
        ticksPerSecond = Random.Range(0.1f, 2f);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }

        timeSinceLastTick += Time.deltaTime;
        if (!(timeSinceLastTick > 1f / ticksPerSecond))
        {
            return;
        }
        ticksPerSecond = Random.Range(0.1f, 2f);
        timeSinceLastTick = 0f;
        if (parentEntity.dead)
        {
            return;
        }
        float actualMaxHealth = parentEntity.actualStatics.TotalMaxHealth(false);
        if (!NetworkManager.instance.isClient)
        {
            // For example, a total max health of 200 gives damage between 2 and 8 per tick.
            parentEntity.OnDamage(casterEntity, null, Random.Range(actualMaxHealth * 0.01f, actualMaxHealth * 0.04f), DamageType.physical, false, false);
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_SelfHarming(parent, caster);
    }
}
