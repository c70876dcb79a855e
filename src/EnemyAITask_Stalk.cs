/*
 * Task that uses the stalk ability on the current target when the tool accepts it. While the
 * ability cools down and does not require the entity to stay put, the entity instead follows the
 * target on foot and halts once close.
 */
using UnityEngine;

public class EnemyAITask_Stalk : GameEntityAITask_UseToolOnTarget<EnemyAbility_Stalk>
{
    public EnemyAITask_Stalk(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.stalk;
    }
    
    public override string GetDescription()
    {
        return "Stalking";
    }

    protected override GameEntity GetTarget()
    {
        GameEntity target = (GameEntity)entity.target;
        if (target != null && CanUseToolOn(target))
            return target;

        return null;
    }

    public override bool Process()
    {
        // Outside this cooldown phase, the base class handles the tool use.
        if (tool.IsInCooldown() && !tool.ShouldStayStationary())
        {
            if (entity.target == null)
                return false;

            entity.TurnTowards(entity.target);

            targetDistanceMin = 0.3f;
            targetDistanceMax = 0.5f;
            
            float dist = Mathf.Abs(entity.transform.position.x - entity.target.transform.position.x);
            // Example: with min 0.3, the entity stops when under 0.33 units from the target
            // horizontally, and the task stays alive.
            if (dist < 1.1f * targetDistanceMin)
            {
                if (entity.walking)
                    StopMovement();
                
                return true;
            }

            SetTargetPosition(entity.target.transform.position, false);
            // Moves using the usual path processing toward the target's current position, without
            // generating a new path.
            return ProcessTask();
        }

        return base.Process();
    }
}
