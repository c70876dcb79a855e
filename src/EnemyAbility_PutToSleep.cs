/// <summary>
/// A melee-range enemy ability, reaching 0.8 units, that puts a hostile target to sleep. Eligible
/// targets are alive, not incapacitated, targetable and not friendly. Use adds the asleep effect,
/// triggers special action 1 and ends the ability. StartUsing adds no wind-up animation, and there
/// is no client check.
/// </summary>
public class EnemyAbility_PutToSleep : EnemyAbilityHandler
{
    public EnemyAbility_PutToSleep(GameEntity parent)
        : base(parent)
    {
        range = 0.8f;
        hasTarget = true;
        cooldownTime = 15f;

        executionTime = 0.75f;
        stationaryTime = 0.5f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_put_to_sleep;
        aiTaskIDs = new int[] { EnemyAITask.putToSleep };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return (!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target));
    }

    /// <summary>
    /// Put the target to sleep
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        target.actualStatics.AddNewStatusEffect(new SE_Asleep(target, caster), false);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);
        }

        StopUsing(caster, true);
    }
}
