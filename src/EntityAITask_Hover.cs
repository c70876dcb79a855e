/// <summary>
/// Keeps a thrusting entity hovering. The constructor attaches a Thruster and aims it at the
/// entity's current position. Each Process call powers the thruster down while the entity is
/// snared, avoiding movement or incapacitated, unless a tractor beam debuff holds it. Otherwise it
/// powers the thruster up and reapplies the parameters from the overridable SetThrusterParameters.
/// HoldPositionRightHere pins the target to where the entity is now, and it acts only on its first
/// call, while holdingPosition is still unset.
/// </summary>
public class EntityAITask_Hover : EntityAITask
{
  protected GameEntity hoverEntity;
  protected Thruster thruster;
  private bool thrusterIsDisabled;
  protected bool holdingPosition;

  public EntityAITask_Hover(EntityAI ai)
      : base(ai) {
    taskType = AITask.hover;
    permanentTask = false;
    ignoreIdleTimers = true;
    hoverEntity = (GameEntity)ai.entity;
    thruster = Thruster.Attach(hoverEntity);
    thruster.SetTargetPosition(hoverEntity.transform.position);
  }

  public override string GetDescription() {
    return "Hovering";
  }

  protected virtual void SetThrusterParameters() {
    thruster.SetAltitude(1.25f);
    thruster.SetWobbleMultiplier(1.0f);
  }

  public override bool Process() {
    if (hoverEntity.GetState(Entity.State.avoidMovement | Entity.State.snare) || hoverEntity.incapacitated) {
      if (thruster.activated && !hoverEntity.actualStatics.HasDebuffOfType(StatusEffectType.tractorBeam)) {
        thruster.TogglePower(false);
      }
      return true;
    }

    // Start up thrusters
    if (!thruster.activated) {
      thruster.TogglePower(true);
    }

    SetThrusterParameters();
    return true;
  }

  protected void HoldPositionRightHere() {
    if (holdingPosition) {
      return;
    }
    thruster.SetTargetPosition(hoverEntity.transform.position);
    holdingPosition = true;
  }
}
