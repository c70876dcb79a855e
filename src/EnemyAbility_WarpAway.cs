/*
 * Warp-out ability that hides the user's health bar at once and plays special action 1. On the
 * non-client side, it deactivates the parent entity one second later so the animation can finish.
 */
using System.Collections;
using UnityEngine;

public class EnemyAbility_WarpAway : EnemyAbilityHandler
{
    public EnemyAbility_WarpAway(GameEntity parent) : base(parent)
	{
        hasTarget = false;
        castBarVisible = false;
        usageType = ToolUsage.enemy_warp_away;
	}

    public override void Use(GameEntity user) {
        base.Use(user);
        StopUsing(user, true);
        // This ability is local
        user.hideHealthBar = true;

        // Hide health bar immediately
        if (user.HealthBar != null) BarManager.instance.ToggleBarHandler(user, true);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(1);
        }

        // Deactivate the enemy after one second, to show the animation
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) user.StartCoroutine(DisableAfterWarp());
    }

    IEnumerator DisableAfterWarp() {
        yield return new WaitForSeconds(1f);
        // Deactivates parentEntity rather than the user given to Use, so the two are expected to
        // be the same entity.
        parentEntity.Deactivate();
    }
}
