/// <summary>
/// Debuff described as weakening healing, lasting 14 seconds. The constructor fixes its
/// single-stack settings and translated text, and Process ends it once timeSinceStartup passes
/// duration. Deserialize needs nothing from the packet because every value is constant.
/// </summary>
public class SE_DeadlyVapors : StatusEffect
{
	public SE_DeadlyVapors(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		this.duration = 14f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.deadlyVapors;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_DeadlyVapors";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Healing is 40% less effective.");
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, false, false, false, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Deadly Vapors");
		base.AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.healDebuffPrefab;
	}

	public override void Process()
	{
		// Once flagged, the effect does no further processing, so base.Process is not run again
		// while it waits to be removed.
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

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_DeadlyVapors(parent, caster);
	}
}
