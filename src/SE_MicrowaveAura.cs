/*
 * Runs a damaging field around the parent for 15 seconds. It passes ConstructChild to its
 * AuraEffect base as the factory for SE_MicrowaveShieldEffect children, and AuraEffectCondition
 * decides which entities qualify. The aura stores the per-second damage and hands it to each
 * child. Each child in turn checks that its caster still carries this aura's type and ends itself
 * otherwise. The aura ends when its parent dies, is incapacitated or outlives its duration.
 */
using UnityEngine;

public class SE_MicrowaveAura : AuraEffect<SE_MicrowaveShieldEffect>{
    private float tickDamage;
    public SE_MicrowaveAura(GameEntity parent, GameEntity caster, float auraRange, float tickDmg)
        : base(parent, caster, auraRange, ConstructChild) {
        effectType = StatusEffectType.microwaveAura;
        effectGlobalStacking = false;
        stackAmount = 1;
        duration = 15f;
        statusEffectIconName = "SEIcon_MicrowaveShieldEffect";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, false, true, false, false, false, false, true, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Microwave Shield");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} radiation damage per second to enemies within the shield."), red + tickDmg.ToString("N0") + white);
        tickDamage = tickDmg;
        effectPrefab = EffectContainer.instance.microwaveShieldPrefab;
    }

    public override void Activate() {
        base.Activate();

        // The engage and loop sounds are attached only when base.Activate produced an effect
        // object.
        if (effectObject != null) {
            AudioHandler.instance.PlaySoundFromGO(effectObject, CombatSound.microwavefieldEngage);
            AudioHandler.instance.AttachSoundToGameObject(CombatSound.microwavefieldLoop, effectObject);
        }
    }

    private static SE_MicrowaveShieldEffect ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect) {
        // The factory receives the aura as a plain StatusEffect; the cast recovers tickDamage,
        // which each child copies.
        SE_MicrowaveAura parentAsSpecific = (SE_MicrowaveAura)parentEffect;
        return new SE_MicrowaveShieldEffect(parent, caster, auraRange, parentAsSpecific.tickDamage);
    }

    /// <summary>
    /// An entity qualifies only if it is alive, hostile to the parent and not already under a
    /// microwave shield, so no target receives a second child.
    /// </summary>
    protected override bool AuraEffectCondition (Entity e) {
        return !e.dead && !parentEntity.IsFriendly(e) &&
            !((GameEntity)e).actualStatics.HasDebuffOfType(StatusEffectType.microwaveShield);
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        base.Process(); // variable setting
        if (parentEntity.dead || parentEntity.incapacitated || timeSinceStartup > duration) {
            toBeRemoved = true;
        }
    }

    public override void Serialize(NetPacket p) {
        base.Serialize(p);
        // range and tickDamage are written in the order Deserialize reads them.
        p.Write(range);
        p.Write(tickDamage);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        float range = p.ReadFloat();
        float dmg = p.ReadFloat();
        return new SE_MicrowaveAura(parent, caster, range, dmg);
    }
}
