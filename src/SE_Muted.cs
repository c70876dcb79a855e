/// <summary>
/// Debuff described as preventing taunts, with a caller-chosen duration that is carried through
/// counters, spreading and network sync.
/// </summary>
public class SE_Muted : StatusEffect
{
	public SE_Muted(GameEntity parent, GameEntity caster, float effectDuration) : base(parent, caster)
	{
		this.effectType = StatusEffectType.muted;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.duration = effectDuration;
		this.statusEffectIconName = "SEIcon_Muted";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Cannot taunt.");
		this.statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false, false, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Muted");
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
	}

	protected override StatusEffect CounterConstructor()
	{
		// Caster and victim swap places: the result mutes the original caster, credited to the
		// current victim, for the same duration.
		return new SE_Muted(this.caster, this.parentEntity, this.duration);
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

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
	{
		// The clone is given this effect's full duration value on the new entity.
		return new SE_Muted(randomEntity, caster, this.duration);
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// Duration is the only per-instance value, so it is the only thing written after the base
		// data.
		p.Write(this.duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float effectDuration = p.ReadFloat();
		return new SE_Muted(parent, caster, effectDuration);
	}
}
