/*
 * Shows one save file as a slot in the load-game list. SetFile fills the name, date, play time and
 * level labels, switches the button to active-slot sprites and shows the slot. SetEmpty clears the
 * file, disables the labels and hides the slot. A single click selects the slot through
 * LoadGameListHandler, and a double click asks it to load.
 */
using System;
using UnityEngine;

public class UISaveGameSlot : MonoBehaviour
{
	public SaveFile<PrivateersSaveHeader> saveFile
	{
		get
		{
			return this.saveFileHandle;
		}
	}

	public void SetFile(SaveFile<PrivateersSaveHeader> file)
	{
		// saveDate is read as DateTime ticks.
		DateTime dateTime = new DateTime(file.header.saveDate);
		this.saveFileHandle = file;
		this.nameLabel.text = file.header.saveName;
		// Formats as day/month/year - hour:minute with zero-padded parts, for example "05/03/2021
		// - 09:07".
		this.dateLabel.text = dateTime.Day.ToString("D2") + "/" + dateTime.Month.ToString("D2") + "/" + dateTime.Year + " - " + dateTime.Hour.ToString("D2") + ":" + dateTime.Minute.ToString("D2");
		// A crewLevel of 0 shows a translated "N/A" instead of a number.
		string levelText = Language.GetTranslationByOriginal("Power level") + ": " + ((file.header.crewLevel != 0) ? file.header.crewLevel.ToString() : Language.GetTranslationByOriginal("N/A")) + " (" + GameManager.GetDifficultyName(file.header.difficulty) + ")";
		// This reads the saveFile property, which returns saveFileHandle, so the assignment above
		// must come first. Playthrough 2 adds " NG+", 3 adds " NG++", and 5 adds " NG+4".
		if (saveFile.header.playthrough > 1)
		{
			if (saveFile.header.playthrough == 2)
			{
				levelText += " NG+";
			}
			else if (saveFile.header.playthrough == 3)
			{
				levelText += " NG++";
			}
			else
			{
				levelText = levelText + " NG+" + (saveFile.header.playthrough - 1);
			}
		}
		this.levelLabel.text = levelText;
		this.nameLabel.enabled = true;
		this.dateLabel.enabled = true;
		this.playTimeLabel.enabled = true;
		this.levelLabel.enabled = true;
		long playSeconds = file.header.playTime;
		// Hours are not wrapped at 24, so 3725 seconds gives "1:02:05" and 90000 seconds gives
		// "25:00:00".
		this.playTimeLabel.text = string.Format("{0:0}:{1:00}:{2:00}", playSeconds / 3600L, playSeconds / 60L % 60L, playSeconds % 60L);
		this.button.normalSprite = "Active Save Slot";
		this.button.hoverSprite = "Active Save Slot hover";
		this.button.enabledToggleableSprite = "Active Save Slot hover";
		this.button.disabledToggleableSprite = "Active Save Slot";
		if (!base.gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(base.gameObject, true);
		}
		// Saves with a version above SaveManager.Version are drawn red without a gradient, and their level text is
		// replaced.
		bool unsupportedVersion = file.header.version > SaveManager.Version;
		this.nameLabel.color = ((!unsupportedVersion) ? Color.white : Color.red);
		this.dateLabel.color = ((!unsupportedVersion) ? Color.white : Color.red);
		this.playTimeLabel.color = ((!unsupportedVersion) ? Color.white : Color.red);
		this.levelLabel.color = ((!unsupportedVersion) ? Color.white : Color.red);
		this.nameLabel.applyGradient = !unsupportedVersion;
		this.dateLabel.applyGradient = !unsupportedVersion;
		this.playTimeLabel.applyGradient = !unsupportedVersion;
		this.levelLabel.applyGradient = !unsupportedVersion;
		if (unsupportedVersion)
		{
			// Overwrites the level text built above.
			this.levelLabel.text = "Save version not supported";
		}
	}

	public void SetEmpty()
	{
		this.saveFileHandle = null;
		this.nameLabel.enabled = false;
		this.dateLabel.enabled = false;
		this.playTimeLabel.enabled = false;
		this.levelLabel.enabled = false;
		this.button.normalSprite = "Empty Game Slot";
		this.button.hoverSprite = "Empty Game Slot";
		this.button.enabledToggleableSprite = "Empty Game Slot";
		this.button.disabledToggleableSprite = "Empty Game Slot";
		if (base.gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(base.gameObject, false);
		}
	}

	private void OnClick()
	{
		float time = Time.time;
		// A click within 0.5 s of the previous one does not reselect, which leaves a double click
		// to OnDoubleClick. Because previousClick is updated on every click, a burst of rapid
		// clicks keeps suppressing selection.
		if (time - this.previousClick > UISaveGameSlot.doubleClickWindow && this.saveFileHandle != null)
		{
			MonoSingleton<LoadGameListHandler>.instance.OnSelectSaveSlot(this);
		}
		this.previousClick = time;
	}

	private void OnDoubleClick()
	{
		// Empty slots ignore double clicks.
		if (this.saveFileHandle != null)
		{
			MonoSingleton<LoadGameListHandler>.instance.OnClickLoad();
		}
	}

	public UILabel nameLabel;

	public UILabel dateLabel;

	public UILabel timeLabel;

	public UILabel playTimeLabel;

	public UILabel levelLabel;

	public UISprite backgroundSprite;

	public UIToggleableButton button;

	private float previousClick;

	private const float doubleClickWindow = 0.5f;

	private SaveFile<PrivateersSaveHeader> saveFileHandle;
}
