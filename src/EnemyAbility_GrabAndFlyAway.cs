/*
 * A flying enemy grabs a hostile target, holds it through the six-second execution and then lets
 * go. StartUsing records the target and starts a coroutine. After 0.75 seconds, if the ability is
 * still in use, that coroutine attaches the target to the weapon grip and incapacitates it.
 * ProcessChewing damages whoever is held, at most twice per second. ReleaseTarget undoes the grab
 * and is reached from Use, from StopUsing when the tool was not used, and from the death handler
 * by way of StopUsing.
 */
using UnityEngine;
using System.Collections;

public class EnemyAbility_GrabAndFlyAway : EnemyAbilityHandler
{
    /// <summary>
    /// This is set in StartUsing and cleared on release. A non-null value does not mean the target
    /// is held yet; targetActuallyGrabbed reports that.
    /// </summary>
    private GameEntity grabbedEntity = null;
    private float chewTickDamage;
    private float chewTicksPerSecond;
    private float previousTick;
    private bool targetActuallyGrabbed = false;

    public EnemyAbility_GrabAndFlyAway(GameEntity parent) : base(parent)
    {
        this.range = 0.1f;
        this.hasTarget = true;
        this.targetRequiredBeforeUsing = true;
        this.cooldownTime = 15.0f;
        this.executionTime = 6.0f;
        this.stationaryTime = 2.5f;
        this.castBarVisible = false;
        this.isInterrutable = false;
        this.usageType = ToolUsage.enemy_grab_and_fly_away;
        aiTaskIDs = new int[] { EnemyAITask.grabAndFlyAway };
        parent.OnEntityDeath += OnEntityDeath;

        // Chew damage scales with level: a level 3 enemy deals 30 per tick, or 60 per second at
        // two ticks.
        chewTickDamage = 10 * parentEntity.stats.level;
        chewTicksPerSecond = 2;
    }

    public bool hasGrabbedTarget { get { return targetActuallyGrabbed; } }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Non-NPC targets are cast to Character, and those with a jetpack cannot be grabbed.
        if (target.dead || target.disabled || target.incapacitated || user.IsFriendly(target) || (!target.isNPC && (target as Character).hasJetpack))
        {
            return false;
        }

        return true;
    }

    public override void StartUsing(GameEntity user, GameEntity target)
    {
        base.StartUsing(user, target);
        grabbedEntity = target;
        previousTick = Time.time;

        if (user.entityAnimator != null)
        {
            user.entityAnimator.SetSpecialState(MutantAnimatorState.special_attack, true);
        }

        user.StartCoroutine(GrabTargetSometimeInTheFuture());
    }

    public override void StopUsing(GameEntity user, bool usedTool = false)
    {
        base.StopUsing(user, usedTool);

        // A completed use releases the target in Use itself; only an aborted use releases it here.
        if (!usedTool)
        {
            ReleaseTarget();    
        }
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);
        // Because usedTool is true, StopUsing does not release the target, so the next line does.
        StopUsing(parentEntity, true);

        ReleaseTarget();
    }

    private void GrabTarget()
    {
        if (grabbedEntity == null)
        {
            return;
        }

        // The small z offset separates the target from the grip, and the facing callback lets the
        // attachment follow the enemy's direction.
        grabbedEntity.AttachToTransform(parentEntity.weaponGripPoint.transform, new Vector3(0.0f, 0.0f, -0.01f), () => parentEntity.IsFacingLeft());
        grabbedEntity.SetState(Entity.State.incapacitated, true);
        targetActuallyGrabbed = true;
    }

    private void ReleaseTarget()
    {
        if (grabbedEntity == null)
        {
            return;
        }

        grabbedEntity.DetachFromTransform();
        grabbedEntity.SetState(Entity.State.incapacitated, false);
        grabbedEntity = null;
        targetActuallyGrabbed = false;

        if (parentEntity.entityAnimator != null)
        {
            parentEntity.entityAnimator.SetSpecialState(MutantAnimatorState.special_attack, false);
        }
    }

    private IEnumerator GrabTargetSometimeInTheFuture()
    {
        yield return new WaitForSeconds(0.75f);

        // If the ability ended during the delay, beingUsed is false and no grab happens, so a
        // target that was already released is not attached again.
        if (beingUsed)
        {
            GrabTarget();
        }
    }

    private void OnEntityDeath(Entity entity, Entity killer)
    {
        if (beingUsed)
        {
            StopUsing(parentEntity);
        }
    }

    public void ProcessChewing()
    {
        float currentTime = Time.time;
        // Example: at two ticks per second, a tick needs more than 0.5 seconds since the previous
        // one. previousTick starts at StartUsing, so the first bite can come just over 0.5 seconds
        // in.
        if (previousTick + (1.0f / chewTicksPerSecond) < currentTime)
        {
            previousTick = currentTime;
             if (grabbedEntity != null)
             {
                 grabbedEntity.OnDamage(parentEntity, null, chewTickDamage, DamageType.physical, false, true, null);
             }
        }
    }
}
