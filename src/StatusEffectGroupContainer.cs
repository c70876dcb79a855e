/*
 * Records which status-effect groups apply, as a flag array indexed by StatusEffectGroup, and
 * builds from it a compact list of the indices whose flag is set, in ascending enum order. The
 * constructor fills both arrays once. The two properties then hand out those same arrays, so the
 * index list only matches the flags as they stood at construction.
 */
using UnityEngine;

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
		// One slot per StatusEffectGroup value before numGroups; a group added to the enum but not
		// passed in here stays false.
		statusEffectGroups = new bool[(int)StatusEffectGroup.numGroups];
		
		statusEffectGroups[(int)StatusEffectGroup.fire] = bFire;
		statusEffectGroups[(int)StatusEffectGroup.corrosive] = bCorrosive;
		statusEffectGroups[(int)StatusEffectGroup.radiation] = bRadiation;
		statusEffectGroups[(int)StatusEffectGroup.psychological] = bPsychological;
		statusEffectGroups[(int)StatusEffectGroup.biomechanical] = bBiomechanical;
		statusEffectGroups[(int)StatusEffectGroup.neurological] = bNeurological;
		statusEffectGroups[(int)StatusEffectGroup.negative] = bNegative;
		statusEffectGroups[(int)StatusEffectGroup.positive] = bPositive;
		statusEffectGroups[(int)StatusEffectGroup.stat_affecting] = bStat_affecting;
		statusEffectGroups[(int)StatusEffectGroup.snare] = bSnare;
		statusEffectGroups[(int)StatusEffectGroup.incapacitating] = bIncapacitating;
		statusEffectGroups[(int)StatusEffectGroup.disarming] = bDisarming;
		statusEffectGroups[(int)StatusEffectGroup.aura] = bAura;
		statusEffectGroups[(int)StatusEffectGroup.healing] = bHealing;
		statusEffectGroups[(int)StatusEffectGroup.damage] = bDamage;
		statusEffectGroups[(int)StatusEffectGroup.reversibleStatEffect] = bReversibleStatEffect;
		
		// Two passes are made: the first counts the set flags so the index array can be sized
		// exactly, and the second fills it. With no flag set, the result is an empty array, not
		// null.
		int numberOfGroups = 0;
		for (int i = 0; i < (int)StatusEffectGroup.numGroups; i++)
		{
			if (statusEffectGroups[i])
				numberOfGroups++;
		}
		
		statusEffectGroupIndices = new int[numberOfGroups];
		int j = 0;
		for (int i = 0; i < (int)StatusEffectGroup.numGroups; i++)
		{
			if (statusEffectGroups[i])
			{
				statusEffectGroupIndices[j] = i;
				j++;
			}
		}
	}
	
	/// <summary>
	/// Returns the internal array itself, so a caller's writes change this container without
	/// updating groupIndices.
	/// </summary>
	public bool[] effectGroups
	{
		get {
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
