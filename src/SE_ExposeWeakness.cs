/*
 * Marks an enemy for increased crit chance for 10 seconds and allows up to three stacks. The bonus
 * per stack is the public static critChanceBonus, which the constructor also formats into the
 * description. Process delegates to base.Process and then flags the effect for removal once the
 * run time passes the duration.
 */
using UnityEngine;

public class SE_ExposeWeakness : StatusEffect {
    public SE_ExposeWeakness(GameEntity parent, GameEntity caster) : base(parent, caster) {
        this.duration = 10f;
        this.timeSinceStartup = 0f;
        this.effectType = StatusEffectType.exposeWeakness;
        this.effectGlobalStacking = false;
        this.stackAmount = 3;
        this.statusEffectIconName = "SEIcon_ExposeWeakness";
        this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Vanguard exposes enemy weaknesses, increasing crit chance on the enemy by {0}% per application."), 
                (int)(100f * SE_ExposeWeakness.critChanceBonus));
        this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false,
            false, false, false,
            true, false, false, false,
            false, false, false, false,
            false, false
        );
        this.statusEffectName = Language.GetTranslationByOriginal("Expose weakness");
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.armorDebuffPrefab;
        this.effectCastPrefab = MonoSingleton<EffectContainer>.instance.exposeWeaknessPrefab;
    }
    public static float critChanceBonus = 0.05f;

    public override void Process() {
        if (this.toBeRemoved)
            return;
            
        base.Process();

        // This class never advances timeSinceStartup after setting it to zero, so expiry depends
        // on base.Process moving it forward.
        if (base.timeSinceStartup > this.duration) {
            this.toBeRemoved = true;
        }
    }

    /// <summary>
    /// Serialize is not overridden, so there are no extra fields to read and the effect is rebuilt
    /// from its constructor defaults.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        return new SE_ExposeWeakness(parent, caster);
    }
}
