/*
 * Casual flight variant for critters. When a move covers more than 1.5 units horizontally, it
 * fires the critter action once, 0.25 to 0.5 seconds after the move starts. Process checks the
 * scheduled time each tick, where zero means nothing is pending.
 */
using UnityEngine;

public class EnemyAITask_CritterFly : EnemyAITask_FlyCasually
{   
    // Special movement - long pauses and the same swooping animation when moving short distances
    GameEntity critter;
    EnemyAbility_CritterAction critterAction;
    float doSpecialAction;
    
    public EnemyAITask_CritterFly(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.critterFly;
        critter = hoverEntity;
        critterAction = critter.GetToolUsage<EnemyAbility_CritterAction>();
    }

    public override bool Process()
    {
        if (doSpecialAction != 0 && doSpecialAction <= Time.time)
        {
            // The time is cleared before use so the action fires once per scheduled move.
            doSpecialAction = 0;
            if (critterAction != null)
                critterAction.Use(critter);
        }

        return base.Process();
    }
    
    protected override void OnStartMoving()
    {
        base.OnStartMoving();
        
        float dist = Mathf.Abs(hoverEntity.transform.position.x - thruster.targetPosition.x);
        // Example: a move from x 0 to x 2 gives 2 > 1.5 and schedules an action; a 1 unit move
        // does not.
        if (dist > 1.5f)
        {
            doSpecialAction = Time.time + Random.Range(0.25f, 0.5f);
        }
    }
}
