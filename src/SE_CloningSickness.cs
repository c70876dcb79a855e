/// <summary>
/// Debuff that multiplies six attributes by 0.4 for a duration that grows with each cloning.
/// SpreadingClone can copy it onto other entities, and the afflicted entity is always its own
/// caster.
/// </summary>
public class SE_CloningSickness : StatMultiplyEffect
{
    private float effectAmount;

    /// <summary>
    /// Duration is the clone count times 15 seconds, cut to 66% once general_I is achieved. For
    /// example, a third clone lasts 45 s, or 29.7 s with the tech. The parent must be a Character
    /// for the clone count to be read.
    /// </summary>
    public SE_CloningSickness(GameEntity parent) : base(parent, parent, (parent as Character).cloneNum * 15f*(parent.techs.general_I.achieved?0.66f:1f), new float[] { 0.4f, 0.4f, 0.4f, 0.4f, 0.4f, 0.4f },
        new StatusModifyEffect[] { parent.actualStatics.strengthMultiplier, parent.actualStatics.agilityMultiplier, parent.actualStatics.speedMultiplier,
            parent.actualStatics.staminaMultiplier, parent.actualStatics.intelligenceMultiplier, parent.actualStatics.willpowerMultiplier })
	{
		effectType = StatusEffectType.cloningSickness;
		stackAmount = 1;
        effectGlobalStacking = false;
		statusEffectIconName= "SEIcon_CloningSickness";
		statusEffectGroup= new StatusEffectGroupContainer( false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, true );
		statusEffectName= Language.GetTranslationByOriginal("Cloning Sickness");
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases all stats by 60% and experience gained by 75% for {0}s."), duration);
        AddStatusEffectGroupsToDescription();
	}

    protected override StatusEffect CounterConstructor()
    {
        return new SE_CloningSickness(parentEntity);
    }

    public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
    {
        // The caster argument is ignored, and the new host becomes both parent and caster.
        return new SE_CloningSickness(randomEntity);
    }

    public override void Serialize(NetPacket p)
    {
		base.Serialize(p);
    }

	public static StatusEffect Deserialize(GameEntity parent)
	{
		return new SE_CloningSickness(parent);
	}
}
