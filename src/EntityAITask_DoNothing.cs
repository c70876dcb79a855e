/// <summary>
/// Idle task that ignores the idle timers; its Process does no work and always returns false.
/// </summary>
public class EntityAITask_DoNothing : EntityAITask
{
  public EntityAITask_DoNothing(EntityAI ai)
      : base(ai) {
    taskType = AITask.doNothing;
    ignoreIdleTimers = true;
  }

  public override string GetDescription() {
    return "Doing nothing";
  }

  public override bool Process() {
    return false;
  }
}
