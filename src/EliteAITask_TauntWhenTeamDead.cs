/*
 * Permanent task for an elite enemy. Once the landing party is dead and its room's random event
 * has triggered, the elite says a taunt line once and walks toward where its last hostile enemy
 * stood when the task was created. After that it stays put.
 */
using UnityEngine;

public class EliteAITask_TauntWhenTeamDead : EntityAITask_Move
{
    Enemy entity;
    bool hasTaunted = false;
    bool hasReachedTarget = false;

    public EliteAITask_TauntWhenTeamDead(EntityAI ai) : base(ai, 0, 0)
    {
        taskType = EliteAITask.tauntWhenTeamDead;
        entity = (Enemy) ai.entity;
        permanentTask = true;

        if (entity.lastHostileEnemy != null)
        {
            SetTargetPosition(entity.lastHostileEnemy.transform.position, false);
        }
    }

    public override string GetDescription()
    {
        return "Taunting";
    }

    public override bool Process()
    {
        // Until both conditions hold, Process returns false and neither taunts nor moves.
        if (!MonoSingleton<LandingPartyHandler>.instance.landingPartyDead || !entity.currentRoom.randomEvent.triggered)
        {
            return false;
        }

        if (hasReachedTarget)
        {
            // After arrival, the task keeps returning true without moving again.
            return true;
        }

        if (!hasTaunted)
        {
            entity.SayLine("toilet_taunt_team_dead");
            hasTaunted = true;
        }

        base.Process();

        return true;
    }

    protected override EntityAITask ProcessComplete()
    {
        isNotReadyToComplete = true;
        // Arrival is recorded so later Process calls return early, and no follow-up task is
        // returned.
        hasReachedTarget = true;
        return null;
    }
}
