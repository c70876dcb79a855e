/*
 * Records a 30-second immunity to one StatusEffectType and exposes it through typeImmunity; the
 * class itself only stores and reports that type. The display name passed in fills the localized
 * description. The name is also kept so Serialize can send it along with the type.
 */
using UnityEngine;

public class SE_HyperadapativeBiodefences : StatusEffect {

	StatusEffectType immuneType;

	string nameOfEffect;

	public SE_HyperadapativeBiodefences(GameEntity parent, GameEntity caster
		, string effectName, StatusEffectType immunityType) : base(parent, caster) {

		duration = 30;
		timeSinceStartup = 0;
		effectType = StatusEffectType.hyperadaptiveBiodefences;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_HyperadaptiveBiodefences";

		statusEffectGroup = new StatusEffectGroupContainer(false, false, false
			, false, false, false, false, true, false, false, false, false, false
			, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Hyperadapative Biodefences");

		immuneType = immunityType;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Immune to {0}."), effectName);
		nameOfEffect = effectName;

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
	}

	public StatusEffectType typeImmunity {
		get { return immuneType; }
	}

	public override void Process() {

		if(toBeRemoved) { return; }

		base.Process();

		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);

		p.Write(nameOfEffect);
		// The type is written as a single byte, so the round trip holds only for enum values from
		// 0 to 255.
		p.Write((byte)immuneType);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {

		// Reads the name, then the type, matching the order Serialize writes them.
		string name = p.ReadString();
		StatusEffectType typO = (StatusEffectType)p.ReadByte();
	
		return new SE_HyperadapativeBiodefences(parent, caster, name, typO);
	}
}
