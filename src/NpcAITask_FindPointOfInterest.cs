/*
 * A permanent NPC task that looks for something to do at most once every 5 seconds. It draws a
 * weighted random point of interest on the entity's deck and queues a move there. On arrival it
 * speaks the point's enter line and queues the point's own spend-time task, with 20 to 30 seconds
 * of idle time scaled by the point's interest. doingStuff blocks new searches until that
 * spend-time task completes, so pointOfInterest is not replaced while the callbacks still read it.
 */
using UnityEngine;

public class NpcAITask_FindPointOfInterest : EntityAITask
{
    private GameEntity entity;

    /// <summary>
    /// Time.time of the last search. A search that finds nothing still starts the 5 second wait.
    /// </summary>
    private float previousPointFound;

    private MainShipRoomPointOfInterest pointOfInterest;

    private bool doingStuff;

    public NpcAITask_FindPointOfInterest(EntityAI ai) : base(ai)
    {
        taskType = NpcAITask.findPointOfInterest;
        entity = (GameEntity)ai.entity;
        permanentTask = true;
    }

    public override string GetDescription()
    {
        return "Finding stuff to do";
    }

    public override bool Process()
    {
        float time = Time.time;
        // A search at 12.0 blocks Process until 17.0; Process returns false while waiting or busy.
        if (previousPointFound + 5f > time)
        {
            return false;
        }
        if (doingStuff)
        {
            return false;
        }
        FindStuffToDo();
        return true;
    }

    private void FindStuffToDo()
    {
        previousPointFound = Time.time;
        Room currentRoom = entity.currentRoom;
        // Without a main ship map or any points of interest, the search ends and the 5 second wait
        // applies.
        MainShipMap mainShipMap = MonoSingleton<IMap>.instance as MainShipMap;
        if (mainShipMap == null || mainShipMap.pointsOfInterest.Count == 0)
        {
            return;
        }
        var candidatePoints = new WeightedList<MainShipRoomPointOfInterest>();
        foreach (MainShipRoomPointOfInterest mainShipRoomPointOfInterest in mainShipMap.pointsOfInterest)
        {
            // Inside an elevator the entity's own y is the deck height, otherwise the room's
            // bottom edge. A point counts as on the same deck when its room's bottom lies within
            // 0.3 units of that height.
            float deckHeight = currentRoom.IsElevator() ? entity.transform.position.y : currentRoom.boundaries.y;
            if (Mathf.Abs(deckHeight - mainShipRoomPointOfInterest.room.boundaries.y) < 0.3f)
            {
                candidatePoints.Add(mainShipRoomPointOfInterest, mainShipRoomPointOfInterest.weight);
            }
        }
        // Weight sums are built only after every candidate is added, before drawing.
        candidatePoints.CalculateWeightSums();
        pointOfInterest = candidatePoints.GetRandom();
        // With no point drawn, nothing is queued and doingStuff stays false.
        if (pointOfInterest != null)
        {
            var task = new NpcAITask_MoveToPointOfInterest(entity.ai, pointOfInterest);
            task.OnComplete += OnMovedToPointOfInterest;
            entity.ai.AddTask(task, 10, true);
            doingStuff = true;
        }
    }

    private void OnMovedToPointOfInterest(EntityAITask t, EntityAITask next)
    {
        if (!string.IsNullOrEmpty(pointOfInterest.enterLine))
        {
            entity.SayLine(pointOfInterest.enterLine);
        }
        var npcAITask_SpendTimeAtPointOfInterest = Utils.CreateAITask(pointOfInterest.entityAiTask, entity.ai) as NpcAITask_SpendTimeAtPointOfInterest;
        npcAITask_SpendTimeAtPointOfInterest.SetPointOfInterest(pointOfInterest);
        // For example, a draw of 25 with interest 0.5 gives 12.5 seconds of idle time.
        npcAITask_SpendTimeAtPointOfInterest.AddIdleTime(UnityEngine.Random.Range(20f, 30f) * pointOfInterest.interest);
        npcAITask_SpendTimeAtPointOfInterest.OnComplete += OnFinishedDoingInterestingStuff;
        entity.ai.AddTask(npcAITask_SpendTimeAtPointOfInterest, 10, true);
    }

    private void OnFinishedDoingInterestingStuff(EntityAITask task, EntityAITask next)
    {
        // The next Process call after the 5 second wait can search again.
        doingStuff = false;
    }
}
