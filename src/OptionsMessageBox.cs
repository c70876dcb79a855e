/*
 * Shows a modal message panel in one of three layouts: Yes/No with two callbacks, a single OK with
 * one callback, or text alone with no buttons. Each ShowMessage overload plays a notice sound,
 * activates the panel and the input blocker, sets the text and switches the matching buttons on
 * and the rest off. The three press handlers hide the panel, run the stored callback for their
 * button and then play a click sound. Callbacks persist between messages, and an overload replaces
 * only the callbacks of the buttons it shows.
 */
using UnityEngine;

public class OptionsMessageBox : MonoBehaviour
{
	public UIPanel panel;
	public UILabel messageLabel;
	public UIButton buttonYes;
	public UIButton buttonNo;
	public UIButton buttonOK;
	public GameObject uiBlocker;

	/// <summary>
	/// Set by the overloads and read by the press handlers; a press does not clear them.
	/// </summary>
	System.Action OnAccept;
	System.Action OnDecline;
	System.Action OnAcknowledge;

    public void Start()
    {
        
    }

    /// <summary>
    /// Any null argument returns before anything changes, so the panel, sound and stored callbacks
    /// stay as they were. The button texts default to YES and NO and are written into the first
    /// child label found under each button.
    /// </summary>
    public void ShowMessage(string message, System.Action accept, System.Action decline, string button1Text = "YES", string button2Text = "NO")
    {
		if (message == null || accept == null || decline == null)
			return;

		AudioHandler.instance.PlayUISound(MainMenuSound.notice);

        NGUITools.SetActive(panel.gameObject, true);

		BlockUI(true);

		messageLabel.text = message;
		OnAccept = accept;
		OnDecline = decline;

		NGUITools.SetActive(buttonOK.gameObject, false);
		NGUITools.SetActive(buttonYes.gameObject, true);
		NGUITools.SetActive(buttonNo.gameObject, true);

		buttonYes.GetComponentInChildren<UILabel>().text = button1Text;
		buttonNo.GetComponentInChildren<UILabel>().text = button2Text;
    }

	public void ShowMessage(string message, System.Action acknowledge, string buttonText = "OK")
	{
		if (message == null || acknowledge == null)
			return;
		
		AudioHandler.instance.PlayUISound(MainMenuSound.notice);
		
		NGUITools.SetActive(panel.gameObject, true);
		
		BlockUI(true);
		
		messageLabel.text = message;
		OnAcknowledge = acknowledge;
		
		NGUITools.SetActive(buttonOK.gameObject, true);
		NGUITools.SetActive(buttonYes.gameObject, false);
		NGUITools.SetActive(buttonNo.gameObject, false);
		
		buttonOK.GetComponentInChildren<UILabel>().text = buttonText;
	}

	/// <summary>
	/// No button is shown, so the box stays open until HideMessage is called from elsewhere.
	/// </summary>
	public void ShowMessage(string message)
	{
		if (message == null)
			return;
		
		AudioHandler.instance.PlayUISound(MainMenuSound.notice);
		
		NGUITools.SetActive(panel.gameObject, true);
		
		BlockUI(true);
		
		messageLabel.text = message;

		NGUITools.SetActive(buttonOK.gameObject, false);
		NGUITools.SetActive(buttonYes.gameObject, false);
		NGUITools.SetActive(buttonNo.gameObject, false);
	}

	public void HideMessage()
    {
		BlockUI(false);
        
		NGUITools.SetActive(panel.gameObject, false);
    }

	/// <summary>
	/// The blocker is toggled only when its own active flag differs from the request, so repeated
	/// show or hide calls do nothing extra.
	/// </summary>
	void BlockUI(bool block)
	{
		if (block != uiBlocker.gameObject.activeSelf)
			NGUITools.SetActive(uiBlocker, block);
	}

	public void OnPressYes()
	{
		// The box hides before the callback runs, so a box opened from inside a callback stays
		// shown.
        HideMessage();
		if (OnAccept != null)
		    OnAccept.Invoke();

		AudioHandler.instance.MainMenuPlayClickSound();
	}

	public void OnPressNo()
	{
        HideMessage();
		if (OnDecline != null)
            OnDecline.Invoke();

		AudioHandler.instance.MainMenuPlayClickSound();
	}

	public void OnPressOK()
	{
		HideMessage();
		if (OnAcknowledge != null)
			OnAcknowledge.Invoke();

		AudioHandler.instance.MainMenuPlayClickSound();
	}
}
