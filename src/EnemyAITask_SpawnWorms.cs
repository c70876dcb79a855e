using UnityEngine;

/// <summary>
/// Spawns worms from where the entity stands.
/// </summary>
public class EnemyAITask_SpawnWorms : GameEntityAITask_UseStaticTool<EnemyAbility_SpawnWorms>
{
    public EnemyAITask_SpawnWorms(EntityAI ai) : base(ai)
    {
        taskType = AI_TASK_TYPE.SPAWN_WORMS;
    }
    
    public override string GetDescription()
    {
        return "Spawning worms";
    }
}
