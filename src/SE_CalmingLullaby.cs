/// <summary>
/// Ten-second buff that scales morale by 1.2 and the tool usage multiplier by 0.75. It only
/// configures StatMultiplyEffect and adds no packet data of its own.
/// </summary>
public class SE_CalmingLullaby : StatMultiplyEffect
{
    private float effectAmount;
    public SE_CalmingLullaby(GameEntity parent, GameEntity caster) : base(parent, caster, 10f, new float[] { 1.2f, 0.75f },
        new StatusModifyEffect[] { parent.actualStatics.moralMultiplier, parent.actualStatics.toolUsageMultiplierMultiplier })
	{
		effectType = StatusEffectType.calmingLullaby;
		stackAmount = 1;
        effectGlobalStacking = false;
		statusEffectIconName = "SEIcon_CalmingLullaby";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, false, true, true, false, false, false, false, false, false, true);
		statusEffectName = Language.GetTranslationByOriginal("Calming Lullaby");
		// The base constructor has already set duration to ten, so the text shows 10.
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases morale and tool use speed for {0} seconds."), duration.ToString("N0"));
		AddStatusEffectGroupsToDescription();
		indicatorPrefab = EffectContainer.instance.generalBuffPrefab;
    }

    protected override StatusEffect CounterConstructor()
    {
        // The counter effect is applied to the original caster, with the buffed entity recorded as
        // its caster.
        return new SE_CalmingLullaby(casterEntity, parentEntity);
    }

    public override void Serialize(NetPacket p)
    {
		base.Serialize(p);
    }

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Parent and caster are enough here, because the factors and duration are fixed in the
		// constructor.
		return new SE_CalmingLullaby(parent, caster);
	}
}
