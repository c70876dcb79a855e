/*
 * Shows a timed message, optionally with a visible per-second countdown. When time runs out it
 * hides itself and calls the end callback; pressing Escape cancels a visible countdown and calls
 * the cancel callback instead. Display sets the state that Update reads each frame.
 */
using System;
using UnityEngine;

public class CombatPopupWindow : MonoSingleton<CombatPopupWindow>
{
	public UILabel messageLabel;

	public UILabel cancelLabel;

	private bool invisibleCountdown;

	private float timeVisible;

	private float timeToHide;

	private string message;

	private Action OnCancel;

	private Action OnCountdownEnd;

	private int currentTick;

	private bool isVisible;

	public bool visible
	{
		get
		{
			return isVisible;
		}
	}

	public bool countdownInProgress
	{
		get
		{
			return isVisible && !invisibleCountdown;
		}
	}

	private void Start()
	{
		NGUITools.SetActive(base.gameObject, false);
	}

	private void Update()
	{
		if (isVisible)
		{
			float time = Time.time;
			if (!invisibleCountdown && Input.GetKeyUp(KeyCode.Escape))
			{
				NGUITools.SetActive(base.gameObject, false);
				isVisible = false;
				if (OnCancel != null)
				{
					OnCancel();
				}
				return;
			}
			// A timeToHide of zero means the popup never hides itself and stays up until Hide is
			// called or Escape is pressed.
			if (timeToHide != 0f && time > timeToHide)
			{
				NGUITools.SetActive(base.gameObject, false);
				isVisible = false;
				if (OnCountdownEnd != null)
				{
					OnCountdownEnd();
				}
				return;
			}
			if (!invisibleCountdown)
			{
				// For example, 3.4 seconds remaining gives 3 + 1 = 4, so the label shows "...
				// 4..." and the tick sound plays once for each whole second.
				int secondsLeft = (int)Mathf.Max(0f, timeToHide - time) + 1;
				if (secondsLeft != currentTick)
				{
					currentTick = secondsLeft;
					messageLabel.text = message + " " + secondsLeft + "...";
					OnTick();
				}
			}
		}
	}

	public void Display(string messageToDisplay, int timeToDisplay, bool showCountdown = false, string cancelMessage = null, Action onCountdownEnd = null, Action onCancel = null)
	{
		float time = Time.time;
		timeVisible = timeToDisplay;
		timeToHide = ((timeToDisplay != 0) ? (time + timeVisible) : 0f);
		message = messageToDisplay;
		invisibleCountdown = !showCountdown;
		OnCountdownEnd = onCountdownEnd;
		OnCancel = onCancel;
		if (invisibleCountdown)
		{
			messageLabel.text = message;
		}
		cancelLabel.enabled = (cancelMessage != null);
		cancelLabel.text = cancelMessage;
		NGUITools.SetActive(base.gameObject, true);
		isVisible = true;
		// Starting the tick at timeToDisplay + 1 matches the value computed in this same frame, so
		// the first label update and tick come on a later frame, once the remaining time drops
		// below timeToDisplay.
		currentTick = timeToDisplay + 1;
		Update();
	}

	public void Hide()
	{
		NGUITools.SetActive(base.gameObject, false);
		isVisible = false;
	}

	private void OnTick()
	{
		AudioHandler.instance.PlayUISound(CombatSound.teleportTimerTic);
	}
}
