/*
 * A targeted enemy ability with a range of 1.3 that puts a calming lullaby status effect on a
 * hostile target. StartUsing triggers special action 1. After one second of execution, Use adds
 * the effect and then ends the ability. The caster stays in place for 5.5 seconds.
 */
using UnityEngine;

public class EnemyAbility_CalmingLullaby : EnemyAbilityHandler
{
    public EnemyAbility_CalmingLullaby(GameEntity parent)
        : base(parent)
    {
        range = 1.3f;
        hasTarget = true;

        cooldownTime = 15f;

        executionTime = 1.0f;
        stationaryTime = 5.5f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_calming_lullaby;
        aiTaskIDs = new int[] { EnemyAITask.calmingLullaby };
    }
    
    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // A target that already carries a calming lullaby debuff is rejected, so a cast is not
        // spent on it. Dead, incapacitated, untargetable and friendly targets are rejected as
        // well.
        return (!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.calmingLullaby));
    }
    
    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);
        }
    }

    /// <summary>
    /// Applies the calming lullaby status effect.
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        if (target != null)
        {
            target.actualStatics.AddNewStatusEffect(new SE_CalmingLullaby(target, caster), false);
        }

        StopUsing(caster, true);
    }
}
