/*
 * Fire variant of SE_FinalBossDebuff. The base constructor receives the tick damage,
 * DamageType.fire and the subzeroChill type. This class itself only sets the icon, effect type,
 * group flags, translated description and three prefabs.
 */
using UnityEngine;
public class SE_HeatVibrations : SE_FinalBossDebuff
{
	public SE_HeatVibrations(GameEntity parent, GameEntity caster, float tick)
		: base(parent, caster, tick, DamageType.fire, StatusEffectType.subzeroChill)
	{
		statusEffectIconName = "SEIcon_HeatVibrations"; //Should be SEIcon_HeatVibrations
		effectType = StatusEffectType.heatVibrations;
		statusEffectGroup = new StatusEffectGroupContainer(true, false, false, false, false, false, true, false, false, false, false, false, false, false, true, false);
		statusEffectName = Language.GetTranslationByOriginal("Heat Vibrations");
		// N0 rounds to a whole number with group separators; for example, a tick of 1234.5 shows
		// as 1,235 in an English culture.
		string colorTickDmg = red + tick.ToString("N0") + white;
		string mainDescPart = string.Format(Language.GetTranslationByOriginal("Does {0} fire damage per second for each stacked effect."), colorTickDmg);
		string secondaryDescPart = Language.GetTranslationByOriginal("If 5 effects are stacked, causes an explosion.");
		// The per-second damage text and the stacking note are joined with a blank line between
		// them; the group list is then appended to this text.
		statusEffectDescription = string.Format("{0}\n\n{1}", mainDescPart, secondaryDescPart);
		AddStatusEffectGroupsToDescription();
		effectPrefab = MonoSingleton<EffectContainer>.instance.entropyRedFlamePrefab;
		tickEffectPrefab = MonoSingleton<EffectContainer>.instance.entropyFireDamagePrefab;
		beamEffectPrefab = MonoSingleton<EffectContainer>.instance.entropyFireBeamPrefab;
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		//burst dmg
		float burstDmg = p.ReadFloat();
		return new SE_HeatVibrations(parent, caster, burstDmg);
	}
}
