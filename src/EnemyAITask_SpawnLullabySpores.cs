using UnityEngine;

/// <summary>
/// Uses the lullaby spores ability from where the entity stands.
/// </summary>
public class EnemyAITask_SpawnLullabySpores : GameEntityAITask_UseStaticTool<EnemyAbility_LullabySpores>
{
    public EnemyAITask_SpawnLullabySpores(EntityAI ai) : base(ai)
    {
        taskType = AI_TASK_TYPE.PUT_ENEMIES_ASLEEP;
    }
    
    public override string GetDescription()
    {
        return "Putting enemies asleep";
    }
}
