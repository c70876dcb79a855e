using UnityEngine;

/// <summary>
/// Shows how many members of each class the local landing party has. Refresh recounts them.
/// </summary>
public class LandingPartyClassUI : MonoSingleton<LandingPartyClassUI>
{
    /// <summary>
    /// One label per CharacterClass value; the slot of none is left empty.
    /// </summary>
    public UILabel[] classCountLabels;

    public void Refresh()
    {
        int[] counts = new int[(int)CharacterClass.numClasses];
        foreach (CrewMember member in LandingPartyInstantiator.instance.localParty)
        {
            counts[(int)member.stats.characterClass]++;
        }

        for (int i = 0; i < classCountLabels.Length && i < counts.Length; i++)
        {
            if (classCountLabels[i] != null)
            {
                classCountLabels[i].text = counts[i].ToString();
            }
        }
    }
}
