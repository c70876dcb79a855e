/// <summary>
/// Applies a 4-second confusion effect whose effect type is lossOfDirection. Activate sets the
/// host's disarmed state and Destroy clears it. Process flags removal once the elapsed time passes
/// 4 seconds, and Destroy clears the state when the effect is removed.
/// </summary>
public class SE_Confused : StatusEffect
{
	public SE_Confused(GameEntity parent, GameEntity caster)
		: base(parent, caster)
	{
		duration = 4f;
		timeSinceStartup = 0f;
		effectType = StatusEffectType.lossOfDirection;
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_LossOfDirection";
		statusEffectDescription = Language.GetTranslationByOriginal("The entity is confused and does not know where to go.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, true, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Confused");
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
	}

	public override void Activate()
	{
		base.Activate();
		// The disarmed state lasts as long as the effect and is cleared again in Destroy.
		parentEntity.SetState(Entity.State.disarmed, true);
	}

	public override void Destroy()
	{
		base.Destroy();
		parentEntity.SetState(Entity.State.disarmed, false);
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		base.Process();

		// The comparison is strict, so the effect ends on the first frame after 4 s have passed.
		if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
			return;
		}
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Nothing is read from the packet, so a deserialized copy always starts with the fixed
		// 4-second duration.
		return new SE_Confused(parent, caster);
	}
}
