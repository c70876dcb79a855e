/*
 * One-shot task that gives an enemy a stealth device tool unless it already has one, then
 * completes.
 */
using UnityEngine;

public class EnemyAITask_EquipStealthDevice : EntityAITask
{
    Enemy enemy;

    public EnemyAITask_EquipStealthDevice(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.equipStealth;
        enemy = (Enemy)ai.entity;
    }

    public override string GetDescription()
    {
        return "Doing stuff";
    }

    public override bool Process()
    {
        // Until actualStatics exists, nothing happens and the check repeats on each Process call.
        if (enemy.actualStatics != null)
        {
            foreach (ToolUsageHandler toolHandler in enemy.toolList)
            {
                // An existing stealth tool completes the task straight away, so no second device
                // is added.
                if (toolHandler.type == ToolUsage.stealth_device)
                {
                    Complete();
                    return true;
                }
            }
            enemy.AddToolUsage(new StealthDevice((GameEntity)parentAI.entity));
            Complete();
        }
        return true;
    }
}
