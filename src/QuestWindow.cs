/*
 * Shows the quest-completion window for the current map's quest and passes the player's reward
 * choice to whoever subscribes. Start hides the window, so it appears only when Show is called.
 * Show does nothing when the map has no quest. Otherwise it activates the window and fills the
 * labels with translated credit and XP text, the completion message and the quest giver's
 * portrait. It also sets button tooltips from the reward chest's loot counts. Each reward button
 * hides the window and then raises OnSelectOption with its reward type.
 */
using System;
using UnityEngine;


public class QuestWindow : MonoSingleton<QuestWindow>
{
	/// <summary>
	/// Raised only when at least one handler is subscribed, and always after the window has been
	/// hidden.
	/// </summary>
	public event Action<QuestRewardType> OnSelectOption;

	public GameObject WindowObject;
	public UILabel messageLabel;
	public UILabel creditsLabel;
	public UILabel xpLabel;
	public UI2DSprite PrimordialSprite;
	public UI2DSprite BunnySprite;
    public ShowTooltip lootButtonTooltip;
    public ShowTooltip matterButtonTooltip;
    public ShowTooltip fuelButtonTooltip;

	void Start()
	{
		Hide();
	}

	public void Hide()
	{
		if (WindowObject != null)
		{
			WindowObject.SetActive(false);
		}
	}

	public void Show()
	{
        var map = Singleton<MapManager>.instance.map;
        
        // Returns before the window is activated, so with no quest it stays hidden and no label is
        // touched.
        if (map == null || map.quest == null)
        {
            return;
        }

		if (WindowObject != null)
		{
			WindowObject.SetActive(true);
		}

		string credits = Language.GetTranslationByOriginal("Credits");
		string xp = Language.GetTranslationByOriginal("XP");

        // The ?? falls back only on null: an empty completion message in the quest data is still
        // shown as an empty string.
        messageLabel.text = map.quest.data.quest.completionMessage ?? map.quest.questCompletionMessage;
        creditsLabel.text = "[00fef4]" + credits + ":[-] [fec500]$" + map.quest.questCompletionCredits.ToString("N0") + "[-]";
        // XP depends on the landing party's member count. "N0" gives no decimals and uses the
        // culture's digit grouping, so in an English culture 12345 reads "12,345".
        xpLabel.text = "[00fef4]" + xp + ": [-][42d629]" + map.quest.QuestCompletionXP(MonoSingleton<LandingPartyHandler>.instance.party.members.Count).ToString("N0") + "[-]";

        UpdateQuestGiverPortrait(map.quest.questGiver);

        SetButtonTooltips();
	}

    private void SetButtonTooltips()
    {
        if (lootButtonTooltip != null)
        {
            // Each tooltip is set only if its reference is assigned. The counts come from the
            // reward chest's three containers as they stand when Show runs.
            lootButtonTooltip.TooltipText = string.Format("Get {0} random items", MonoSingleton<QuestRewardHandler>.instance.RewardChest.companyContainer.lootCount);
        }

        if (matterButtonTooltip != null)
        {
            matterButtonTooltip.TooltipText = string.Format("Get {0} matter crates", MonoSingleton<QuestRewardHandler>.instance.RewardChest.matterContainer.lootCount);
        }

        if (fuelButtonTooltip != null)
        {
            fuelButtonTooltip.TooltipText = string.Format("Get {0} fuel crystals", MonoSingleton<QuestRewardHandler>.instance.RewardChest.fuelContainer.lootCount);
        }
    }

	private void UpdateQuestGiverPortrait(QuestGiverType type)
	{
		// Quest giver types other than these two leave both sprites in their previous state.
		if (type == QuestGiverType.primordialAgent)
		{
			PrimordialSprite.gameObject.SetActive(true);
			BunnySprite.gameObject.SetActive(false);
		}
		else if (type == QuestGiverType.theCompany)
		{
			PrimordialSprite.gameObject.SetActive(false);
			BunnySprite.gameObject.SetActive(true);
		}
	}

	public void OnFuelButtonPressed()
	{
		// Hiding first means a handler that calls Show again is not undone by this method.
		Hide();
		
		if (OnSelectOption != null)
		{
			OnSelectOption(QuestRewardType.fuel);
		}
	}

	public void OnMatterButtonPressed()
	{
		Hide();
		
		if (OnSelectOption != null)
		{
			OnSelectOption(QuestRewardType.matter);
		}
	}

	public void OnLootButtonPressed()
	{
		Hide();
		
		if (OnSelectOption != null)
		{
			OnSelectOption(QuestRewardType.loot);
		}
	}
}
