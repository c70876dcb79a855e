/*
 * Gives an 8 second damage-reduction buff. The constructor sets the display data and prefabs and
 * plays the pain suppression sound straight away, so building the effect from a packet in
 * Deserialize plays the sound as well. Process returns once the effect is flagged and flags
 * removal when timeSinceStartup exceeds duration.
 */
using UnityEngine;

public class SE_PainSuppression : StatusEffect
{
    public SE_PainSuppression(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 8f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.painSuppression;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_PainSuppression";
        statusEffectDescription = Language.GetTranslationByOriginal("Crew member takes 90% less damage for 8 seconds.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Pain Suppression");
        effectPrefab = MonoSingleton<EffectContainer>.instance.painSuppressionPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
        AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.painSuppression);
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
        return new SE_PainSuppression(parent, caster);
    }
}
