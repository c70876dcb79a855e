/// <summary>
/// Ten-second effect that keeps the entity disarmed while active. Activate sets the state after
/// base activation, Destroy clears it after the base teardown, and Process only ends the effect
/// once the timer passes.
/// </summary>
public class SE_LossOfDirection : StatusEffect
{
    public SE_LossOfDirection(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 10f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.lossOfDirection;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_LossOfDirection";
        statusEffectDescription = Language.GetTranslationByOriginal("The entity is confused and does not know where to go.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, true, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Loss of Direction");
        indicatorPrefab = EffectContainer.instance.ccWhirlPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        // Destroy is the only place that clears this state, so the effect must be destroyed for
        // the entity to leave the disarmed state.
        parentEntity.SetState(GameEntity.State.disarmed, true);
    }

    public override void Destroy()
    {
        base.Destroy();
        parentEntity.SetState(GameEntity.State.disarmed, false);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }

        base.Process();

        // The test is strictly greater, so removal comes on the first frame after ten seconds have
        // passed.
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
            return;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_LossOfDirection(parent, caster);
    }
}
