/*
 * Moves an NPC to a room point of interest and leaves the walking to the base move task. The
 * constructor rolls a random floor offset for the trip. It also precomputes the offset the NPC
 * should settle at on arrival. Process switches to that final offset once the NPC is within 0.5
 * units on x. It then points the move at the point again on every call before handing over to the
 * base movement.
 */
using System;
using UnityEngine;

public class NpcAITask_MoveToPointOfInterest : EntityAITask_Move
{
    private GameEntity entity;
    private MainShipRoomPointOfInterest pointOfInterest;
    private float finalFloorOffset;

    public NpcAITask_MoveToPointOfInterest(EntityAI ai, MainShipRoomPointOfInterest point) : base(ai, 0f, 0f)
    {
        taskType = NpcAITask.moveToPointOfInterest;
        
        entity = (GameEntity) ai.entity;
        pointOfInterest = point;

        entity.targetFloorOffset = entity.currentRoom.CalculateRandomFloorOffset(entity.transform.position);
        var pos = point.transform.position;
        // The point's height above the floor beneath it, plus up to ±0.075 of jitter. For example,
        // a point at y 2.3 over a floor at 2.0 gives 0.3 ± 0.075.
        finalFloorOffset = pos.y - point.room.FloorHeight(pos.x, pos.y, false) + UnityEngine.Random.Range(-0.075f, 0.075f);
    }

    public override string GetDescription() => "Doing stuff";

    public override bool Process()
    {
        var currentRoom = entity.currentRoom;
        var targetPosition = pointOfInterest.transform.position;
        
        var xDistance = Mathf.Abs(myTransform.position.x - targetPosition.x);

        if (xDistance < 0.5f)
        {
            entity.targetFloorOffset = this.finalFloorOffset;
        }

        // set target for moving
        SetTargetPosition(targetPosition, false);
        SetAllowedDistanceToTarget(false);

        return base.Process();
    }

    private void SetAllowedDistanceToTarget(bool targetIsDoor)
    {
        // This is re-rolled on every Process call. Because min equals max, the stopping distance
        // is a single random value.
        targetDistanceMax = targetIsDoor ? UnityEngine.Random.Range(0f, 0.2f) : UnityEngine.Random.Range(0f, 0.4f);
        targetDistanceMin = targetDistanceMax;
    }

    protected override EntityAITask ProcessComplete()
    {
        isNotReadyToComplete = false;
        return null; // Task complete.
    }
}
