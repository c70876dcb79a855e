/*
 * Per-target half of the haste aura. It keeps the haste factor it was created with and shows it as
 * a percentage in its description. It also exposes the factor through haste so the parent aura can
 * compare strengths. Serialize writes range then haste after the base data, and Deserialize reads
 * them back in the same order.
 */
using UnityEngine;

public class SE_HasteFieldAuraChild : AuraEffectChild {

	float hasteAmount = 1;

	public SE_HasteFieldAuraChild(GameEntity parent, GameEntity caster,
		float auraRange, float hasteFactor) : base(parent, caster, auraRange) {

		effectType = StatusEffectType.hasteAuraChild;
		stackAmount = 1;

		effectGlobalStacking = false;

		statusEffectIconName = "SEIcon_HasteAura";

		hasteAmount = hasteFactor;

		string hasteTxt = green + (hasteAmount * 100).ToString("N1") + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases fire rate by {0}."), hasteTxt);

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			,false, false, false, true, false, true, true, false, false, false
			, true, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Haste Field");

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.firerateBuffPrefab;
	}

	/// <summary>
	/// SE_HasteFieldAura.Process reads this to decide whether to replace the child with a stronger
	/// one.
	/// </summary>
	public float haste {
		get { return hasteAmount; }
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);

		p.Write(range);
		p.Write(hasteAmount);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {

		float r = p.ReadFloat();
		float h = p.ReadFloat();

		return new SE_HasteFieldAuraChild(parent, caster, r, h);
	}
}
