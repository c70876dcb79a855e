/*
 * A 10-second buff that sets a 20% heal description, an icon and group flags, then expires.
 * Nothing in this class changes healing.
 */
using UnityEngine;

public class SE_SymphonicRelief : StatusEffect
{
	public SE_SymphonicRelief(GameEntity parent, GameEntity caster)
		: base(parent, caster)
	{
		effectType = StatusEffectType.symphonicRelief;
		effectGlobalStacking = false;
		stackAmount = 1;
		duration = 10;
		statusEffectIconName = "SEIcon_SymphonicRelief";
		statusEffectDescription = Language.GetTranslationByOriginal("Heals are 20% more effective.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Symphonic Relief");
	}

	public override void Process()
	{
		if (toBeRemoved)
			return;
		base.Process();

		// The comparison is strict, so the effect ends on the first frame after 10 s have passed.
		if (timeSinceStartup > duration)
			toBeRemoved = true;
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_SymphonicRelief(parent, caster);
	}
}
