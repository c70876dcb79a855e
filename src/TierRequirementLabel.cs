/*
 * Each frame shows a red, translated requirement line when the science lab's TempTechLevel is
 * below 6 × (Tier − 1). Otherwise, or when no lab screen exists, the label is empty. Tier 2 needs
 * 6 techs and Tier 3 needs 12.
 */
using UnityEngine;

public class TierRequirementLabel : MonoBehaviour
{
	public UILabel label;

    public int Tier = 2;

	void Start()
	{
		if (label == null)
			label = GetComponent<UILabel>();
	}

	void Update()
	{
		int techsNeeded = 6 * (Tier - 1);
		string line2 = string.Format(Language.GetTranslationByOriginal("Req: {0} techs"), techsNeeded);

        if (ScienceLabScreen.instance != null && ScienceLabScreen.instance.TempTechLevel < techsNeeded)
            label.text = string.Format("[FF0000]{0}[-]", line2);
        else
            label.text = string.Empty;
    }
}
