/// <summary>
/// Slowing debuff that passes a factor of 1.25 for the victim's reload-time and tool-usage
/// multipliers to StatMultiplyEffect, and is removed after its duration.
/// </summary>
public class SE_SlipperySlime : StatMultiplyEffect
{
	/// <summary>
	/// The two arrays line up position by position, each 1.25 going with the stat at the same
	/// index. This matches the described 25% increase; for example, 2 s × 1.25 = 2.5 s.
	/// </summary>
	public SE_SlipperySlime(GameEntity parent, GameEntity caster) : base(parent, caster, 30f, new float[]
	{
		1.25f,
		1.25f
	}, new StatusModifyEffect[]
	{
		parent.actualStatics.reloadTimeMultiplier,
		parent.actualStatics.toolUsageMultiplierMultiplier
	})
	{
		this.effectType = StatusEffectType.slipperySlime;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_SlipperySlime";
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, false, false, false, false, false, false, false, true);
		this.statusEffectName = Language.GetTranslationByOriginal("Slippery Slime");
		this.statusEffectDescription = Language.GetTranslationByOriginal("Tool usage and reload times increased by 25%.");
		base.AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.generalDebuffPrefab;
		this.effectCastPrefab = MonoSingleton<EffectContainer>.instance.slipperySlimeActivePrefab;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		// Ends on the first Process after timeSinceStartup passes duration.
		if (this.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_SlipperySlime(parent, caster);
	}
}
