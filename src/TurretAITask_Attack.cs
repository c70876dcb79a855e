/*
 * A permanent task that picks a target for a turret, checks it on each Process call and fires at
 * it. While the owner is alive, the target comes from the owner; otherwise it comes from the
 * turret's threat list. A target that is dead, out of range, rejected by the threat condition or
 * unreachable through doors is replaced by calling UpdateTarget, and the call returns false. A
 * valid target is aimed at, and rotating turrets fire only once they reach their target rotation.
 * On halt, firing is stopped.
 */
using UnityEngine;

public class TurretAITask_Attack : EntityAITask
{
    protected Turret turret;
    protected Entity target;

    protected float turretRange;
    protected bool turretRangeSet;
        
    public TurretAITask_Attack(EntityAI ai) : base(ai)
    {
        taskType = TurretAITask.turretAttack;
        turret = ai.entity as Turret;

        permanentTask = true;
        
        if (turret == null)
        {
            flaggedForDeletion = true;
        }
    }
        
    /// <summary>
    /// Reads turret.target, not the task's cached target field.
    /// </summary>
    public override string GetDescription() => "Attacking" + (turret.target != null ? " " + turret.target.stats.entityName : string.Empty);

    protected virtual void UpdateTarget()
    {
        // Turrets will check their owner as first option, in case their owner isn't dead. Otherwise they will check their threat.
        if (turret.owner == null || turret.owner.dead)
        {
            turret.threat.UpdateThreatEntity();
            target = turret.target;
        }
        else
        {
            target = turret.owner.target;
        }
    }

    public override bool Process()
    {
        if (turret.GetState(Entity.State.incapacitated) || turret.incapacitated)
        {
            return false;
        }

        // With a living owner, the target is re-read from the owner on every call. Without one, it
        // is refreshed only when null or when a check fails.
        if (turret.owner != null && !turret.owner.dead)
        {
            UpdateTarget();

            // The owner is not attacking a target, so the turret stops as well.
            if (target == null)
            {
                return false;
            }
        }
        else if (target == null)
        {
            // A target found here is first used on the next call.
            UpdateTarget();
            return false;
        }

        // Range is worked out once, on the first frame with a target, which fires nothing; without
        // statics or a weapon it stays 0.
        if (!turretRangeSet)
        {
            if (turret.actualStatics != null && turret.weapon != null)
            {
                turretRange = turret.actualStatics.TotalRange(turret.weapon.actualStats);
            }

            turretRangeSet = true;
            return false;
        }
            
        var distance = Vector2.Distance(target.transform.position, turret.transform.position);
        var currentRoom = turret.currentRoom;
        var targetRoom = target.currentRoom;
        
        // For example, with a range of 5, a target 5.3 away is dropped. Rotating turrets on walls
        // also drop targets in other rooms.
        if (target.dead || distance > turretRange || (turret.rotative && turret.isOnWall && targetRoom != currentRoom))
        {
            UpdateTarget();
            return false;
        }

        var targetEntity = target as GameEntity;
            
        // The threat list's own condition must still accept the target.
        if (!turret.threat.GetCondition().Invoke(targetEntity))
        {
            UpdateTarget();
            return false;
        }

        if (currentRoom != targetRoom)
        {
            // DoorsOpenToRoom must return the target's room itself, otherwise the target counts as
            // unreachable.
            if (currentRoom.DoorsOpenToRoom(targetRoom, 6) != targetRoom)
            {
                UpdateTarget();
                return false;
            }
        }

        turret.SetTargetEntity(target, false);
            
        if (turret.rotative)
        {
            var aimingTarget = (Vector2)target.transform.position;
            // Aims at the target's mid-height. For example, an entity of height 2 is aimed at 1
            // unit above its position.
            aimingTarget.y += 0.5f * target.entityHeight;
            
            turret.RotateTowards(aimingTarget);

            if (turret.weapon != null && turret.reachedTargetRotation)
            {
                turret.weapon.ProcessFire();
            }
        }
        else if (turret.weapon != null)
        {
            turret.weapon.ProcessFire();
        }
        
        return true;
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        // turret is null when the entity was not a Turret, so it is guarded here.
        if (turret != null && turret.weapon != null)
        {
            turret.weapon.StopFiring();
        }
    }
}
