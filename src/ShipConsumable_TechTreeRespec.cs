/*
 * Tech tree reset consumable that costs 10 fuel. Use checks that some technology is unlocked and
 * that fuel suffices, then opens a confirmation box. The box's confirm button calls ActuallyUse,
 * which checks fuel again, deducts it, resets the tree with a refund and removes the item.
 */
using System;
using UnityEngine;

public class ShipConsumable_TechTreeRespec : ShipConsumableHandler
{
	private const float RespecFuelCost = 10f;

	public ShipConsumable_TechTreeRespec()
	{
		base.consumableType = ShipConsumableType.techTreeRespec;
	}

	public override void Use(InventoryShipConsumableMiscItem item, CrewMember selectedMember)
	{
		base.Use(item, selectedMember);
		if (TechTree.local.NewTotalLevel == 0)
		{
			CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO USE"), Language.GetTranslationByOriginal("No technologies have been unlocked"), null, Language.GetTranslationByOriginal("OK"));
			return;
		}
		bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
		// Clients read origFuel rather than fuel, and ActuallyUse deducts from the same value it
		// reads.
		float fuelAmount = (!isClient) ? MonoSingletonMultiScene<GameManager>.instance.ship.fuel : MonoSingletonMultiScene<GameManager>.instance.ship.origFuel;
		if (fuelAmount < 10f)
		{
			CautionBox.instance.Display(Language.GetTranslationByOriginal("NOT ENOUGH FUEL"), string.Format(Language.GetTranslationByOriginal("{0} fuel is required to reset the technology tree."), 10f.ToString("N0")), null, Language.GetTranslationByOriginal("OK"));
			return;
		}
		// Placeholders: {0} is the item name, {1} is the cost formatted with "N0" so 10f shows as
		// "10", and {2} is a newline used twice to make a blank line.
		string body = Language.GetTranslationByOriginal("Using the {0} will reset the technology tree and refund all research points used on the technologies.{2}{2}This operation will cost {1} fuel and consume the item.");
		body = string.Format(body, item.baseName, 10f.ToString("N0"), Environment.NewLine);
		string question = Language.GetTranslationByOriginal("Do you want to proceed?");
		string msg = string.Format("{0}\n\n{1}", body, question);
		CautionBox.instance.Display(string.Format(Language.GetTranslationByOriginal("USE {0}"), item.baseName.ToUpper()), msg, ActuallyUse, null, Language.GetTranslationByOriginal("USE"), Language.GetTranslationByOriginal("CANCEL"), false);
	}

	private void ActuallyUse(bool ignoreMeLol)
	{
		bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
		float fuelAmount = (!isClient) ? MonoSingletonMultiScene<GameManager>.instance.ship.fuel : MonoSingletonMultiScene<GameManager>.instance.ship.origFuel;
		// Fuel is checked again because it may have changed while the confirmation box was open;
		// below 10, nothing happens and the item stays.
		if (fuelAmount < 10f)
		{
			return;
		}
		if (isClient)
		{
			// On a client the cost is applied by writing the reduced original fuel (25 becomes 15)
			// instead of calling RemoveFuel.
			MonoSingletonMultiScene<GameManager>.instance.ship.SetOriginalFuel(fuelAmount - 10f);
		}
		else
		{
			MonoSingletonMultiScene<GameManager>.instance.ship.RemoveFuel(10f);
		}
		TechTree.local.ResetTreeAndRefundResearchPoints();
		UIInventoryItem uiItem = CrewScreen.instance.itemGrid.GetUIInventoryItem(this.usedItem);
		if (uiItem != null && CrewScreen.instance != null)
		{
			CrewScreen.instance.itemGrid.InstantiateItemEffect(uiItem, CrewScreen.instance.loadFuelEffectPrefab);
		}
		AudioHandler.instance.PlayUISound(MetagameSound.upper4);
		// The item leaves the inventory only after the tree has been reset and refunded.
		Singleton<InventoryManager>.instance.RemoveFromInventory(this.itemToBeUsed);
		if (uiItem != null)
		{
			NGUITools.Destroy(uiItem.gameObject);
		}
	}
}
