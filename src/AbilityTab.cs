/*
 * Drives the abilities tab of the character info panel. Update enables or disables the tab button
 * every frame: it is disabled with a translated tooltip when the info panel has no crew member or
 * that member has no class, and enabled otherwise. Show activates the tab object and fills
 * abilityButtons from the crew screen's selected character. Start hides the tab at launch.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityTab : MonoBehaviour {
	public static AbilityTab instance;
	public GameObject AbilityTabObject;

	public UIToolTipButton TabButton;
	public List<AbilityTabButton> abilityButtons = new List<AbilityTabButton>();

	public void Awake() {
		instance = this;
		TabButton.tooltipText = Language.GetTranslationByOriginal("No character selected.");
		TabButton.isActive = false;
	}

	void Start () {
		Hide();
	}
	
	void Update () {
		if(UICharacterInfoPanel.instance.crewMember != null) {
			if(UICharacterInfoPanel.instance.crewMember.stats.characterClass == CharacterClass.none) {
				TabButton.isActive = false;
				TabButton.tooltipText = Language.GetTranslationByOriginal("Assign a character class by equipping a tool or two weapons.");
			} else {
				// An enabled button keeps whatever tooltip text it last had.
				TabButton.isActive = true;
			}
		} else {
			TabButton.isActive = false;
			TabButton.tooltipText = Language.GetTranslationByOriginal("No character selected.");
		}
	}

	public void Show() {
		AbilityTabObject.SetActive(true);
		UpdateCharacterAbilities(CrewScreen.instance.GetSelectedCharacter());
	}

	void UpdateCharacterAbilities(CrewMember crewMember) {
		if(crewMember == null) return;

		var infos = crewMember.GetAbilityInfo(true);
		// Exactly three slots are filled, so both GetAbilityInfo's result and abilityButtons need
		// at least three entries or indexing throws.
		SetAbilityInfo(0, infos[0]);
		SetAbilityInfo(1, infos[1]);
		SetAbilityInfo(2, infos[2]);
	}

	void SetAbilityInfo(int abilityIndex, CharacterAbilityInfo info) {
		// Buttons are numbered from one, so index 0 is shown as ability 1.
		abilityButtons[abilityIndex].Set(info, (abilityIndex + 1));
	}


	public void Hide() {
		AbilityTabObject.SetActive(false);
	}

	public void OnAbilityTabButtonClicked() {
		UICharacterInfoPanel.instance.SwitchTabs(UICharacterInfoPanel.InfoPanelTabs.Abilities);
	}
}
