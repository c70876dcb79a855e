/*
 * Task that uses the mindflayer ability on the entity's current target, or on nothing when it is
 * not a GameEntity.
 */
using UnityEngine;

public class EnemyAITask_MindflayerCastShit : GameEntityAITask_UseToolOnTarget<EnemyAbility_MindflayerStuff>
{
    public EnemyAITask_MindflayerCastShit(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.mindflayerCastShit;
    }
    
    public override string GetDescription()
    {
        return "Casting debuffs";
    }
    
    protected override GameEntity GetTarget()
    {
        return entity.target as GameEntity;
    }
}
