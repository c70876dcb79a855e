/*
 * Heals the entity through its SE_HealthOverTime base for as long as it stays near a heal bot
 * trap. The effect ends when the entity leaves the trap's range or the trap is destroyed. The
 * constructor subscribes to the trap's OnDestroySelf event and Destroy unsubscribes, so a removed
 * effect stops receiving trap callbacks. A copy rebuilt from a packet gets a null trap, so it
 * skips both the subscription and the range check.
 */
using UnityEngine;

public class SE_BotHeal : SE_HealthOverTime {
    private TrapHealBot healBot;
    public SE_BotHeal(GameEntity parent, GameEntity caster, float tick, TrapHealBot parentTrap)
        : base(parent, caster, tick, 0f, 1f, DamageType.physical) {

        effectType = StatusEffectType.botHeal;
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_HealbotHealAura";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, false, true, true, false, false, false, false, true, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Healing Aura");
        // The tick value is used both for the heal and for the shown number; the "N0" format
        // rounds it, so 12.6 is shown as 13.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Restores {0} health per second."), green + tick.ToString("N0") + white);
        AddStatusEffectGroupsToDescription();
        effectPrefab = parent.isNPC ? EffectContainer.instance.enemyHealDotPrefab : EffectContainer.instance.healDotPrefab;
        if (parentTrap != null) {
            healBot = parentTrap;
            healBot.OnDestroySelf += OnTrapDestroy;
        }
    }

    public override void Destroy () {
        base.Destroy();
        if (healBot != null) {
            healBot.OnDestroySelf -= OnTrapDestroy;
        }
    }

    public override void Process() {
        base.Process(); // variable setting
        if (toBeRemoved) {
            return;
        }

        if (healBot != null) {
            // The range check runs after base processing on every frame, and one frame outside
            // range is enough to remove the effect.
            if (!healBot.IsInTrapRange(parentEntity)) {
                toBeRemoved = true;
            }
        }
    }

    private void OnTrapDestroy(Trap trap) {
        toBeRemoved = true;
        // Dropping the reference keeps later Process calls from querying a destroyed trap and
        // keeps Destroy from unsubscribing a second time.
        healBot = null;
    }

    public override void Serialize(NetPacket p) {
        base.Serialize(p);
        p.Write(tickAmount);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        float tickAmount = p.ReadFloat();
        return new SE_BotHeal(parent, caster, tickAmount, null);
    }
}
