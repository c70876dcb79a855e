/*
 * Applies a dome-shield status tied to a TrapDomeShield, whose shield's damageAbsorb fraction sets
 * how much incoming damage is scaled down. The constructor subscribes to the trap's OnDestroySelf
 * event, so the effect flags itself for removal when the trap goes away. On the non-client side,
 * Process also flags it once the parent leaves trap range. Serialize writes the trap id, and
 * Deserialize uses it to look the trap up again and rebuild the effect.
 */
using UnityEngine;

public class SE_AuraShieldEffect : StatusEffect
{
    private TrapDomeShield shield;
    private float damageMitigation;

    public SE_AuraShieldEffect(GameEntity parent, GameEntity caster, TrapDomeShield trap) : base(parent, caster)
    {
        effectType = StatusEffectType.auraShield;
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_AuraShield";

        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, true, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Dome Shield");

        if (trap != null)
        {
            shield = trap;
            shield.OnDestroySelf += new Trap.OnDestroySelfCB(OnTrapDestroy);
            // Mitigation stays zero when no trap was given or the trap has no shield, and the
            // description then falls back to the generic text.
            damageMitigation = shield.shield != null ? shield.shield.damageAbsorb : 0.0f;
        }

        // Example: a damageAbsorb of 0.35 shows as 35, wrapped in the colour codes.
        string dmgMitigationStr = green + (damageMitigation * 100f).ToString("N0") + white;
        string mitigationStr = string.Format(Language.GetTranslationByOriginal("Absorbs {0}% of incoming damage"), dmgMitigationStr);
        string genericStr = Language.GetTranslationByOriginal("Absorbs incoming damage");
		
		statusEffectDescription = damageMitigation != 0f ? mitigationStr : genericStr;
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
    }

    public float dmgMitigation
    {
        get { return damageMitigation; }
    }

    public override void Process()
    {
        if (toBeRemoved) return;
		
        // A null shield, such as a trap id that was not found on deserialize, skips the range
        // check.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && shield != null && !shield.IsInTrapRange(parentEntity))
            toBeRemoved = true;
    }
	
	private void OnTrapDestroy(Trap trap)
	{
	    toBeRemoved = true;
	}

    public float AbsorbDamage(Entity attacker, float damageIn)
    {
        // Example: mitigation 0.3 and an aura multiplier total of 0.5 give (1 - 0.3 * 1.5) * 100 =
        // 55 from 100 damage. An attacker inside the trap range gets no reduction.
        if (!shield.IsInTrapRange(attacker)) return (1.0f - damageMitigation * (1f + parentEntity.actualStatics.TotalAuraEffectMultiplier())) * damageIn;
        else return damageIn;
    }
	
	public override void Activate() {
		base.Activate();
        // Refreshes the parent's threat target once the shield is active.
        parentEntity.threat.UpdateThreatEntity();
	}

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(shield.id);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        byte shieldId = p.ReadByte();

        Trap trap = Singleton<NetObjectManager<Trap>>.instance.GetObject(shieldId);
        return new SE_AuraShieldEffect(parent, caster, trap as TrapDomeShield);
    }
}
