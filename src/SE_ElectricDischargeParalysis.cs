/// <summary>
/// Paralyses an entity for four seconds. Activate sets its incapacitated state and Destroy clears
/// it, so the two calls must pair for the state to be restored. Process returns once the effect is
/// flagged and flags it when timeSinceStartup exceeds the duration.
/// </summary>
public class SE_ElectricDischargeParalysis : StatusEffect
{
    public SE_ElectricDischargeParalysis(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 4f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.electricDischargeParalysis;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_ElectricDischarge";
        // The cast to int makes the text read 4 rather than a float format.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Entity is paralyzed for {0}s."), (int)duration);
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, true, true, false, false, false, true, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Electric Discharge");
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        parentEntity.SetState(Entity.State.incapacitated, true);
    }

    public override void Destroy()
    {
        base.Destroy();
        parentEntity.SetState(Entity.State.incapacitated, false);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_ElectricDischargeParalysis(parent, caster);
    }
}
