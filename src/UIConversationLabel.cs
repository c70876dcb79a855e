/*
 * A single dialogue option row. It shows its text, an optional vote count and an enabled or
 * disabled look, and on click it passes its ConversationNode to the handler set in
 * SetSelectHandler.
 */
using UnityEngine;

public class UIConversationLabel : MonoBehaviour {
	
	public UIButton button;
	public UILabel label;
	public UILabel voteCountLabel;
	
	public Color defaultTextColour = new Color(0f, 1f, 1f, 1f);
	public Color disabledTextColour = new Color(0.569f, 0.569f, 0.569f, 1f);
	public Color defaultOutlineColour = new Color(0f, 0.227f, 1f, 0.5f);
	public Color disabledOutlineColour = new Color(0.067f, 0.067f, 0.067f, 0.5f);
	
	private OnSelectOptionCB OnSelectOption;
	private ConversationNode option;
	
	public delegate void OnSelectOptionCB(ConversationNode option);
	
	public void OnClickOption() {
		// SetSelectHandler must run before this, because the delegate is invoked with no null
		// check.
		OnSelectOption(option);
	}
	
	public void Add(string text, Vector2 position, bool enabled) {
		gameObject.SetActive(true);
		label.text = text;
		button.isEnabled = true;
		
		// clear vote counter
		SetVoteCount(0);
		// SetEnabled runs after the unconditional enable above, so the final button state and
		// colours follow the argument.
		SetEnabled(enabled);
		
		// position of label set outside, copied from D&D  label
	}
	
	public void SetSelectHandler(OnSelectOptionCB handler, ConversationNode labelOption) {
		OnSelectOption = handler;
		option = labelOption;
	}
	
	public void SetVoteCount(int count) {
		// A count of zero or less hides the label; a count of 3 shows "(3)".
		if (count <= 0) {
			voteCountLabel.enabled = false;
		} else {
			voteCountLabel.enabled = true;
			voteCountLabel.text = "(" + count + ")";
		}
	}
	
	public void SetEnabled(bool isEnabled) {
		button.isEnabled = isEnabled;
		label.color = isEnabled ? defaultTextColour : disabledTextColour;
		label.effectColor = isEnabled ? defaultOutlineColour : disabledOutlineColour;
		
		// The label colour is copied to the button's default colour, so the button tint matches
		// the text state.
		button.defaultColor = label.color;
	}
}
