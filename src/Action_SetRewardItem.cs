/*
 * Builds one inventory item and stores it as the event's reward, which Action_BuyRewardItem later
 * charges for and drops. The item comes from a template name, or from a random draw on a named
 * loot table. Either way it is rolled at the event level with the configured quality table. It
 * then gets the identified and replicated flags and an optional unique name.
 */
using UnityEngine;

public class Action_SetRewardItem : EventCinematicAction
{
	private string itemTemplateName;

	private string itemLootTable;

	private QualityTable qualityTable;

	private bool replicated;

	private string itemUniqueName;

	private bool unidentified = true;

	public Action_SetRewardItem(string itemName, string lootTable, QualityTable quality, bool unidentified = true, bool replicated = false, string uniqueName = null)
	{
		itemTemplateName = itemName;
		qualityTable = quality;
		this.unidentified = unidentified;
		this.replicated = replicated;
		itemUniqueName = uniqueName;
		itemLootTable = lootTable;
	}

	public override void Trigger()
	{
		InventoryItem inventoryItem = null;
		// A template name takes precedence; the loot table is used only when no template is given.
		if (!string.IsNullOrEmpty(itemTemplateName))
		{
			inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(itemTemplateName, randomEvent.eventLevel, qualityTable);
		}
		else if (!string.IsNullOrEmpty(itemLootTable))
		{
			LootTable lootTable = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable(itemLootTable);
			if (lootTable == null)
			{
				Debug.LogWarning("[Action_SetRewardItem] Unable to spawn loot, loot table '" + itemLootTable + "' does not exist!");
				// An unknown table aborts before the generic warning below, so exactly one warning
				// is logged.
				return;
			}
			Loot randomItem = lootTable.GetRandomItem();
			// An empty draw leaves the item null, which leads to the generic warning.
			if (randomItem != null)
			{
				inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(randomItem.lootName, randomEvent.eventLevel, qualityTable);
			}
		}
		if (inventoryItem != null)
		{
			inventoryItem.unidentified = unidentified;
			inventoryItem.replicated = replicated;
			if (!string.IsNullOrEmpty(itemUniqueName))
			{
				// Only the display name changes; the existing base name is passed back unchanged.
				inventoryItem.SetName(itemUniqueName, inventoryItem.baseName);
			}
			randomEvent.SetRewardItem(inventoryItem);
		}
		else
		{
			Debug.LogWarning("[Action_SetRewardItem] The requested item could not be spawned!");
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SetRewardItem action_SetRewardItem = new Action_SetRewardItem(itemTemplateName, itemLootTable, qualityTable, unidentified, replicated, itemUniqueName);
		action_SetRewardItem.CloneFrom(this, myEvent);
		return action_SetRewardItem;
	}
}
