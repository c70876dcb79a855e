/*
 * Flying task that uses the cocoon ability at a random floor position in the current room. The
 * position is picked once in the constructor, and the entity flies at altitude 1 with half power
 * and TurnTowardsPosition enabled.
 */
using UnityEngine;

public class EnemyAITask_TurnIntoCocoon : GameEntityAITask_UseToolWhileFlying<EnemyAbility_TurnIntoCocoon>
{
    float altitude;
    
    public EnemyAITask_TurnIntoCocoon(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.turnIntoCocoon;
        altitude = 1;
        // Distance to the chosen spot is measured in full rather than only horizontally.
        useHorizontalDistance = false;
        // Fails if the entity has no current room when the task is created.
        overrideTargetPosition = hoverEntity.currentRoom.GetRandomPositionOnFloor(false, 0f);
        overrideTargetPositionSet = true;
    }
    
    public override string GetDescription()
    {
        return "Turning into a cocoon";
    }
    
    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(1);
        thruster.SetPower(0.5f);
        thruster.TurnTowardsPosition(true);
    }
}
