/// <summary>
/// Attack task that does not attack a target whose relative health is under the low-HP warning
/// limit. Otherwise it runs the base attack, then gives the target a bleed if it has none.
/// </summary>
public class GameEntityAITask_CosmicZombieAttack : EntityAITask_ProcessAttack
{
    public GameEntityAITask_CosmicZombieAttack(EntityAI ai)
        : base(ai)
    {
        taskType = GameEntityAITask.cosmicZombieAttack;
    }
    public override bool Process()
    {
        if (targetEntity != null && targetEntity.actualStatics.relativeHealth < Singleton<SettingsManager>.instance.LowHPWarningLimit)
        {
            return true;
        }
        base.Process();
        if (targetEntity != null && !targetEntity.actualStatics.HasDebuffOfType(StatusEffectType.bleed))
        {
            targetEntity.actualStatics.AddNewStatusEffect(new SE_Bleeding(targetEntity, entity, 1f, 20f));
        }
        return true;
    }
}
