/*
 * Marks an entity as crushed for five seconds and stacks globally up to ten applications. This
 * class only sets up display data and handles removal; it never reads DamageMultiplier itself.
 * Besides expiring, the effect ends early once its caster dies.
 */
using UnityEngine;

public class SE_CrushingBlow : StatusEffect {
    /// <summary>
    /// By how much is incomming attacks damage multiplied
    /// </summary>
    public const float DamageMultiplier = 1.05f;

    public SE_CrushingBlow(GameEntity parent, GameEntity caster)
        : base(parent, caster) {
        duration = 5f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.crushingBlow;
        effectGlobalStacking = true;
        stackAmount = 10;
        statusEffectIconName = "SEIcon_CrushingBlow";
        statusEffectDescription = Language.GetTranslationByOriginal("Damage to entity is increased by 5% as a result of a crushing blow.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, false, true, true, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Crushed");
        indicatorPrefab = EffectContainer.instance.armorDebuffPrefab;
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        base.Process(); // variable setting
        // Either condition removes the effect. The timer check relies on base.Process, which sets
        // the variables first, so the order of these two calls matters.
        if (casterEntity.dead || timeSinceStartup > duration) {
            toBeRemoved = true;
        }
    }
    
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        return new SE_CrushingBlow(parent, caster);
    }
}
