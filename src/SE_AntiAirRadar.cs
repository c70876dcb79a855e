/// <summary>
/// Defines a single-stack anti-air radar status effect that only carries data: its effect type,
/// icon, translated name and description, and group flags, with no per-frame logic or timers of its
/// own.
/// </summary>
public class SE_AntiAirRadar : StatusEffect
{
	public SE_AntiAirRadar(GameEntity parent, GameEntity caster)
		: base(parent, caster)
	{
		effectType = StatusEffectType.antiAirRadar;
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_DroneTargetFrequency";
		statusEffectDescription = Language.GetTranslationByOriginal("Entity does more damage to flying targets and hits them more accurately.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Anti-Air Radar");
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Nothing is read from the packet because the effect holds no state beyond its parent and
		// caster.
		return new SE_AntiAirRadar(parent, caster);
	}
}
