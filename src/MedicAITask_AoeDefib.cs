/// <summary>
/// Area defibrillator use. It is allowed only while at least one crew member is dead and has not
/// had a revival fail.
/// </summary>
public class MedicAITask_AoeDefib : GameEntityAITask_UseStaticTool<Defibrillator>
{
    public MedicAITask_AoeDefib(EntityAI ai) : base(ai)
    {
        taskType = MedicAITask.aoeDefib;
    }

    public override string GetDescription()
    {
        return "Resurrecting";
    }

    public override bool CanUseAbility()
    {
        return !MonoSingleton<LandingPartyHandler>.instance.crew.TrueForAll(c => !c.dead || c.revivalFailed);
    }
}
