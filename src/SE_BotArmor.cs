/// <summary>
/// Shield effect with a caller-chosen duration. It ends when that time passes or its bearer dies.
/// The duration is the only data it adds to network packets, so Serialize and Deserialize must
/// write and read it in the same position.
/// </summary>
public class SE_BotArmor : StatusEffect
{
    public SE_BotArmor(GameEntity parent, GameEntity caster, float effectDuration) : base(parent, caster)
    {
        duration = effectDuration;
        effectType = StatusEffectType.botArmor;
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_PhysicalShield";
        statusEffectDescription = Language.GetTranslationByOriginal("A bot shield which blocks all incoming damage.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Bot Armor");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Absorbs all incoming damage. Effect lasts for {0}s."), effectDuration.ToString());
        indicatorPrefab = EffectContainer.instance.protPrefab;
    }

    public override void Process()
    {
        base.Process();

        // A dead bearer loses the shield on the next processed frame, even with time left.
        if (timeSinceStartup > duration || parentEntity.dead)
        {
            toBeRemoved = true;
            return;
        }
	}

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        // Written after the base data; Deserialize reads it back as its first float, so the two
        // orders must match.
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float effectDuration = p.ReadFloat();
        return new SE_BotArmor(parent, caster, effectDuration);
        
    }
}
