/*
 * The effect the stealth detection field places on a cloaked enemy. Its range is a fixed 2.5
 * units, and on Activate it sets the host's cloakBreakingEvent flag.
 */
using UnityEngine;

public class SE_StealthDetectionFieldChild : AuraEffectChild
{
	public SE_StealthDetectionFieldChild(GameEntity parent, GameEntity caster)
		: base(parent, caster, 2.5f)
	{
		effectType = StatusEffectType.stealthDetectionFieldChild;
		stackAmount = 1;
		effectGlobalStacking = false;
		statusEffectIconName = "SEIcon_Stealth";
		statusEffectDescription = Language.GetTranslationByOriginal("Enemy is unable to stealth while in the vicinity of a scout with a stealth detection field.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Stealth Blocker");
	}

	public override void Activate()
	{
		base.Activate();
		// The flag is set on the host after base activation; this class only sets it and has no
		// Destroy override.
		parentEntity.cloakBreakingEvent = true;
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_StealthDetectionFieldChild(parent, caster);
	}
}
