/// <summary>
/// Attack-speed debuff that gives StatMultiplyEffect a 0.6 factor for the victim's fire-rate
/// multiplier and removes itself once past its duration.
/// </summary>
public class SE_ThickOoze : StatMultiplyEffect
{
	/// <summary>
	/// The 0.6 factor is the described 40% decrease: 1 − 0.6 = 0.4, so for example 10 attacks per
	/// second drop to 6.
	/// </summary>
	public SE_ThickOoze(GameEntity parent, GameEntity caster) : base(parent, caster, 30f, new float[]
	{
		0.6f
	}, new StatusModifyEffect[]
	{
		parent.actualStatics.fireRateMultiplier
	})
	{
		this.effectType = StatusEffectType.thickOoze;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_SlipperySlime";
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, false, false, false, false, false, false, false, true);
		this.statusEffectName = Language.GetTranslationByOriginal("Thick Ooze");
		this.statusEffectDescription = Language.GetTranslationByOriginal("Attack rate decreased by 40%.");
		base.AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.firerateDebuffPrefab;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		if (this.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
		}
	}

	/// <summary>
	/// Every setting is fixed, so nothing is read from the packet.
	/// </summary>
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_ThickOoze(parent, caster);
	}
}
