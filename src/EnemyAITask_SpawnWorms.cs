/*
 * Task that uses the spawn-worms ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_SpawnWorms : GameEntityAITask_UseStaticTool<EnemyAbility_SpawnWorms>
{
    public EnemyAITask_SpawnWorms(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.spawnWorms;
    }
    
    public override string GetDescription()
    {
        return "Spawning worms";
    }
}
