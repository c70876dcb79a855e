/// <summary>
/// Revives with the defibrillator the first crew member found who is dead, has not had a revival
/// fail, is not disabled, shares the medic's room and is within acceptable range. The description
/// names that target. After use, a line is spoken if the target is still dead.
/// </summary>
public class MedicAITask_Defib : GameEntityAITask_UseToolOnTarget<Defibrillator>
{
    public MedicAITask_Defib(EntityAI ai) : base(ai)
    {
        taskType = MedicAITask.defib;
    }

    public override string GetDescription()
    {
        return "Reviving" + ((targetEntity != null) ? " " + targetEntity.stats.entityName : string.Empty);
    }

    protected override GameEntity GetTarget()
    {
        foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            if (character.dead && !character.revivalFailed && !character.disabled && character.currentRoom == parentAI.entity.currentRoom && IsWithinAcceptableRange(character))
            {
                return character;
            }
        }
        return null;
    }

    protected override void OnToolUsed()
    {
        if (targetEntity.dead)
        {
            entity.SayLine("defib_revive_failed");
        }
    }
}
