/*
 * Defines a 20-second debuff whose localized description advertises a 40% cut to fire rate and
 * movement speed, shown with a snare indicator. The class sets only base fields and holds no state
 * of its own. Process flags removal once elapsed time passes 20 seconds, and Deserialize rebuilds
 * it from parent and caster.
 */
using UnityEngine;

public class SE_Tetrodotoxin : StatusEffect {

	public SE_Tetrodotoxin(GameEntity parent, GameEntity caster) : base(parent, caster) {

		duration = 20;
		timeSinceStartup = 0;
		effectType = StatusEffectType.tetrodotoxin;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_Tetrodotoxin";

		string reductionTxt = red + "40%" + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases fire rate and movement speed by {0}."), reductionTxt);

		statusEffectGroup = new StatusEffectGroupContainer(false, true, false
			, false, false, true, true, false, true, false, false, false, false
			, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Tetrodotoxin");

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.snarePrefab;
	}

	public override void Process() {

		if(toBeRemoved) {
			return;
		}

		base.Process();

		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_Tetrodotoxin(parent, caster);
	}
}
