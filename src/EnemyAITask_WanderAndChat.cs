/*
 * An enemy waits, steps 0.2 to 0.5 left or right inside its room at half speed, and waits 3 to 6
 * seconds after each step. Meanwhile it says a line from the given chat key every 5 to 10 seconds.
 * getNextTarget is nonzero while waiting for that time and zero during a move.
 */
using UnityEngine;

public class EnemyAITask_WanderAndChat : EntityAITask_Move
{
    private float getNextTarget;
    private string chatStringsKey;
    private float chatTimer;
    private GameEntity entity;

    public EnemyAITask_WanderAndChat(EntityAI ai, string chatStringsKey) : base(ai, 0, 0)
    {
        getNextTarget = Time.time;
        taskType = EnemyAITask.wanderAndChat;
        permanentTask = true;
        movementSpeedTarget = ai.entity;
        movementSpeedMultiplier = 0.5f;
        this.chatStringsKey = chatStringsKey;
        entity = ai.entity as GameEntity;
        // The first line comes 5 to 10 seconds after the task is created.
        chatTimer = Time.time + Random.Range(5f, 10f);
    }

    public override string GetDescription()
    {
        return "Wandering around and chittering";
    }

    public override bool Process()
    {
        // Chatting is checked before the wait, so the entity speaks whether idle or moving.
        if (Time.time > chatTimer)
        {
            chatTimer = Time.time + Random.Range(5f, 10f);
            entity.SayLine(chatStringsKey);
        }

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
        getNextTarget = Time.time + Random.Range(3f, 6f);
        return null;
    }

    private void GetNextTarget()
    {
        var room = parentAI.entity.currentRoom;
        if (room == null)
        {
            return;
        }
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
        // The clamp is asymmetric: the left limit is half a wall thickness in from the left edge,
        // and the right limit is 1.5 thicknesses in from the right edge; e.g. x=0, width=6, walls
        // 0.4 gives 0.2 to 5.4.
        if (targ.x < room.boundaries.x + 0.5f * room.thicknessOfWalls)
        {
            targ.x = room.boundaries.x + 0.5f * room.thicknessOfWalls;
        }

        if (targ.x > room.boundaries.x + room.boundaries.width - 1.5f * room.thicknessOfWalls)
        {
            targ.x = room.boundaries.x + room.boundaries.width - 1.5f * room.thicknessOfWalls;
        }
        // Unlike the plain wander task, the move target is set with false as the second argument.
        SetTargetPosition((Vector2)targ, false);
        // The floor offset runs from 0.1 up to 0.13 below the floor height, and clearing
        // getNextTarget lets the base move run.
        parentAI.entity.targetFloorOffset = Random.Range(0.1f, room.floorBoundaries.height - 0.13f);
        getNextTarget = 0;
    }
}
