/*
 * Gives a 5% chance per trigger to spawn one Hyper Wound Gel as loot at the holder's position,
 * leveled to the crew. Nothing drops when the holder has no target, or when its target is a dummy
 * or a sub-entity.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An action that sometimes drops a Hyper Wound Gel item
/// </summary>
public class ModAction_DropHyperWoundGel : ItemModifierAction
{
	public ModAction_DropHyperWoundGel() {
	}
	
	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);
			
		if (entity.target == null || ((GameEntity)entity.target).IsType(GameEntityType.dummy) || ((GameEntity)entity.target).IsType(GameEntityType.subEntity)) 
		{
			return;
		} 
		
		if (Utils.FlipCoin (0.05f)) 
		{
			// The item is built at the current crew level and wrapped in a one-item list for the
			// loot spawner. The coroutine runs on the holder and drops the item in the holder's
			// current room.
			InventoryItem armorItem = InventoryManager.instance.CreateRandomFromModel ("Hyper Wound Gel", CrewManager.instance.GetCrewLevel(), null, true, true, true, true);
			List<InventoryItem> rewardedItems = new List<InventoryItem>();
			rewardedItems.Add(armorItem);
			entity.StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, rewardedItems, entity.transform.position, entity.currentRoom, 0f));
		}
	}

	public override string GetDescription() 
	{
		return Language.GetTranslationByOriginal("Sometimes drops Hyper Wound Gel when reloading");
	}

	public override string GetActionDescription() 
	{
		return string.Empty;
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) 
	{
		ModAction_DropHyperWoundGel newObj = new ModAction_DropHyperWoundGel ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
