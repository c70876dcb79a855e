/// <summary>
/// Eight-second sleep indicator whose Process only runs the timer. Unlike the plain sleep effect,
/// it sets no entity state of its own and has no counter reaction.
/// </summary>
public class SE_SleepCover : StatusEffect
{
    public SE_SleepCover(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 8f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.sleepCover;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_Lethargy";
        // duration is already eight here, so the text shows 8.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("The entity is asleep for {0} seconds and can not be hurt."),duration.ToString("N0"));
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Sleeping");
        indicatorPrefab = EffectContainer.instance.sleepPrefab;
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();

        // Removal is marked on the first frame after eight seconds, and the early return above
        // stops any further processing.
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
            return;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_SleepCover(parent, caster);
    }
}
