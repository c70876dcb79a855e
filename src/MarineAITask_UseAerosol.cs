/// <summary>
/// Sprays nerve gas at the entity's current target. The target is offered only when it is a
/// GameEntity, the aerosol can be used on it and it is within acceptable range; otherwise null is
/// returned.
/// </summary>
public class MarineAITask_UseAerosol : GameEntityAITask_UseToolOnTarget<NerveGasAerosol>
{
    public MarineAITask_UseAerosol(EntityAI ai) : base(ai)
    {
        taskType = MarineAITask.useAerosol;
    }

    public override string GetDescription()
    {
        return "Spraying nerve gas";
    }

    protected override GameEntity GetTarget()
    {
        GameEntity targetEntity = entity.target as GameEntity;
        if (targetEntity == null || !tool.CanBeUsedOn(entity, targetEntity) || !IsWithinAcceptableRange(targetEntity))
        {
            return null;
        }
        return targetEntity;
    }
}
