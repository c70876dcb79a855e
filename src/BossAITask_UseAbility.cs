using UnityEngine;

/// <summary>
/// Uses the ability that the boss picked with SetNextAbility: starts it, warms it up when it needs
/// to, uses it (on the boss's target when it needs one) until no charges are left, and completes.
/// Without an ability, or without the target it needs, the task is dropped.
/// </summary>
public class BossAITask_UseAbility : EntityAITask
{
    /// <summary>
    /// Read by the ability-choosing tasks, which turn the boss to its target once it is done.
    /// </summary>
    public bool turnTowardsTargetAfterUse;

    protected Boss boss;
    protected BossAbilityHandler ability;
    bool started;
    bool warmingUp;

    public bool turnTowardsTarget
    {
        get { return turnTowardsTargetAfterUse; }
    }

    public BossAITask_UseAbility(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossUseAbility;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;
        ability = boss != null ? boss.nextAbility : null;

        if (ability == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription()
    {
        return ability != null ? ability.description : "Using ability";
    }

    public override bool Process()
    {
        if (ability == null)
        {
            return false;
        }

        GameEntity target = boss.target as GameEntity;
        if (ability.targetNeeded && target == null)
        {
            flaggedForDeletion = true;
            return false;
        }

        if (!started)
        {
            if (ability.targetNeeded)
                ability.StartUsing(boss, target);
            else
                ability.StartUsing(boss);
            started = true;
            return true;
        }

        if (!ability.IsReadyToUse())
        {
            return true;
        }

        if (!warmingUp && ability.NeedsWarmup())
        {
            ability.WarmUp(boss);
            warmingUp = true;
            return true;
        }

        if (ability.IsWarmingUp())
        {
            return true;
        }

        if (ability.targetNeeded)
            ability.Use(boss, target);
        else
            ability.Use(boss);
        warmingUp = false;

        // A multi-charge ability stays in use until its charges run out.
        if (!ability.HasChargesLeft())
        {
            Complete();
        }
        return true;
    }
}
