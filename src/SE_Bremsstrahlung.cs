/*
 * Holds a 30-second buff that accumulates damage. StoreDmg adds to storedDmg and rewrites the
 * localized description with the new total. ReleaseDmg hands back the total and resets it to zero.
 * Deserialize reads nothing, so a rebuilt copy starts with nothing stored.
 */
using UnityEngine;

public class SE_Bremsstrahlung : StatusEffect {

	float storedDmg;

	public SE_Bremsstrahlung(GameEntity parent, GameEntity caster) : base(parent, caster) {

		duration = 30;
		timeSinceStartup = 0;

		storedDmg = 0;

		effectType = StatusEffectType.bremsstrahlung;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_Bremsstrahlung";

		// storedDmg was just set to 0, so the first description shows 0.
		string dmgStored = green + storedDmg.ToString() + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Releases {0} radiation damage when struck in melee range."), dmgStored);

		statusEffectGroup = new StatusEffectGroupContainer(false, false, true
			, false, false, false, false, true, false, false, false, false, false
			, false, false, false);

		statusEffectName = "Bremsstrahlung";


		indicatorPrefab = MonoSingleton<EffectContainer>.instance.generalBuffPrefab;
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

	public void StoreDmg(float dmg) {
		storedDmg += dmg;
		string dmgStored = green + storedDmg.ToString() + white;
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Releases {0} radiation damage when struck in melee range."), dmgStored);
	}

	/// <summary>
	/// Read-and-clear: after StoreDmg(5) and StoreDmg(3), ReleaseDmg returns 8 and a second call
	/// returns 0.
	/// </summary>
	public float ReleaseDmg() {
		float value = storedDmg;
		storedDmg = 0;
		return value;
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_Bremsstrahlung(parent, caster);
	}
}
