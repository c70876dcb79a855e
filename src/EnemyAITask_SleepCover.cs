/*
 * Task that uses the sleep cover ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_SleepCover : GameEntityAITask_UseStaticTool<EnemyAbility_SleepCover>
{
    public EnemyAITask_SleepCover(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.sleepCover;
    }
    
    public override string GetDescription()
    {
        return "Sleeping";
    }
}
