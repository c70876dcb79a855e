/*
 * One-shot task that makes the enemy say its enemy-detected line and completes on the first
 * Process call.
 */
using UnityEngine;

public class EnemyAITask_Taunt : EntityAITask
{
    public EnemyAITask_Taunt(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.taunt;
    }

    public override string GetDescription()
    {
        return "Taunting";
    }

    public override bool Process()
    {
        var enemy = (GameEntity)parentAI.entity;
        enemy.SayLine("detect_enemy");

        Complete();

        return true;
    }
}
