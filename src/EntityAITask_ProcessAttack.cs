/*
 * Runs an entity's combat each tick. It reads the target from the entity's threat system and drops
 * it when it is dead, friendly, hidden, out of aggro range or otherwise unreachable. It then walks
 * toward the target, opening doors when the target is in another room, until the target is within
 * weapon range. Only then does it turn and fire. taskState tracks the phase. When a move finishes,
 * ProcessComplete switches movingToRange to attacking, or opens the door it reached and goes back
 * to acquiringTarget. ResetTargetEntity and StopFiring are the shared ways to drop the target and
 * silence both weapons.
 */
using UnityEngine;

public class EntityAITask_ProcessAttack : EntityAITask_Move
{
  protected GameEntity entity;
  protected GameEntity targetEntity;
  protected float minRange;
  protected float maxRange;
  protected State taskState;
  protected float distance;
  private float targetOffset;
  private bool movingAwayLeft;
  private Door doorToOpen;
  private float randomOffset;
  protected bool customMovement;
  private bool mapIsShip;

  public EntityAITask_ProcessAttack(EntityAI ai)
      : base(ai, 0.0f, 0.0f) {
    taskType = AITask.processAttack;
    permanentTask = true;
    entity = (GameEntity)parentAI.entity;
    entity.GetMinAndMaxWeaponRange(out minRange, out maxRange);
    // This small per-entity jitter (±0.1, halved when used) spreads attackers' floor offsets so
    // they don't stack on one line.
    randomOffset = Random.Range(-0.1f, 0.1f);
    mapIsShip = MonoSingleton<IMap>.instance is MainShipMap;
  }

  public override string GetDescription() {
    switch (taskState) {
      case State.acquiringTarget:
        return "Acquiring target";
      case State.movingToRange:
        return "Moving to attack";
      case State.movingAway:
        return "Moving away from target";
      default:
        return "Attacking" + (targetEntity != null ? " " + targetEntity.stats.entityName : string.Empty);
    }
  }

  protected virtual GameEntity GetTarget() {
    return (GameEntity)entity.target;
  }

  public override bool Process() {
    // While standing ground this task does nothing and returns false.
    if (entity.GetState(Entity.State.standGround)) {
      return false;
    }

    if (entity.GetState(Entity.State.disarmed)) {
      ResetTargetEntity();
      if (entity.walking) {
        StopMovement();
      }
      return false;
    }

    // An entity in the air with no thruster and not static can't attack or steer, so any walk is
    // stopped.
    if (entity.inAir && entity.thruster == null && !entity.isStatic) {
      if (entity.walking) {
        StopMovement();
      }
      return false;
    }

    if (targetEntity == null) {
      entity.threat.UpdateThreatEntity();
      targetEntity = GetTarget();
      if (targetEntity != null) {
        UpdateTargetPosition(targetEntity, true);
      }
    }

    // The threat system may have switched target since the last tick, so the movement goal follows
    // the new one.
    if (targetEntity != GetTarget()) {
      targetEntity = GetTarget();
      if (targetEntity != null) {
        UpdateTargetPosition(targetEntity, true);
      }
    }

    if (targetEntity == null) {
      return false;
    }

    // The path is rebuilt only while grounded.
    if (isPathDirty && !entity.inAir) {
      UpdateTargetPosition(targetEntity, true);
    }

    if (entity.actualStatics.HasDebuffOfType(StatusEffectType.gooStatue) || targetEntity.dead || targetEntity.incapacitated || !targetEntity.canbeAttacked) {
      if (!entity.isNPC && entity.targetIsOverride) {
        entity.DropAggroOnOverrideTargets();
      }
      ResetTargetEntity();
      return true;
    }

    // && binds tighter than ||, so the target is dropped and removed from threat when both sides
    // are player-owned and friendly, or whenever the target is disabled.
    if (entity.IsPlayerOrOwnedByPlayer() && targetEntity.IsPlayerOrOwnedByPlayer() && entity.IsFriendly(targetEntity) || targetEntity.disabled) {
      Entity previousTarget = targetEntity;
      ResetTargetEntity();
      entity.threat.RemoveEntity(previousTarget);
      entity.threat.UpdateThreatEntity();
      return true;
    }

    // Reads as: the target is not threatening, or (no override target, a melee main weapon, and
    // the target has been airborne over 0.5 s). Either way the threat is re-ranked, and the task
    // moves on only if a target remains.
    if (!targetEntity.threatening || !entity.targetIsOverride && entity.mainWeaponIsMelee && targetEntity.inAir && targetEntity.timeInAir > 0.5f) {
      Entity previousTarget = targetEntity;
      entity.threat.UpdateThreatEntity();
      targetEntity = GetTarget();
      if (targetEntity == null) {
        return false;
      }
      if (targetEntity != previousTarget) {
        UpdateTargetPosition(targetEntity, true);
      }
    }

    if (!entity.IsLineOfSightClear(targetEntity, true)) {
      entity.SayLine("enemy_behind_cover", false, false, false, null);
      ResetTargetEntity();
      return true;
    }

    if (targetEntity.cloaked) {
      entity.SayLine("enemy_cloaking", false, false, false, null);
      ResetTargetEntity();
      return true;
    }

    if (!entity.threat.IsStillAggroing(targetEntity) && !entity.IsWithinAggroRange(targetEntity)) {
      ResetTargetEntity();
      return true;
    }

    // On the ship map, a vertical gap over 1.0 means a different deck, so the target is dropped.
    if (mapIsShip) {
      float targetY = targetEntity.transform.position.y;
      float ownY = entity.transform.position.y;
      if (Mathf.Abs(targetY - ownY) > 1.0f) {
        ResetTargetEntity();
        return true;
      }
    }

    // While heading to a door, only the base movement runs; ProcessComplete opens the door on
    // arrival.
    if (taskState == State.openingDoor) {
      base.Process();
      return true;
    }

    Room currentRoom = entity.currentRoom;
    Room targetRoom = targetEntity.currentRoom;
    if (currentRoom == null) {
      return false;
    }
    if (targetRoom == null) {
      ResetTargetEntity();
      return false;
    }

    // The range band is recomputed when weapons change, using the same 75 to 100 percent of
    // maxRange as movingToRange.
    if (entity.weaponListChanged) {
      entity.GetMinAndMaxWeaponRange(out minRange, out maxRange);
      targetDistanceMin = maxRange * 0.75f;
      targetDistanceMax = maxRange;
    }

    // This applies when the target is in another room that the open doors don't reach. The next
    // room is taken toward the target's side, left if the target room lies left.
    if (currentRoom != targetRoom && currentRoom.DoorsOpenToRoom(targetRoom, 6) != targetRoom) {
      Room nextRoom = currentRoom.GetRoomAtDirection(targetRoom.boundaries.x < currentRoom.boundaries.x, false, false, 0.0f);
      // Non-NPC entities never path through doors for an attack; they stop firing and give up the
      // target.
      if (!entity.isNPC) {
        if (IsFiringWeapons()) {
          StopFiring();
        }
        ResetTargetEntity();
        return true;
      }

      Door door = currentRoom.GetDoorLeadingTo(nextRoom);
      ElevatorShaft elevatorShaft = nextRoom as ElevatorShaft;
      // A door is used only when unlocked and, if it leads to an elevator shaft, when the platform
      // is still and this entity may access it. Otherwise the target is dropped.
      if (door != null && !door.locked) {
        if (elevatorShaft == null || !elevatorShaft.IsPlatformMoving() && elevatorShaft.CanBeAccessedBy(entity)) {
          if (door.moving) {
            return true;
          }
          Vector3 entityPosition = entity.transform.position;
          Vector3 doorPosition = new Vector3(door.position.x, door.position.y, 0.0f);
          // The stand point is 0.2 short of the door on the entity's side. For example, a door at
          // x 5 with the entity at x 3 and walls 0.2 thick gives 5 - 0.4 = 4.6.
          doorPosition.x += doorPosition.x < entityPosition.x ? 0.2f : -(currentRoom.thicknessOfWalls + 0.2f);
          SetTargetPosition(doorPosition, true);
          // A zero distance band makes the move end exactly at the stand point.
          targetDistanceMin = 0.0f;
          targetDistanceMax = 0.0f;
          taskState = State.openingDoor;
          doorToOpen = door;
          return true;
        }
      }
      ResetTargetEntity();
      return true;
    }

    // Only horizontal separation counts as distance here.
    distance = Mathf.Abs(entity.transform.position.x - targetEntity.transform.position.x);
    bool inRange = IsTargetInActualRange(targetEntity, maxRange);
    // A snared entity can't close in, so it attacks whenever the target is in range.
    if (inRange && entity.GetState(Entity.State.snare)) {
      taskState = State.attacking;
    }

    if (inRange && taskState == State.attacking) {
      // Attacks happen only once the entity has fully stopped walking and can act.
      if (entity.GetState(Entity.State.disarmed | Entity.State.incapacitated) || !entity.stoppedWalking || entity.incapacitated) {
        return false;
      }
      ProcessAttack();
      taskState = State.attacking;
      return true;
    }

    // An entity holding position never approaches; it attacks if already in range and otherwise
    // just stops.
    if (entity.HoldingPosition()) {
      if (inRange) {
        taskState = State.attacking;
      } else if (entity.walking) {
        StopMovement();
      }
      return true;
    }

    if (taskState != State.movingToRange) {
      taskState = State.movingToRange;
      // For example, a maxRange of 8 makes the move stop between 6 and 8 from the goal.
      targetDistanceMin = maxRange * 0.75f;
      targetDistanceMax = maxRange;
      StopFiring();
    }

    if (!entity.threat.IsStillAggroing(targetEntity) && !entity.IsWithinAggroRange(targetEntity)) {
      ResetTargetEntity();
      return true;
    }

    Vector3 targetPosition = targetEntity.transform.position;
    Vector3 ownPosition = entity.transform.position;
    // The goal is the target's near edge, offset by its hit radius toward this entity.
    if (targetPosition.x < ownPosition.x) {
      targetPosition.x += targetEntity.stats.hitRadius;
    } else {
      targetPosition.x -= targetEntity.stats.hitRadius;
    }

    // Melee entities, or those with no weapon, also pick a vertical floor offset when close or
    // when the target is airborne. A path blocker hugs 0.05. An airborne target sets it to 90% of
    // the floor height, and a grounded one matches the target's own offset clamped to 10 to 90%.
    // Each result gets half the jitter, so a floor of height 2 and a target at 1.9 give 1.8 ±
    // 0.05.
    if (entity.weapon == null || entity.weapon.actualStats.baseStats.isMelee) {
      if (entity.weapon == null || distance < entity.actualStatics.TotalRange(entity.weapon.actualStats) || targetEntity.inAir) {
        float floorMin, floorMax;
        currentRoom.FloorBoundaries(ownPosition.x, ownPosition.y, entity.onPlatform, out floorMin, out floorMax);
        float floorHeight = floorMax - floorMin;
        if (targetEntity.inAir) {
          entity.targetFloorOffset = entity.blocksPath ? 0.05f : 0.9f * (floorMax - floorMin) + 0.5f * randomOffset;
        } else {
          entity.targetFloorOffset = entity.blocksPath ? 0.05f : Mathf.Clamp(targetEntity.floorOffset, 0.1f * floorHeight, 0.9f * floorHeight) + 0.5f * randomOffset;
        }
      }
    }

    // A goal is counted as changed when it moved over 0.1 in x, or when a nonzero floor offset
    // differs from the stored y by over 0.05.
    bool targetChanged = Mathf.Abs(target.x - targetPosition.x) > 0.1f || entity.targetFloorOffset != 0.0f && Mathf.Abs(target.y - entity.targetFloorOffset) > 0.05f;
    UpdateTargetPosition(targetEntity, targetChanged);
    base.Process();
    return true;
  }

  protected void ProcessAttack() {
    // Airborne entities with no mount that aren't static, and cloaked non-NPCs, never fire.
    if (entity.inAir && entity.mount == null && !entity.isStatic || !entity.isNPC && entity.cloaked) {
      return;
    }

    if (targetEntity.attachedParent != entity) {
      entity.TurnTowards(targetEntity.transform.position);
    }

    Weapon nextWeapon = entity.GetNextWeapon();
    // A next weapon with a lower id is preferred when the target is beyond 10% of its range;
    // switching uses up this tick.
    if (nextWeapon != null && nextWeapon.id < entity.weapon.id && 0.1f * entity.actualStatics.TotalRange(nextWeapon.actualStats) < distance) {
      entity.SetCurrentWeapon(nextWeapon);
      return;
    }

    entity.ProcessAttack(targetEntity);

    // A jammed weapon stops non-NPCs. NPCs go on only when the first weaponJam effect's caster has
    // the weapRepro tech achieved.
    if (entity.weapon.jammed) {
      if (!entity.isNPC) {
        return;
      }
      if (!entity.actualStatics.HasDebuffOfType(StatusEffectType.weaponJam)) {
        return;
      }
      StatusEffect jamEffect = entity.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.weaponJam][0];
      if (!jamEffect.caster.techs.weapRepro.achieved) {
        return;
      }
    }

    // Melee against an airborne target needs the primary, or the dual-wielded secondary, ready to
    // fire.
    if (entity.mainWeaponIsMelee && targetEntity.inAir) {
      if (!entity.weapon.CanFire()) {
        if (!entity.dualWielding || !entity.secondaryWeapon.CanFire()) {
          return;
        }
      }

      Vector3 origin = entity.transform.position;
      if (!entity.isNPC) {
        // For non-NPCs the reach is measured from mid-height.
        origin.y += entity.entityHeight / 2.0f;
      }

      Transform targetTransform = targetEntity.transform;
      if (targetEntity.meleeOverrideTargetPosition != null) {
        targetTransform = targetEntity.meleeOverrideTargetPosition;
      }

      float targetDistance = Vector2.Distance(origin, targetTransform.position);
      // If the target is out of reach, the entity looks for a new override target that passes the
      // threat condition and is grounded or within maxRange. If none qualifies, nothing happens
      // this tick.
      if (targetDistance < maxRange) {
        entity.weapon.ProcessFire();
        // The secondary fires only if the primary's shot left the target alive.
        if (entity.dualWielding && !targetEntity.dead) {
          entity.secondaryWeapon.ProcessFire();
        }
      } else {
        Vector2 position = entity.transform.position;
        float threat;
        System.Predicate<Entity> condition = candidate => {
          return entity.threat.GetCondition()(candidate) && (!candidate.inAir || Vector2.Distance(position, candidate.transform.position) < maxRange);
        };
        Entity newTarget = entity.threat.GetMostThreateningEntityMatching(condition, out threat);
        if (newTarget != null) {
          entity.SetOverrideTargetEntity(newTarget);
          entity.threat.UpdateThreatEntity();
        }
      }
    } else {
      entity.weapon.ProcessFire();
      if (entity.dualWielding && !targetEntity.dead) {
        entity.secondaryWeapon.ProcessFire();
      }
    }
  }

  /// <summary>
  /// Drops aggro and clears the target so the next Process call picks a new one from the threat
  /// system.
  /// </summary>
  protected void ResetTargetEntity() {
    entity.threat.DropAggroOn(targetEntity);
    targetEntity = null;
    if (entity.walking) {
      StopMovement();
    }
  }

  protected override EntityAITask ProcessComplete() {
    if (taskState == State.movingToRange) {
      taskState = State.attacking;
      isNotReadyToComplete = true;
      StopFiring();
      // Stops walking while keeping the current facing.
      entity.ToggleWalkState(false, entity.walkingLeft);
    } else if (taskState == State.openingDoor) {
      // Opens the door the entity just reached, then re-acquires the target through the doorway.
      doorToOpen.ToggleState(true);
      taskState = State.acquiringTarget;
      StopFiring();
      isNotReadyToComplete = true;
    } else if (entity.threat.HasThreateningTargetsLeft()) {
      isNotReadyToComplete = true;
    }
    return null;
  }

  /// <summary>
  /// Both halt and destroy stop firing so weapons don't keep shooting after the task ends.
  /// </summary>
  public override void DoHaltCleanup() {
    base.DoHaltCleanup();
    StopFiring();
  }

  public override void Destroy() {
    base.Destroy();
    StopFiring();
  }

  private void StopFiring() {
    if (entity.weapon != null) {
      entity.weapon.StopFiring();
    }
    if (entity.dualWielding && entity.secondaryWeapon != null) {
      entity.secondaryWeapon.StopFiring();
    }
  }

  private bool IsFiringWeapons() {
    return entity.weapon != null && entity.weapon.firing || entity.secondaryWeapon != null && entity.secondaryWeapon.firing;
  }

  protected enum State
  {
    acquiringTarget = 0,
    movingToRange = 1,
    movingAway = 2,
    openingDoor = 3,
    attacking = 4,
  }
}
