/*
 * Marks the parent as charging with a shield and picks its visual from the equipped tool. An
 * assault frame gets the assault charge prefab and a personal shield gets the kinetic shield
 * charge prefab; any other tool, or no tool, gets no prefab from this constructor. Process adds
 * nothing beyond the base update and never sets toBeRemoved itself.
 */
using UnityEngine;

public class SE_ShieldCharge : StatusEffect {
    public SE_ShieldCharge(GameEntity parent, GameEntity caster)
        : base(parent, caster) {
        effectType = StatusEffectType.shieldCharge;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_ShieldCharge";
        statusEffectDescription = Language.GetTranslationByOriginal("The entity is charging with a shield.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Shield Charge");

        // Without a tool the prefab choice is skipped.
        if (parent.tool != null)
        {
            if (parent.tool.type == ToolUsage.assault_frame)
                effectPrefab = EffectContainer.instance.assaultChargePrefab;
            else if (parent.tool.type == ToolUsage.personal_shield)
            {
                effectPrefab = EffectContainer.instance.kineticShieldChargePrefab;
            }
        }
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        base.Process(); // variable setting
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        return new SE_ShieldCharge(parent, caster);
    }
}
