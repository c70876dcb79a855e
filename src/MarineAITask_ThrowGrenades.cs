/// <summary>
/// Throws grenades at the entity's current target. The target is supplied only while it is within
/// acceptable range; otherwise null is returned and no target is chosen.
/// </summary>
public class MarineAITask_ThrowGrenades : GameEntityAITask_UseToolOnTarget<Grenades>
{
    public MarineAITask_ThrowGrenades(EntityAI ai) : base(ai)
    {
        taskType = MarineAITask.throwGrenades;
    }

    public override string GetDescription()
    {
        return "Throwing a grenade";
    }

    protected override GameEntity GetTarget()
    {
        if (!IsWithinAcceptableRange(entity.target))
        {
            return null;
        }
        return (GameEntity)entity.target;
    }
}
