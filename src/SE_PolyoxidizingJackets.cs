/*
 * Defines a 10-second armor debuff whose description advertises 5% per application. stackAmount is
 * 5 here, where the other effects in this set use 1. Process removes it after the duration, and
 * Deserialize reads nothing.
 */
using UnityEngine;

public class SE_PolyoxidizingJackets : StatusEffect {

	public SE_PolyoxidizingJackets(GameEntity parent, GameEntity caster) : base(parent, caster) {

		duration = 10;
		timeSinceStartup = 0;
		effectType = StatusEffectType.polyoxidizing_jackets;

		effectGlobalStacking = false;

		stackAmount = 5;

		statusEffectIconName = "SEIcon_PolyoxidizingJackets";

		string reductionTxt = red + "5%" + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases armor by {0} per application."), reductionTxt);

		statusEffectGroup = new StatusEffectGroupContainer(false, true, false
			, false, false, false, true, false, true, false, false, false, false
			, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Polyoxidized");

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.armorDebuffPrefab;
	}

	public override void Process() {

		if(toBeRemoved) {
			return;
		}

		base.Process();

		// Removal is flagged on the first Process after more than 10 seconds have elapsed.
		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_PolyoxidizingJackets(parent, caster);
	}
}
