/*
 * Snare effect that roots its parent for 12 seconds, scaled by a diminishing factor, and checks
 * every 4 seconds whether to spread itself to nearby entities. Activate sets the snare state.
 * Process sets the snare again every frame, runs the spread check and flags removal on expiry.
 * Destroy clears the snare after the base teardown. Each spread creates a fresh instance whose
 * duration comes from the new parent's own diminishing factor.
 */
using UnityEngine;

public class SE_VirulentDeformation : StatusEffect
{
    private float timeSinceLastSpread = 0;

    private float spreadInterval = 4f;

    public SE_VirulentDeformation(GameEntity parent, GameEntity caster)
        : base(parent, caster)
    {
        // For example, a factor of 0.5 gives 6 seconds, and the description below shows the whole
        // number, truncated.
        duration = 12f * parent.actualStatics.GetDiminishedFactor(StatusEffectType.virulentDeformation);
        timeSinceStartup = 0f;
        effectType = StatusEffectType.virulentDeformation;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_VirulentDeformation";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, true, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Virulent Deformation");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Unable to move for {0}s."), (int)duration);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.snarePrefab;
    }

    protected override StatusEffect CounterConstructor()
    {
        return new SE_VirulentDeformation(caster, parentEntity);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        timeSinceLastSpread += Time.deltaTime;
        if (timeSinceLastSpread > spreadInterval)
        {
            // Resetting to 0 drops any surplus, so checks come slightly more than 4 seconds apart.
            timeSinceLastSpread = 0f;
            parentEntity.currentRoom.ForEachEntity((Entity ent) =>
            {
                // A target must be another living entity that the parent is supposed to be
                // friendly with, in the aggro AI state and not mechanical. It must also lie within
                // 0.5 units of the caster's position. Spreading happens only when the local peer
                // is not a client, and the current parent becomes the new effect's caster.
                if (ent != parentEntity && !ent.dead && parentEntity.IsSupposedToBeFriendly(ent) && ent.ai.state == EntityAI.State.aggro && Vector2.Distance(caster.transform.position, ent.transform.position) < 0.5f && !((GameEntity)ent).IsType(GameEntityType.mechanical) && !NetworkManager.instance.isClient)
                {
                    ((GameEntity)ent).actualStatics.AddNewStatusEffect(new SE_VirulentDeformation((GameEntity)ent, parentEntity));
                }
            });
        }
        parentEntity.SetState(Entity.State.snare, true);
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public override void Activate()
    {
        base.Activate();
        parentEntity.SetState(Entity.State.snare, true);
    }

    public override void Destroy()
    {
        base.Destroy();
        parentEntity.SetState(Entity.State.snare, false);
    }

    public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
    {
        return new SE_VirulentDeformation(randomEntity, caster);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_VirulentDeformation(parent, caster);
    }
}
