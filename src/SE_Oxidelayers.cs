/*
 * Defines a 5-second buff. The constructor sets a localized 25% armor description, the cast and
 * indicator prefabs, and the group flags, and Process only times it out. No state beyond the base
 * is kept, so Deserialize reads nothing from the packet.
 */
using UnityEngine;

public class SE_Oxidelayers : StatusEffect {

	public SE_Oxidelayers(GameEntity parent, GameEntity caster): base(parent, caster) {

		duration = 5;
		timeSinceStartup = 0;
		effectType = StatusEffectType.oxidelayers;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_OxideLayers";

		statusEffectGroup = new StatusEffectGroupContainer(false, true, false
			, false, false, false, false, true, false, false, false, false, false
			, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Adapting Oxidelayers");

		string armor = green + "25%" + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases armor by {0}."), armor);

		effectCastPrefab = MonoSingleton<EffectContainer>.instance.oxideLayerPrefab;
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
	}

	public override void Process() {

		if(toBeRemoved) { return; }

		base.Process();

		// Removal is flagged on the first Process after more than 5 seconds have elapsed.
		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_Oxidelayers(parent, caster);
	}
}
