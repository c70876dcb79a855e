/*
 * Task that uses the behemoth spit ability on the entity's current target, or on nothing when that
 * target is not a GameEntity.
 */
using UnityEngine;

public class EnemyAITask_BehemothSpit : GameEntityAITask_UseToolOnTarget<EnemyAbility_BehemothSpit>
{
    public EnemyAITask_BehemothSpit(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.behemothSpit;
    }
    
    public override string GetDescription()
    {
        return "Spitting";
    }

    protected override GameEntity GetTarget()
    {
        return entity.target as GameEntity;
    }
}
