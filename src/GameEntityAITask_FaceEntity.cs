/*
 * Blocking task that turns the entity toward one given target on each Process call while idle
 * rotation is off. Halting or destroying the task turns idle rotation back on.
 */
using UnityEngine;
public class GameEntityAITask_FaceEntity : EntityAITask
{
    private GameEntity entity;
    private GameEntity targetEntity;
    public GameEntityAITask_FaceEntity(EntityAI ai, GameEntity targetEntity)
        : base(ai)
    {
        taskType = GameEntityAITask.faceEntity;
        entity = (GameEntity)ai.entity;
        this.targetEntity = targetEntity;
        blocking = true;
        entity.idleRotationDisabled = true;
    }
    public override string GetDescription()
    {
        return "Face Entity";
    }
    public override bool Process()
    {
        // The flag is set again on every call, so anything that turned idle rotation back on
        // during the task is overridden.
        if (!entity.idleRotationDisabled)
        {
            entity.idleRotationDisabled = true;
        }
        if (targetEntity != null)
        {
            entity.TurnTowards(targetEntity.transform.position);
        }
        return true;
    }
    public override void DoHaltCleanup()
    {
        entity.idleRotationDisabled = false;
        base.DoHaltCleanup();
    }
    public override void Destroy()
    {
        entity.idleRotationDisabled = false;
        base.Destroy();
    }
}
