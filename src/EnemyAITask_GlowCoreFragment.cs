/*
 * Task that uses the core fragment glow ability on the entity's current target, or on nothing when
 * the target is not a GameEntity.
 */
using UnityEngine;

public class EnemyAITask_GlowCoreFragment : GameEntityAITask_UseToolOnTarget<EnemyAbility_CoreFragmentGlow>
{
    public EnemyAITask_GlowCoreFragment(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.glowCoreFragment;
    }
    
    public override string GetDescription()
    {
        return "Glowing core fragment";
    }

    protected override GameEntity GetTarget()
    {
        return entity.target as GameEntity;
    }
}
