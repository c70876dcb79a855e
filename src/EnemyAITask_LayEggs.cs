using UnityEngine;

/// <summary>
/// Walks to an egg target in the room and lays eggs at its own feet.
/// </summary>
public class EnemyAITask_LayEggs : GameEntityAITask_UseToolOnTarget<EnemyAbility_LayEggs>
{
    public EnemyAITask_LayEggs(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.layEggs;
    }
    
    public override string GetDescription()
    {
        return "Laying eggs";
    }
    
    protected override GameEntity GetTarget()
    {
        // Returns the first usable target found in room order, or null if there is none.
        foreach (GameEntity possibleTarget in entity.currentRoom.entities)
        {
            if (CanUseToolOn(possibleTarget))
                return possibleTarget;
        }

        return null;
    }
    
    protected override void UpdateTargetPosition(Entity target, bool generateNewPath = false)
    {
        Vector3 eggPosition = target.transform.position;
        Vector3 myPosition = myTransform.position;
        
        // We also need to offset floorOffset here, because the floor offset of the ground that the enemy is actually standing on is not universal.
        // If you're standing on the ground, the egg you're laying at your feet will actually still be a bit off the ground and jitter, and so we need to account for that.
        targetDistanceMin = hysteresis;
        // The tight 0.05 maximum keeps the layer almost on top of the spot.
        targetDistanceMax = 0.05f;
        entity.targetFloorOffset = target.floorOffset - 0.02f;

        // Flip target X depending on which side we're on, so that the hitRadius value set above can act as a horizontal target distance min and max.
        if (eggPosition.x < myPosition.x)
            eggPosition.x += target.stats.hitRadius;
        else
            eggPosition.x -= target.stats.hitRadius;
        
        SetTargetPosition(eggPosition, generateNewPath);
    }
}
