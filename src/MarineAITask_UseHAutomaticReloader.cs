/// <summary>
/// Uses the automatic reloader tool. Process returns false without running the base tool logic when
/// the entity has no tool target and carries the jungleClip debuff.
/// </summary>
public class MarineAITask_UseHAutomaticReloader : GameEntityAITask_UseStaticTool<AutomaticReloader>
{
    public MarineAITask_UseHAutomaticReloader(EntityAI ai) : base(ai)
    {
        taskType = MarineAITask.useAutomaticReloader;
    }

    public override string GetDescription()
    {
        return "Taping clips together";
    }

    public override bool Process()
    {
        if (!entity.hasToolTarget && entity.actualStatics.HasDebuffOfType(StatusEffectType.jungleClip))
        {
            return false;
        }
        return base.Process();
    }
}
