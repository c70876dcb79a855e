/*
 * Makes an entity run back and forth around the point where it started panicking. The constructor
 * picks the first direction away from the most threatening entity and sets a target, and each
 * completed move then picks a new target on the opposite side. Moves run at 1.25 times the
 * entity's speed. The panic line is spoken at once, and again on direction changes at least 10
 * seconds apart.
 */
using UnityEngine;

public class EntityAITask_Panic : EntityAITask_Move
{
  private GameEntity entity;
  private Vector3 panicStartPosition;
  private bool runningLeft;
  private bool changedDirection;
  private float previousLine;

  public EntityAITask_Panic(EntityAI ai)
      : base(ai, 0.0f, 0.0f) {
    taskType = AITask.panic;
    permanentTask = true;
    entity = (GameEntity)parentAI.entity;
    movementSpeedTarget = entity;
    movementSpeedMultiplier = 1.25f;
    panicStartPosition = entity.transform.position;

    float threat;
    Entity targetEntity = entity.threat.GetMostThreateningEntity(out threat);
    // With no threatening entity this is false, so the first run goes right; otherwise the entity
    // runs away from the threat's side.
    runningLeft = targetEntity != null && panicStartPosition.x < targetEntity.transform.position.x;
    GetTargetPosition();
    entity.SayLine("panic", false, false, false, null);

    // Dashers are unable to stop while panicking
    if (!entity.isNPC && entity.IsType(GameEntityType.crewMember)) {
      ((Character)entity).dashing = false;
    }
  }

  public override string GetDescription() {
    return "Panicking";
  }

  /// <summary>
  /// Setting isNotReadyToComplete on each completion keeps the task going, so the entity keeps
  /// zigzagging until something else ends the task.
  /// </summary>
  protected override EntityAITask ProcessComplete() {
    isNotReadyToComplete = true;

    if (changedDirection) {
      // previousLine starts at zero, so the first repeat is allowed once more than 10 seconds of
      // game time have passed.
      if (Time.time - previousLine > 10.0f) {
        entity.SayLine("panic", false, false, false, null);
        previousLine = Time.time;
      }
      changedDirection = false;
    }
    GetTargetPosition();
    return null;
  }

  /// <summary>
  /// Offsets are always measured from panicStartPosition, not the current position, so the entity
  /// swings around its start point instead of drifting away.
  /// </summary>
  private void GetTargetPosition() {
    Room currentRoom = entity.currentRoom;

    Vector3 startPosition = panicStartPosition;
    // The run is capped at 1.5 and at the gap to the wall on the chosen side; for example, a start
    // x of 3, room x of 2 and wall thickness 0.2 going left gives min(1.5, 0.8) = 0.8.
    float desiredMovement = 1.5f;
    if (runningLeft) {
      desiredMovement = Mathf.Min(desiredMovement, Mathf.Abs(startPosition.x - currentRoom.boundaries.x - currentRoom.thicknessOfWalls));
    } else {
      desiredMovement = Mathf.Min(desiredMovement, Mathf.Abs(currentRoom.boundaries.x + currentRoom.boundaries.width - 2.0f * currentRoom.thicknessOfWalls - startPosition.x));
    }

    // The step is a random 40 to 100 percent of the allowed distance, so in the example above it
    // lands 0.32 to 0.8 left of the start.
    startPosition.x += (runningLeft ? -1.0f : 1.0f) * Random.Range(0.4f * desiredMovement, desiredMovement);
    entity.targetFloorOffset = entity.floorOffset;

    SetTargetPosition(startPosition, true);
    // Flipping here makes the next call target the other side.
    runningLeft = !runningLeft;
    changedDirection = true;
  }

  public override bool Process() {
    // A blocked route picks a fresh target, which also reverses direction.
    if (routeBlockedByShit) {
      GetTargetPosition();
    }
    return base.Process();
  }
}
