using UnityEngine;

/// <summary>
/// Keeps status effect group flags both as a full table and as a short list of the set indices.
/// </summary>
public class StatusEffectGroupContainer
{
	private bool[] statusEffectGroups;
	private int[] statusEffectGroupIndices;
	public StatusEffectGroupContainer(
		bool bFire,
		bool bCorrosive,
		bool bRadiation,
		bool bPsychological,
		bool bBiomechanical,
		bool bNeurological,
		bool bNegative,
		bool bPositive,
		bool bStat_affecting,
		bool bSnare,
		bool bIncapacitating,
		bool bDisarming,
		bool bAura,
		bool bHealing,
		bool bDamage,
		bool bReversibleStatEffect
		)
	{
		// One slot per StatusEffectGroup value before count; a group added to the enum but not
		// passed in here stays false.
		statusEffectGroups = new bool[(int)StatusEffect.StatusEffectGroup.count];
		
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Fire] = bFire;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Corrosive] = bCorrosive;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Radiation] = bRadiation;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Psychological] = bPsychological;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Biomechanical] = bBiomechanical;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Neurological] = bNeurological;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Negative] = bNegative;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Positive] = bPositive;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Stat_Affecting] = bStat_affecting;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Snare] = bSnare;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Incapacitating] = bIncapacitating;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Disarming] = bDisarming;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Aura] = bAura;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Healing] = bHealing;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.Damage] = bDamage;
		statusEffectGroups[(int)StatusEffect.StatusEffectGroup.ReversibleStatEffect] = bReversibleStatEffect;
		
		// Counted first so the index array is sized exactly; with no flags set it is empty.
		int numberOfGroups = 0;
		for (int i = 0; i < (int)StatusEffect.StatusEffectGroup.count; i++)
		{
			if (statusEffectGroups[i])
				numberOfGroups++;
		}
		
		statusEffectGroupIndices = new int[numberOfGroups];
		int j = 0;
		for (int i = 0; i < (int)StatusEffect.StatusEffectGroup.count; i++)
		{
			if (statusEffectGroups[i])
			{
				// Indices go in ascending enum order; for example Fire and Aura set give two
				// entries, Fire's index first.
				statusEffectGroupIndices[j] = i;
				j++;
			}
		}
	}
	
	public bool[] effectGroups
	{
		get {
			// These arrays are returned as they are, so a caller that changes them changes this
			// container.
			return statusEffectGroups;
		}
	}
	
	public int[] groupIndices
	{
		get {
			return statusEffectGroupIndices;
		}
	}
}
