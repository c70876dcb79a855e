/*
 * Drives the main menu's buttons and sets up the game's managers when the menu starts. Most button
 * handlers play a click, activate one target panel and hide the logo and main panel. Starting a
 * new game is refused when no save slot is free, and the load game panel opens with a message
 * instead. Start creates input, settings and save managers, and a delayed coroutine reapplies the
 * window size for borderless windowed mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MainMenuHandler : MonoSingleton< MainMenuHandler > 
{
	public GameObject mainPanelGO;
	public UIScrollView loadGameScrollView;
	public GameObject loadGamePanelGO;
	public GameObject multiplayerPanelGO;
	public GameObject optionsPanelGO;
	public GameObject nameInputPanelGO;
	public GameObject logoRoot;
	public GameObject CreditsPanelGO;
	public MainMenuCreditsHandler creditsHandler;

	public void OnClickStartNewGame()
	{
		// With no free slot the player lands on the load game panel, where a slot can be freed;
		// the message box plays its own notice sound instead of the click.
		if(!SaveManager.instance.HasFreeSaveSlots())
		{
			NGUITools.SetActive(loadGamePanelGO, true);
			NGUITools.SetActive(logoRoot, false);
			NGUITools.SetActive (mainPanelGO, false);

			// {0} is filled with the platform newline, giving a blank line between the two
			// sentences.
			MainMenuMessageBox.instance.ShowMessage (string.Format(Language.GetTranslationByOriginal("Too many active save files!{0}{0}Please free a save slot from the Load Game menu."),
			                                             System.Environment.NewLine),
			                               delegate {},
			                               "OK");

			return;
		}

		AudioHandler.instance.MainMenuPlayClickSound ();
		NGUITools.SetActive (nameInputPanelGO, true);
		// Sent after activation so the name input panel receives it while active.
		nameInputPanelGO.SendMessage ("Refocus");
		NGUITools.SetActive(logoRoot, false);
		NGUITools.SetActive (mainPanelGO, false);
	}

	public void OnClickExitGame()
	{
		AudioHandler.instance.MainMenuPlayClickSound ();
		Application.Quit ();
	}

	public void OnClickLoadGame()
	{
		AudioHandler.instance.MainMenuPlayClickSound ();
		NGUITools.SetActive (loadGamePanelGO, true);
		NGUITools.SetActive(logoRoot, false);
		NGUITools.SetActive (mainPanelGO, false);
	}

	public void OnClickCredits()
	{
		AudioHandler.instance.MainMenuPlayClickSound();
		NGUITools.SetActive(CreditsPanelGO, true);
		NGUITools.SetActive(logoRoot, false);
		NGUITools.SetActive(mainPanelGO, false);
		creditsHandler.Show ();
	}

	public void OnClickMultiplayer()
	{
		AudioHandler.instance.MainMenuPlayClickSound ();
		
		NGUITools.SetActive (multiplayerPanelGO, true);
		NGUITools.SetActive(logoRoot, false);
		NGUITools.SetActive (mainPanelGO, false);
	}
	
	public void OnClickOptions()
	{
		AudioHandler.instance.MainMenuPlayClickSound ();
		NGUITools.SetActive (optionsPanelGO, true);
		NGUITools.SetActive(logoRoot, false);
		NGUITools.SetActive (mainPanelGO, false);

		// Called after the panel is active so it shows the settings as they are now.
		optionsPanelGO.GetComponent<MainMenuOptionsHandler>().SetCurrentValues();
	}
	
	public void OnClickReportBug()
	{
		// Only relabels the button; no report is sent.
		GameObject.Find("Report Bug Label").GetComponent<UILabel>().text = "OR DON'T (CURRENTLY DISABLED)!";
	}
	
	void Start () 
	{
		if (IconManager.instance != null)
		{
			CursorManager.instance.SetCursor(CursorType.blue);
		}

		//settings
		InputManager.CreateInstance();
		// SettingsManager is created only when none exists yet, so the window fix below runs once,
		// on the first menu start.
		if (SettingsManager.instance == null)
		{
			SettingsManager.CreateInstance();
			if (SettingsManager.instance.windowMode == WindowMode.windowedBorderless)
			{
				StartCoroutine(StopMessingWithMyWindowModeUnity());
			}
		}
		SaveManager.CreateInstance();
	}

	/// <summary>
	/// After one second, sets the window to the origin with the saved width and height from
	/// SettingsManager.
	/// </summary>
	IEnumerator StopMessingWithMyWindowModeUnity()
	{
		yield return new WaitForSeconds(1f);
		
		Rect windowRect = new Rect(0f, 0f, SettingsManager.instance.screenWidth, SettingsManager.instance.screenHeight);
		OS.SetWindowParams(windowRect, false);
		
		yield return null;
	}
}
