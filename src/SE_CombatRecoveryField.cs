/*
 * Provides a 10-second protective buff that sets a 95% damage-reduction description, icon, group
 * flags, an effect prefab and an indicator prefab, and plays a sound when constructed. Process
 * only handles expiry; nothing in this class changes damage itself.
 */
using UnityEngine;
public class SE_CombatRecoveryField : StatusEffect
{
	public SE_CombatRecoveryField(GameEntity parent, GameEntity caster)
		: base(parent, caster)
	{
		duration = 10;
		timeSinceStartup = 0;
		effectType = StatusEffectType.combatRecoveryField;
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_CombatRecoveryField";
		statusEffectDescription = Language.GetTranslationByOriginal("Crew member takes 95% less damage for 10 seconds.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Combat Recovery Field");
		effectPrefab = MonoSingleton<EffectContainer>.instance.painSuppressionPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
		// The sound plays in the constructor, so it also plays whenever the effect is
		// deserialized.
		AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.painSuppression);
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
		return new SE_CombatRecoveryField(parent, caster);
	}
}
