/*
 * A short variant of the jump: a 0.85 s hop with no landing marker and quicker rocket effects. It
 * lands on a random living threat-table entity in the boss's room, or in place if there is none.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossAbility_Stomp : BossAbility_Jump
{
    public BossAbility_Stomp(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.stomp;
        warmupCycle = 0.5f;
        executionTime = 0f;
        cooldownTime = 5f;
        
        isInterrutable = false;
        actionDescription = "Stomping";

        movementName = "jump";
        movementTime = 0.85f;
        stationaryTime = movementTime + 3f - 3f * (Mathf.Max(0f, (int)Singleton<SettingsManager>.instance.actualASSLevel - 3f) / 5f); // at maximum ASS sitting still in the late game is extra dangerous

        isShortJump = true;
    }

    /// <summary>
    /// Replaces the base warm-up instead of extending it: it sets the warm-up end itself and plays
    /// the stomp animation instead of the jump one.
    /// </summary>
    public override void WarmUp(GameEntity user)
    {
        warmupCycleEnds = Time.time + warmupCycle;
        user.entityAnimator.TriggerSpecialAction((int)Colossus.SpecialAction.stomp);
    }

    protected override Vector3 GetTargetPosition(GameEntity user)
    {
        Entity target = null;

        List<Entity> targetList = user.threat.GetEntities((Entity e) =>
        {
            return !e.dead && e.currentRoom == user.currentRoom;
        });

        if (targetList.Count == 0) return user.transform.position; // no dudes left

        target = targetList[Random.Range(0, targetList.Count)];

        float x = target.transform.position.x;
        // The landing y is 15% up the room boundaries minus the target's height, and x is the
        // target's own, with no sideways shift.
        float y = user.currentRoom.boundaries.y + 0.15f * user.currentRoom.boundaries.height - target.entityHeight;

        return new Vector3(x, y, 0f);
    }
}
