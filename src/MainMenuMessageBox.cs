/*
 * Shows a modal main menu message with yes/no buttons, a single OK button, or no buttons at all.
 * Each ShowMessage overload activates the panel and the UI blocker, sets the text and stores the
 * callbacks for its buttons. A button press hides the box, runs the stored callback and then plays
 * a click. A message with no buttons stays up until some other caller calls HideMessage.
 */
using UnityEngine;
using System;

public class MainMenuMessageBox : MonoSingleton< MainMenuMessageBox > 
{
	public UIPanel panel;
	public UILabel messageLabel;
	public UIButton buttonYes;
	public UIButton buttonNo;
	public UIButton buttonOK;
	public GameObject uiBlocker;
	
	/// <summary>
	/// The three callbacks persist after the box hides and are replaced only by the overload that
	/// sets them.
	/// </summary>
	System.Action OnAccept;
	System.Action OnDecline;
	System.Action OnAcknowledge;

	public void Start()
	{
		NGUITools.SetActive(gameObject, false);
	}

	public void ShowMessage(string message, System.Action accept, System.Action decline, string button1Text = "YES", string button2Text = "NO")
	{
		// Missing text or callbacks make the call return without showing anything.
		if(message == null || accept == null || decline == null)
			return;
		
		AudioHandler.instance.PlayUISound (MainMenuSound.notice);

		NGUITools.SetActive(panel.gameObject, true);
		BlockUI(true);
		
		messageLabel.text = message;
		OnAccept = accept;
		OnDecline = decline;

		NGUITools.SetActive (buttonOK.gameObject, false);
		NGUITools.SetActive (buttonYes.gameObject, true);
		NGUITools.SetActive (buttonNo.gameObject, true);
		
		buttonYes.GetComponentInChildren<UILabel> ().text = button1Text;
		buttonNo.GetComponentInChildren<UILabel> ().text = button2Text;
	}

	public void ShowMessage(string message, System.Action acknowledge, string buttonText = "OK")
	{
		if(message == null || acknowledge == null)
			return;
		
		AudioHandler.instance.PlayUISound (MainMenuSound.notice);
		
		NGUITools.SetActive(panel.gameObject, true);
		BlockUI(true);
		
		messageLabel.text = message;
		OnAcknowledge = acknowledge;
		
		NGUITools.SetActive (buttonOK.gameObject, true);
		NGUITools.SetActive (buttonYes.gameObject, false);
		NGUITools.SetActive (buttonNo.gameObject, false);
		
		buttonOK.GetComponentInChildren<UILabel> ().text = buttonText;
	}
	
	/// <summary>
	/// Shows no buttons, so the player can't dismiss it.
	/// </summary>
	public void ShowMessage(string message)
	{
		if(message == null)
			return;
		
		AudioHandler.instance.PlayUISound (MainMenuSound.notice);
		
		NGUITools.SetActive(panel.gameObject, true);
		BlockUI(true);
		
		messageLabel.text = message;
		
		NGUITools.SetActive (buttonOK.gameObject, false);
		NGUITools.SetActive (buttonYes.gameObject, false);
		NGUITools.SetActive (buttonNo.gameObject, false);
	}
	
	public void HideMessage ()
	{
		BlockUI (false);
		NGUITools.SetActive (panel.gameObject, false);
	}
	
	void BlockUI(bool block)
	{
		// Switches the blocker only when its state differs, so repeated calls do nothing.
		if(block != uiBlocker.gameObject.activeSelf)
		{
			NGUITools.SetActive(uiBlocker, block);
		}
	}

	public void OnPressYes()
	{
		// The dialog hides before the callback runs, so a callback that opens a new message keeps
		// it shown.
		HideMessage ();
		if(OnAccept != null)
		{
			OnAccept();
		}

		AudioHandler.instance.MainMenuPlayClickSound ();
	}
	
	public void OnPressNo()
	{
		HideMessage ();
		if(OnDecline != null)
		{
			OnDecline();
		}

		AudioHandler.instance.MainMenuPlayClickSound ();
	}

	public void OnPressOK()
	{
		HideMessage ();
		if(OnAcknowledge != null)
		{
			OnAcknowledge();
		}
		
		AudioHandler.instance.MainMenuPlayClickSound ();
	}
}
