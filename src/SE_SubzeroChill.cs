/*
 * Ice variant of SE_FinalBossDebuff. The base constructor receives the tick damage,
 * DamageType.physical and the heatVibrations type. This class itself only sets the icon, effect
 * type, group flags, translated description and three prefabs.
 */
using UnityEngine;
public class SE_SubzeroChill : SE_FinalBossDebuff
{
	public SE_SubzeroChill(GameEntity parent, GameEntity caster, float tick)
		: base(parent, caster, tick, DamageType.physical, StatusEffectType.heatVibrations)
	{
		statusEffectIconName = "SEIcon_SubzeroChill"; //Should be SEIcon_SubzeroChill
		effectType = StatusEffectType.subzeroChill;
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, false, false, false, false, false, false, true, false);
		statusEffectName = Language.GetTranslationByOriginal("Subzero Chill");
		// N0 rounds to a whole number with group separators; for example, a tick of 7.4 shows as
		// 7.
		string colorTickDmg = red + tick.ToString("N0") + white;
		string mainDescPart = string.Format(Language.GetTranslationByOriginal("Does {0} physical damage per second for each stacked effect."), colorTickDmg);
		string secondaryDescPart = Language.GetTranslationByOriginal("If 5 effects are stacked, the character till freeze.");
		// The per-second damage text and the freeze note are joined with a blank line between
		// them; the group list is then appended to this text.
		statusEffectDescription = string.Format("{0}\n\n{1}", mainDescPart, secondaryDescPart);
		AddStatusEffectGroupsToDescription();
		effectPrefab = MonoSingleton<EffectContainer>.instance.entropyBlueFlamePrefab;
		tickEffectPrefab = MonoSingleton<EffectContainer>.instance.entropyIceDamagePrefab;
		beamEffectPrefab = MonoSingleton<EffectContainer>.instance.entropyIceBeamPrefab;
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		//burst dmg
		float burstDmg = p.ReadFloat();
		return new SE_SubzeroChill(parent, caster, burstDmg);
	}
}
