/*
 * Flying task that uses the suck-dreams ability, relying entirely on its base class.
 */
using UnityEngine;

public class EnemyAITask_SuckDreams : GameEntityAITask_UseToolWhileFlying<EnemyAbility_SuckDreams>
{
    public EnemyAITask_SuckDreams(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.suckDreams;
    }
    
    public override string GetDescription()
    {
        return "Sucking dreams";
    }
}
