/*
 * Fills one ability tab from a CharacterAbilityInfo by setting its icon, label and lock symbol.
 * When the ability is locked, the icon and label drop to half alpha and the tooltip explains why
 * the tier is unavailable. Otherwise both show at full alpha and the tooltip shows the ability's
 * description.
 */
using UnityEngine;

public class AbilityTabButton : MonoBehaviour {
    public UISprite lockSymbol;
    public UISprite abilityIcon;
    public UILabel abilityLabel;
    public ShowTooltip tooltip;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Set(CharacterAbilityInfo info, int tier)
    {
        if (info == null) return;

        abilityIcon.spriteName = info.AbilityIconName;
        lockSymbol.enabled = info.locked;
        abilityLabel.text = info.AbilityName;

        if (info.locked) {
            abilityIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            // Only the alpha is changed, so the label keeps whatever tint it already had.
            Color tempColor = abilityLabel.color;
            tempColor.a = 0.5f;
            abilityLabel.color = tempColor;
            tooltip.TooltipText = TechTree.local.GetTierUnavailableExplanation(tier);
        } else {
            abilityIcon.color = new Color(1.0f, 1.0f, 1.0f, 1f);
            Color tempColor = abilityLabel.color;
            tempColor.a = 1.0f;
            abilityLabel.color = tempColor;
            tooltip.TooltipText = info.AbilityDescription;
        }
    }
}
