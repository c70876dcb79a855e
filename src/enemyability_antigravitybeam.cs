/*
 * A channelled beam that levitates one hostile target. StartUsing faces the target and plays
 * special action 1. On the non-client side it adds an anti-gravity bubble effect, unless the
 * target already has one. The target is remembered so StopUsing can play special action 2 and
 * remove bubble effects of that type from it. StopUsing runs both when Use completes the channel
 * and when it is interrupted. Interrupts are weighted by a multiplier of 4.
 */
using UnityEngine;

public class EnemyAbility_AntiGravityBeam : EnemyAbilityHandler
{
    /// <summary>
    /// Set in StartUsing and cleared in StopUsing; null means no target is held.
    /// </summary>
    GameEntity targetBeingLevitated;

    public EnemyAbility_AntiGravityBeam(GameEntity parent) : base(parent)
    {
        range = 4.5f;
        hasTarget = true;
        targetRequiredBeforeUsing = true;

        stationaryTime = 1f;
        castBarVisible = true;
        isChanneling = true;
        isInterrutable = true;

        cooldownTime = 20f;
        executionTime = 15f;
        isInterrutable = true;
        toolInterruptMultiplier = 4f;

        aiTaskIDs = new int[] { 404 };
        usageType = ToolUsage.enemy_anti_gravity_beam;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        return !target.dead && !target.incapacitated && !user.IsFriendly(target);
    }

    public override void StartUsing(GameEntity user, GameEntity target) {
        base.StartUsing(user, target);
        targetBeingLevitated = target;
        user.TurnTowards(target);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(1);
        }

        // Apply to the target immediately
        if (!target.actualStatics.HasDebuffOfType(StatusEffectType.antiGravityBubble) && !MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            // Apply the status effect
            target.actualStatics.AddNewStatusEffect(new SE_AntiGravityBubble(target, user, 0f, UnityEngine.Random.Range(0.15f, 0.25f), 1f));
        }
    }

    public override void StopUsing(GameEntity user, bool usedTool = false) {
        base.StopUsing(user, usedTool);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(2);
        }

        // The null check keeps a repeated StopUsing call from acting on a target that was already
        // released.
        if (targetBeingLevitated != null) {
            // Remove the effect
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) targetBeingLevitated.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.antiGravityBubble);
            // Cleared on clients too, so every side forgets the target even though only the
            // non-client side removes the effect.
            targetBeingLevitated = null;
        }
    }

    public override void Use(GameEntity user, GameEntity target) {
        base.Use(user, target);
        StopUsing(user, true);
    }
}
