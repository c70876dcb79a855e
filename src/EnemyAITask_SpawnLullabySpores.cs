/*
 * Task that uses the lullaby spores ability, relying entirely on the static-tool base class.
 */
using UnityEngine;

public class EnemyAITask_SpawnLullabySpores : GameEntityAITask_UseStaticTool<EnemyAbility_LullabySpores>
{
    public EnemyAITask_SpawnLullabySpores(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.spawnLullabySpores;
    }
    
    public override string GetDescription()
    {
        return "Putting enemies asleep";
    }
}
