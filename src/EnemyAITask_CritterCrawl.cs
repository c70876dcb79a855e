using UnityEngine;

/// <summary>
/// Wander that sometimes plays the critter action halfway through a long pause.
/// </summary>
public class EnemyAITask_CritterCrawl : EnemyAITask_Wander
{
    // Special movement - medium pauses up to 4.5s, a special animation and some leap movements
    GameEntity entity;
    EnemyAbility_CritterAction critterAction;
    float doSpecialAction;
    
    public EnemyAITask_CritterCrawl(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.critterCrawl;
        movementSpeedMultiplier = 1;
        minWaitTime = 1.5f;
        maxWaitTime = 4.5f;
        entity = (GameEntity)ai.entity;
        critterAction = entity.GetToolUsage<EnemyAbility_CritterAction>();
    }
    
    public override string GetDescription()
    {
        return "Crawling around";
    }
    
    protected override EntityAITask ProcessComplete()
    {
        base.ProcessComplete();
        
        float time = Time.time;
        float waitTime = getNextTarget - time;
        
        // Do special actions while waiting sometimes
        if (waitTime >= 3)
        {
            // Let the action finish before we're out of our waiting time
            doSpecialAction = time + (waitTime - 1.25f) / 2;
        }
        
        return null;
    }

    public override bool Process()
    {
        // A value of zero means no action is scheduled.
        if (doSpecialAction != 0 && doSpecialAction <= Time.time)
        {
            doSpecialAction = 0;
            
            if (critterAction != null)
                critterAction.Use(entity);
        }
        
        return base.Process();
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        // After a halt a fresh wander target is chosen.
        GetNextTarget();
    }
}
