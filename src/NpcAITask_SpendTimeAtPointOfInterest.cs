/*
 * Keeps an NPC idle at a point of interest. It says the point's enter line on the first Process
 * call and its exit line when the idle time runs out. SetPointOfInterest must be called before the
 * first Process, because both lines are read from the point. The two flags make each line play
 * once, and subclasses read them to know the current phase.
 */
using UnityEngine;

public class NpcAITask_SpendTimeAtPointOfInterest : EntityAITask_Idle
{
    protected GameEntity entity;
    protected MainShipRoomPointOfInterest pointOfInterest;
    
    protected bool hasStartedActivities;
    protected bool hasFinishedActivities;

    public NpcAITask_SpendTimeAtPointOfInterest(EntityAI ai) : base(ai, 0f)
    {
        taskType = NpcAITask.spendTimeAtPointOfInterest;
        entity = (GameEntity) ai.entity;
    }

    public void SetPointOfInterest(MainShipRoomPointOfInterest point)
    {
        pointOfInterest = point;
    }

    public override string GetDescription() => "Doing stuff";

    public override bool Process()
    {
        if (!hasStartedActivities)
        {
            if (!string.IsNullOrEmpty(pointOfInterest.enterLine))
            {
                entity.SayLine(pointOfInterest.enterLine, false);
            }

            hasStartedActivities = true;
        }
        
        return base.Process();
    }

    protected override EntityAITask ProcessComplete()
    {
        if (!hasFinishedActivities)
        {
            // Set before the exit-line check, so a second completion pass falls straight through
            // to finishing.
            hasFinishedActivities = true;

            if (!string.IsNullOrEmpty(pointOfInterest.exitLine))
            {
                entity.SayLine(pointOfInterest.exitLine, false);
                // With an exit line, finishing is deferred. AddIdleTime(3) extends the idle and
                // the task stays alive, so the next completion pass ends it.
                isNotReadyToComplete = true;
                AddIdleTime(3);
                return null;
            }
        }

        isNotReadyToComplete = false;
        return null; // Task complete.
    }
}
