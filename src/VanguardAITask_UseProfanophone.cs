/// <summary>
/// Runs the generic tool-use behaviour as a permanent task described as "Taunting", but returns
/// false without processing while the entity has a muted debuff.
/// </summary>
public class VanguardAITask_UseProfanophone : GameEntityAITask_UseGenericTool {

    public VanguardAITask_UseProfanophone(EntityAI ai) : base(ai) {
        taskType = VanguardAITask.useProfanophone;
        permanentTask = true;
        // Casts the AI's entity to GameEntity so Process can check its status effects for the
        // muted debuff.
        entity = (GameEntity)ai.entity;
    }

    public override string GetDescription() {
        return "Taunting";
    }
    public override bool Process() {
        if (entity.actualStatics.HasDebuffOfType(StatusEffectType.muted)) { // Prevent entities from enabling themselves if muted
            return false;
        }
        return base.Process();
    }
}
