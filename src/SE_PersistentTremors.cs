/*
 * Stat-multiplying effect that incapacitates its parent for the first 1.5 seconds of a 20-second
 * run. After that, it jolts any tool the parent is using at random intervals, while passing a 0.6
 * hit-rating factor to the base. Process keeps its own clock. Destroy clears the incapacitated
 * state after the base teardown, so the stun cannot outlive the effect.
 */
using UnityEngine;

public class SE_PersistentTremors : StatMultiplyEffect
{
    private float ticksPerSecond;

    private float timeSinceLastTick = 0f;

	private bool stunDeactivated;

    public SE_PersistentTremors(GameEntity parent, GameEntity caster)
        : base(parent, caster, 30f, new float[1] { 0.6f }, new StatusModifyEffect[1] { parent.actualStatics.hitRatingMultiplier })
    {
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_PersistentTremors";
        effectType = StatusEffectType.persistentTremors;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, true, true, false, false, false, true, false, false, false, true, true);
        statusEffectName = Language.GetTranslationByOriginal("Persistent Tremors");
        statusEffectDescription = Language.GetTranslationByOriginal("Stuns for 1.5s and interferes with tool usage and decreases hit rating by 40% for 20s.");
        AddStatusEffectGroupsToDescription();
        // Assigned after the base constructor has run, so 20 is the duration Process compares
        // against.
        duration = 20f;
        // Here ticksPerSecond is a rate from 1 to 10, so the wait between jolts is 0.1 to 1
        // second. For example, a rate of 4 gives 0.25 seconds.
        ticksPerSecond = Random.Range(1f, 10f);
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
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
        timeSinceStartup += Time.deltaTime;
        // stunDeactivated makes the clear run once. Up to 1.5 seconds, the incapacitated state is
        // set again every frame.
        if (timeSinceStartup > 1.5f && !stunDeactivated)
        {
            parentEntity.SetState(Entity.State.incapacitated, false);
			stunDeactivated = true;
        }
		else if (timeSinceStartup <= 1.5f)
		{
			parentEntity.SetState(Entity.State.incapacitated, true);
		}
        timeSinceLastTick += Time.deltaTime;
        if (timeSinceLastTick > 1f / ticksPerSecond)
        {
            timeSinceLastTick = 0f;
            ticksPerSecond = Random.Range(1f, 10f);
            if (!parentEntity.dead && parentEntity.tool != null && parentEntity.tool.beingUsed)
            {
                parentEntity.tool.PushBack(0.07f);
            }
        }
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_PersistentTremors(parent, caster);
    }
}
