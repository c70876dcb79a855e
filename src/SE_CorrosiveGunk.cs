/// <summary>
/// Debuff described as lowering armor, with a fixed 12-second life and no per-instance data. The
/// constructor sets every display and stacking value, and Process flags the effect for removal once
/// timeSinceStartup passes duration. Deserialize rebuilds it without reading the packet.
/// </summary>
public class SE_CorrosiveGunk : StatusEffect
{
	public SE_CorrosiveGunk(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		this.duration = 12f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.corrosiveGunk;
		this.effectGlobalStacking = false;
		// Allows up to 5 applications; at the description's 8% per application, 5 × 8% gives its
		// stated 40% maximum.
		this.stackAmount = 5;
		this.statusEffectIconName = "SEIcon_CorrosiveGunk";
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases armor by {0} per application (maximum 40%)."), "[C2565B]8%[FFFFFF]");
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, true, false, false, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Corrosive Gunk");
		base.AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.armorDebuffPrefab;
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

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_CorrosiveGunk(parent, caster);
	}
}
