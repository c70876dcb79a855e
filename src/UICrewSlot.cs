/*
 * One save slot row in the join game list. SetFile fills it from a save header and shows it,
 * SetEmpty clears it and hides it, and Update keeps the highlight graphics in step with the
 * button's toggled state every frame. A click reaches JoinGamePanelHandler only when a file is
 * set.
 */
using UnityEngine;

public class UICrewSlot : MonoBehaviour {
	
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UISprite backgroundSprite;
	public UIToggleableButton button;
	public UI2DSprite toggleHighlightGraphic;
	public UI2DSprite toggleHighlightGraphic2;

	private SaveFile<PrivateersSaveHeader> saveFileHandle;
	public SaveFile<PrivateersSaveHeader> saveFile { get { return saveFileHandle; }}
	
	public void SetFile(SaveFile<PrivateersSaveHeader> file) {
		saveFileHandle = file;
		nameLabel.text = file.header.saveName;
		nameLabel.enabled = true;
		// Builds "Power level: N (difficulty)", using N/A when crewLevel is 0, with each English
		// text used as the translation key.
		string levelString= Language.GetTranslationByOriginal("Power level")+": " + ((file.header.crewLevel != 0) ? file.header.crewLevel.ToString() : Language.GetTranslationByOriginal("N/A")) + " ("+GameManager.GetDifficultyName(file.header.difficulty)+")";
		// Adds a playthrough suffix: 2 gives " NG+", 3 gives " NG++", and 4 gives " NG+3". A value
		// of 1 or less adds nothing.
		if(saveFile.header.playthrough>1) {
			if(saveFile.header.playthrough==2) {
				levelString += " NG+";
			} else if(saveFile.header.playthrough==3) {
				levelString += " NG++";
			} else {
				levelString +=" NG+" + (saveFile.header.playthrough-1);
			}
		}
		levelLabel.text = levelString;
		levelLabel.enabled = true;
		button.normalSprite = "Active Save Slot";
		button.hoverSprite = "Active Save Slot hover";
		button.enabledToggleableSprite = "Active Save Slot hover";
		button.disabledToggleableSprite = "Active Save Slot";
		UpdateToggleHighlight();
		
		// The slot is activated only when it is inactive, so repeated fills skip the SetActive
		// call.
		if(!gameObject.activeInHierarchy) {
			NGUITools.SetActive(gameObject, true);
		}

		// Colours set by versior number
		bool backwardsCompatible = file.header.version <= 91;
		// Headers with version 91 or lower keep white gradient text and an enabled button. Higher
		// versions get red flat text and a disabled button, so they cannot be picked.
		nameLabel.color = backwardsCompatible ? Color.white : Color.red;
		levelLabel.color = backwardsCompatible ? Color.white : Color.red;
		nameLabel.applyGradient = backwardsCompatible;
		levelLabel.applyGradient = backwardsCompatible;
		button.isEnabled = backwardsCompatible;
	}
	
	public void SetEmpty() {
		// Clearing the handle makes OnClick ignore this slot.
		saveFileHandle = null;

		nameLabel.text = string.Empty;
		nameLabel.enabled = true;
		levelLabel.text = string.Empty;
		levelLabel.enabled = true;
		button.normalSprite = "Active Save Slot";
		button.hoverSprite = "Active Save Slot hover";
		button.enabledToggleableSprite = "Active Save Slot hover";
		button.disabledToggleableSprite = "Active Save Slot";
		UpdateToggleHighlight();
		
		if(gameObject.activeInHierarchy) {
			NGUITools.SetActive(gameObject, false);
		}
	}
	
	private void UpdateToggleHighlight() {
		if(button.toggled) {
			// Each highlight graphic is optional; a missing one is skipped.
			if(toggleHighlightGraphic != null) {
				toggleHighlightGraphic.enabled = true;
			}
			if(toggleHighlightGraphic2 != null) {
				toggleHighlightGraphic2.enabled = true;
			}
		} else {
			if(toggleHighlightGraphic != null) {
				toggleHighlightGraphic.enabled = false;
			}
			if(toggleHighlightGraphic2 != null) {
				toggleHighlightGraphic2.enabled = false;
			}
		}
	}
	
	public void Update() {
		UpdateToggleHighlight();
	}
	
	private void OnClick() {
		// Clicks on an empty slot are dropped.
		if(saveFileHandle != null) {
			JoinGamePanelHandler.instance.OnSelectCrewSlot(this);
		}
	}
}
