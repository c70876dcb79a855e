/*
 * Base class for boss abilities. Each handler carries a BossAbility tag, an AI task ID and a
 * description, and tracks whether it is currently in use. Every StopUsing closes a gate for
 * RandomSequenceCooldownTime plus stationaryTime, and CanProceedToNextAbility reports when that
 * gate has opened.
 */
using UnityEngine;

public abstract class BossAbilityHandler : EnemyAbilityHandler
{
    protected const float RandomSequenceCooldownTime = 1f;

    protected BossAbility bossAbility;
    protected string actionDescription;

    protected bool isUsingAbility;
    protected float nextAbilityAllowed;

    /// <summary>
    /// This is the default task ID; the cannon and claw attack overwrite it.
    /// </summary>
    protected int aiTaskID = 700;

    public BossAbilityHandler(GameEntity parent) : base(parent)
    {
    }

    public BossAbility ability
    {
        get { return bossAbility; }
    }

    public int aiTask
    {
        get { return aiTaskID; }
    }

    public string description
    {
        get { return actionDescription; }
    }

    /// <summary>
    /// By default only the cooldown is checked; subclasses add range or target conditions.
    /// </summary>
    public virtual bool CanBeUsed(Boss user)
    {
        return !IsInCooldown();
    }

    public virtual void OnBossStageChange(Boss boss, BossStage stage)
    {
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);
        isUsingAbility = true;
    }

    public override void StartUsing(GameEntity user, GameEntity target)
    {
        base.StartUsing(user, target);
        isUsingAbility = true;
    }

    public override void StopUsing(GameEntity user, bool usedTool = false)
    {
        base.StopUsing(user, usedTool);
        isUsingAbility = false;
        // Example: the cannon's stationaryTime of 5 gives a gate that ends 6 s after StopUsing.
        nextAbilityAllowed = Time.time + RandomSequenceCooldownTime + stationaryTime;
    }

    public virtual bool CanProceedToNextAbility()
    {
        return !isUsingAbility && Time.time >= nextAbilityAllowed;
    }
    
}
