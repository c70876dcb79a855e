using UnityEngine;

/// <summary>
/// Moves to a spot on its own side of the target and builds a barricade there.
/// </summary>
public class EnemyAITask_Barricade : GameEntityAITask_UseGenericTool
{
    bool targetSet;
    
    public EnemyAITask_Barricade(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.barricade;
    }
    
    public override string GetDescription()
    {
        return "Barricading";
    }

    protected override bool SetOverrideTargetPosition()
    {
        if (entity.target == null)
            return false;
        
        // The spot is picked once per use and kept until OnToolUsed clears it.
        if (targetSet)
            return true;
        
        Vector3 myPosition = entity.transform.position;
        Vector3 targetPosition = entity.target.transform.position;
        
        // Flip target X depending on which side of the target we are, so our barricade lands on our side
        targetPosition.x += entity.IsToTheLeft(entity.target)
            ? -0.5f
            : 0.5f;

        // Try not to build barricade on the other side of a bulkhead
        if (!entity.currentRoom.IsBulkheadBlockingPath(myPosition, targetPosition))
        {
            // A new path is requested only the first time the spot is set.
            SetTargetPosition(targetPosition, !targetSet);
            targetDistanceMin = 0;
            targetSet = true;
            return true;
        }
        
        // Returning false when a bulkhead blocks the path leaves no spot set, so it is tried again
        // later.
        return false;
    }
    
    protected override void OnToolUsed()
    {
        targetSet = false;
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
    }
}
