/*
 * Flying task that uses the drone shield ability, relying entirely on its base class.
 */
using UnityEngine;

public class EnemyAITask_DroneShield : GameEntityAITask_UseToolWhileFlying<EnemyAbility_DroneShield>
{
    public EnemyAITask_DroneShield(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.droneShield;
    }
    
    public override string GetDescription()
    {
        return "Activating absorb shield";
    }
}
