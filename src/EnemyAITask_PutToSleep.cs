/*
 * Flying task that uses the lullaby spore spraying ability, relying entirely on its base class.
 */
using UnityEngine;

public class EnemyAITask_PutToSleep : GameEntityAITask_UseToolWhileFlying<EnemyAbility_PutToSleep>
{
    public EnemyAITask_PutToSleep(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.putToSleep;
    }
    
    public override string GetDescription()
    {
        return "Spraying lullaby spores";
    }
}
