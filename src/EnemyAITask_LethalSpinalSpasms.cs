/*
 * Flying task that uses the lethal spinal spasms ability while flying low.
 */
using UnityEngine;

public class EnemyAITask_LethalSpinalSpasms : GameEntityAITask_UseToolWhileFlying<EnemyAbility_LethalSpinalSpasms>
{
    public EnemyAITask_LethalSpinalSpasms(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.lethalSpinalSpasms;
    }
    
    public override string GetDescription()
    {
        return "Causing spasms";
    }
    
    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(0.2f);
        // Thrust scales with movement speed: a speed of 1.5 gives power 3.
        thruster.SetPower(2 * toolUser.actualStatics.ActualMovementSpeed());
        thruster.TurnTowardsPosition(false);
    }
}
