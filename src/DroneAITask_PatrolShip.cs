/*
 * Moves a hovering drone back and forth through the ship's rooms, aiming each time just inside the
 * left or right wall of the current or neighbouring room, at the drone's current height. Process
 * steers the thruster toward that waypoint. Once the drone is within 0.1 of the waypoint's x,
 * Process picks the next waypoint and holds there for two seconds. Room-dependent floor offset
 * setup waits until the first Process call.
 */
using UnityEngine;
using Rand = UnityEngine.Random;

public class DroneAITask_PatrolShip : DroneAITask_Hover
{
    bool isMovingLeft;
    Vector3 target;
    float holdPositionEnds;
    float spawnFloorHeight;

    bool hasBeenInitialized = false;

    public DroneAITask_PatrolShip(EntityAI ai) : base(ai, Vector3.zero, 0.75f)
    {
        taskType = DroneAITask.dronePatrolShip;
        thrusterAltitude = 0.25f;
        // Even entity ids start heading left and odd ids start heading right.
        isMovingLeft = (ai.entity.id & 1) == 0;

        CalculatePatrolWaypoint(true);
        thruster.SetPower(0.25f);

        // This is set after the first waypoint is computed, which is fine because it is only read
        // when looking up a neighbouring room, and the constructor's call skips that.
        spawnFloorHeight = hoverEntity.currentRoom.boundaries.y + 0.15f;
    }

    public override string GetDescription()
    {
        return "Patrolling";
    }

    public override bool Process()
    {
        if (!hasBeenInitialized)
        {
            Initialize();
        }

        // While the two-second hold lasts, the base hover step is skipped entirely.
        if (holdingPosition && holdPositionEnds > Time.time)
        {
            return true;
        }

        holdPositionEnds = 0;
        holdingPosition = false;


        thruster.SetTargetPosition(target);

        var bpPos = hoverEntity.transform.position;

        if (Mathf.Abs(target.x - bpPos.x) < 0.1f)
        {
            CalculatePatrolWaypoint();
            this.HoldPositionRightHere();
            holdPositionEnds = Time.time + 2;
        }

        return base.Process();
    }

    private void Initialize()
    {
        hasBeenInitialized = true;
        hoverEntity.overrideDepth = false;
        hoverEntity.floorOffset = 0.5f * hoverEntity.currentRoom.CalculateRandomFloorOffset(hoverEntity.transform.position);
    }

    void CalculatePatrolWaypoint(bool useCurrentRoom = false)
    {
        var room = hoverEntity.currentRoom;
        var nextRoom = room;
        if (!useCurrentRoom)
        {
            // Asks for the adjacent room in the travel direction; when there is none, the drone
            // reverses and aims at the opposite wall of its own room instead.
            nextRoom = room.GetRoomAtDirection(isMovingLeft, true, true, spawnFloorHeight);
            if (nextRoom == null)
            {
                isMovingLeft = !isMovingLeft;

                nextRoom = room;
            }
        }

        // The left waypoint is one wall thickness in from the left edge, and the right one is two
        // thicknesses in from the right edge; e.g. x=10, width=6, walls 0.5 gives 10.5 or 15.
        target.x = nextRoom.boundaries.x + (isMovingLeft ? nextRoom.thicknessOfWalls : (nextRoom.boundaries.width - 2 * nextRoom.thicknessOfWalls));
        target.y = hoverEntity.transform.position.y;

        thruster.SetTargetPosition(target);
    }
}
