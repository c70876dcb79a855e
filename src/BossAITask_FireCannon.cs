/*
 * Cannon ability task whose only change from its base is turning toward the target after use.
 */
using UnityEngine;

public class BossAITask_FireCannon : BossAITask_UseAbility
{
    public BossAITask_FireCannon(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossFireCannon;
        turnTowardsTargetAfterUse = true;
    }
}
