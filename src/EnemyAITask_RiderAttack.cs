/*
 * Permanent attack task for a rider sitting on a mount. The rider takes its target from the threat
 * system and steers the mount into range. It attacks with its own attack, or with the mount's
 * weapon when the mount has a special attack. Each Process call runs a chain of checks that drop
 * or keep the target, then attacks, holds position or closes in, switching taskState between
 * movingToRange and attacking. Halting stops the mount's weapon.
 */
using UnityEngine;

public class EnemyAITask_RiderAttack : EntityAITask_ProcessAttack
{
    private MountableEntity mount;

    public EnemyAITask_RiderAttack(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.riderAttack;
        permanentTask = true;
        entity = (GameEntity)ai.entity;
        mount = entity.mount;

        // With a special attack, both ranges become the mount weapon's total range.
        if (mount.hasSpecialAttack)
        {
            minRange = mount.entity.actualStatics.TotalRange(mount.entity.weapon.actualStats);
            maxRange = minRange;
        }
    }

    public override bool Process()
    {
        // A missing or dead mount, or the stand-ground state, makes Process return false.
        if (entity.mount == null || entity.mount.entity.dead)
        {
            return false;
        }
        if (entity.GetState(Entity.State.standGround))
        {
            return false;
        }

        // The threat list is refreshed only when there is no target. GetTarget is then compared on
        // each call, so a changed threat target replaces the current one and sends the mount
        // toward it with a 75 to 100 percent range band.
        if (targetEntity == null)
        {
            entity.threat.UpdateThreatEntity();
            this.targetEntity = this.GetTarget();
        }

        if (targetEntity != GetTarget())
        {
            // Interruption! Alert! Threat != targetEntity;
            targetEntity = GetTarget();

            if (targetEntity != null)
            {
                mount.SetTargetPosition(targetEntity.transform.position, 0.75f * maxRange, maxRange);
            }
        }

        // No target? Fuck off
        if (targetEntity == null)
        {
            return false;
        }

        // Dead, untargetable, room-less or unreachable targets are dropped, with the return value
        // differing by case.
        if (targetEntity.dead)
        {
            targetEntity = null;
            // Profit! we're donezo
            return true;
        }

        if (!targetEntity.targetable)
        {
            // target has become invisible.
            entity.SayLine("enemy_cloaking");
            targetEntity = null;
            return true;
        }

        var room = entity.currentRoom;
        var targetRoom = targetEntity.currentRoom;

        if (room == null)
        {
            // If this entity's room is null, it's probably being launched from a malkovich door. What the fuck man?
            return false;
        }

        if (targetRoom == null)
        {
            targetEntity = null;
            return false;
        }

        // A target in another room stays valid only while a door between the two rooms is open.
        if (room != targetRoom && !room.IsDoorBetweenRoomsOpen(targetRoom))
        {
            targetEntity = null;
            return true;
        }

        // Only horizontal separation is compared with the ranges.
        distance = Mathf.Abs(entity.transform.position.x - targetEntity.transform.position.x);

        if (distance < maxRange
            && taskState == EntityAITask_ProcessAttack.State.attacking)
        {
            if (entity.dead || entity.incapacitated)
            {
                return false;
            }

            if (mount.hasSpecialAttack)
            {
                ProcessSpecialAttack();
            }
            else
            {
                ProcessAttack();
            }
            
            // While attacking, the mount is pointed at its own position, which keeps it where it
            // is.
            mount.SetTargetPosition(mount.transform.position, 0.75f * maxRange, maxRange);
            return true;
        }

        // Holding position never moves the mount toward the target: within range it starts
        // attacking, and otherwise the target is dropped.
        if (entity.GetState(Entity.State.holdPosition))
        {
            if (distance < maxRange)
            {
                taskState = EntityAITask_ProcessAttack.State.attacking;
            }
            else
            {
                mount.SetTargetPosition(mount.transform.position, 0.75f * maxRange, maxRange);
                targetEntity = null;
            }
            
            return true;
        }

        if (taskState != EntityAITask_ProcessAttack.State.movingToRange)
        {
            taskState = EntityAITask_ProcessAttack.State.movingToRange;
        }

        // The target is let go once aggro has lapsed and it is outside aggro range.
        if (!entity.threat.IsStillAggroing()
            && !entity.IsWithinAggroRange(targetEntity))
        {
            targetEntity = null;
            return true;
        }

        // Closing in aims for 50 to 65 percent of max range and switches to attacking below 85
        // percent; e.g. max range 4 gives a 2 to 2.6 band and attacking below 3.4.
        mount.SetTargetPosition(targetEntity.transform.position, 0.5f * maxRange, 0.65f * maxRange);

        if (distance < 0.85f * maxRange)
        {
            taskState = EntityAITask_ProcessAttack.State.attacking;
        }

        return true;
    }

    protected void ProcessSpecialAttack()
    {
        // Fire is processed after the mount's attack unless the weapon is jammed. A jammed weapon
        // still fires only for an NPC mount with a weaponJam debuff whose first caster has
        // weapRepro achieved.
        mount.entity.ProcessAttack(targetEntity);
        if (mount.entity.weapon.jammed)
        {
            if (!mount.entity.isNPC)
            {
                return;
            }
            if (!mount.entity.actualStatics.HasDebuffOfType(StatusEffectType.weaponJam))
            {
                return;
            }
            var mantissa = mount.entity.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.weaponJam][0];
            if (!mantissa.caster.techs.weapRepro.achieved)
            {
                return;
            }
        }
        mount.entity.weapon.ProcessFire();
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        mount.entity.weapon.StopFiring();
    }
}
