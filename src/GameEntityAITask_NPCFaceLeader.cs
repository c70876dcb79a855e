/*
 * Blocking task that ignores idle timers and turns the entity toward the landing-party leader on
 * each Process call. Idle rotation stays off until the task is halted or destroyed.
 */
using UnityEngine;
public class GameEntityAITask_NPCFaceLeader : EntityAITask
{
    private GameEntity entity;
    public GameEntityAITask_NPCFaceLeader(EntityAI ai)
        : base(ai)
    {
        taskType = GameEntityAITask.npcFaceLeader;
        entity = (GameEntity)ai.entity;
        blocking = true;
        ignoreIdleTimers = true;
        entity.idleRotationDisabled = true;
    }
    public override string GetDescription()
    {
        return "Idle";
    }
    public override bool Process()
    {
        Character leader = MonoSingleton<LandingPartyHandler>.instance.leader;
        if (!entity.idleRotationDisabled)
        {
            entity.idleRotationDisabled = true;
        }
        // With no leader, the entity keeps its current facing.
        if (leader != null)
        {
            entity.TurnTowards(leader.transform.position);
            // Stores the facing that TurnTowards just produced in shouldBeFacingLeft.
            entity.shouldBeFacingLeft = entity.IsFacingLeft();
        }
        // Returns the blocking flag, which the constructor sets to true.
        return blocking;
    }
    public override void DoHaltCleanup()
    {
        entity.idleRotationDisabled = false;
        base.DoHaltCleanup();
    }
    public override void Destroy()
    {
        entity.idleRotationDisabled = false;
        base.Destroy();
    }
}
