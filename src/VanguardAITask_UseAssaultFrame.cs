/*
 * A permanent task that winds up the assault frame, walks toward its target and hands off to a
 * charge task once the tool is ready. Each Process call runs guards in order: stay stationary,
 * drop a dead or disabled target, cancel on incapacity, snare, holding position or air time,
 * cooldown, and nothing to aim at. It then takes the aim point from the special door target or
 * from the current target entity. BeginCharge adds a VanguardAITask_AssaultFrameCharge to the AI
 * and uses the tool. Any use in progress is stopped on halt, destroy or completion.
 */
using UnityEngine;

public class VanguardAITask_UseAssaultFrame : EntityAITask_Move
{
    private GameEntity entity;

    protected AssaultFrame tool;

    public VanguardAITask_UseAssaultFrame(EntityAI ai) : base(ai, 0f, 0f)
    {
        taskType = VanguardAITask.useAssaultFrame;
        entity = (GameEntity) ai.entity;
        tool = entity.tool as AssaultFrame;

        permanentTask = true;
        ignoreIdleTimers = true;
        
        if (tool == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription() => "Activating assault frame";

    public override bool Process()
    {
        if (tool.ShouldStayStationary())
        {
            if (entity.walking)
            {
                StopMovement();
            }

            return true;
        }
        
        // Checked only without a tool target or special target. A dead or disabled target is
        // removed from the threat list entirely, and threat is refreshed.
        if (!entity.hasToolTarget && !tool.specialTargetSet && entity.target != null)
        {
            var targetGameEntity = (GameEntity) entity.target;

            if (targetGameEntity.disabled || targetGameEntity.dead)
            {
                if (tool.beingUsed)
                {
                    // Stops the wind-up through the task's own halt cleanup.
                    DoHaltCleanup();
                }
                if (entity.targetIsOverride)
                {
                    entity.DropAggroOnOverrideTargets();
                }
                entity.threat.DropAggroOn(entity.target);
                entity.threat.RemoveEntity(entity.target);
                entity.threat.UpdateThreatEntity();
                return false;
            }
        }

        // Incapacitation, a tool lock, a snare, holding position or more than 0.2 s airborne
        // cancels the wind-up and stops walking.
        if (entity.GetState(Entity.State.incapacitated | Entity.State.unableToUseTools | Entity.State.snare) || entity.incapacitated || entity.HoldingPosition() ||  entity.inAir && entity.timeInAir > 0.2f)
        {
            if (tool.beingUsed)
            {
                tool.StopUsing(entity, false);
            }
            
            if (entity.walking)
            {
                StopMovement();
            }

            return false;
        }

        if (tool.IsInCooldown())
        {
            return false;
        }
        
        if (!tool.beingUsed && !entity.hasToolTarget && !tool.specialTargetSet)
        {
            return false;
        }
        
        Vector3 targetPosition;
        
        if (tool.specialTargetSet)
        {
            // A door that is gone, already open or blown up cancels the special target.
            if (tool.doorToOpen == null || tool.doorToOpen.open || tool.doorToOpen.blownUp)
            {
                entity.ResetToolTarget();
                return false;
            }

            targetPosition = tool.doorToOpen.position;
        }
        else
        {
            var targetGameEntity = (GameEntity) entity.target;

            if (targetGameEntity == null || !tool.CanBeUsedOn(entity, targetGameEntity))
            {
                return false;
            }

            targetPosition = targetGameEntity.transform.position;
            var distance = Mathf.Abs(targetPosition.x - entity.transform.position.x);

            // If the target has already been attacked and is under 0.5 away, no new wind-up
            // starts; one already running carries on.
            if (targetGameEntity != null && entity.attackedCurrentTarget && distance < 0.5f && !tool.beingUsed)
            {
                return false;
            }
        }

        if (!tool.beingUsed)
        {
            tool.StartUsing(entity);
        }

        // The second argument is true only when the aim point has moved more than 0.05 on x from
        // the move task's current target. For example, a shift from 3.00 to 3.04 passes false.
        SetTargetPosition(targetPosition, Mathf.Abs(target.x - targetPosition.x) > 0.05f);
        base.Process();

        if (tool.IsReadyToUse())
        {
            BeginCharge(targetPosition);
        }

        return true;
    }

    private void BeginCharge(Vector3 targetPos)
    {
        // The door is rechecked at release. If it has opened meanwhile, the wind-up is cancelled
        // instead of charging.
        if (tool.specialTargetSet)
        {
            if (tool.doorToOpen != null && !tool.doorToOpen.open && !tool.doorToOpen.blownUp)
            {
                EntityAITask task = new VanguardAITask_AssaultFrameCharge(entity.ai, targetPos);
                entity.ai.AddTask(task, 100, true);
                tool.UseOnSpecialTarget(entity);
            }
            else
            {
                tool.StopUsing(entity, false);
            }
        }
        else
        {
            EntityAITask task = new VanguardAITask_AssaultFrameCharge(entity.ai, targetPos);
            entity.ai.AddTask(task, 100, true);
            tool.Use(entity);
        }

        // The tool target is reset on every branch, so the next pass cannot start another wind-up
        // until a new target is set.
        entity.ResetToolTarget();
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        
        if (tool.beingUsed)
        {
            tool.StopUsing(entity, false);
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        if (tool.beingUsed)
        {
            tool.StopUsing(entity, false);
        }
    }

    protected override EntityAITask ProcessComplete()
    {
        if (tool.beingUsed)
        {
            tool.StopUsing(entity, false);
        }
        
        // Keeps this permanent task from finishing.
        isNotReadyToComplete = true;
        return null; // Task complete.
    }
}
