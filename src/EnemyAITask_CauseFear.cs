/*
 * Task that uses the cause-fear ability on the entity's current target when the ability can be
 * used on it.
 */
using UnityEngine;

public class EnemyAITask_CauseFear : GameEntityAITask_UseToolOnTarget<EnemyAbility_CauseFear>
{
    public EnemyAITask_CauseFear(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.causeFear;
    }
    
    public override string GetDescription()
    {
        return "Causing fear";
    }
    
    protected override GameEntity GetTarget()
    {
        GameEntity target = (GameEntity)entity.target;
        // The cast fails if the target is not a GameEntity; a null target or one the tool rejects
        // gives null.
        if (target != null && CanUseToolOn(target))
            return target;

        return null;
    }
}
