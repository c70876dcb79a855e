/*
 * Permanent player task that walks the entity toward its targeted destroyable object and fires at
 * it within weapon range. For a barricade, the constructor shifts the aim point by one barricade
 * width. Process ends the task when the object is gone or destroyed, is no longer the formation
 * group's target, or lies behind a closed door. ProcessComplete sets isInRange, and after that the
 * entity no longer walks while it is still inside max range.
 */
using UnityEngine;
public class GameEntityAITask_ProcessObjectAttack : EntityAITask_Move
{
    protected GameEntity entity;
    protected DestroyableObject destroyable;
    protected float minRange;
    protected float maxRange;
    protected bool isInRange;
    protected bool isGroupTarget;
    protected Vector2 targetPos;
    public GameEntityAITask_ProcessObjectAttack(EntityAI ai)
        : base(ai, 0f, 0f)
    {
        taskType = GameEntityAITask.processObjectAttack;
        permanentTask = true;
        ignoreIdleTimers = true;
        isPlayerTask = true;
        entity = parentAI.entity as GameEntity;
        destroyable = entity.targetedObject;
        entity.GetMinAndMaxWeaponRange(out minRange, out maxRange);
        // Movement aims for a band of 75% to 100% of max range. For example, a max range of 8
        // gives 6 to 8.
        targetDistanceMin = maxRange * 0.75f;
        targetDistanceMax = maxRange;
        FormationGroup group = entity.formation.group;
        // Remembered so that the task ends once the group switches to another object.
        isGroupTarget = group != null && (group.destroyable == destroyable);
        targetPos = destroyable.transform.position;
        if (destroyable is BarricadingObject)
        {
            BarricadingObject barricadingObject = destroyable as BarricadingObject;
            // The shift is to the right when IsToTheLeft holds, and to the left otherwise.
            if (entity.IsToTheLeft((Vector3)targetPos))
            {
                targetPos.x += barricadingObject.width;
            }
            else
            {
                targetPos.x -= barricadingObject.width;
            }
        }
        SetTargetPosition(targetPos, true);
    }
    public override string GetDescription()
    {
        return "Attacking";
    }
    public override bool Process()
    {
        if (entity.GetState(Entity.State.standGround))
        {
            return false;
        }
        // The entity's own target is cleared only if it still points at this object.
        if (destroyable == null || destroyable.destroyed || (isGroupTarget && entity.formation.group.destroyable != destroyable))
        {
            if (entity.targetedObject == destroyable)
            {
                entity.SetTargetedDestroyable(null);
            }
            destroyable = null;
            Complete();
            return true;
        }
        Room currentRoom = entity.currentRoom;
        // Being in a different room with no open door to the object's room also ends the task.
        if (currentRoom != destroyable.room && !currentRoom.IsDoorBetweenRoomsOpen(destroyable.room))
        {
            if (entity.targetedObject == destroyable)
            {
                entity.SetTargetedDestroyable(null);
            }
            destroyable = null;
            Complete();
            return true;
        }
        if (entity.weaponListChanged)
        {
            entity.GetMinAndMaxWeaponRange(out minRange, out maxRange);
            targetDistanceMin = maxRange * 0.75f;
            targetDistanceMax = maxRange;
        }
        // Distance is measured to the shifted aim point, not to the object's centre.
        float distance = Vector2.Distance((Vector2)entity.transform.position, targetPos);
        // Before isInRange is set and beyond max range, the entity keeps moving. If it is holding
        // position, it stops walking and returns false instead.
        if (!isInRange && distance >= targetDistanceMax)
        {
            if (entity.HoldingPosition())
            {
                if (entity.walking)
                {
                    StopMovement();
                }
                return false;
            }
            base.Process();
            return true;
        }
        // Inside max range the entity stops and attacks, whether or not isInRange is set.
        if (distance < targetDistanceMax)
        {
            // Zombification or incapacitation pauses firing without ending the task.
            if (entity.GetState(Entity.State.zombified) || entity.incapacitated)
            {
                return false;
            }
            if (entity.walking)
            {
                StopMovement();
            }
            ProcessAttack();
            return true;
        }
        // Reached only when isInRange was set and the entity is now at or beyond max range.
        // Clearing the flag makes the next call walk again.
        isInRange = false;
        StopFiring();
        return true;
    }
    protected void ProcessAttack()
    {
        if (entity.inAir)
        {
            return;
        }
        // This distance is to the object's centre, unlike targetPos, which is used for movement.
        float distance = Vector2.Distance((Vector2)entity.transform.position, (Vector2)destroyable.transform.position);
        entity.TurnTowards(destroyable.transform.position);
        Weapon nextWeapon = entity.GetNextWeapon();
        // Switches to the next weapon when its id is below the current one's and the object lies
        // beyond a tenth of that weapon's total range. No shot is fired on that call. For example,
        // a total range of 10 switches at any distance over 1.
        if (nextWeapon != null && nextWeapon.id < entity.weapon.id && 0.1f * entity.actualStatics.TotalRange(nextWeapon.actualStats) < distance)
        {
            entity.SetCurrentWeapon(nextWeapon);
            return;
        }
        entity.ProcessAttack((Entity)null);
        // A jammed weapon goes on firing only for an NPC whose weapon-jam debuff caster has the
        // weapRepro tech.
        if (entity.weapon.jammed)
        {
            if (!entity.isNPC)
            {
                return;
            }
            if (!entity.actualStatics.HasDebuffOfType(StatusEffectType.weaponJam))
            {
                return;
            }
            StatusEffect statusEffect = entity.actualStatics.typeSortedStatusEffects[38][0];
            if (!statusEffect.caster.techs.weapRepro.achieved)
            {
                return;
            }
        }
        if (entity.dualWielding)
        {
            entity.weapon.ProcessFire();
            entity.secondaryWeapon.ProcessFire();
        }
        else
        {
            entity.weapon.ProcessFire();
        }
    }
    protected override EntityAITask ProcessComplete()
    {
        // Never hands back a follow-up task. While the object stands, the task stays alive and
        // marks the entity in range. Otherwise it drops the permanent flag, flags itself for
        // deletion, and stops moving and firing.
        isNotReadyToComplete = (destroyable != null && !destroyable.destroyed);
        isInRange = true;
        if (!isNotReadyToComplete)
        {
            permanentTask = false;
            flaggedForDeletion = true;
            StopMovement();
            StopFiring();
        }
        return null;
    }
    public override void DoHaltCleanup()
    {
        // Halting always flags the task for deletion and releases the entity's target if it still
        // points at this object.
        base.DoHaltCleanup();
        StopFiring();
        if (entity.targetedObject == destroyable)
        {
            entity.SetTargetedDestroyable(null);
        }
        destroyable = null;
        flaggedForDeletion = true;
    }
    public override void Destroy()
    {
        base.Destroy();
        StopFiring();
    }
    private void StopFiring()
    {
        if (entity.dualWielding)
        {
            entity.weapon.StopFiring();
            entity.secondaryWeapon.StopFiring();
        }
        else
        {
            entity.weapon.StopFiring();
        }
    }
}
