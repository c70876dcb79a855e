/*
 * The user turns toward its target and, on the non-client side, says a taunt line. It then holds
 * special animation state 1 through the 3.5 second execution. StopUsing clears that state whether
 * it is reached through Use or any other path, so the pose is always released.
 */
using UnityEngine;

public class EnemyAbility_RunAndTaunt : EnemyAbilityHandler
{
    public EnemyAbility_RunAndTaunt(GameEntity parent) : base(parent)
	{
        range = 4.5f;
        hasTarget = true;
        targetRequiredBeforeUsing = true;

        cooldownTime = 10f;
        executionTime = 3.5f;
        stationaryTime = 0.5f;
        castBarVisible = false;
        usageType = ToolUsage.enemy_run_and_taunt;

        aiTaskIDs = new int[] { EnemyAITask.runAndTaunt };
	}

    public override void StartUsing(GameEntity user, GameEntity target) {
        base.StartUsing(user, target);

        user.TurnTowards(target);

        // Say the line now to cause a pause even in multiplayer
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) user.SayLine("taunt");

        if (user.entityAnimator != null) {
            user.entityAnimator.SetSpecialState(1, true);
        }
    }

    public override void StopUsing(GameEntity user, bool usedTool = false) {
        base.StopUsing(user, usedTool);

        if (user.entityAnimator != null) {
            user.entityAnimator.SetSpecialState(1, false);
        }
    }

    /// <summary>
    /// Completing the ability only ends it; the taunt itself happens in StartUsing.
    /// </summary>
    public override void Use(GameEntity user, GameEntity target) {
        base.Use(user, target);
        StopUsing(user, true);
    }
}
