using UnityEngine;

/// <summary>
/// Applies one of three mind effects to a single target.
/// </summary>
public class EnemyAbility_MindflayerStuff : EnemyAbilityHandler
{
    public EnemyAbility_MindflayerStuff(GameEntity parent) : base(parent)
    {
        this.range = 2f;
        this.hasTarget = true;
        this.cooldownTime = 8f;
        this.executionTime = 0.75f;
        this.stationaryTime = 0.5f;
        this.usageType = ToolUsage.enemy_mindflayer_stuff;

        this.aiTaskIDs = new int[]{ EnemyAITask.mindflayerCastShit };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);
        }

        // Each effect has roughly a third chance: below 0.33 gives fear for 10 s, below 0.67 gives
        // brain freeze, and the rest gives loss of direction.
        float r = Random.Range(0f, 1f);
        if (r < 0.33f)
        {
            target.actualStatics.AddNewStatusEffect(new SE_Fear(target, caster, 10f));
        } else if (r < 0.67f)
        {
            // The brain freeze value scales with level. For example, level 10 gives 5 + 3 = 8.
            target.actualStatics.AddNewStatusEffect(new SE_BrainFreeze(target, caster, 10f, 5f + 0.3f * caster.stats.level));
        }
        else
        {
            target.actualStatics.AddNewStatusEffect(new SE_LossOfDirection(target, caster));
        }

        // Unlike the other abilities, this one stops after applying its effect. Only the host's
        // roll counts: on a client AddNewStatusEffect drops the effect, and the host syncs its own.
        this.StopUsing(caster, true);
    }
}
