/*
 * Defines a 20-second timed buff. The constructor fills in the base status-effect fields:
 * duration, type, stacking, icon, localized description, group flags, and the cast and indicator
 * prefabs. Process only times the buff out. Deserialize rebuilds it from parent and caster alone,
 * reading nothing from the packet.
 */
using UnityEngine;

public class SE_AdaptiveMindBodyHardiness : StatusEffect {

	public SE_AdaptiveMindBodyHardiness(GameEntity parent
		, GameEntity caster) : base(parent, caster) {

		duration = 20;
		timeSinceStartup = 0;
		effectType = StatusEffectType.adaptiveMindBodyHardiness;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_AdaptiveMindBodyHardiness";

		string healing = green + "2%" + white;
		string duraTime = green + " 20s" + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases health by {0} for {1}."), healing, duraTime);

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			, false, true, false, true, false, true, true, false, false, false
			, false, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Adaptive Mind-Body-Hardiness");

		effectCastPrefab = MonoSingleton<EffectContainer>.instance.adaptMindBodyBlahPrefab;

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.healthBuffPrefab;

	}

	public override void Process() {

		if(toBeRemoved) {
			return;
		}

		base.Process();

		// The comparison is strict, so removal is flagged on the first Process after elapsed time
		// exceeds 20, not when it equals 20.
		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_AdaptiveMindBodyHardiness(parent, caster);
	}
}
