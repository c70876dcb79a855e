/*
 * Draws one entry on the item research screen. Setting item lays out the icon, border, name and
 * pause button; the speed and pause handlers forward changes to ItemResearchScreen and redraw
 * through RefreshItemUI. Each progress assignment stores the new value and restarts a one-second
 * countdown, and Update projects the bar forward by the last step during that second.
 */
using UnityEngine;

public class UIResearchItem : UIItem
{
    public UILabel nameLabel;
	public UILabel statusLabel;
    public UILabel rpUsageLabel;

	public UIButton pauseButton;
	public UIProgressBar progressBar;
	public UIToolTipButton addToCargoButton;

    public UI2DSprite newIcon;

    /// <summary>
    /// Icon position captured on the first item assignment and restored on later ones, so a reused
    /// entry always starts from the same place.
    /// </summary>
    Vector3	originalIconPosition;
    bool iconPositionSet = false;

    /// <summary>
    /// The last two values given to progress, plus a countdown of the time since the latest one,
    /// drive the extrapolation in Update.
    /// </summary>
    private float previousProgress = 0;
    private float currentProgress = 0;
    private float researchTickCooldown = 1;

	protected override void Start ()
	{
		base.Start ();

		// Research entries cannot be dragged.
		dragDropActivated = false;
	}

	public override InventoryItem item {
		get
		{
			return inventoryItem;
		}
		set
		{
			inventoryItem = value;

            if (iconPositionSet)
            {
                icon.transform.localPosition = originalIconPosition;
            }

            if (!iconPositionSet)
            {
                originalIconPosition = icon.transform.localPosition;
                iconPositionSet = true;
            }

			if (IconManager.instance != null)
			{
				newIcon.sprite2D = IconManager.instance.GetSprite(inventoryItem.icon);
			}

            if (newIcon != null && newIcon.sprite2D != null)
            {
                int targetSize = 36;

                // Weapon icons are turned 45 degrees and given a larger box, since a rotated
                // square looks smaller inside the same frame.
                if (item.type == InventoryItem.Type.weapon)
                {
                    newIcon.transform.rotation = Quaternion.Euler (0, 0, 45);
                    targetSize = 48;
					
				}
				else
				{
					newIcon.transform.rotation = Quaternion.identity;
                }

                // The longer side gets targetSize and the other keeps the ratio; for example a
                // 64×32 sprite has aspect 2, giving 36×18, or 48×24 for a weapon.
                float aspect = newIcon.sprite2D.rect.width / newIcon.sprite2D.rect.height;

                if (newIcon.sprite2D.rect.width > newIcon.sprite2D.rect.height)
                {
                    newIcon.width = targetSize;
                    newIcon.height = (int)(targetSize / aspect);
                }
                else
                {
                    newIcon.height = targetSize;
                    newIcon.width = (int)(targetSize * aspect);
                }
            }

			border.spriteName = GetBorderSprite();

			// The quality colours are divided by 255 to reach Unity's 0–1 range; the division also
			// scales alpha, so alpha is set back to 1.
			Color qualityColor = ItemQualityColors.Colors[(int)value.actualQuality] / 255;
			qualityColor.a = 1;
			border.color = qualityColor;

			if (value.unidentified)
			{
                // Artifacts get a gold tint and other unidentified items an orange one, used for
                // the name and RP label.
                Color unidentifiedColor = isArtifact ? new Color(0.827f, 0.71f, 0.122f) : new Color(0.945f, 0.353f, 0.000f);

				nameLabel.text = string.Format(Language.GetTranslationByOriginal("UNIDENTIFIED {0}"), value.baseName.ToUpper());
                nameLabel.color = unidentifiedColor;
                rpUsageLabel.color = unidentifiedColor;
			}
			else
			{
				nameLabel.text = value.name.ToUpper();
				nameLabel.color = qualityColor;
			}

			if (item.research != null)
			{
				// A stopped item (speed 0) shows the play sprite, a running one the pause sprite;
				// completed research hides the button.
				if (item.research.speed == 0)
					pauseButton.normalSprite = "EroticFilm_Play Button";
				else
					pauseButton.normalSprite = "Pause Button";
				
				pauseButton.gameObject.SetActive (!inventoryItem.research.completed);
			}
		}
	}

	public float progress
	{
		set
		{
			previousProgress = currentProgress;
			currentProgress = value;
			progressBar.value = currentProgress;

            researchTickCooldown = 1f;
		}
	}

    public bool isArtifact
    {
        get
        {
            return inventoryItem.type == InventoryItem.Type.misc
                   && ((InventoryMiscItem)inventoryItem).stats.miscType == MiscItemType.alienItem;
        }
    }

	/// <summary>
	/// Moves to the next step above the current speed, hands it to the screen unless research is
	/// done, and always redraws.
	/// </summary>
	public void IncreaseResearchSpeed ()
	{
        if (inventoryItem.research == null)
        {
            return;
        }

        int nextResearchSpeed = GetNextResearchSpeedStep(true);

        if (inventoryItem.research != null && !inventoryItem.research.completed)
        {
            ItemResearchScreen.instance.IncreaseResearchSpeed(this, nextResearchSpeed);
        }

        RefreshItemUI();
    }

	public void DecreaseResearchSpeed ()
	{
        if (inventoryItem.research == null)
        {
            return;
        }

        int nextResearchSpeed = GetNextResearchSpeedStep(false);

        if (inventoryItem.research != null && !inventoryItem.research.completed)
        {
            ItemResearchScreen.instance.DecreaseResearchSpeed(this, nextResearchSpeed);
        }

        RefreshItemUI();
    }

	public void OnPausePlayButtonPressed ()
	{
		TogglePaused();
	}

	public void OnAddToCargoButtonPressed ()
	{
		ItemResearchScreen.instance.OnAddToCargoButtonPressed(item);
	}

	public void TogglePaused ()
	{
		if (inventoryItem.research != null && !inventoryItem.research.completed)
        {
            if (inventoryItem.research.speed == 0)
            {
                SetPaused(false);
            }
            else
            {
                SetPaused(true);
            }
        }
    }

	/// <summary>
	/// Does nothing on finished research or when the item is already in the asked state; otherwise
	/// pauses or starts it, then updates the screen's pause/resume-all buttons.
	/// </summary>
	public void SetPaused (bool paused) 
	{
		if (inventoryItem.research == null || inventoryItem.research.completed) return;

		if (paused && inventoryItem.research.speed > 0)
		{
			ItemResearchScreen.instance.PauseResearch(this);
		} 
		else if (!paused && inventoryItem.research.speed == 0)
		{
			ItemResearchScreen.instance.StartResearch(this);
		}

        RefreshItemUI();
        ItemResearchScreen.instance.UpdatePauseResumeAllButtons();
    }

	/// <summary>
	/// Steps are 0, ⅓, ⅔ and all of 10 + 5·level; for example level 2 gives 0, 6, 13 and 20, so up
	/// from 6 returns 13 and down from 13 returns 6, while up from 20 stays 20 and down from 0
	/// stays 0.
	/// </summary>
	private int GetNextResearchSpeedStep (bool up)
	{
        int totalRP = 10 + (5 * item.itemLevel);

		int currentSpeed = item.research.speed;

		int next = 0;

		for (int i = up ? 0 : 3; up ? i <= 3 : i >= 0; i += up ? 1 : -1)
		{
            next = (int)((i / 3f) * totalRP);

			if (up)
			{
				if (next > currentSpeed) break;
			}
			else
			{
				if (next < currentSpeed) break;
			}
		}

		return next;
	}

	/// <summary>
	/// While research runs, it shows the pause button and the speed, with "+" in green for
	/// artifacts and "-" in red otherwise, such as "-13 RP / S", with no sign when paused; when
	/// research is done it shows the cargo button, a full bar and the real name.
	/// </summary>
	public void RefreshItemUI ()
	{
		if (inventoryItem.research != null && !inventoryItem.research.completed)
		{
			NGUITools.SetActive (addToCargoButton.gameObject, false);
			pauseButton.gameObject.SetActive(true);
            pauseButton.normalSprite = item.research.speed > 0 ? "Pause Button" : "EroticFilm_Play Button";

            if (item.research.speed > 0)
            {
                rpUsageLabel.gameObject.SetActive(true);
            }
            else
            {
                rpUsageLabel.gameObject.SetActive(false);
            }

            var prefix = item.artifact ? "+" : "-";
            if (item.research.speed == 0) prefix = string.Empty;

            string performingActionText = Language.GetTranslationByOriginal("RP / S");
            string rpLabel = item.artifact ? string.Format("[00ff00]{0}{1} {2}[-]", prefix, item.research.speed, performingActionText) : string.Format("[ff0000]{0}{1} {2}[-]", prefix, item.research.speed, performingActionText);

            rpUsageLabel.text = rpLabel;
			statusLabel.text = item.research.speed > 0 ? (item.artifact ? Language.GetTranslationByOriginal("RESEARCHING") : Language.GetTranslationByOriginal("IDENTIFYING")) : Language.GetTranslationByOriginal("PAUSED");
		}
		else
		{
			NGUITools.SetActive (addToCargoButton.gameObject, true);
			progressBar.value = 1f;
			pauseButton.gameObject.SetActive(false);
            statusLabel.text = Language.GetTranslationByOriginal("COMPLETED");
            rpUsageLabel.gameObject.SetActive(false);

            Color qualityColor = ItemQualityColors.Colors[(int)inventoryItem.actualQuality] / 255;
            qualityColor.a = 1;

            nameLabel.text = inventoryItem.name.ToUpper();
            nameLabel.color = qualityColor;
        }
	}

    protected override void Update()
    {
        base.Update();

		if (Singleton<InventoryManager>.instance != null && Singleton<InventoryManager>.instance.IsShipStorageFull)
		{
			addToCargoButton.tooltipText = Language.GetTranslationByOriginal("Ship cargo is full!");
			addToCargoButton.HideTooltipForActiveButtons = false;
		}
		else
		{
			addToCargoButton.tooltipText = string.Empty;
			addToCargoButton.HideTooltipForActiveButtons = true;
		}

        // For one second after each progress update, the bar moves from the current value toward
        // current plus the last step, with t rising from 0 to 1; after that the countdown stays at
        // 0 and the bar holds the projected value.
        if (inventoryItem != null && inventoryItem.research != null && inventoryItem.research.researchSpeed > 0 && researchTickCooldown >= 0)
        {
            researchTickCooldown -= Time.deltaTime;

            if (researchTickCooldown < 0)
            {
                researchTickCooldown = 0;
            }

            progressBar.value = Mathf.Lerp(currentProgress,currentProgress + (currentProgress - previousProgress), 1f - researchTickCooldown);
        }
    }
}
