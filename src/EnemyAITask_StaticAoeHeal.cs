/*
 * Task that uses the static area heal ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_StaticAoeHeal : GameEntityAITask_UseStaticTool<EnemyAbility_StaticAoeHeal>
{
    public EnemyAITask_StaticAoeHeal(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.staticAoeHeal;
    }
    
    public override string GetDescription()
    {
        return "Healing nearby allies";
    }
}
