/*
 * Permanent move task for a mount that follows the target position and distance band stored on its
 * MountableEntity while its rider is alive. Inside that band it stops walking. Outside it, the
 * mount turns toward the rider's living target and the base move runs.
 */
using UnityEngine;
using Rand = UnityEngine.Random;

public class EnemyAITask_MountMove : EntityAITask_Move
{
    MountableEntity mountableEntity;
    Vector3 previousTarget;

    public EnemyAITask_MountMove(EntityAI ai) : base(ai, 0, 0)
    {
        taskType = EnemyAITask.mountMove;
        permanentTask = true;
        mountableEntity = ai.entity.GetComponent<MountableEntity>();
    }

    public override string GetDescription()
    {
        return "Moving";
    }

    public override bool Process()
    {
        if (mountableEntity.rider == null
            || mountableEntity.rider.dead)
        {
            return false;
        }

        // The band is copied on every call, so changes on the mountable apply right away.
        targetDistanceMin = mountableEntity.minDistance;
        targetDistanceMax = mountableEntity.maxDistance;

        // A target shift under 0.1 keeps the current path.
        if (Vector2.Distance(mountableEntity.target, previousTarget) >= 0.1f)
        {
            previousTarget = mountableEntity.target;
            SetTargetPosition(mountableEntity.target, true);
        }

        if (IsWithinTargetRange())
        {
            if (parentAI.entity.walking)
            {
                StopMovement();
            }

            return true;
        }

        if (mountableEntity.rider.target != null && !mountableEntity.rider.target.dead)
        {
            mountableEntity.entity.TurnTowards(mountableEntity.rider.target.transform.position);
        }

        base.Process();
        return true;
    }
                 
    protected override EntityAITask ProcessComplete()
    {
        // Arrival returns no follow-up task, and the task keeps running.
        isNotReadyToComplete = true;
        return null;
    }
}
