/*
 * Flying task that uses the watch ability. While the ability is in use or holds the entity still,
 * it rotates the entity around z to point at its target. The target's transform is cached on first
 * use and cleared whenever that condition lapses, so a new target is picked up next time.
 */
using UnityEngine;

public class EnemyAITask_Watch : GameEntityAITask_UseToolWhileFlying<EnemyAbility_Watch>
{
    Transform targetTransform;
    
    public EnemyAITask_Watch(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.watch;
    }
    
    public override string GetDescription()
    {
        return "Watching";
    }

    public override bool Process()
    {
        bool b = base.Process();

        if (b && (tool.IsUsing() || tool.ShouldStayStationary()))
        {
            if (targetTransform == null)
                targetTransform = toolUser.target.transform;

            Vector3 lookDirection = targetTransform.position - toolUser.transform.position;
            // Atan2 of the offset gives the angle in radians, converted to degrees; a target
            // directly above gives 90.
            hoverEntity.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Atan2(lookDirection.y, lookDirection.x));
        }
        else
        {
            targetTransform = null;
        }

        return b;
    }
}
