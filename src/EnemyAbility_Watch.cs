using UnityEngine;

/// <summary>
/// A 2-range enemy ability that either mind controls or lulls a hostile target. StartUsing plays
/// special action 2. After a 1.5 second execution, Use picks one effect by coin flip, adds it if
/// the target is not null, and then ends the ability.
/// </summary>
public class EnemyAbility_Watch : EnemyAbilityHandler
{
    public EnemyAbility_Watch(GameEntity parent)
        : base(parent)
    {
        range = 2f;
        hasTarget = true;
        cooldownTime = 8f;

        executionTime = 1.5f;
        stationaryTime = 2f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_watch;
        aiTaskIDs = new int[] { EnemyAITask.watch };
    }
    
    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Unlike the lullaby ability's own rule, this does not reject targets that already carry
        // either effect.
        return (!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target));
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(2);
        }
    }

    /// <summary>
    /// Mind controls or lulls the target, at random.
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        if (target != null)
        {
            // Utils.FlipCoin(0.5f) decides between the two effects. Mind control is built with the
            // value 30f.
            if (Utils.FlipCoin(0.5f))
            {
                target.actualStatics.AddNewStatusEffect(new SE_MindControl(target, caster, 30f), false);
            }
            else
            {
                target.actualStatics.AddNewStatusEffect(new SE_CalmingLullaby(target, caster), false);
            }
        }

        StopUsing(caster, true);
    }
}
