/// <summary>
/// Marks an entity with Deadly Mass for ten seconds. The constructor sets the display text, prefabs
/// and group flags, and it plays the sound on the entity at once, so the sound also plays whenever
/// Deserialize builds the effect from a packet. Process returns early once the effect is flagged
/// for removal, and otherwise flags it when timeSinceStartup passes the duration.
/// </summary>
public class SE_DeadlyMass : StatusEffect
{
    public SE_DeadlyMass(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 10f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.deadlyMass;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_DeadlyMass";
        statusEffectDescription = Language.GetTranslationByOriginal("Entity cannot be revived if they die while Deadly Mass is active. Target will explode when dead.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Deadly Mass");
        effectCastPrefab = MonoSingleton<EffectContainer>.instance.deadlyMassLandPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.generalDebuffPrefab;
        AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.deadlyMass);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        // The comparison is strict, so at exactly 10 seconds the effect stays until a later
        // Process call.
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_DeadlyMass(parent, caster);
    }
}
