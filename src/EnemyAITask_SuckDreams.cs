using UnityEngine;

/// <summary>
/// Uses the dream sucking ability while flying.
/// </summary>
public class EnemyAITask_SuckDreams : GameEntityAITask_UseToolWhileFlying<EnemyAbility_SuckDreams>
{
    public EnemyAITask_SuckDreams(EntityAI ai) : base(ai)
    {
        taskType = AI_TASK_TYPE.GRAB_ENEMY_SOUL;
    }
    
    public override string GetDescription()
    {
        return "Sucking dreams";
    }
}
