/*
 * One-shot task whose constructor does all the work. It puts the teleport-away ability on
 * cooldown, adds a goblin run-and-teleport task at priority 1 unless one already exists, and flags
 * itself for deletion. Without the teleport ability, it only flags itself.
 */
using UnityEngine;

public class EnemyAITask_StartRunningAway : EntityAITask
{
    public EnemyAITask_StartRunningAway(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.startRunningAway;

        GameEntity entity = (GameEntity) ai.entity;
        EnemyAbility_TeleportAway teleport = entity.GetToolUsage<EnemyAbility_TeleportAway>();

        if (teleport == null)
        {
            flaggedForDeletion = true;
            return;
        }
        
        teleport.ActivateCooldown();
        
        if (!ai.HasTasksOfType(EnemyAITask.goblinRunAndTeleport))
            ai.AddTask(new EnemyAITask_GoblinRunAndTeleport(ai), 1, true);
        
        flaggedForDeletion = true;
    }
    
    public override string GetDescription()
    {
        return "I am not doing anything because I am a lazy AI task";
    }
    
    public override bool Process()
    {
        return true;
    }
}
