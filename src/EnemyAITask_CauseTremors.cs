/*
 * Task that uses the tremor device ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_CauseTremors : GameEntityAITask_UseStaticTool<EnemyAbility_TremorDevice>
{
    public EnemyAITask_CauseTremors(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.causeTremors;
    }
    
    public override string GetDescription()
    {
        return "Causing tremors";
    }
}
