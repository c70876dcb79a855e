/*
 * The enemy burrows, becoming invincible and non-threatening, and turns stealthed one second
 * later. After the five-second execution it resurfaces at a random floor spot in its room. Use
 * moves the enemy (on non-client instances only) and then calls StopUsing. StopUsing drops the
 * stealth and, half a second later, plays the exit animation and restores invincibility and
 * threat. If StopUsing runs without Use, the enemy is restored where it stands.
 */
using UnityEngine;

public class EnemyAbility_DigIntoGround : EnemyAbilityHandler
{
    public EnemyAbility_DigIntoGround(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.isStaticTool = true;
        this.cooldownTime = 12.0f;
        this.executionTime = 5.0f;
        this.stationaryTime = 1.5f;
        this.castBarVisible = false;
        this.isInterrutable = false;
        this.usageType = ToolUsage.enemy_dig_into_ground;
        aiTaskIDs = new int[] { EnemyAITask.digIntoGround };
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAction(MutantAnimatorState.special_attack1);
        }

        // These two flags stay set until the delayed block in StopUsing clears them.
        user.SetInvincible(true);
        user.SetThreatening(false);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            Utils.ExecuteAfter(delegate
            {
                user.ApplyStealthEffect(true, false);
            }, 1.0f);
        }
    }

    public override void StopUsing(GameEntity user, bool toolUsed = false)
    {
        base.StopUsing(user, toolUsed);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            user.ApplyStealthEffect(false, false);
        }

        // The 0.5 second delay keeps the enemy invincible and non-threatening while the exit
        // animation begins.
        Utils.ExecuteAfter(delegate
        {
            if (user.entityAnimator != null)
            {
                user.entityAnimator.TriggerSpecialAction(MutantAnimatorState.special_attack_exit);
            }

            user.SetInvincible(false);
            user.SetThreatening(true);
        }, 0.5f);
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // The enemy is moved before StopUsing runs, so it is already at its new spot when the
            // stealth is removed.
            user.SetPosition(user.currentRoom.GetRandomPositionOnFloor());
        }

        StopUsing(user, true);
    }
}
