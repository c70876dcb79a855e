/*
 * Shows a quest name and objective from either a map target quest or an event quest. For an event
 * quest, the current ship event's title replaces the quest name when one is set.
 */
using System;
using UnityEngine;

public class UIObjectiveText : MonoBehaviour
{
	public UILabel questName;

	public UILabel objective;

	private EventQuest parentQuest;

	public MapTargetQuest mapTargetQuest;

	public EventQuest quest
	{
		get
		{
			return this.parentQuest;
		}
	}

	public void SetQuest(MapTargetQuest mapTargetQuest)
	{
		this.mapTargetQuest = mapTargetQuest;
		this.questName.text = mapTargetQuest.questName;
		this.SetObjective(mapTargetQuest.questDescription);
	}

	public void SetQuest(EventQuest quest)
	{
		this.parentQuest = quest;
		this.questName.text = ((!MonoSingletonMultiScene<GameManager>.instance.shipEventSet) ? quest.name : MonoSingletonMultiScene<GameManager>.instance.shipEvent.title);
		this.SetObjective(quest.description);
	}

	public void SetObjective(string text)
	{
		// Null or empty text keeps the previous objective; literal backslash-n sequences become
		// line breaks.
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		text = text.Replace("\\n", Environment.NewLine);
		this.objective.text = text;
	}
}
