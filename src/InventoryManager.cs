/*
 * Keeps the player's items in a singleton. It holds six 30-slot ship storage containers, six
 * 30-slot research lab containers, a 9-slot crafting cube, a name-keyed research archive and a
 * list of mission consumables. Items are built from loot templates in one of three ways: from save
 * data, at random, or from a named model. Each gets a quality, modifiers and a property seed, and
 * then base stats, modifiers and final stats are computed in a fixed order. Adding an item first
 * merges it into same-named ship stacks and then fills the first usable container. The start-game
 * answer and the ship's storage rooms, armories and science labs decide which containers are
 * usable. Sorting snapshots every item, orders the snapshot, clears the containers and re-adds
 * each item through the normal add paths.
 */
using System;
using Extensions;
using System.Collections.Generic;
using UnityEngine;

public class InventoryManager : Singleton<InventoryManager>
{
	/// <summary>
	/// Setup runs only when the inherited isInstance flag is true. Otherwise shipItems,
	/// miscellaneousItems, unidentifiedItems, CraftingCube and missionConsumableList stay null, and
	/// both container lists stay empty from their field initialisers.
	/// </summary>
	public InventoryManager()
	{
		if (this.isInstance)
		{
			this.shipItems = new List<InventoryItem>();
			this.miscellaneousItems = new List<InventoryItem>();
			this.unidentifiedItems = new List<InventoryItem>();
			// All six ship containers exist from the start. A container's position in this list is
			// the index IsContainerAvailable and IsStorageContainerAvailable compare against the
			// allowed count, so the add order matters.
			this.shipStorageContainers.Add(new InventoryItemContainer(30));
			this.shipStorageContainers.Add(new InventoryItemContainer(30));
			this.shipStorageContainers.Add(new InventoryItemContainer(30));
			this.shipStorageContainers.Add(new InventoryItemContainer(30));
			this.shipStorageContainers.Add(new InventoryItemContainer(30));
			this.shipStorageContainers.Add(new InventoryItemContainer(30));
			// The research containers are indexed the same way. Position in this list is what
			// IsContainerAvailable compares against ResearchContainerBaseAmount plus room counts.
			this.researchLabContainers.Add(new InventoryItemContainer(30));
			this.researchLabContainers.Add(new InventoryItemContainer(30));
			this.researchLabContainers.Add(new InventoryItemContainer(30));
			this.researchLabContainers.Add(new InventoryItemContainer(30));
			this.researchLabContainers.Add(new InventoryItemContainer(30));
			this.researchLabContainers.Add(new InventoryItemContainer(30));
			// The cube has only 9 slots. The three related names are each registered separately in
			// its BannedItemNames list.
			this.CraftingCube = new InventoryItemContainer(9);
			this.CraftingCube.BannedItemNames.Add("Quantum Dissonance Transmutor");
			this.CraftingCube.BannedItemNames.Add("Quantum Dissonance Transmutor Base");
			this.CraftingCube.BannedItemNames.Add("Quantum Dissonance Transmutor Top");
			this.missionConsumableList = new List<InventoryConsumableMiscItem>();
		}
	}

	/// <summary>
	/// Returns the backing list itself, not a copy, so a caller that adds to or removes from it
	/// changes the manager's own list.
	/// </summary>
	public List<InventoryItem> items
	{
		get
		{
			return this.shipItems;
		}
	}

    public List<InventoryItem> miscItems
    {
        get
        {
            return this.miscellaneousItems;
        }
    }

    public List<InventoryItem> unidentified
    {
        get
        {
            return this.unidentifiedItems;
        }
    }

    /// <summary>
    /// Returns false at the first container that is both available and not full. An unavailable
    /// container with free slots still counts as full, and an empty container list gives true.
    /// </summary>
    public bool IsShipStorageFull
	{
		get
		{
			using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.shipStorageContainers.GetEnumerator())
			{
				while (containerEnumerator.MoveNext())
				{
					InventoryItemContainer inventoryItemContainer = containerEnumerator.Current;
					if (inventoryItemContainer.IsAvailable && !inventoryItemContainer.Full)
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// For a stackable item this does a dry run of the merge that AddToInventory performs. It tops
	/// up each same-named ship item one unit at a time while counting down what is left, then
	/// restores that item's saved stack. Example: a stack of 7 against matches at 18/20 and 15/20
	/// absorbs 2 and then 5, leaving 0, so the result is true.
	/// </summary>
	public bool CanShipStorageFitItem(InventoryItem item)
	{
		if (!item.stackable && this.IsShipStorageFull)
		{
			return false;
		}
		if (item.stackable)
		{
			// The item's own stack is copied into an int, so the dry run never touches the stack
			// of the item being tested.
			int remaining = (int)item.stack;
			List<InventoryItem> sameNameItems = this.FindAllItems(item.name);
			if (sameNameItems.Count > 0)
			{
				foreach (InventoryItem inventoryItem in sameNameItems)
				{
					// The item itself is skipped, because it may already sit in storage and would
					// otherwise count as room for its own units.
					if (!(inventoryItem == item))
					{
						// Saved so that the simulated increments below can be undone once the
						// count for this match is known.
						byte stack = inventoryItem.stack;
						while (remaining > 0 && (int)inventoryItem.stack < (int)inventoryItem.maxStack)
						{
							inventoryItem.stack += 1;
							remaining--;
						}
						// Restoring the saved value keeps CanShipStorageFitItem free of side
						// effects even though the loop wrote to the stack.
						inventoryItem.stack = stack;
					}
				}
			}
			// A non-stackable item that gets past the fullness check above fits, as the final
			// return reports.
			if (remaining == 0)
			{
				return true;
			}
		}
		return !item.stackable;
	}

	/// <summary>
	/// Same rule as IsShipStorageFull, applied to the research lab containers.
	/// </summary>
	public bool IsResearchStorageFull
	{
		get
		{
			using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.researchLabContainers.GetEnumerator())
			{
				while (containerEnumerator.MoveNext())
				{
					InventoryItemContainer inventoryItemContainer = containerEnumerator.Current;
					if (inventoryItemContainer.IsAvailable && !inventoryItemContainer.Full)
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Checks every container in both lists, usable or not. The first one reporting IsOverburdened
	/// makes this true.
	/// </summary>
	public bool IsInventoryOverburdened
	{
		get
		{
			using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.shipStorageContainers.GetEnumerator())
			{
				while (containerEnumerator.MoveNext())
				{
					if (containerEnumerator.Current.IsOverburdened)
					{
						return true;
					}
				}
			}
			using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.researchLabContainers.GetEnumerator())
			{
				while (containerEnumerator.MoveNext())
				{
					if (containerEnumerator.Current.IsOverburdened)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Adds up EmptySpace only for available containers. Example: usable containers with 5 and 12
	/// free slots and an unusable one with 30 free give 17.
	/// </summary>
	public int EmptyShipStorageSpace
	{
		get
		{
			int emptySpace = 0;
			using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.shipStorageContainers.GetEnumerator())
			{
				while (containerEnumerator.MoveNext())
				{
					InventoryItemContainer inventoryItemContainer = containerEnumerator.Current;
					if (inventoryItemContainer.IsAvailable)
					{
						emptySpace += inventoryItemContainer.EmptySpace;
					}
				}
			}
			return emptySpace;
		}
	}

	/// <summary>
	/// Predicts whether swapping one room type for another would leave a ship container that still
	/// holds items outside the allowed range. It rechecks each non-empty container with
	/// IsContainerAvailable, passing the pending room change. Empty containers are never counted.
	/// If the inventory already reports overburdened, the method returns false without checking.
	/// </summary>
	public bool WillBeOverburdened(MainShipRoomType roomTypeToRemove, MainShipRoomType roomTypeToAdd)
	{
		if (this.IsInventoryOverburdened)
		{
			return false;
		}
		using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.shipStorageContainers.GetEnumerator())
		{
			while (containerEnumerator.MoveNext())
			{
				InventoryItemContainer inventoryItemContainer = containerEnumerator.Current;
				if (!inventoryItemContainer.Empty && !this.IsContainerAvailable(inventoryItemContainer, roomTypeToRemove, roomTypeToAdd))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The base count is 2, raised to 3 when question index 3 of the start-game dialog was answered
	/// with 3. Other room-based additions come on top of this in IsContainerAvailable.
	/// </summary>
	public int StorageContainerBaseAmount
	{
		get
		{
			int result = 2;
			if (MonoSingletonMultiScene<StartGameDialogData>.instance.questions[3].answer == 3)
			{
				result = 3;
			}
			return result;
		}
	}

	/// <summary>
	/// Reads the same start-game question as StorageContainerBaseAmount, but answer 2 raises this
	/// one to 3. So at most one of the two base amounts can be 3, and other answers leave both at
	/// 2.
	/// </summary>
	public int ResearchContainerBaseAmount
	{
		get
		{
			int result = 2;
			if (MonoSingletonMultiScene<StartGameDialogData>.instance.questions[3].answer == 2)
			{
				result = 3;
			}
			return result;
		}
	}

	public List<InventoryConsumableMiscItem> missionConsumables
	{
		get
		{
			return this.missionConsumableList;
		}
	}

	public void OnPostLoadGameData()
	{
	}

    /// <summary>
    /// Counts occupied slots whose item name matches exactly, across every ship and research
    /// container regardless of availability. A stack of 20 in one slot counts as 1.
    /// </summary>
    public int GetNumItems(string itemName)
    {
        int count = 0;
        foreach (InventoryItemContainer cont in this.shipStorageContainers)
        {
            for (int i = 0; i < cont.Size; i++)
            {
                if (cont[i] != null && cont[i].name == itemName)
                {
                    count++;
                }
            }
        }
        foreach (InventoryItemContainer cont in this.researchLabContainers)
        {
            for (int i = 0; i < cont.Size; i++)
            {
                if (cont[i] != null && cont[i].name == itemName)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Rebuilds an item from stored parts. An unknown base name returns null before anything is
    /// built. Each type branch sets quality and scales base stats before the saved modifiers are
    /// attached. The seed, inherent modifiers, ScaleModifiers and CalculateActualStats follow, so
    /// final stats reflect everything that was attached.
    /// </summary>
    public InventoryItem CreateFromSaveData(string baseName, string[] modifiers, ItemQuality quality, int level, bool addToShipInventory = true, int slot = -1, int seed = 0)
	{
		Loot itemTemplate = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(baseName);
		if (itemTemplate == null)
		{
			return null;
		}
		InventoryItem result = null;
		switch (itemTemplate.type)
		{
		case LootType.weapon:
		{
			InventoryWeaponItem inventoryWeaponItem = new InventoryWeaponItem(itemTemplate.lootName, (WeaponItem)itemTemplate, level);
			// Only the weapon branch copies a model name from the template.
			inventoryWeaponItem.model = ((WeaponItem)itemTemplate).modelName;
			inventoryWeaponItem.quality = quality;
			inventoryWeaponItem.ScaleBaseStats();
			foreach (string modName in modifiers)
			{
				// Each saved modifier name is resolved against the new item, so the modifier
				// returned is tied to that item.
				ItemModifier modifier = ModifierHandler.instance.GetModifier(modName, inventoryWeaponItem);
				foreach (ItemSubModifier itemSubModifier in modifier.onEquipModifiers)
				{
					// Only sub-modifiers flagged statModifying get linked to their parent item.
					// The cast means every such sub-modifier must actually be an OnEquipModifier.
					if (itemSubModifier.statModifying)
					{
						((OnEquipModifier)itemSubModifier).SetParentItem(inventoryWeaponItem);
					}
				}
				inventoryWeaponItem.modifiers.Add(modifier);
			}
			// The seed comes from the caller and defaults to 0. It is set after the saved
			// modifiers are attached and before inherent modifiers are cloned.
			inventoryWeaponItem.SetRandomPropertySeed(seed);
			inventoryWeaponItem.CloneInherentOnEquipModifiers(itemTemplate);
			inventoryWeaponItem.ScaleModifiers();
			inventoryWeaponItem.CalculateActualStats();
			result = inventoryWeaponItem;
			break;
		}
		case LootType.armour:
		{
			InventoryArmorItem inventoryArmorItem = new InventoryArmorItem(itemTemplate.lootName, (ArmorItem)itemTemplate, level);
			inventoryArmorItem.quality = quality;
			inventoryArmorItem.ScaleBaseStats();
			foreach (string modName in modifiers)
			{
				ItemModifier modifier = ModifierHandler.instance.GetModifier(modName, inventoryArmorItem);
				foreach (ItemSubModifier itemSubModifier in modifier.onEquipModifiers)
				{
					if (itemSubModifier.statModifying)
					{
						((OnEquipModifier)itemSubModifier).SetParentItem(inventoryArmorItem);
					}
				}
				inventoryArmorItem.modifiers.Add(modifier);
			}
			inventoryArmorItem.SetRandomPropertySeed(seed);
			inventoryArmorItem.CloneInherentOnEquipModifiers(itemTemplate);
			inventoryArmorItem.ScaleModifiers();
			inventoryArmorItem.CalculateActualStats();
			result = inventoryArmorItem;
			break;
		}
		case LootType.helmet:
		{
			InventoryHelmetItem inventoryHelmetItem = new InventoryHelmetItem(itemTemplate.lootName, (HelmetItem)itemTemplate, level);
			inventoryHelmetItem.quality = quality;
			inventoryHelmetItem.ScaleBaseStats();
			foreach (string modName in modifiers)
			{
				ItemModifier modifier = ModifierHandler.instance.GetModifier(modName, inventoryHelmetItem);
				foreach (ItemSubModifier itemSubModifier in modifier.onEquipModifiers)
				{
					if (itemSubModifier.statModifying)
					{
						((OnEquipModifier)itemSubModifier).SetParentItem(inventoryHelmetItem);
					}
				}
				inventoryHelmetItem.modifiers.Add(modifier);
			}
			inventoryHelmetItem.SetRandomPropertySeed(seed);
			inventoryHelmetItem.CloneInherentOnEquipModifiers(itemTemplate);
			inventoryHelmetItem.ScaleModifiers();
			inventoryHelmetItem.CalculateActualStats();
			result = inventoryHelmetItem;
			break;
		}
		case LootType.tool:
		{
			InventoryToolItem inventoryToolItem = new InventoryToolItem(itemTemplate.lootName, (ToolItem)itemTemplate, level);
			inventoryToolItem.quality = quality;
			inventoryToolItem.ScaleBaseStats();
			foreach (string modName in modifiers)
			{
				ItemModifier modifier = ModifierHandler.instance.GetModifier(modName, inventoryToolItem);
				foreach (ItemSubModifier itemSubModifier in modifier.onEquipModifiers)
				{
					if (itemSubModifier.statModifying)
					{
						((OnEquipModifier)itemSubModifier).SetParentItem(inventoryToolItem);
					}
				}
				inventoryToolItem.modifiers.Add(modifier);
			}
			inventoryToolItem.SetRandomPropertySeed(seed);
			inventoryToolItem.CloneInherentOnEquipModifiers(itemTemplate);
			inventoryToolItem.ScaleModifiers();
			inventoryToolItem.CalculateActualStats();
			result = inventoryToolItem;
			break;
		}
		case LootType.misc:
		{
			InventoryMiscItem inventoryMiscItem;
			// Picks the concrete misc class from the template's miscType. Any subtype not listed
			// falls through to the plain InventoryMiscItem at the end. The credits class is the
			// only one built without a loot name.
			if (((MiscItem)itemTemplate).miscType == MiscItemType.alienItem)
			{
				inventoryMiscItem = new InventoryAlienMiscItem(itemTemplate.lootName, (AlienMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.fuelPacket)
			{
				inventoryMiscItem = new InventoryFuelPacketMiscItem(itemTemplate.lootName, (FuelPacketMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.matterPacket)
			{
				inventoryMiscItem = new InventoryMatterPacketMiscItem(itemTemplate.lootName, (MatterPacketMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.credits)
			{
				inventoryMiscItem = new InventoryCreditsMiscItem((CreditsMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.questItem)
			{
				inventoryMiscItem = new InventoryQuestMiscItem(itemTemplate.lootName, (QuestMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.shipModule)
			{
				inventoryMiscItem = new InventoryShipModuleMiscItem(itemTemplate.lootName, (ShipModuleMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.consumable)
			{
				inventoryMiscItem = new InventoryConsumableMiscItem(itemTemplate.lootName, (ConsumableMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.shipDefence)
			{
				inventoryMiscItem = new InventoryShipDefenceMiscItem(itemTemplate.lootName, (ShipDefenceMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.shipConsumable)
			{
				inventoryMiscItem = new InventoryShipConsumableMiscItem(itemTemplate.lootName, (ShipConsumableMiscItem)itemTemplate, level);
			}
			else if (((MiscItem)itemTemplate).miscType == MiscItemType.abyssGem)
			{
				inventoryMiscItem = new InventoryAbyssGemMiscItem(itemTemplate.lootName, (AbyssGemMiscItem)itemTemplate, level);
			}
			else
			{
				inventoryMiscItem = new InventoryMiscItem(itemTemplate.lootName, (MiscItem)itemTemplate, level);
			}
			// In the misc branch the seed is set before quality and base-stat scaling, whereas the
			// equipment branches set it after the modifiers.
			inventoryMiscItem.SetRandomPropertySeed(seed);
			inventoryMiscItem.quality = quality;
			inventoryMiscItem.ScaleBaseStats();
			foreach (string modName in modifiers)
			{
				ItemModifier modifier = ModifierHandler.instance.GetModifier(modName, inventoryMiscItem);
				foreach (ItemSubModifier itemSubModifier in modifier.onEquipModifiers)
				{
					if (itemSubModifier.statModifying)
					{
						((OnEquipModifier)itemSubModifier).SetParentItem(inventoryMiscItem);
					}
				}
				inventoryMiscItem.modifiers.Add(modifier);
			}
			inventoryMiscItem.CloneInherentOnEquipModifiers(itemTemplate);
			inventoryMiscItem.ScaleModifiers();
			inventoryMiscItem.CalculateActualStats();
			result = inventoryMiscItem;
			break;
		}
		}
		// Stays null when the template's type matches none of the cases, and then the method
		// returns null with nothing added.
		if (result != null)
		{
			result.icon = itemTemplate.iconName;
			result.SetNameWithModifiers();
			// The slot defaults to -1 when the caller passes none.
			result.inventorySlot = slot;
			if (addToShipInventory)
			{
				// AddToInventory clears the unidentified flag and may pour a stackable item into
				// existing stacks. The returned object can therefore end with stack 0 and sit in
				// no container.
				this.AddToInventory(result);
			}
			return result;
		}
		return null;
	}

	/// <summary>
	/// Draws a random weapon template that fits the weight cap, is equippable, has a minimum item
	/// level no higher than level, and matches the melee and two-handed flags. No matching template
	/// logs an error and returns null. The item is returned without being added anywhere.
	/// </summary>
	public InventoryItem CreateRandomWeapon(int level, bool melee, bool twoHanded, float maxWeight, QualityTable quality = null)
	{
		// The && chain checks the weapon type first, so the WeaponItem casts only run on weapon
		// templates.
		List<Loot> templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.type == LootType.weapon && x.weight <= maxWeight && x.canBeEquipped && x.minILvl <= level && ((WeaponItem)x).isTwoHanded == twoHanded && ((WeaponItem)x).isMelee == melee);
		if (templates.Count == 0)
		{
			Debug.LogError("No suitable weapon templates found with these parameters!");
			return null;
		}
		Loot random = templates.GetRandom(false);
		InventoryItem inventoryItem = new InventoryWeaponItem(random.lootName, (WeaponItem)random, level);
		// Quality source priority is the template's own table, then the caller's table, then the
		// default table. The level limit is always passed as true here.
		if (random.quality != null)
		{
			inventoryItem.quality = random.quality.GetRandomQuality(level, true);
		}
		else if (quality != null)
		{
			inventoryItem.quality = quality.GetRandomQuality(level, true);
		}
		else
		{
			inventoryItem.quality = QualityTable.defaultTable.GetRandomQuality(level, true);
		}
		inventoryItem.ScaleBaseStats();
		inventoryItem.icon = random.iconName;
		// Modifiers are generated onto the item itself. The last argument is true only on hard
		// difficulty.
		ModifierHandler.instance.GetModifiers(inventoryItem, level, MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.hard);
		// The int overload of Random.Range excludes its maximum, so the seed falls in 0 to
		// int.MaxValue minus 1.
		inventoryItem.SetRandomPropertySeed(UnityEngine.Random.Range(0, int.MaxValue));
		// The name is set before the inherent modifiers are cloned and scaled.
		inventoryItem.SetNameWithModifiers();
		inventoryItem.CloneInherentOnEquipModifiers(random);
		inventoryItem.ScaleModifiers();
		inventoryItem.CalculateActualStats();
		return inventoryItem;
	}

	/// <summary>
	/// Builds a random item from a template LootHandler picks by type and optional template
	/// condition. It then applies the same quality, modifier, seed and stat steps as
	/// CreateRandomWeapon. When itemCondition is given and fails, every modifier is replaced with
	/// the empty modifier and the item is tested once more. If it still fails, the result is null.
	/// </summary>
	public InventoryItem CreateRandom(InventoryItem.Type type, int level, Predicate<Loot> templateCondition = null, Predicate<InventoryItem> itemCondition = null, QualityTable quality = null, bool addToShipInventory = false, bool limitQualityByLevel = true, bool allowNegativeModifiers = true, bool allowModifiers = true)
	{
		// Hard-mode modifiers need both allowNegativeModifiers and hard difficulty. Example:
		// normal difficulty gives false whatever the flag says.
		bool negativeModifier = allowNegativeModifiers ? (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.hard) : false;
		Loot randomTemplate = MonoSingletonMultiScene<LootHandler>.instance.GetRandomTemplate(type, templateCondition);
		if (randomTemplate == null)
		{
			Debug.LogError("InventoryManager.CreateRandom: LootHandler returned an empty template");
			return null;
		}
		InventoryItem inventoryItem = null;
		switch (randomTemplate.type)
		{
		case LootType.weapon:
			inventoryItem = new InventoryWeaponItem(randomTemplate.lootName, (WeaponItem)randomTemplate, level);
			break;
		case LootType.armour:
			inventoryItem = new InventoryArmorItem(randomTemplate.lootName, (ArmorItem)randomTemplate, level);
			break;
		case LootType.helmet:
			inventoryItem = new InventoryHelmetItem(randomTemplate.lootName, (HelmetItem)randomTemplate, level);
			break;
		case LootType.tool:
			inventoryItem = new InventoryToolItem(randomTemplate.lootName, (ToolItem)randomTemplate, level);
			break;
		// Misc templates dispatch on miscType to the same concrete classes that CreateFromSaveData
		// uses.
		case LootType.misc:
			switch (((MiscItem)randomTemplate).miscType)
			{
			case MiscItemType.alienItem:
				inventoryItem = new InventoryAlienMiscItem(randomTemplate.lootName, (AlienMiscItem)randomTemplate, level);
				break;
			case MiscItemType.fuelPacket:
				inventoryItem = new InventoryFuelPacketMiscItem(randomTemplate.lootName, (FuelPacketMiscItem)randomTemplate, level);
				break;
			case MiscItemType.matterPacket:
				inventoryItem = new InventoryMatterPacketMiscItem(randomTemplate.lootName, (MatterPacketMiscItem)randomTemplate, level);
				break;
			case MiscItemType.credits:
				inventoryItem = new InventoryCreditsMiscItem((CreditsMiscItem)randomTemplate, level);
				break;
			case MiscItemType.questItem:
				inventoryItem = new InventoryQuestMiscItem(randomTemplate.lootName, (QuestMiscItem)randomTemplate, level);
				break;
			case MiscItemType.shipModule:
				inventoryItem = new InventoryShipModuleMiscItem(randomTemplate.lootName, (ShipModuleMiscItem)randomTemplate, level);
				break;
			case MiscItemType.consumable:
				inventoryItem = new InventoryConsumableMiscItem(randomTemplate.lootName, (ConsumableMiscItem)randomTemplate, level);
				break;
			case MiscItemType.shipDefence:
				inventoryItem = new InventoryShipDefenceMiscItem(randomTemplate.lootName, (ShipDefenceMiscItem)randomTemplate, level);
				break;
			case MiscItemType.shipConsumable:
				inventoryItem = new InventoryShipConsumableMiscItem(randomTemplate.lootName, (ShipConsumableMiscItem)randomTemplate, level);
				break;
			case MiscItemType.abyssGem:
				inventoryItem = new InventoryAbyssGemMiscItem(randomTemplate.lootName, (AbyssGemMiscItem)randomTemplate, level);
				break;
			default:
				inventoryItem = new InventoryMiscItem(randomTemplate.lootName, (MiscItem)randomTemplate, level);
				break;
			}
			break;
		}
		// A template's own quality table wins. Misc items with such a table use
		// GetRandomMiscQuality, which takes neither the level nor limitQualityByLevel.
		if (randomTemplate.quality != null)
		{
			if (inventoryItem.type != InventoryItem.Type.misc)
			{
				inventoryItem.quality = randomTemplate.quality.GetRandomQuality(level, limitQualityByLevel);
			}
			else
			{
				inventoryItem.quality = randomTemplate.quality.GetRandomMiscQuality();
			}
		}
		else if (quality != null)
		{
			inventoryItem.quality = quality.GetRandomQuality(level, limitQualityByLevel);
		}
		else
		{
			inventoryItem.quality = QualityTable.defaultTable.GetRandomQuality(level, limitQualityByLevel);
		}
		inventoryItem.ScaleBaseStats();
		inventoryItem.icon = randomTemplate.iconName;
		// With allowModifiers false, GetEmptyModifiers fills the item's modifier slots instead of
		// generating real ones.
		if (allowModifiers)
		{
			ModifierHandler.instance.GetModifiers(inventoryItem, level, negativeModifier);
		}
		else
		{
			ModifierHandler.instance.GetEmptyModifiers(inventoryItem, level);
		}
		inventoryItem.SetRandomPropertySeed(UnityEngine.Random.Range(0, int.MaxValue));
		inventoryItem.SetNameWithModifiers();
		inventoryItem.CloneInherentOnEquipModifiers(randomTemplate);
		inventoryItem.ScaleModifiers();
		inventoryItem.CalculateActualStats();
		// The retry keeps the modifier count but swaps each one for emptyModifier. It then renames
		// the item and recalculates stats, so only the base item has to satisfy the condition on
		// the second test.
		if (itemCondition != null && !itemCondition(inventoryItem))
		{
			for (int i = 0; i < inventoryItem.modifiers.Count; i++)
			{
				inventoryItem.modifiers[i] = ModifierHandler.instance.emptyModifier;
			}
			inventoryItem.SetNameWithModifiers();
			inventoryItem.CalculateActualStats();
			if (!itemCondition(inventoryItem))
			{
				return null;
			}
		}
		// The default is false, so callers get a loose item unless they ask for it to be stored.
		if (addToShipInventory)
		{
			this.AddToInventory(inventoryItem);
		}
		return inventoryItem;
	}

	/// <summary>
	/// Builds an item from a named template. It follows the same quality, modifier, seed and stat
	/// steps as CreateRandom, with no item condition, and never adds the result to storage.
	/// </summary>
	public InventoryItem CreateRandomFromModel(string modelName, int level, QualityTable quality = null, bool displayError = true, bool generateModifiers = true, bool limitQualityByLevel = true, bool allowNegativeModifiers = true)
	{
		if (!MonoSingletonMultiScene<LootHandler>.instance.IsValidItemName(modelName))
		{
			// An empty name or "none" counts as deliberately blank. Like any name when
			// displayError is false, it returns null without logging.
			if (modelName.Length > 0 && modelName != "none" && displayError)
			{
				Debug.LogError("InventoryManager.CreateRandomFromModel: '" + modelName + "' is not a valid model name");
			}
			return null;
		}
		// Same rule as in CreateRandom: this is true only when negatives are allowed and the
		// difficulty is hard.
		bool negativeModifier = allowNegativeModifiers ? (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.hard) : false;
		Loot itemTemplate = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(modelName);
		InventoryItem inventoryItem = null;
		switch (itemTemplate.type)
		{
		case LootType.weapon:
			inventoryItem = new InventoryWeaponItem(itemTemplate.lootName, (WeaponItem)itemTemplate, level);
			break;
		case LootType.armour:
			inventoryItem = new InventoryArmorItem(itemTemplate.lootName, (ArmorItem)itemTemplate, level);
			break;
		case LootType.helmet:
			inventoryItem = new InventoryHelmetItem(itemTemplate.lootName, (HelmetItem)itemTemplate, level);
			break;
		case LootType.tool:
			inventoryItem = new InventoryToolItem(itemTemplate.lootName, (ToolItem)itemTemplate, level);
			break;
		case LootType.misc:
			switch (((MiscItem)itemTemplate).miscType)
			{
			case MiscItemType.alienItem:
				inventoryItem = new InventoryAlienMiscItem(itemTemplate.lootName, (AlienMiscItem)itemTemplate, level);
				break;
			case MiscItemType.fuelPacket:
				inventoryItem = new InventoryFuelPacketMiscItem(itemTemplate.lootName, (FuelPacketMiscItem)itemTemplate, level);
				break;
			case MiscItemType.matterPacket:
				inventoryItem = new InventoryMatterPacketMiscItem(itemTemplate.lootName, (MatterPacketMiscItem)itemTemplate, level);
				break;
			case MiscItemType.credits:
				inventoryItem = new InventoryCreditsMiscItem((CreditsMiscItem)itemTemplate, level);
				break;
			case MiscItemType.questItem:
				inventoryItem = new InventoryQuestMiscItem(itemTemplate.lootName, (QuestMiscItem)itemTemplate, level);
				break;
			case MiscItemType.shipModule:
				inventoryItem = new InventoryShipModuleMiscItem(itemTemplate.lootName, (ShipModuleMiscItem)itemTemplate, level);
				break;
			case MiscItemType.consumable:
				inventoryItem = new InventoryConsumableMiscItem(itemTemplate.lootName, (ConsumableMiscItem)itemTemplate, level);
				break;
			case MiscItemType.shipDefence:
				inventoryItem = new InventoryShipDefenceMiscItem(itemTemplate.lootName, (ShipDefenceMiscItem)itemTemplate, level);
				break;
			case MiscItemType.shipConsumable:
				inventoryItem = new InventoryShipConsumableMiscItem(itemTemplate.lootName, (ShipConsumableMiscItem)itemTemplate, level);
				break;
			case MiscItemType.abyssGem:
				inventoryItem = new InventoryAbyssGemMiscItem(itemTemplate.lootName, (AbyssGemMiscItem)itemTemplate, level);
				break;
			default:
				inventoryItem = new InventoryMiscItem(itemTemplate.lootName, (MiscItem)itemTemplate, level);
				break;
			}
			break;
		}
		// The quality choice matches CreateRandom: the template table first, with misc items using
		// GetRandomMiscQuality, then the caller's table, then the default table.
		if (itemTemplate.quality != null)
		{
			if (inventoryItem.type != InventoryItem.Type.misc)
			{
				inventoryItem.quality = itemTemplate.quality.GetRandomQuality(level, limitQualityByLevel);
			}
			else
			{
				inventoryItem.quality = itemTemplate.quality.GetRandomMiscQuality();
			}
		}
		else if (quality != null)
		{
			inventoryItem.quality = quality.GetRandomQuality(level, limitQualityByLevel);
		}
		else
		{
			inventoryItem.quality = QualityTable.defaultTable.GetRandomQuality(level, limitQualityByLevel);
		}
		inventoryItem.ScaleBaseStats();
		inventoryItem.icon = itemTemplate.iconName;
		if (generateModifiers)
		{
			ModifierHandler.instance.GetModifiers(inventoryItem, level, negativeModifier);
		}
		else
		{
			ModifierHandler.instance.GetEmptyModifiers(inventoryItem, level);
		}
		inventoryItem.SetRandomPropertySeed(UnityEngine.Random.Range(0, int.MaxValue));
		inventoryItem.SetNameWithModifiers();
		inventoryItem.CloneInherentOnEquipModifiers(itemTemplate);
		inventoryItem.ScaleModifiers();
		inventoryItem.CalculateActualStats();
		return inventoryItem;
	}

	/// <summary>
	/// Creates the named item at the current crew level with modifiers and level-limited quality,
	/// then stores it. An invalid name yields null and nothing is added. A full ship storage makes
	/// AddToInventory log and drop the item.
	/// </summary>
	public void GiveItem(string modelName)
	{
		InventoryItem item = Singleton<InventoryManager>.instance.CreateRandomFromModel(modelName, Singleton<CrewManager>.instance.GetCrewLevel(), null, true, true, true, true);
		if (item != null)
		{
			Singleton<InventoryManager>.instance.AddToInventory(item);
		}
	}

	/// <summary>
	/// Keeps one archive entry per distinct item name. Later items with the same name are logged
	/// into the existing entry rather than replacing it.
	/// </summary>
	public void AddToArchive(InventoryItem item)
	{
		if (this.ResearchArchive.ContainsKey(item.name))
		{
			this.ResearchArchive[item.name].LogData(item);
			return;
		}
		ResearchItemData researchItemData = new ResearchItemData();
		researchItemData.ItemName = item.name;
		researchItemData.LogData(item);
		this.ResearchArchive.Add(item.name, researchItemData);
	}

	/// <summary>
	/// The allowed count here is the base amount plus storage rooms only. An index inside that
	/// count is available, and a container outside it stays available while it still holds items.
	/// Example: base 2 plus 1 storage room allows indexes 0 to 2, and index 4 counts as available
	/// only if it is not empty. An index outside the list returns false.
	/// </summary>
	public bool IsStorageContainerAvailable(int containerIndex)
	{
		int availableCount = this.StorageContainerBaseAmount + MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.GetNumberOfModules(MainShipRoomType.storageRoom);
		for (int i = 0; i < this.shipStorageContainers.Count; i++)
		{
			if (i == containerIndex)
			{
				return i <= availableCount - 1 || !this.shipStorageContainers[i].Empty;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts the ship's storage rooms, science labs and armories, then applies the pending change.
	/// A removal never takes a count below zero, and an addition always adds one. With no game
	/// manager, ship or player ship, every container counts as available, and so does a container
	/// that is neither a storage nor a research container.
	/// </summary>
	public bool IsContainerAvailable(InventoryItemContainer container, MainShipRoomType roomTypeToRemove = MainShipRoomType.numTypes, MainShipRoomType roomTypeToAdd = MainShipRoomType.numTypes)
	{
		if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.ship == null || MonoSingletonMultiScene<GameManager>.instance.ship.playerShip == null)
		{
			return true;
		}
		int storageRooms = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.GetNumberOfModules(MainShipRoomType.storageRoom);
		if (roomTypeToRemove == MainShipRoomType.storageRoom && storageRooms > 0)
		{
			storageRooms--;
		}
		if (roomTypeToAdd == MainShipRoomType.storageRoom)
		{
			storageRooms++;
		}
		int scienceLabs = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.GetNumberOfModules(MainShipRoomType.scienceLab);
		if (roomTypeToRemove == MainShipRoomType.scienceLab && scienceLabs > 0)
		{
			scienceLabs--;
		}
		if (roomTypeToAdd == MainShipRoomType.scienceLab)
		{
			scienceLabs++;
		}
		int armories = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.GetNumberOfModules(MainShipRoomType.armory);
		if (roomTypeToRemove == MainShipRoomType.armory && armories > 0)
		{
			armories--;
		}
		if (roomTypeToAdd == MainShipRoomType.armory)
		{
			armories++;
		}
		if (container.IsStorageContainer)
		{
			int storageIndex = this.shipStorageContainers.IndexOf(container);
			// Example: base 2, one storage room and one armory give a capacity of 4, so indexes 0
			// to 3 are usable. Removing the armory drops that to 3.
			int storageCapacity = this.StorageContainerBaseAmount + storageRooms + armories;
			return storageIndex <= storageCapacity - 1;
		}
		if (container.IsResearchContainer)
		{
			int researchIndex = this.researchLabContainers.IndexOf(container);
			// Storage rooms raise research capacity too. Example: base 3, no storage room and two
			// science labs give 5, so indexes 0 to 4 are usable.
			int researchCapacity = this.ResearchContainerBaseAmount + storageRooms + scienceLabs;
			return researchIndex <= researchCapacity - 1;
		}
		return true;
	}

	/// <summary>
	/// Places the item at a chosen slot only if the given container is one of the manager's
	/// containers and is not full. Otherwise it returns without doing anything and without logging.
	/// The unidentified and inInventory flags are left unchanged here.
	/// </summary>
	public void AddToInventory(InventoryItem item, InventoryItemContainer container, int itemSlot)
	{
		foreach (InventoryItemContainer inventoryItemContainer in this.shipStorageContainers)
		{
			if (!inventoryItemContainer.Full && inventoryItemContainer == container)
			{
				inventoryItemContainer.AddInventoryItem(item, itemSlot);
				return;
			}
		}
		foreach (InventoryItemContainer researchContainer in this.researchLabContainers)
		{
			if (!researchContainer.Full && researchContainer == container)
			{
				researchContainer.AddInventoryItem(item, itemSlot);
				// Listeners on the research side are told only when the item is already identified
				// or already has research attached.
				if ((!item.unidentified || item.research != null) && this.OnAddUnidentifiedItem != null)
				{
					this.OnAddUnidentifiedItem(item);
				}
				return;
			}
		}
	}

	/// <summary>
	/// Marks the item identified and held before knowing whether it fits, so a failed add still
	/// leaves those flags set. A stackable item is first poured one unit at a time into other
	/// same-named stacks in ship storage, in container and slot order. If nothing is left, it
	/// returns true without placing the item. Example: a stack of 12 against one stack at 15/20
	/// moves 5, and the remaining 7 takes a new slot.
	/// </summary>
	public bool AddToInventory(InventoryItem item)
	{
		item.unidentified = false;
		item.inInventory = true;
		if (item.stackable)
		{
			List<InventoryItem> sameNameItems = this.FindAllItems(item.name);
			if (sameNameItems.Count > 0)
			{
				foreach (InventoryItem inventoryItem in sameNameItems)
				{
					if (!(inventoryItem == item))
					{
						// Both stacks are bytes and move together, so the total number of units is
						// preserved while units shift between them.
						while (item.stack > 0 && inventoryItem.stack < inventoryItem.maxStack)
						{
							inventoryItem.stack += 1;
							item.stack -= 1;
						}
					}
				}
			}
			if (item.stack == 0)
			{
				return true;
			}
		}
		// Only containers that are both usable and not full can receive the leftover item. The
		// first such container in list order wins.
		foreach (InventoryItemContainer inventoryItemContainer in this.shipStorageContainers)
		{
			if (!inventoryItemContainer.Full && inventoryItemContainer.IsAvailable)
			{
				inventoryItemContainer.AddInventoryItem(item);
				// In the tutorial galaxy, each stored "Matter Crate" bumps both tutorial counters.
				// A crate fully merged into an existing stack returns earlier and is not counted.
				if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && item.name == "Matter Crate")
				{
					TutorialManager.instance.numMatterPacketsPurchased++;
					TutorialManager.instance.numMatterPacketsInInventory++;
				}
				return true;
			}
		}
		Debug.LogError("Trying to add item to the inventory but all the ship storage containers are full!");
		return false;
	}

	/// <summary>
	/// Searches every ship container, usable or not, for exact name matches. Research containers
	/// are not searched, so stacks only merge within ship storage.
	/// </summary>
	private List<InventoryItem> FindAllItems(string ItemName)
	{
		List<InventoryItem> matches = new List<InventoryItem>();
		foreach (InventoryItemContainer inventoryItemContainer in this.shipStorageContainers)
		{
			foreach (InventoryItem inventoryItem in inventoryItemContainer.ItemGrid)
			{
				if (inventoryItem != null && inventoryItem.name == ItemName)
				{
					matches.Add(inventoryItem);
				}
			}
		}
		return matches;
	}

	/// <summary>
	/// Looks only in ship storage. With all false, only the first match in container and slot order
	/// is removed. With all true, every match is removed through the per-item overload, so each
	/// removal raises OnRemoveItem.
	/// </summary>
	public void RemoveFromInventory(string itemName, bool all)
	{
		foreach (InventoryItemContainer inventoryItemContainer in this.shipStorageContainers)
		{
			foreach (InventoryItem inventoryItem in inventoryItemContainer.ItemGrid)
			{
				if (inventoryItem != null && itemName == inventoryItem.name)
				{
					this.RemoveFromInventory(inventoryItem);
					if (!all)
					{
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// An item that is not in a container is ignored and raises no event. The flag is cleared and
	/// the item removed before OnRemoveItem fires, so listeners already see it gone.
	/// </summary>
	public void RemoveFromInventory(InventoryItem item)
	{
		if (!item.IsInAContainer)
		{
			return;
		}
		item.inInventory = false;
		item.RemoveFromContainer();
		if (this.OnRemoveItem != null)
		{
			this.OnRemoveItem(item);
		}
	}

	/// <summary>
	/// Artifacts without research register new research before placement, so this still happens
	/// when every research container turns out to be full. The one exception is the "Alien Warp
	/// Capacitor" base name while in the tutorial galaxy. The unidentified flag is not touched
	/// here.
	/// </summary>
	public void AddToUnidentifiedItems(InventoryItem item)
	{
		item.inInventory = true;
		if (item.artifact && item.research == null && (!MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy || (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && item.baseName != "Alien Warp Capacitor")))
		{
			Singleton<ResearchManager>.instance.AddNewResearch(item);
		}
		// The first usable, non-full research container receives the item. Only a successful
		// placement raises OnAddUnidentifiedItem.
		foreach (InventoryItemContainer inventoryItemContainer in this.researchLabContainers)
		{
			if (!inventoryItemContainer.Full && inventoryItemContainer.IsAvailable)
			{
				inventoryItemContainer.AddInventoryItem(item);
				if (this.OnAddUnidentifiedItem != null)
				{
					this.OnAddUnidentifiedItem(item);
				}
				return;
			}
		}
		Debug.LogError("Unable to add unidentified item to research storage, all the containers are full!");
	}

	/// <summary>
	/// Works on the plain misc list, not on containers. The item is pulled off the unidentified
	/// list if present. OnAddMiscItem fires only when the item was not already in the misc list, so
	/// adding it twice raises one event.
	/// </summary>
	public void AddToMiscItems(InventoryItem item)
	{
		item.unidentified = false;
		item.inInventory = true;
		if (this.unidentifiedItems.Contains(item))
		{
			this.unidentifiedItems.Remove(item);
		}
		if (!this.miscellaneousItems.Contains(item))
		{
			this.miscellaneousItems.Add(item);
			if (this.OnAddMiscItem != null)
			{
				this.OnAddMiscItem(item);
			}
		}
	}

	/// <summary>
	/// Replays everything currently held to whichever events have subscribers. Ship slots go to
	/// OnAddItem, research slots to OnAddUnidentifiedItem and the misc list to OnAddMiscItem. Every
	/// container is included regardless of availability, and empty slots are skipped.
	/// </summary>
	public void BroadcastItems()
	{
		if (this.OnAddItem != null)
		{
			foreach (InventoryItemContainer inventoryItemContainer in this.shipStorageContainers)
			{
				for (int i = 0; i < inventoryItemContainer.Size; i++)
				{
					if (inventoryItemContainer.ItemGrid[i] != null)
					{
						this.OnAddItem(inventoryItemContainer.ItemGrid[i]);
					}
				}
			}
		}
		if (this.OnAddUnidentifiedItem != null)
		{
			foreach (InventoryItemContainer researchContainer in this.researchLabContainers)
			{
				for (int j = 0; j < researchContainer.Size; j++)
				{
					if (researchContainer.ItemGrid[j] != null)
					{
						this.OnAddUnidentifiedItem(researchContainer.ItemGrid[j]);
					}
				}
			}
		}
		if (this.OnAddMiscItem != null)
		{
			foreach (InventoryItem item in this.miscItems)
			{
				this.OnAddMiscItem(item);
			}
		}
	}

	/// <summary>
	/// Scans ship storage for misc items. Without a name, an item matches on subtype. With a name,
	/// only an exact name match counts and the subtype is ignored. Example:
	/// GetMiscItems(fuelPacket, "Matter Crate") returns matter crates, not fuel packets.
	/// </summary>
	public List<InventoryItem> GetMiscItems(MiscItemType subType, string itemName = null)
	{
		List<InventoryItem> matches = new List<InventoryItem>();
		using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.shipStorageContainers.GetEnumerator())
		{
			while (containerEnumerator.MoveNext())
			{
				foreach (InventoryItem inventoryItem in containerEnumerator.Current.ItemGrid)
				{
					if (inventoryItem != null && inventoryItem.type == InventoryItem.Type.misc)
					{
						// The cast relies on every item whose type is misc being an
						// InventoryMiscItem.
						InventoryMiscItem inventoryMiscItem = (InventoryMiscItem)inventoryItem;
						if ((inventoryMiscItem.stats.miscType == subType && itemName == null) || itemName == inventoryMiscItem.name)
						{
							matches.Add(inventoryItem);
						}
					}
				}
			}
		}
		return matches;
	}

	/// <summary>
	/// Matches on baseName in ship storage first, then research storage, and keeps that order in
	/// the result.
	/// </summary>
	public List<InventoryItem> GetAnyItemsByBaseName(string itemName)
	{
		List<InventoryItem> matches = new List<InventoryItem>();
		matches.AddRange(this.GetItemsByName(itemName));
		matches.AddRange(this.GetUnidentifiedItemsByName(itemName));
		return matches;
	}

	/// <summary>
	/// Compares baseName rather than name, so items that differ only in their modifier-built names
	/// still match.
	/// </summary>
	public List<InventoryItem> GetItemsByName(string itemName)
	{
		List<InventoryItem> matches = new List<InventoryItem>();
		using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.shipStorageContainers.GetEnumerator())
		{
			while (containerEnumerator.MoveNext())
			{
				foreach (InventoryItem inventoryItem in containerEnumerator.Current.ItemGrid)
				{
					if (inventoryItem != null && inventoryItem.baseName == itemName)
					{
						matches.Add(inventoryItem);
					}
				}
			}
		}
		return matches;
	}

	public List<InventoryItem> GetUnidentifiedItemsByName(string itemName)
	{
		List<InventoryItem> matches = new List<InventoryItem>();
		using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.researchLabContainers.GetEnumerator())
		{
			while (containerEnumerator.MoveNext())
			{
				foreach (InventoryItem inventoryItem in containerEnumerator.Current.ItemGrid)
				{
					if (inventoryItem != null && inventoryItem.baseName == itemName)
					{
						matches.Add(inventoryItem);
					}
				}
			}
		}
		return matches;
	}

	/// <summary>
	/// Returns the largest inventorySlot found in shipItems, or -1 when that list is empty.
	/// </summary>
	public int GetHighestSlotID()
	{
		int highestSlot = -1;
		foreach (InventoryItem inventoryItem in this.shipItems)
		{
			if (inventoryItem.inventorySlot > highestSlot)
			{
				highestSlot = inventoryItem.inventorySlot;
			}
		}
		foreach (InventoryItem inventoryItem in this.shipItems)
		{
			if (inventoryItem.inventorySlot > highestSlot)
			{
				highestSlot = inventoryItem.inventorySlot;
			}
		}
		return highestSlot;
	}

	/// <summary>
	/// Returns the first ship container that is not full, whether or not it is usable, or null when
	/// all are full. SortItems falls back on it when the normal add fails.
	/// </summary>
	public InventoryItemContainer GetFirstNonEmptyShipStorageContainer()
	{
		using (List<InventoryItemContainer>.Enumerator containerEnumerator = this.shipStorageContainers.GetEnumerator())
		{
			while (containerEnumerator.MoveNext())
			{
				InventoryItemContainer inventoryItemContainer = containerEnumerator.Current;
				if (!inventoryItemContainer.Full)
				{
					return inventoryItemContainer;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Counts fuel packet items by slot in both container lists, so a stack counts once.
	/// </summary>
	public int NumFuelItems
	{
		get
		{
			int count = 0;
			foreach (InventoryItemContainer cont in this.shipStorageContainers)
			{
				for (int i = 0; i < cont.Size; i++)
				{
					if (cont[i] != null && cont[i] is InventoryFuelPacketMiscItem)
					{
						count++;
					}
				}
			}
			foreach (InventoryItemContainer cont in this.researchLabContainers)
			{
				for (int i = 0; i < cont.Size; i++)
				{
					if (cont[i] != null && cont[i] is InventoryFuelPacketMiscItem)
					{
						count++;
					}
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Same slot-based count as NumFuelItems, for matter packet items.
	/// </summary>
	public int NumMatterItems
	{
		get
		{
			int count = 0;
			foreach (InventoryItemContainer cont in this.shipStorageContainers)
			{
				for (int i = 0; i < cont.Size; i++)
				{
					if (cont[i] != null && cont[i] is InventoryMatterPacketMiscItem)
					{
						count++;
					}
				}
			}
			foreach (InventoryItemContainer cont in this.researchLabContainers)
			{
				for (int i = 0; i < cont.Size; i++)
				{
					if (cont[i] != null && cont[i] is InventoryMatterPacketMiscItem)
					{
						count++;
					}
				}
			}
			return count;
		}
	}

    /// <summary>
    /// Flattens one side, ship or research, into a list in container order and then ItemGrid order,
    /// skipping empty slots. SortItems takes this snapshot before clearing the containers.
    /// </summary>
    private List<InventoryItem> GetAllItems(bool researchInventory = false)
	{
		List<InventoryItem> allItems = new List<InventoryItem>();
		using (List<InventoryItemContainer>.Enumerator containerEnumerator = (researchInventory ? this.researchLabContainers : this.shipStorageContainers).GetEnumerator())
		{
			while (containerEnumerator.MoveNext())
			{
				foreach (InventoryItem inventoryItem in containerEnumerator.Current.ItemGrid)
				{
					if (inventoryItem != null)
					{
						allItems.Add(inventoryItem);
					}
				}
			}
		}
		return allItems;
	}

	/// <summary>
	/// Artifacts in research storage never count as new, even when unviewed.
	/// </summary>
	public bool ResearchInventoryHasNewItems
	{
		get
		{
            List<InventoryItem> allItems = this.GetAllItems(true);
            foreach (InventoryItem item in allItems)
            {
                if (!item.viewedInInventory && !item.artifact)
                {
                    return true;
                }
            }
            return false;
        }
	}

	/// <summary>
	/// Any unviewed item in any ship container, usable or not, counts as new.
	/// </summary>
	public bool StorageHasNewItems
	{
		get
		{
			List<InventoryItem> allItems = this.GetAllItems(false);
			foreach (InventoryItem item in allItems)
			{
				if (!item.viewedInInventory)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// A tab index is a container index. An index past the end returns false. Find returns null
	/// when no item is unviewed, which yields false.
	/// </summary>
	public bool StorageHasnewItemsOnTab(int tabIndex)
	{
		if (tabIndex > this.shipStorageContainers.Count - 1)
		{
			return false;
		}
		InventoryItemContainer inventoryItemContainer = this.shipStorageContainers[tabIndex];
		return inventoryItemContainer.GetAllItems().Find((InventoryItem x) => !x.viewedInInventory) != null;
	}

	/// <summary>
	/// Same as the ship tab check, except that artifacts are excluded as in
	/// ResearchInventoryHasNewItems.
	/// </summary>
	public bool ResearchInventoryHasnewItemsOnTab(int tabIndex)
	{
		if (tabIndex > this.researchLabContainers.Count - 1)
		{
			return false;
		}
		InventoryItemContainer inventoryItemContainer = this.researchLabContainers[tabIndex];
		return inventoryItemContainer.GetAllItems().Find((InventoryItem x) => !x.viewedInInventory && !x.artifact) != null;
	}

    /// <summary>
    /// Empties every container on the chosen side. Callers must hold their own references to the
    /// items first, as SortItems does.
    /// </summary>
    private void ClearStorage(bool researchInventory=false)
    {
        List<InventoryItemContainer> conts;
        if (researchInventory == true)
        {
            conts = this.researchLabContainers;
        }
        else
        {
            conts = this.shipStorageContainers;
        }
        foreach (InventoryItemContainer cont in conts)
        {
            cont.Clear();
        }
    }

    /// <summary>
    /// The snapshot is taken and sorted before clearing, so no item is lost when the containers are
    /// emptied. With SortType.condense the order is left unchanged, so the call just repacks the
    /// items and, on the ship side, merges stacks.
    /// </summary>
    public void SortItems(SortType type, bool researchInventory = false)
    {
        List<InventoryItem> items = this.GetAllItems(researchInventory);
        this.Sort(items, type);

        this.ClearStorage(researchInventory);

        foreach (InventoryItem item in items)
        {
            if (researchInventory == false)
            {
                // Re-adding goes through the normal add paths. Ship items get merged into existing
                // stacks and marked identified. Research items can trigger AddNewResearch again
                // when they are artifacts with no research attached. If no available container has
                // room, the item goes into the first container with a free slot.
                if (!this.AddToInventory(item))
                {
                    InventoryItemContainer container = this.GetFirstNonEmptyShipStorageContainer();
                    if (container != null)
                    {
                        container.AddInventoryItem(item);
                    }
                }
            }
            else if (this.IsResearchStorageFull)
            {
                InventoryItemContainer container = this.researchLabContainers.Find((InventoryItemContainer x) => !x.Full);
                if (container != null)
                {
                    container.AddInventoryItem(item);
                }
            }
            else
            {
                this.AddToUnidentifiedItems(item);
            }
        }
    }

    /// <summary>
    /// Sorts the list in place. List.Sort is not stable, so items the comparer ranks equal may
    /// swap. Condense and any unlisted sort type leave the order unchanged.
    /// </summary>
    public void Sort(List<InventoryItem> items, SortType sortType)
	{
		switch (sortType)
		{
		case SortType.level:
			items.Sort(new Comparison<InventoryItem>(this.CompareByLevel));
			break;
		case SortType.weight:
			items.Sort(new Comparison<InventoryItem>(this.CompareByWeight));
			break;
		case SortType.quality:
			items.Sort(new Comparison<InventoryItem>(this.CompareByQuality));
			break;
		case SortType.type:
			items.Sort(new Comparison<InventoryItem>(this.CompareByType));
			break;
		case SortType.condense:
			break;
		case SortType.name:
			items.Sort(new Comparison<InventoryItem>(this.CompareByName));
			break;
		case SortType.damage:
			items.Sort(new Comparison<InventoryItem>(this.CompareByDamage));
			break;
		case SortType.armor:
			items.Sort(new Comparison<InventoryItem>(this.CompareByArmor));
			break;
		default:
			return;
		}
	}

	/// <summary>
	/// Orders by baseName ascending, then higher item level first, then higher quality first. A
	/// null on either side compares equal.
	/// </summary>
	private int CompareByName(InventoryItem item1, InventoryItem item2)
	{
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		int comparison = item1.baseName.CompareTo(item2.baseName);
		if (comparison == 0)
		{
			comparison = item2.itemLevel.CompareTo(item1.itemLevel);
		}
		if (comparison == 0)
		{
			comparison = item2.actualQuality.CompareTo(item1.actualQuality);
		}
		return comparison;
	}

	/// <summary>
	/// Misc items always sort after everything else. Misc items among themselves go by quality
	/// descending, then name in reverse order. Other items go by level descending, then quality
	/// descending, then name in reverse order. Example: a level 10 helmet precedes a level 8
	/// weapon, and both precede any misc item.
	/// </summary>
	private int CompareByLevel(InventoryItem item1, InventoryItem item2)
	{
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		if (item1.type == InventoryItem.Type.misc && item2.type != InventoryItem.Type.misc)
		{
			return 1;
		}
		if (item1.type != InventoryItem.Type.misc && item2.type == InventoryItem.Type.misc)
		{
			return -1;
		}
		int comparison = 0;
		if (item1.type == InventoryItem.Type.misc && item2.type == InventoryItem.Type.misc)
		{
			comparison = item2.actualQuality.CompareTo(item1.actualQuality);
			if (comparison == 0)
			{
				comparison = item2.name.CompareTo(item1.name);
			}
			return comparison;
		}
		comparison = item2.itemLevel.CompareTo(item1.itemLevel);
		if (comparison == 0)
		{
			comparison = item2.actualQuality.CompareTo(item1.actualQuality);
		}
		if (comparison == 0)
		{
			comparison = item2.name.CompareTo(item1.name);
		}
		return comparison;
	}

	/// <summary>
	/// Heaviest first, then higher quality first, then name in reverse order, then higher level
	/// first.
	/// </summary>
	private int CompareByWeight(InventoryItem item1, InventoryItem item2)
	{
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		int comparison = item2.actualWeight.CompareTo(item1.actualWeight);
		if (comparison == 0)
		{
			comparison = item2.actualQuality.CompareTo(item1.actualQuality);
		}
		if (comparison == 0)
		{
			comparison = item2.name.CompareTo(item1.name);
		}
		if (comparison == 0)
		{
			comparison = item2.itemLevel.CompareTo(item1.itemLevel);
		}
		return comparison;
	}

	/// <summary>
	/// Higher quality first, then name in reverse order, then higher level first.
	/// </summary>
	private int CompareByQuality(InventoryItem item1, InventoryItem item2)
	{
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		int comparison = item2.actualQuality.CompareTo(item1.actualQuality);
		if (comparison == 0)
		{
			comparison = item2.name.CompareTo(item1.name);
		}
		if (comparison == 0)
		{
			comparison = item2.itemLevel.CompareTo(item1.itemLevel);
		}
		return comparison;
	}

	/// <summary>
	/// Groups items by the Type enum's order, ascending. Two tools compare by characterClassToggle
	/// ascending, then baseName in reverse, then quality descending. Other same-type pairs compare
	/// by quality descending, then baseName in reverse. Item level, highest first, breaks any
	/// remaining tie.
	/// </summary>
	private int CompareByType(InventoryItem item1, InventoryItem item2)
	{
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		int comparison = item1.type.CompareTo(item2.type);
		if (item1.type == InventoryItem.Type.tool && item2.type == InventoryItem.Type.tool)
		{
			// The as casts assume every item of type tool is an InventoryToolItem.
			InventoryToolItem tool1 = item1 as InventoryToolItem;
			InventoryToolItem tool2 = item2 as InventoryToolItem;
			comparison = tool1.baseStats.characterClassToggle.CompareTo(tool2.baseStats.characterClassToggle);
			if (comparison == 0)
			{
				comparison = item2.baseName.CompareTo(item1.baseName);
			}
			if (comparison == 0)
			{
				comparison = item2.actualQuality.CompareTo(item1.actualQuality);
			}
		}
		else
		{
			if (comparison == 0)
			{
				comparison = item2.actualQuality.CompareTo(item1.actualQuality);
			}
			if (comparison == 0)
			{
				comparison = item2.baseName.CompareTo(item1.baseName);
			}
		}
		if (comparison == 0)
		{
			comparison = item2.itemLevel.CompareTo(item1.itemLevel);
		}
		return comparison;
	}

	private int CompareByNone(InventoryItem item1, InventoryItem item2)
	{
		return 0;
	}

	/// <summary>
	/// Weapons come first and misc items last, everything else in between. Weapon pairs compare by
	/// dps descending, and all ties fall through to level, quality and reverse name. The weapon
	/// checks run before the misc ones, so a weapon against a misc item returns -1.
	/// </summary>
	private int CompareByDamage(InventoryItem item1, InventoryItem item2)
	{
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		if (item1.type == InventoryItem.Type.weapon && item2.type != InventoryItem.Type.weapon)
		{
			return -1;
		}
		if (item1.type != InventoryItem.Type.weapon && item2.type == InventoryItem.Type.weapon)
		{
			return 1;
		}
		if (item1.type == InventoryItem.Type.misc && item2.type != InventoryItem.Type.misc)
		{
			return 1;
		}
		if (item1.type != InventoryItem.Type.misc && item2.type == InventoryItem.Type.misc)
		{
			return -1;
		}
		int comparison = 0;
		if (item1.type == InventoryItem.Type.weapon && item2.type == InventoryItem.Type.weapon)
		{
			InventoryWeaponItem weapon1 = item1 as InventoryWeaponItem;
			InventoryWeaponItem weapon2 = item2 as InventoryWeaponItem;
			comparison = weapon2.dps.CompareTo(weapon1.dps);
		}
		if (comparison == 0)
		{
			comparison = item2.itemLevel.CompareTo(item1.itemLevel);
		}
		if (comparison == 0)
		{
			comparison = item2.actualQuality.CompareTo(item1.actualQuality);
		}
		if (comparison == 0)
		{
			comparison = item2.name.CompareTo(item1.name);
		}
		return comparison;
	}

	/// <summary>
	/// Armour comes first, then helmets, then other non-misc items, with misc last. Armour pairs
	/// compare by armorType descending, then actualArmor descending. Helmet pairs compare by
	/// actualArmor descending. Ties fall through to level, quality and reverse name.
	/// </summary>
	private int CompareByArmor(InventoryItem item1, InventoryItem item2)
	{
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		if (item1.type == InventoryItem.Type.armour && item2.type != InventoryItem.Type.armour)
		{
			return -1;
		}
		if (item1.type != InventoryItem.Type.armour && item2.type == InventoryItem.Type.armour)
		{
			return 1;
		}
		if (item1.type == InventoryItem.Type.helmet && item2.type != InventoryItem.Type.helmet)
		{
			return -1;
		}
		if (item1.type != InventoryItem.Type.helmet && item2.type == InventoryItem.Type.helmet)
		{
			return 1;
		}
		if (item1.type == InventoryItem.Type.misc && item2.type != InventoryItem.Type.misc)
		{
			return 1;
		}
		if (item1.type != InventoryItem.Type.misc && item2.type == InventoryItem.Type.misc)
		{
			return -1;
		}
		int comparison = 0;
		if (item1.type == InventoryItem.Type.armour && item2.type == InventoryItem.Type.armour)
		{
			InventoryArmorItem armor1 = item1 as InventoryArmorItem;
			InventoryArmorItem armor2 = item2 as InventoryArmorItem;
			comparison = armor2.baseStats.armorType.CompareTo(armor1.baseStats.armorType);
			if (comparison == 0)
			{
				comparison = armor2.actualArmor.CompareTo(armor1.actualArmor);
			}
		}
		if (item1.type == InventoryItem.Type.helmet && item2.type == InventoryItem.Type.helmet)
		{
			InventoryHelmetItem helmet1 = item1 as InventoryHelmetItem;
			InventoryHelmetItem helmet2 = item2 as InventoryHelmetItem;
			comparison = helmet2.actualArmor.CompareTo(helmet1.actualArmor);
		}
		if (comparison == 0)
		{
			comparison = item2.itemLevel.CompareTo(item1.itemLevel);
		}
		if (comparison == 0)
		{
			comparison = item2.actualQuality.CompareTo(item1.actualQuality);
		}
		if (comparison == 0)
		{
			comparison = item2.name.CompareTo(item1.name);
		}
		return comparison;
	}

	/// <summary>
	/// Only the environment scanner type is handled, and any other type returns at once. The result
	/// is appended without clearing the list. The amount is cast to byte unchecked, so 300 would
	/// become 44.
	/// </summary>
	public void CreateMissionConsumable(ConsumableType type, int amount)
	{
		if (type != ConsumableType.environmentScanner)
		{
			return;
		}
		// The as cast turns a model that is not a consumable into null, so nothing is added.
		InventoryConsumableMiscItem inventoryConsumableMiscItem = Singleton<InventoryManager>.instance.CreateRandomFromModel("Environment Scanner", 1, null, true, true, true, true) as InventoryConsumableMiscItem;
		if (inventoryConsumableMiscItem != null)
		{
			inventoryConsumableMiscItem.stack = (byte)amount;
			this.missionConsumableList.Add(inventoryConsumableMiscItem);
		}
	}

	/// <summary>
	/// Rebuilds the mission list from scratch. It always tries medkits, and adds the other
	/// consumables by tech level and medical bay. Example: with general_VI achieved and a medical
	/// bay, the medkits get 10 + 3 = 13 and Hyper Wound Gel gets 3. Each item is created at level
	/// 1, and a model that fails to resolve to a consumable is skipped.
	/// </summary>
	public void CreateMissionConsumables()
	{
		this.missionConsumableList.Clear();
		InventoryConsumableMiscItem medkits = Singleton<InventoryManager>.instance.CreateRandomFromModel("Medkit", 1, null, true, true, true, true) as InventoryConsumableMiscItem;
		if (medkits != null)
		{
			medkits.stack = (byte)(TechTree.local.general_VI.achieved ? 10 : 5);
			if (MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.medicalBay))
			{
				medkits.stack = (byte)((int)medkits.stack + 3);
			}
			this.missionConsumableList.Add(medkits);
		}
		if (TechTree.local.combatTeleporter.achieved)
		{
			InventoryConsumableMiscItem combatTeleporters = Singleton<InventoryManager>.instance.CreateRandomFromModel("Combat Teleporter", 1, null, true, true, true, true) as InventoryConsumableMiscItem;
			if (combatTeleporters != null)
			{
				combatTeleporters.stack = 5;
				this.missionConsumableList.Add(combatTeleporters);
			}
		}
		if (TechTree.local.general_XI.achieved)
		{
			InventoryConsumableMiscItem droneSwarm = Singleton<InventoryManager>.instance.CreateRandomFromModel("Drone Swarm", 1, null, true, true, true, true) as InventoryConsumableMiscItem;
			if (droneSwarm != null)
			{
				droneSwarm.stack = 1;
				this.missionConsumableList.Add(droneSwarm);
			}
		}
		if (TechTree.local.general_XII.achieved)
		{
			InventoryConsumableMiscItem airStrike = Singleton<InventoryManager>.instance.CreateRandomFromModel("Air Strike", 1, null, true, true, true, true) as InventoryConsumableMiscItem;
			if (airStrike != null)
			{
				airStrike.stack = 1;
				this.missionConsumableList.Add(airStrike);
			}
		}
		if (MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.medicalBay))
		{
			InventoryConsumableMiscItem woundGel = Singleton<InventoryManager>.instance.CreateRandomFromModel("Hyper Wound Gel", 1, null, true, true, true, true) as InventoryConsumableMiscItem;
			if (woundGel != null)
			{
				woundGel.stack = 3;
				this.missionConsumableList.Add(woundGel);
			}
		}
	}

	/// <summary>
	/// The stack is a byte, so the test removes only entries at exactly 0.
	/// </summary>
	public void RemoveUsedMissionConsumables()
	{
		this.missionConsumableList.RemoveAll((InventoryConsumableMiscItem i) => i.stack <= 0);
	}

	/// <summary>
	/// Uses one unit of the given type. The mission list is tried first: its first matching entry
	/// loses a unit, emptied entries are dropped, the skill bar is refreshed, and the method
	/// returns. Only when no mission entry matches does it take a unit from the first matching
	/// consumable in ship storage, removing that item when it reaches 0.
	/// </summary>
	public void RemoveConsumableOfType(ConsumableType type)
	{
		foreach (InventoryConsumableMiscItem inventoryConsumableMiscItem in this.missionConsumableList)
		{
			if (inventoryConsumableMiscItem.consumableStats.usage.consumableType == type)
			{
				inventoryConsumableMiscItem.stack -= 1;
				// The method returns immediately after removing entries from the list it is
				// enumerating, so the foreach does not continue over the changed list.
				this.RemoveUsedMissionConsumables();
				if (SkillBar.instance != null)
				{
					SkillBar.instance.RefreshConsumableButtons();
				}
				return;
			}
		}
		foreach (InventoryItemContainer inventoryItemContainer in this.shipStorageContainers)
		{
			foreach (InventoryItem inventoryItem in inventoryItemContainer.ItemGrid)
			{
				if (inventoryItem != null && inventoryItem.type == InventoryItem.Type.misc && ((InventoryMiscItem)inventoryItem).stats.miscType == MiscItemType.consumable)
				{
					InventoryConsumableMiscItem inventoryConsumableMiscItem2 = (InventoryConsumableMiscItem)inventoryItem;
					if (inventoryConsumableMiscItem2.consumableStats.usage.consumableType == type)
					{
						// On a byte, the pre-decrement test is true only when the stack reaches 0.
						if (--inventoryConsumableMiscItem2.stack <= 0)
						{
							Singleton<InventoryManager>.instance.RemoveFromInventory(inventoryItem);
						}
						if (SkillBar.instance != null)
						{
							SkillBar.instance.RefreshConsumableButtons();
						}
						return;
					}
				}
			}
		}
	}

    /// <summary>
    /// Picks equipment only (armour, helmet, tool and weapon) from one side, at or below the
    /// quality threshold by enum order. Favourites and items being replicated are left out.
    /// </summary>
    public List<InventoryItem> GetAllItems(ItemQuality qualityThreshold, bool researchInventory=false)
    {
        List<InventoryItem> ii = this.GetAllItems(researchInventory);
        List<InventoryItem> toReturn = new List<InventoryItem>();
        foreach(InventoryItem item in ii)
        {
            if(item.actualQuality <= qualityThreshold && item.favourite==false && item.IsBeingReplicated==false)
            {
                if (item.type == InventoryItem.Type.armour || item.type == InventoryItem.Type.helmet || item.type == InventoryItem.Type.tool || item.type == InventoryItem.Type.weapon)
                {
                    toReturn.Add(item);
                }
            }
        }

        return toReturn;
    }

	private List<InventoryItem> shipItems;

	private List<InventoryItem> miscellaneousItems;

	private List<InventoryItem> unidentifiedItems;

	/// <summary>
	/// Indexes in this list double as tab indexes and as the positions that the availability checks
	/// compare against.
	/// </summary>
	public List<InventoryItemContainer> shipStorageContainers = new List<InventoryItemContainer>();

	public List<InventoryItemContainer> researchLabContainers = new List<InventoryItemContainer>();

	/// <summary>
	/// Keyed by item.name, which is what AddToArchive looks up and inserts.
	/// </summary>
	public Dictionary<string, ResearchItemData> ResearchArchive = new Dictionary<string, ResearchItemData>();

	public InventoryItemContainer CraftingCube;

	public List<string> SkillBarConsumableButtonItemTemplateNames = new List<string>();

	/// <summary>
	/// Rebuilt by CreateMissionConsumables, and drained by RemoveConsumableOfType and
	/// RemoveUsedMissionConsumables.
	/// </summary>
	private List<InventoryConsumableMiscItem> missionConsumableList;

	public delegate void OnInventoryChangeCB(InventoryItem item);

	/// <summary>
	/// Within this class, raised only by BroadcastItems. AddToInventory places items without firing
	/// it.
	/// </summary>
	public event InventoryManager.OnInventoryChangeCB OnAddItem;

	/// <summary>
	/// Raised when an item is placed in a research container and when BroadcastItems replays
	/// research storage.
	/// </summary>
	public event InventoryManager.OnInventoryChangeCB OnAddUnidentifiedItem;

	/// <summary>
	/// Raised by AddToMiscItems on first insertion and by BroadcastItems.
	/// </summary>
	public event InventoryManager.OnInventoryChangeCB OnAddMiscItem;

	/// <summary>
	/// Raised by the item-based RemoveFromInventory after the item has left its container.
	/// </summary>
	public event InventoryManager.OnInventoryChangeCB OnRemoveItem;
}
