/*
 * Gives the parent a 30-second damage shield whose capacity is the caster's level times 150.
 * AbsorbDamage subtracts incoming damage, clamps the remaining capacity at zero and returns the
 * overflow. Process removes the shield once capacity is used up or time runs out. canStillAbsorb
 * reports what remains.
 */
using UnityEngine;

public class SE_WoundProtectionField : StatusEffect {

	float absorbAmount;

	public SE_WoundProtectionField(GameEntity parent, GameEntity caster) : base(parent, caster) {

		duration = 30;
		timeSinceStartup = 0;

		// A level-2 caster gives 300 capacity.
		absorbAmount = caster.actualStatics.baseStats.level * 150;
		effectType = StatusEffectType.woundProtectionField;

		effectGlobalStacking = true;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_WoundProtectionField";

		statusEffectGroup = new StatusEffectGroupContainer(false, false, false
			, false, false, false, false, true, false, false, false, false, false
			, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Wound Protection Field");

		string absrbTxt = green + absorbAmount.ToString() + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Absorbs {0} damage. Effect lasts for 30s."), absrbTxt);

		effectPrefab = MonoSingleton<EffectContainer>.instance.woundProtectFieldPrefab;

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
	}

	public float canStillAbsorb {
		get { return absorbAmount; }
	}

	public float AbsorbDamage(float damageIn) {

		// The overflow is max(0, damage − capacity). With capacity 300, an input of 450 returns
		// 150 and leaves 0, while an input of 100 returns 0 and leaves 200.
		float resultingDamage = Mathf.Max(0, - (absorbAmount - damageIn));
		absorbAmount -= damageIn;

		if(absorbAmount < 0) {
			absorbAmount = 0;
		}

		return resultingDamage;
	}

	public override void Process() {

		if(toBeRemoved) {
			return;
		}

		base.Process();

		// Checked before the timer, so a depleted shield is removed on its next Process whatever
		// time remains.
		if(absorbAmount <= 0) {
			toBeRemoved = true;
			return;
		}

		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_WoundProtectionField(parent, caster);
	}

}
