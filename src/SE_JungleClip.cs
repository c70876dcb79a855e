/*
 * Triples the parent's clip size through StatMultiplyEffect, and lasts only while the current clip
 * holds out. The non-client side removes the effect as soon as the weapon starts reloading or runs
 * out of ammo.
 */
using UnityEngine;

public class SE_JungleClip : StatMultiplyEffect {
    public SE_JungleClip(GameEntity parent, GameEntity caster)
        : base(parent, caster, 0f, new float[] { 3f }, new StatusModifyEffect[] { parent.actualStatics.clipSizeMultiplier }) {
        effectType = StatusEffectType.jungleClip;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_JungleClip";
        statusEffectDescription = Language.GetTranslationByOriginal("The character is using an extended ammo clip.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Jungle Clip");
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        ProcessStatusEffectClassRoot();
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            return;
        }
        // weapon is dereferenced without a null check, so a parent carrying this effect on the
        // non-client side must have a weapon.
        if (parentEntity.weapon.reloading || parentEntity.weapon.ammo == 0) {
            toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        return new SE_JungleClip(parent, caster);
    }
}
