/*
 * Slows the parent through StatMultiplyEffect and stacks globally up to five applications. Speed,
 * movement speed and fire rate are multiplied by 0.9, and reload time by 1.1. The effect is
 * removed when its caster dies or its duration passes.
 */
using UnityEngine;

public class SE_Overwhelmed : StatMultiplyEffect {
    /// <summary>
    /// The arrays pair by position. Reload time gets 1.1 because a longer reload is the slowing
    /// direction for that stat, while the other three shrink. This class never sets duration, so
    /// the value checked in Process comes from the base.
    /// </summary>
    public SE_Overwhelmed(GameEntity parent, GameEntity caster)
        : base(parent, caster, 10f, new float[] { 0.9f, 0.9f, 1.1f, 0.9f }, new StatusModifyEffect[] { parent.actualStatics.speedMultiplier, parent.actualStatics.movementSpeedMultiplier, parent.actualStatics.reloadTimeMultiplier, parent.actualStatics.fireRateMultiplier }) {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.overwhelmed;
        effectGlobalStacking = true;
        stackAmount = 5;
        statusEffectIconName = "SEIcon_OverWhelmed";
        statusEffectDescription = Language.GetTranslationByOriginal("Entity is overwhelmed. Decreases speed by 10% per application. Stacks up to 5 times.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Overwhelmed");
        indicatorPrefab = EffectContainer.instance.snarePrefab;
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        base.Process(); // variable setting
        // Either condition removes the effect; the timer check relies on the variables that
        // base.Process has just set.
        if (casterEntity.dead || timeSinceStartup > duration) {
            toBeRemoved = true;
        }
    }
    
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        return new SE_Overwhelmed(parent, caster);
    }
}
