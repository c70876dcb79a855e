using UnityEngine;

/// <summary>
/// An action that heals the entity itself
/// </summary>
public class ModAction_HealSelf : ItemModifierAction
{
	public ModAction_HealSelf() {
	}
	
	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);

		// Doing it here so it heals every time you reload
		entity.OnHeal (entity, (item.itemLevel * 160f) / (entity.actualStatics.TotalFireRate((InventoryWeaponItem)item)), false);
	}

	public override string GetDescription() 
	{
		return Language.GetTranslationByOriginal("Heals when reloaded");
	}

	public override string GetActionDescription() 
	{
		return string.Empty;
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_HealSelf newObj = new ModAction_HealSelf ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
