/// <summary>
/// Adds a 15 second debuff whose constructor only sets display text, groups and its indicator
/// prefab. Process returns once the effect is flagged and flags removal when timeSinceStartup
/// exceeds duration. Deserialize reads nothing and rebuilds the effect with its defaults.
/// </summary>
public class SE_ScintillatorFragments : StatusEffect
{
    public SE_ScintillatorFragments(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 15f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.scintillatorFragments;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_ScintillatorFragments";
        statusEffectDescription = Language.GetTranslationByOriginal("Energy weapons do 50% more damage to this target for 15s.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Scintillator Fragments");
        // This is called after the group container and the name are assigned.
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.radiationDebuff1Prefab;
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
        return new SE_ScintillatorFragments(parent, caster);
    }
}
