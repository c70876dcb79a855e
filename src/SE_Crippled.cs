/*
 * Defines a 15-second debuff with a localized 20% movement-slow description and a snare indicator;
 * the code here changes no movement value itself. The first Process calls CounterReact once, with
 * CounterConstructor providing a Crippled aimed back at the original caster. SpreadingClone copies
 * the effect onto another entity under a given caster.
 */
using UnityEngine;

public class SE_Crippled : StatusEffect {

	public SE_Crippled(GameEntity parent, GameEntity caster) : base(parent, caster) {

		duration = 15;
		timeSinceStartup = 0;
		effectType = StatusEffectType.crippled;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_Cripple";

		string reductionTxt = red + "20%" + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases movement speed by {0}."), reductionTxt);

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			, false, false, true, false, true, false, false, false, false
			, false, false, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Crippled");

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.snarePrefab;
	}

	protected override StatusEffect CounterConstructor() {
		return new SE_Crippled(caster, parentEntity);
	}

	public override void Process() {

		if(toBeRemoved) {
			return;
		}

		base.Process();

		if(!hasCounterReacted) {
			CounterReact();
			hasCounterReacted = true;
		}

		// Removal is flagged on the first Process after more than 15 seconds have elapsed.
		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster) {
		return new SE_Crippled(randomEntity, caster);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_Crippled(parent, caster);
	}
}
