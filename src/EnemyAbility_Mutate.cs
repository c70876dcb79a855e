/*
 * Lets an enemy refill its health twice: once at 60% health or less, and again at 30% or less.
 * During the 2.5-second uninterruptible cast it ignores knockbacks and is invincible. StopUsing
 * clears both flags. Use counts the mutation before the host restores full health.
 */
using UnityEngine;

public class EnemyAbility_Mutate : EnemyAbilityHandler
{
    /// <summary>
    /// Number of completed mutations. CanBeUsed allows only 0 and 1, so from 2 onward the ability
    /// never fires again.
    /// </summary>
    private int timesMutated;

    public EnemyAbility_Mutate(GameEntity parent) : base(parent) {
        hasTarget           = false;
        isStaticTool        = true;
        executionTime       = 2.5f;
        stationaryTime      = 1f;
        cooldownTime        = 0f;
        range               = 1f;
        isInterrutable      = false;
        castBarVisible      = false;
        usageType           = ToolUsage.enemy_mutate;
        aiTaskIDs           = new int[]{ EnemyAITask.mutate };
    }

    public override bool CanBeUsed() {
        // Example: at 0.5 relative health with no mutations yet, the first test passes. After that
        // refill, the second use waits until health drops to 0.3 or lower.
        return (timesMutated == 0 && parentEntity.actualStatics.relativeHealth <= 0.6f) || (timesMutated == 1 && parentEntity.actualStatics.relativeHealth <= 0.3f);
    }

    public override void StartUsing(GameEntity user) {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(1);
        }

        user.ignoreKnockbacks = true;
        user.SetInvincible(true);
    }

    public override void StopUsing(GameEntity user, bool usedTool = false) {
        base.StopUsing(user, usedTool);

        user.ignoreKnockbacks = false;
        user.SetInvincible(false);
    }

    public override void Use(GameEntity user) {
        // Counted before base.Use and on every peer, so clients advance the gate even though they
        // skip the heal.
        timesMutated++;

        base.Use(user);

        StopUsing(user, true);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            user.actualStatics.health = user.actualStatics.TotalMaxHealth();
        }
    }
}
