/// <summary>
/// Lowers an entity's maximum health for 10 seconds by handing a single multiplier to the base stat
/// effect for the total max health multiplier stat. It writes that multiplier to network packets so
/// the receiver rebuilds the same effect.
/// </summary>
public class SE_Decay : StatMultiplyEffect
{
    float multiplier;

    public SE_Decay(GameEntity parent, GameEntity caster, float healthMultiplier) : base(parent, caster, 10.0f, new float[] {healthMultiplier}, new StatusModifyEffect[] {parent.actualStatics.totalMaxHealthMultiplier})
    {
        effectType = StatusEffectType.decay;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_Decay";
        statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, true, false,
            false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Decay");

        multiplier = healthMultiplier;
        // Shown as 100 × (1 − multiplier); a multiplier of 0.75 displays 25.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases maximum health by {0}%."), red + (100.0f * (1.0f - healthMultiplier)).ToString("N0") + white);
    }

    public override void Serialize(NetPacket p)
    {
        //Cache multiplier
        base.Serialize(p);
        p.Write(multiplier);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        // Reads the single value Serialize appended after the base data.
        float multiplier = p.ReadFloat();
        return new SE_Decay(parent, caster, multiplier);
    }
}
