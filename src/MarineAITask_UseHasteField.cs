/// <summary>
/// Uses the Haste Field as a static tool, adding only its task type and description.
/// </summary>
public class MarineAITask_UseHasteField : GameEntityAITask_UseStaticTool<HasteField>
{
    public MarineAITask_UseHasteField(EntityAI ai) : base(ai)
    {
        taskType = MarineAITask.useHasteField;
    }

    public override string GetDescription()
    {
        return "Using Haste Field";
    }
}
