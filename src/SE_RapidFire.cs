/*
 * Boosts the parent's fire rate eightfold and raises its damage multipliers through
 * StatMultiplyEffect for as long as it stays in combat with ammo left. Activate flags player
 * characters as firing rapidly and resets weapon timers, and Destroy clears the flag, so the two
 * must stay paired. Process removes the effect once the parent is disabled, dead, incapacitated or
 * out of combat, or once both weapons are missing or empty.
 */
using UnityEngine;

public class SE_RapidFire : StatMultiplyEffect {
    public const float FireRateMultiplier = 8f;

    private Entity targetEntity;

    public SE_RapidFire(GameEntity parent, GameEntity caster)
        : base(parent, caster, 0f, new float[] { FireRateMultiplier, 1.5f, 1.2f, 1.2f, 1.2f, 1.2f }, new StatusModifyEffect[] { parent.actualStatics.fireRateMultiplier, parent.actualStatics.minDmgMultiplier, parent.actualStatics.maxDmgMultiplier, parent.actualStatics.fireDmgMultiplier, parent.actualStatics.corrDmgMultiplier, parent.actualStatics.radDmgMultiplier }) {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.rapidFire;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_RapidFire";
        statusEffectDescription = Language.GetTranslationByOriginal("Entity has increased fire rate and damage.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Rapid Fire");
        targetEntity = parent.target;
        effectPrefab = EffectContainer.instance.rapidFirePrefab;
        indicatorPrefab = EffectContainer.instance.damageBuffPrefab;
    }

    public override void Activate() {
        base.Activate();
        // The cast relies on every non-NPC parent being a Character.
        if (!parentEntity.isNPC) {
            ((Character)parentEntity).firingRapidly = true;
        }

        if (parentEntity.weapon != null) {
            // Each weapon's timers are reset only if that weapon is present.
            parentEntity.weapon.ResetWeaponTimers();
        }

        if (parentEntity.secondaryWeapon != null) {
            parentEntity.secondaryWeapon.ResetWeaponTimers();
        }
    }

    public override void Destroy() {
        base.Destroy();
        if (!parentEntity.isNPC) {
            ((Character)parentEntity).firingRapidly = false;
        }
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        ProcessStatusEffectClassRoot();

        // A weapon counts as spent when it is missing or at zero ammo. The effect ends only when
        // both are spent, so an empty primary with a loaded secondary keeps it running.
        if (parentEntity.disabled || parentEntity.dead || parentEntity.incapacitated || !parentEntity.inCombat
            || ((parentEntity.weapon == null || parentEntity.weapon.ammo == 0) && (parentEntity.secondaryWeapon == null || parentEntity.secondaryWeapon.ammo == 0))) {
                // The effect is also removed right away with RemoveEffect, instead of only being
                // flagged for removal.
                toBeRemoved = true; RemoveEffect();
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        return new SE_RapidFire(parent, caster);
    }
}
