/*
 * Tooltip for a tier-locked ability button: it shows the tier's unavailability explanation and
 * stays hidden once that tier is available.
 */
using UnityEngine;

public class ShowAbilityButtonTooltip : ShowTooltip
{
    public int buttonTier = 1;

	public void Start()
	{
		TooltipText = TechTree.local.GetTierUnavailableExplanation(buttonTier);
	}

	protected override void OnHover (bool isHovering)
	{
		if (TechTree.local.IsTierAvailable(buttonTier))
		{
			base.OnHover (false);
		}
		else
		{
			base.OnHover (isHovering);
		}
	}

}
