/*
 * Task that uses the suicide explosion ability on the current target when the tool accepts it.
 */
using UnityEngine;

public class EnemyAITask_SuicideExplosion : GameEntityAITask_UseToolOnTarget<EnemyAbility_SuicideExplosion>
{
    public EnemyAITask_SuicideExplosion(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.suicideExplosion;
    }
    
    public override string GetDescription()
    {
        return "Exploding";
    }
    
    protected override GameEntity GetTarget()
    {
        GameEntity target = (GameEntity)entity.target;
        // A missing or rejected target yields null, so nothing is used.
        if (target != null && CanUseToolOn(target))
            return target;

        return null;
    }
}
