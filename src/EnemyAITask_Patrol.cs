/*
 * Permanent, non-blocking task that walks an enemy between the two ends of a room's floor,
 * flipping direction each time a move completes. In a formation group, the group sets the speed
 * and receives each new direction. Formation updating stays on while the task runs and is turned
 * off when it is destroyed. A failed path triggers one retry closer to the walls with a random
 * floor offset.
 */
using UnityEngine;

public class EnemyAITask_Patrol : EntityAITask_Move
{
    private Room patrolRoom;
    private bool movingToLeft;
    private bool targetAcquired;
    private GameEntity enemy;
    private bool pathGenerationFailed = false;
    private float distanceFromWalls = 0.5f;

    public EnemyAITask_Patrol(EntityAI ai, Room room) : base(ai, 0, 0)
    {
        patrolRoom = room;
        movingToLeft = true;
        targetAcquired = false;
        taskType = EnemyAITask.patrol;
        permanentTask = true;
        blocking = false;
        movementSpeedTarget = ai.entity;
        enemy = (GameEntity)ai.entity;
    }

    public override string GetDescription()
    {
        return "Patrolling";
    }

    public override void OnActivate()
    {
        // Outside a group, the enemy patrols at half speed.
        movementSpeedMultiplier = enemy.formation.group != null ? enemy.formation.group.movementSpeed : 0.5f;
    }

    public override bool Process()
    {
        // With no room given, the enemy's current room is adopted and this call returns false;
        // patrolling starts on the next call.
        if (patrolRoom == null)
        {
            patrolRoom = enemy.currentRoom;
            return false;
        }
        if (!targetAcquired)
        {
            GetNextTarget();
        }
        enemy.formation.updating = true;
        return base.Process();
    }

    protected override EntityAITask ProcessComplete()
    {
        isNotReadyToComplete = true;
        movingToLeft = !movingToLeft;
        GetNextTarget();
        return null;
    }

    private void GetNextTarget()
    {
        var x = patrolRoom.boundaries.x;
        // The left end is 0.5 in from the room's left edge, and the right end subtracts the wall
        // thickness plus the same margin from the width; e.g. x=0, width=8, walls 0.5 gives 0.5 or
        // 7.
        x += movingToLeft ? distanceFromWalls
            : (patrolRoom.boundaries.width - patrolRoom.thicknessOfWalls - distanceFromWalls);
        SetTargetPosition(new Vector3(x, patrolRoom.floorBoundaries.y), true);
        if (enemy.formation.group != null)
        {
            enemy.formation.group.SetMovementDirection(target);
        }

        targetAcquired = true;
    }

    public override void Destroy()
    {
        base.Destroy();

        enemy.formation.updating = false;
    }

    protected override void OnPathGenerationFailure()
    {
        // Only the first failure is handled; later failures leave the target unchanged.
        if (!pathGenerationFailed)
        {
            pathGenerationFailed = true;
            distanceFromWalls = 0.25f;
            // The offset is 10 to 90 percent of the floor height.
            enemy.targetFloorOffset = UnityEngine.Random.Range(0.1f, 0.9f) * patrolRoom.floorBoundaries.height;
            GetNextTarget();
        }
    }
}
