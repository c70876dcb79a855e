/*
 * Shows a modal password prompt. RequestPassword fills in the message, clears and focuses the
 * input, raises a blocker over the rest of the UI and stores the callback. OnPressOK passes the
 * typed text to that callback, then hides the panel and the blocker. Start hides the object until
 * a request arrives.
 */
using System;
using UnityEngine;

public class MainMenuPasswordBox : MonoSingleton<MainMenuPasswordBox>
{
    public UIPanel panel;
    public UILabel messageLabel;
    public UIButton buttonOK;
    public UIInput passwordInput;
    public GameObject uiBlocker;

    private Action<string> OnSubmit;

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public void Start()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void RequestPassword(string message, Action<string> submit)
    {
        // A blank message or a missing callback leaves the box closed and keeps any earlier
        // callback.
        if (string.IsNullOrEmpty(message) || submit == null)
        {
            return;
        }

        AudioHandler.instance.PlayUISound(MainMenuSound.notice);
        NGUITools.SetActive(panel.gameObject, true);

        BlockUI(true);

        messageLabel.text = message;
        OnSubmit = submit;

        // Prepare the password input
        passwordInput.value = string.Empty;
        passwordInput.isSelected = true;
    }

    public void HideMessage()
    {
        BlockUI(false);
        NGUITools.SetActive(panel.gameObject, false);
    }

    private void BlockUI(bool block)
    {
        // Calls SetActive only when the blocker's state actually changes.
        if (block != uiBlocker.gameObject.activeSelf)
        {
            NGUITools.SetActive(uiBlocker, block);
        }
    }

    public void OnPressOK()
    {
        // OnSubmit is not cleared after hiding, so it still holds the last callback.
        if (OnSubmit != null)
        {
            OnSubmit(passwordInput.value);
        }

        AudioHandler.instance.MainMenuPlayClickSound();
        HideMessage();
    }
}
