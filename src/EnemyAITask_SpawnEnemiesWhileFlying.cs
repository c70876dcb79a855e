/*
 * Flying task that uses the enemy-spawning ability while flying low.
 */
using UnityEngine;

public class EnemyAITask_SpawnEnemiesWhileFlying : GameEntityAITask_UseToolWhileFlying<EnemyAbility_SpawnEnemiesWhileFlying>
{
    public EnemyAITask_SpawnEnemiesWhileFlying(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.spawnEnemiesWhileFlying;
    }

    public override string GetDescription()
    {
        return "Spawning enemies";
    }
    
    protected override void SetThrusterParameters()
    {
        // The base thruster settings are kept, and only the altitude is lowered to 0.2.
        base.SetThrusterParameters();
        thruster.SetAltitude(0.2f);
    }
}
