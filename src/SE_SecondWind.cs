/*
 * Gives the parent a temporary health bonus for 15 seconds. The constructor fixes the multiplier
 * at 1.5 and computes the extra health from the parent's total max health at construction.
 * Activate heals by that amount on non-client peers and, on a host, sends a health sync. Process
 * delegates to base.Process and flags removal after the duration.
 */
using UnityEngine;

public class SE_SecondWind : StatusEffect {
    public SE_SecondWind(GameEntity parent, GameEntity caster) : base(parent, caster) {
        this.duration = 15f;
        this.timeSinceStartup = 0f;
        this.effectType = StatusEffectType.secondWind;
        this.effectGlobalStacking = false;
        this.stackAmount = 1;
        this.statusEffectIconName = "SEIcon_SecondWind";
        this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false,
            false, false, false,
            false, true, true, false,
            false, false, false, false,
            false, false);
        this.statusEffectName = Language.GetTranslationByOriginal("Second wind");
        this.effectCastPrefab = MonoSingleton<EffectContainer>.instance.secondWindPrefab;
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.healthBuffPrefab;
        
        healthIncreaseBonus = 1.5f;
        // For example, with 200 total max health the bonus is 0.5 × 200 = 100. The value is taken
        // when the effect is built, not when it activates.
        healthIncrease = (healthIncreaseBonus - 1f) * parent.actualStatics.TotalMaxHealth();
        // For the same example, the description reads 50% for 15s, and both numbers are truncated
        // to integers.
        this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Vanguard gets {0}% more health for {1}s."), 
            (int)(100f*(healthIncreaseBonus - 1f)),
            (int)duration);
    }
    private float healthIncreaseBonus, healthIncrease;
    public float healthBonus {
        // Returns the multiplier itself, 1.5, not the added health amount.
        get { return healthIncreaseBonus; }
    }


    public override void Activate() {
        base.Activate();
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            this.parentEntity.OnHeal(
                this.parentEntity, 
                this.healthIncrease
            );
        }
        // A host is not a client, so it applies the heal first and then syncs it. The sync
        // therefore carries the healed value.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
            HostSend.EntitySync.HealthChange(this.parentEntity);
        }
    }

    public override void Process() {
        if (this.toBeRemoved)
            return;

        base.Process();

        if (base.timeSinceStartup > this.duration) {
            this.toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        return new SE_SecondWind(parent, caster);
    }
}
