/*
 * Child effect placed on enemies inside a microwave aura. Once per second it deals radiation
 * damage from the caster, scaled by the caster's aura multiplier, and adds twice that amount as
 * threat toward the caster. It removes itself as soon as the target is out of range or the caster
 * is dead, disabled or no longer carries the microwaveAura effect, which ties its lifetime to the
 * parent aura.
 */
using UnityEngine;

public class SE_MicrowaveShieldEffect : AuraEffectChild {
    private float timeSinceLastTick;
    private float damagePerTick;

    public SE_MicrowaveShieldEffect(GameEntity parent, GameEntity caster, float auraRange, float tickDamage)
        : base(parent, caster, auraRange) {
        effectType = StatusEffectType.microwaveShield;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_MicrowaveShieldEffect";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, true, false);
        statusEffectName = Language.GetTranslationByOriginal("Microwave Shield");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} radiation damage per second."), red + tickDamage.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.radiationDotPrefab;
        damagePerTick = tickDamage;
    }
    
    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        float distance = Vector2.Distance(parentEntity.transform.position, casterEntity.transform.position);
        // These checks run before the timer advances, so no tick lands after the link has broken.
        if (distance > range || casterEntity.dead || casterEntity.disabled || !casterEntity.actualStatics.HasDebuffOfType(StatusEffectType.microwaveAura)) {
            toBeRemoved = true;
            return;
        }
        timeSinceLastTick += Time.deltaTime;
        // The timer resets to zero rather than subtracting one second, so any excess is dropped; a
        // frame that arrives at 1.03 seconds restarts the count at 0.
        if (timeSinceLastTick >= 1f) {
            timeSinceLastTick = 0f;
            if (!parentEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                // For example, 20 damage with an aura multiplier of 0.5 gives 20 × 1.5 = 30 damage
                // and adds 60 threat.
                float tickDamage = damagePerTick * (1f + casterEntity.actualStatics.TotalAuraEffectMultiplier());
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                    parentEntity.OnDamage(casterEntity, null, tickDamage, DamageType.radiation, false, true, null);
                }
                parentEntity.threat.IncreaseThreat(casterEntity, tickDamage * 2f);
            }
        }
    }

    public override void Serialize(NetPacket p) {
        base.Serialize(p);
        // range and damagePerTick are written in the order Deserialize reads them.
        p.Write(range);
        p.Write(damagePerTick);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        float range = p.ReadFloat();
        float dmg = p.ReadFloat();
        return new SE_MicrowaveShieldEffect(parent, caster, range, dmg);
    }
}
