/*
 * A boss ability with no execution or stationary time that applies SE_DroneTargetOverrideEffect,
 * built with 2.0f, to the boss's current target and plays special action 2. It looks up the boss's
 * BossAbility_SpawnDronesInSequence once, at construction, so that CanBeUsed offers it only while
 * that ability reports live drones.
 */
using UnityEngine;
using Extensions;

public class BossAbility_DroneControl : BossAbilityHandler
{
    BossAbility_SpawnDronesInSequence droneSpawnAbility;

    public BossAbility_DroneControl(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.droneControl;

        hasTarget = false;
        castBarVisible = false;
        cooldownTime = 15.0f;
        executionTime = 0.0f;
        stationaryTime = 0.0f;
        actionDescription = "Controlling drones";
        aiTaskIDs = new int[] { 728 };

        droneSpawnAbility = parent.GetToolUsage<BossAbility_SpawnDronesInSequence>();
    }

    public override bool CanBeUsed(Boss user)
    {
        if (IsInCooldown()) { return false; }

        // If the boss has no drone spawning ability, only the cooldown limits use.
        if (droneSpawnAbility == null) { return true; }
        return droneSpawnAbility.GetSpawnedDrones() > 0;
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);
        
        // With no target, only the animation plays.
        if (user.target != null)
        {
            GameEntity target = user.target as GameEntity;
            target.actualStatics.AddNewStatusEffect(new SE_DroneTargetOverrideEffect(target, user, 2.0f), false);
        }

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(2);
        }
    }

}
