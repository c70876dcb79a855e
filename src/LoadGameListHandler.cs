/*
 * Shows saved games in a fixed pool of 50 slot widgets, newest first, and handles loading or
 * deleting the one that is selected. Each enable schedules RefreshList for the next frame. The
 * first refresh creates the pool, and later refreshes reuse it, filling slots from SaveManager's
 * list and blanking the rest. OnSelectSaveSlot keeps track of a single toggled slot and enables
 * the two buttons. Load checks the save version and support before starting the load, and delete
 * asks for confirmation first and then refreshes without scrolling back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadGameListHandler : MonoSingleton<LoadGameListHandler>
{
	public UIGrid grid;
	public GameObject gameSlotPrefab;
	public GameObject mainPanelGO;
	public UIScrollView loadGameScrollView;
	public UIButton loadGameButton;
	public UIButton deleteGameButton;
	public UILabel  saveSlotCounterLabel;
	public MainMenuMessageBox messageBox;

	
	
	/// <summary>
	/// Created on the first refresh and then reused; saves beyond 50 are not shown.
	/// </summary>
	private UISaveGameSlot[] saveSlotInstances;
	private bool saveSlotsInstantiated = false;
	/// <summary>
	/// The currently toggled slot, or null when nothing is selected.
	/// </summary>
	private UISaveGameSlot saveSlot;
	
	public void Update ()
	{
		
	}
	
	void OnEnable()
	{
		StartCoroutine(RefreshListsSometimeInTheFuture());
	}

	IEnumerator RefreshListsSometimeInTheFuture()
	{
		yield return null;
		RefreshList ();
	}

	void RefreshList (bool resetPosition = true)
	{
		if (!saveSlotsInstantiated)
		{
			saveSlotInstances = new UISaveGameSlot[50];
			saveSlotsInstantiated = true;
			for (int i = 0; i < 50; ++i)
			{
				GameObject gameSlot = NGUITools.AddChild(grid.gameObject, gameSlotPrefab);
				saveSlotInstances[i] = gameSlot.GetComponent<UISaveGameSlot>();
			}
		}
		
		// The selection is dropped because the slot contents are about to change.
		if (saveSlot != null)
		{
			saveSlot.button.toggled = false;
			saveSlot = null;
		}
		
		List<SaveFile<PrivateersSaveHeader>> saves = SaveManager.instance.GetListOfSavedGames();
		
		
		// Sorts by saveDate in descending order, newest first.
		saves.Sort((SaveFile<PrivateersSaveHeader> x, SaveFile<PrivateersSaveHeader> y) =>
		           {
			if (x.header.saveDate < y.header.saveDate)
				return 1;
			else if (x.header.saveDate > y.header.saveDate)
				return -1;
			return 0;
		});
		
		for (int i = 0; i < 50; ++i)
		{
			if (i < saves.Count)
			{
				saveSlotInstances[i].SetFile(saves[i]);
			}
			else saveSlotInstances[i].SetEmpty();
		}
		
		grid.Reposition();
		// Passing false keeps the scroll offset, as DeleteGame does.
		if (resetPosition)
		{
			loadGameScrollView.ResetPosition();
		}
		loadGameScrollView.UpdateScrollbars ();
		loadGameScrollView.panel.Refresh ();
		loadGameButton.isEnabled = false;
		deleteGameButton.isEnabled = false;
		
		SetSaveCount(saves.Count);
	}
	
	void SetSaveCount(int saveCount)
	{
		// At 50 or more saves the counter loses its gradient and turns red.
		saveSlotCounterLabel.applyGradient = (saveCount < 50);
		saveSlotCounterLabel.text = string.Format(Language.GetTranslationByOriginal("Save files: {0}/{1}"), saveCount.ToString(), 50.ToString());
		saveSlotCounterLabel.color = saveCount >= 50 ? Color.red : Color.white;
	}
	
	
	public void OnClickBack()
	{
		AudioHandler.instance.MainMenuPlayClickSound();
		NGUITools.SetActive (mainPanelGO, true);
		NGUITools.SetActive(this.gameObject, false);
	}
	
	public void OnClickLoad()
	{
		if (saveSlot == null || saveSlot.saveFile == null)
			return;

		// Saves with a version above 91 are rejected with a message; a save that
		// IsFileSupportedByGame turns down is ignored without one.
		if (saveSlot.saveFile.header.version > 91)
		{
			MonoSingleton<MainMenuMessageBox>.instance.ShowMessage("Save file version is not supported by this build!", () =>
			{}, "OK");
			return;
		}
		AudioHandler.instance.MainMenuPlayClickSound();

		SaveFile<PrivateersSaveHeader> saveFile = saveSlot.saveFile;

		if (SaveManager.instance.IsFileSupportedByGame(saveFile))
		{
			StartGameDialogData.instance.SetCrewName(saveFile.header.saveName);
			StartGameDialogData.instance.SetSaveFile(saveFile);
			LoadingScreenHandler.instance.StartLoading("testmetagame", false);
		}
	}
	
	public void OnClickDelete()
	{
		if (saveSlot == null || saveSlot.saveFile == null)
			return;
		
		// DeleteGame runs only when YES is chosen; NO does nothing.
		messageBox.ShowMessage(string.Format(Language.GetTranslationByOriginal("Are you sure you want to delete save '{0}'?"), saveSlot.saveFile.header.saveName), DeleteGame, () =>
		                       {}, "YES", "NO");
	}
	
	private void DeleteGame()
	{
		AudioHandler.instance.MainMenuDeleteSaveSound();

		// The save is deleted by its saveName, and the list is then rebuilt.
		SaveManager.instance.DeleteSave(saveSlot.saveFile.header.saveName);
		saveSlot.button.toggled = false;
		saveSlot.SetEmpty();
		saveSlot = null;
		loadGameButton.isEnabled = false;
		deleteGameButton.isEnabled = false;
		RefreshList(false);
	}
	
	public void OnSelectSaveSlot (UISaveGameSlot slot)
	{
		// Selecting the already selected slot does nothing.
		if (slot == saveSlot)
			return;
		
		if (saveSlot != null)
		{
			saveSlot.button.toggled = false;
		}
		
		saveSlot = slot;
		saveSlot.button.toggled = true;
		loadGameButton.isEnabled = true;
		deleteGameButton.isEnabled = true;
	}
}
