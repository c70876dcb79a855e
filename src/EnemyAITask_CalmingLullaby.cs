/*
 * Task that uses the calming lullaby ability on the entity's current target, only when the tool
 * accepts that target.
 */
using UnityEngine;

public class EnemyAITask_CalmingLullaby : GameEntityAITask_UseToolOnTarget<EnemyAbility_CalmingLullaby>
{
    public EnemyAITask_CalmingLullaby(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.calmingLullaby;
    }
    
    public override string GetDescription()
    {
        return "Singing";
    }

    protected override GameEntity GetTarget()
    {
        GameEntity target = (GameEntity)entity.target;
        // A missing or rejected target yields null, so the base class has nothing to act on.
        if (target != null && CanUseToolOn(target))
            return target;

        return null;
    }
}
