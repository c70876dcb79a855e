/*
 * Turns the parent entity into a decoy of the caster. The StatMultiplyEffect base scales the
 * minimum and maximum damage multipliers, for both ranged and melee, by one factor. Process keeps
 * the decoy targeting whatever the caster targets. Retargeting and threat changes run only on the
 * non-client side; clients run only the shared root processing. The damage and threat factors are
 * written to the packet in the same order Deserialize reads them back.
 */
using UnityEngine;

public class SE_HolographicDecoy : StatMultiplyEffect {
    float damagePercentage;
    float threatPercentage;
    /// <summary>
    /// The same dmgMultiplier is passed four times, pairing by position with the four
    /// StatusModifyEffect entries.
    /// </summary>
    public SE_HolographicDecoy(GameEntity parent, GameEntity caster, float dmgMultiplier, float threatMultiplier) : base(parent, caster, 0f, new float[] { dmgMultiplier, dmgMultiplier, dmgMultiplier, dmgMultiplier }, new StatusModifyEffect[] { parent.actualStatics.minDmgMultiplier, parent.actualStatics.maxDmgMultiplier, parent.actualStatics.meleeMinDmgMultiplier, parent.actualStatics.meleeMaxDmgMultiplier }) {
        effectType = StatusEffectType.holographicDecoy;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_HolographicDecoy";
        statusEffectDescription = Language.GetTranslationByOriginal("The entity is a holographic decoy.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, true, false, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Holographic Decoy");
        damagePercentage = dmgMultiplier;
        threatPercentage = threatMultiplier;
    }

    /// <summary>
    /// Exposes the stored threat factor read-only; this class never applies it itself.
    /// </summary>
    public float threatMultiplier {
        get {
            return threatPercentage;
        }
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        ProcessStatusEffectClassRoot();
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            return;
        }
        // Work happens only when the two targets differ. A decoy already on the caster's target
        // skips the override and the threat update. A null caster target is still passed to
        // SetOverrideTargetEntity, but it skips threat registration.
        if (parentEntity.target != casterEntity.target) {
            Entity target = casterEntity.target;
            parentEntity.SetOverrideTargetEntity(target);
            // The HasAggroedUs check keeps AddEntity and AggroUs from running again for a target
            // that is already registered.
            if (target != null && !parentEntity.threat.HasAggroedUs(target)) {
                parentEntity.threat.AddEntity(target);
                parentEntity.threat.AggroUs(target);
            }
            parentEntity.threat.UpdateThreatEntity();
        }
    }

    public override void Serialize(NetPacket p) {
        base.Serialize(p);
        p.Write(damagePercentage);
        p.Write(threatPercentage);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        float damagePercentage = p.ReadFloat();
        float threatPercentage = p.ReadFloat();
        return new SE_HolographicDecoy(parent, caster, damagePercentage, threatPercentage);
    }
}
