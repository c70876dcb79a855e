/*
 * Generic tool task that triggers the blood lust ability; GetTool is its only customisation.
 */
using UnityEngine;

public class EnemyAITask_TriggerBloodLust : GameEntityAITask_UseGenericTool
{
    public EnemyAITask_TriggerBloodLust(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.triggerBloodLust;
    }
    
    public override string GetDescription()
    {
        return "Blood Lust";
    }

    protected override ToolUsageHandler GetTool()
    {
        // The base class presumably calls GetTool to find the ability to use.
        return entity.GetToolUsage<EnemyAbility_BloodLust>();
    }
}
