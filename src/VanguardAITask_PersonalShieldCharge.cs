using System;
using UnityEngine;
using Pathfinding;

/// <summary>
/// Permanent move task that charges between an endangered crew member and its attacker, then turns
/// that enemy's aggression onto this entity.
/// </summary>
public class VanguardAITask_PersonalShieldCharge : EntityAITask_Move {

    // Constructor
    public VanguardAITask_PersonalShieldCharge(EntityAI ai) : base(ai, 0f, 0f) {
        taskType = VanguardAITask.personalShieldCharge;
        permanentTask = true;
        ignoreObjects = true;
        entity = (GameEntity)ai.entity;
        shield = entity.GetToolUsage<PersonalShield>();
        if (shield == null) {
            // Without a personal shield there is nothing to charge with, so the task marks itself
            // for removal.
            flaggedForDeletion = true;
        }
    }

    // override methods

    public override string GetDescription() {
        return "Assisting" + (targetEntity != null ? " " + targetEntity.stats.entityName : String.Empty);
    }

    public override bool Process() {
        // Prevent vanguard from running on cooldown, automatically turning itself on
        if (!entity.usingToolAutomatically && !charging) {
            return false;
        }

        // Each of these three early exits stops movement and strips the charge status effect, so
        // the entity is never left moving or buffed while the task is idle.
        if (entity.targetIsOverride || !entity.attackedCurrentTarget) {
            if (active) {
                StopMovement();
            }
            if (charging) {
                charging = false;
                entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
            }
            return false;
        }

        // Keep vanguard from trying to charge while doing other things
        if (entity.GetState(GameEntity.State.snare) || entity.incapacitated || entity.sprinting) {
            if (active) {
                StopMovement();
            }
            if (charging) {
                charging = false;
                entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
            }
            return false;
        }

        if (entity.HoldingPosition()) {
            if (active) {
                StopMovement();
            }
            if (charging) {
                charging = false;
                entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
            }
            return false;
        }

        // Can't charge if there's still a cooldown
        if (!charging && cooldownEnds > Time.time) {
            return false;
        }

        if (charging) {
            if (ProcessCharge()) {
                Complete();
            } else {
                base.Process();
            }
        } else {
            // Find a character to target/protect by charging between them and the enemy
            if (targetEntity == null) {
                // A target, once chosen, is kept until the charge completes or the task halts.
                targetEntity = FindTarget(out targetEnemy);
            }

            // Can't charge anyone, exit the task
            if (targetEntity == null || targetEnemy == null) {
                return false;
            }

            BeginCharge();
        }
        return true;
    }

    // Move towards the target position
    // Returns true if the charge is complete
    private bool ProcessCharge() {
        // targetPosition is specified on the landing plane, so only compare x positions
        Vector2 currentPosition = entity.transform.position;
        Vector2 targetPosition = targetEnemy.transform.position;

        bool isOnLeft = entity.IsToTheLeft(targetPosition);
        // The offset is applied toward the side the entity already stands on, so it stops short of
        // the enemy rather than crossing it.
        targetPosition.x += isOnLeft ? targetDistance : -targetDistance; // Add targetDistance to whichever side we're already on
        targetPosition.y = targetEnemy.floorOffset;

        if (targetEnemy.stats.hitRadius != 0) {
            targetPosition.x += isOnLeft ? targetEnemy.stats.hitRadius : -targetEnemy.stats.hitRadius;
        }

        // We need both to be on the same side of the enemy
        if (entity.IsToTheLeft(targetPosition) == entity.IsToTheLeft(targetEnemy)) {
            float distanceRemaining = Mathf.Abs(currentPosition.x - targetPosition.x);
            float distanceToTravel = Mathf.Abs(startPosition.x - targetPosition.x);
            // Progress runs from 0 at the start to 1 at the stop point; for example, 3 units to
            // travel with 1 left gives 0.67. If the start equals the stop point the division
            // yields NaN or infinity.
            float progress = Mathf.Clamp01(1f - (distanceRemaining / distanceToTravel));

            // Lerp between start height and targeted height
            entity.targetFloorOffset = Mathf.Lerp(startPosition.y, targetPosition.y, progress);

            // The path is rebuilt only when the stop point has shifted by more than 0.05, so a
            // slowly moving enemy does not cause a repath every frame.
            bool forceResetPath = Mathf.Abs(target.x - targetPosition.x) > .05f;
            SetTargetPosition(new Vector3(targetPosition.x, targetEnemy.transform.position.y), forceResetPath);
            return false; // We still need to complete the charge
        } else {
            return true;
        }
    }

    // Start the charge towards the selected enemy
    private void BeginCharge() {
        charging = true;
        // The cooldown is set at the start and again at completion, so the next charge waits 15
        // seconds after the charge ends.
        cooldownEnds = Time.time + 15f;

        if (entity.techs.bodyStabShielStr.achieved) {
            foreach (StatusEffect se in entity.actualStatics.groupSortedStatusEffects[7]) {
                if (se.effectGroup.effectGroups[10] || se.effectGroup.effectGroups[11]) {
                    se.toBeRemoved = true;
                }
            }
        }

        if (!entity.threat.HasAggroedUs(targetEnemy)) {
            entity.threat.AddEntity(targetEnemy);
            entity.threat.AggroUs(targetEnemy);
        }
        entity.SayLine("vanguard_charge");

        // Zero means no height has been recorded yet. A real floor offset of zero is therefore
        // never restored.
        if (origFloorOffset == 0f) {
            origFloorOffset = entity.floorOffset;
        }

        startPosition = entity.transform.position;
        startPosition.y = entity.floorOffset;

        // The stop distance is 80% of weapon range, capped at 0.6; for example, a range of 0.5
        // gives 0.4.
        targetDistance = Mathf.Min(.6f, .8f * entity.actualStatics.TotalRange(entity.weapon.actualStats));
        movementSpeedMultiplier = 3;
        shield.Use(entity);
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            // The status effect is added only when this instance is not a client.
            entity.actualStatics.AddNewStatusEffect(new SE_ShieldCharge(entity,entity));
        }
    }

    // Find a party member on the same floor
    // who is being targeted by an enemy from the other side of the shared room
    private Character FindTarget(out Entity threat) {
        Character bestChar = null;
        Entity bestThreat = null;
        // Only an enemy threat strictly above zero can be picked; on ties, the first crew member
        // in order wins.
        float bestThreatAmt = 0f;

        Room currentRoom = entity.currentRoom;

        foreach (Character possibleChar in MonoSingleton<LandingPartyHandler>.instance.crew) {
            Character testChar = possibleChar;

            if (testChar == entity || testChar.dead) continue; // Can't select self as target, can't target the dead
            if (!testChar.currentRoom.IsDoorBetweenRoomsOpen(currentRoom)) continue; // Both characters need to be in the same room and need a clear line of sight

            float threatAmt = 0f;
            Entity testThreat = testChar.threat.GetMostThreateningEntityMatching(delegate (Entity e) {
                // The enemy this entity is already targeting is excluded, so the charge goes after
                // a different attacker.
                return e.ai.state == EntityAI.State.aggro && !e.dead && !e.disabled && e.targetable && !e.inAir && !testChar.IsFriendly(e) && e != entity.target; // Can't target enemies without LoS/allow that target
            }, out threatAmt);

            // There must be an enemy of the target on the same side of the room as the target
            if (testThreat != null && threatAmt > bestThreatAmt && testThreat.currentRoom.IsDoorBetweenRoomsOpen(currentRoom) && testChar.threat.HasAggroedUs(testThreat)) {
                bestChar = testChar;
                bestThreat = testThreat;
                bestThreatAmt = threatAmt;
            }
        }

        threat = bestThreat;
        return bestChar;
    }

    // The charge is complete, recover from it
    protected override EntityAITask ProcessComplete() {
        isNotReadyToComplete = true;
        entity.ToggleWalkState(false, entity.walkingLeft);
        charging = false;
        cooldownEnds = Time.time + 15f;

        entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);

        if (origFloorOffset != 0f) {
            entity.targetFloorOffset = origFloorOffset;
        }

        if (targetEnemy != null && !targetEnemy.dead) {
            float threat;
            // The threat returned here is the highest threat this entity currently holds toward
            // any enemy.
            entity.threat.GetMostThreateningEntity(out threat);
            // Both threat values are raised to 105% of the current leader's, so this entity
            // outranks the protected ally in the enemy's threat table, and the enemy becomes this
            // entity's top threat.
            targetEnemy.threat.IncreaseThreat(entity, targetEnemy.threat.GetThreat(targetEntity) * 1.05f);
            entity.threat.IncreaseThreat(targetEnemy, threat * 1.05f);

            if (!entity.targetIsOverride) {
                entity.SetOverrideTargetEntity(targetEnemy);
                entity.threat.UpdateThreatEntity();
            }

            entity.SayLine("taunt");

            // Bosses are taunted but never stunned.
            if (!(targetEnemy is Boss)) {
                ((GameEntity)targetEnemy).actualStatics.AddNewStatusEffect(new SE_Stunned((GameEntity)targetEnemy, entity));
            }
        }

        targetEntity = null;
        targetEnemy = null;
        // Returning null means no follow-up task is queued.
        return null;
    }

    public override void DoHaltCleanup() {
        base.DoHaltCleanup();
        entity.ToggleWalkState(false, entity.walkingLeft);
        if (origFloorOffset != 0f) {
            entity.targetFloorOffset = origFloorOffset;
        }
        charging = false;
        targetEntity = null;
        targetEnemy = null;
        entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
    }

    public override void Destroy() {
        base.Destroy();
        entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
    }

    // Fields
    private GameEntity entity;
    private Character targetEntity;
    private Entity targetEnemy;
    private float cooldownEnds;
    private float origFloorOffset;
    private bool charging;
    private Vector2 chargeStartPos;
    private bool forceUpdatePath;
    private PersonalShield shield;
    private float targetDistance;
    private Vector3 startPosition;
}
