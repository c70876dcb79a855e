/*
 * Permanent task where an enemy waits, then takes a short random step left or right within its
 * room at half speed and picks a new random floor offset. getNextTarget doubles as state: nonzero
 * means waiting until that time, and zero means a move is under way. Each completed move sets a
 * wait of 3 to 6 seconds.
 */
using UnityEngine;

public class EnemyAITask_Wander : EntityAITask_Move
{
    protected float getNextTarget;
    protected float minWaitTime = 3;
    protected float maxWaitTime = 6;

    public EnemyAITask_Wander(EntityAI ai) : base(ai, 0, 0)
    {
        getNextTarget = Time.time;
        taskType = EnemyAITask.wander;
        permanentTask = true;
        movementSpeedTarget = ai.entity;
        movementSpeedMultiplier = 0.5f;

        minWaitTime = 3;
        maxWaitTime = 6;
    }

    public override string GetDescription()
    {
        return "Wandering around";
    }

    public override bool Process()
    {
        // While waiting, Process returns false and the base move does not run.
        if (getNextTarget != 0)
        {
            if (Time.time > getNextTarget)
            {
                GetNextTarget();
            }
            return false;
        }

        return base.Process();
    }

    protected override EntityAITask ProcessComplete()
    {
        isNotReadyToComplete = true;
        getNextTarget = Time.time + Random.Range(minWaitTime, maxWaitTime);
        return null;
    }

    protected void GetNextTarget()
    {
        var room = parentAI.entity.currentRoom;
        if (room == null)
        {
            return;
        }
        // The step is 0.2 to 0.5 in a random direction, then clamped to 0.5 inside the room's
        // edges; e.g. room x=0, width=4 keeps x between 0.5 and 3.5.
        bool right = Utils.FlipCoin();
        float x;
        if (right)
        {
            x = Random.Range(-0.2f, -0.5f);
        }
        else
        {
            x = Random.Range(0.2f, 0.5f);
        }
        var targ = parentAI.entity.transform.position;
        targ.x += x;
        targ.x = Mathf.Clamp(targ.x, room.boundaries.x + 0.5f, room.boundaries.x + room.boundaries.width - 0.5f);
        SetTargetPosition((Vector2)targ, true);
        // The floor offset runs from 0.1 up to 0.13 below the floor height.
        parentAI.entity.targetFloorOffset = Random.Range(0.1f, room.floorBoundaries.height - 0.13f);
        getNextTarget = 0;
    }
}
