/// <summary>
/// Uses the M-Phase Booster on the lowest-health crew member in range, and keeps that choice until
/// the tool is used or the task halts. While holding position, a kept target that has left
/// acceptable range is dropped. The destination is reset only when a new target is picked. The
/// first candidate must be below 0.8 health in combat or 0.99 otherwise, and each later one must be
/// lower still, for example 0.7 and then 0.5. The distance band is half to full tool range, or
/// exactly full range while holding position.
/// </summary>
public class MedicAITask_AoeHeal : GameEntityAITask_UseGenericTool
{
    private Character targetCharacter;

    public MedicAITask_AoeHeal(EntityAI ai) : base(ai)
    {
        taskType = MedicAITask.aoeHeal;
        usesOverrideTarget = true;
    }

    public override string GetDescription()
    {
        return "Using M-Phase Booster";
    }

    protected override void OnToolUsed()
    {
        entity.SayLine("mphase_booster");
        targetCharacter = null;
    }

    protected override bool SetOverrideTargetPosition()
    {
        if (entity.HoldingPosition() && targetCharacter != null && !IsWithinAcceptableRange(targetCharacter.transform.position))
        {
            targetCharacter = null;
        }
        bool setDestination = targetCharacter == null;
        targetCharacter = targetCharacter ?? GetHealTarget();

        if (targetCharacter != null)
        {
            SetTargetPosition(targetCharacter.transform.position, setDestination);
            targetDistanceMin = tool.toolRange * (entity.HoldingPosition() ? 1f : 0.5f);
            targetDistanceMax = tool.toolRange;
            return true;
        }
        return false;
    }

    private Character GetHealTarget()
    {
        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty((Character)entity);
        Character result = null;
        float runningCheck = party.inCombat ? 0.8f : 0.99f;
        foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            if (tool.CanBeUsedOn(entity, character) && IsWithinAcceptableRange(character.transform.position) && character.actualStatics.relativeHealth < runningCheck)
            {
                result = character;
                runningCheck = character.actualStatics.relativeHealth;
            }
        }
        return result;
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        targetCharacter = null;
    }
}
