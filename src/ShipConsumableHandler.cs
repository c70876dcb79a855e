/*
 * Models usable ship consumables as handler classes chosen by type name at runtime. Create
 * resolves a name with Type.GetType, checks that the type derives from ShipConsumableHandler, and
 * instantiates it through its parameterless constructor, returning null on any failure. Use first
 * stores the item and the target crew member on the handler, and subclasses then act on them. Some
 * act behind a confirmation dialog whose callback later reads the stored fields. Others put the
 * crew screen's item grid into upgrade mode with the handler itself. An upgrade sets the item's
 * new level and rebuilds its stats from the base item template.
 */
using System;
using System.Reflection;
using UnityEngine;

public abstract class ShipConsumableHandler
{
    /// <summary>
    /// Set by each subclass constructor; the base leaves it at the enum default.
    /// </summary>
    protected ShipConsumableType consumableType;
    /// <summary>
    /// Kept between Use and the later confirmation or upgrade step; a new Use on the same handler
    /// overwrites it.
    /// </summary>
    protected InventoryShipConsumableMiscItem itemToBeUsed;
    protected CrewMember crewMemberTouseTheItemOn;

    public ShipConsumableHandler()
    {
    }

    public ShipConsumableType type { get { return consumableType; } }
    public InventoryShipConsumableMiscItem usedItem { get { return itemToBeUsed; } }

    /// <summary>
    /// Subclasses call this first, so the fields are set before any dialog or upgrade mode can call
    /// back.
    /// </summary>
    public virtual void Use(InventoryShipConsumableMiscItem item, CrewMember selectedMember)
    {
        itemToBeUsed = item;
        crewMemberTouseTheItemOn = selectedMember;
    }

    public static ShipConsumableHandler Create(string name)
    {
        // Type.GetType searches only the calling assembly and mscorlib unless the name is
        // assembly-qualified, and returns null when nothing matches.
        Type consumableType = Parse(name);

        if (!IsValidShipConsumable(consumableType))
        {
            Debug.LogWarning("Unable to create ship consumable handler, type " + (consumableType != null ? consumableType.Name : name) + " does not exist or is not a ship consumable");
            return null;
        }

        try
        {
            // Needs a public parameterless constructor; the abstract base itself passes the check
            // above but fails here and lands in the catch.
            ShipConsumableHandler handler = Activator.CreateInstance(consumableType) as ShipConsumableHandler;
            return handler;
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Could not instantiate ship consumable handler " + consumableType.Name + ": " + ex.Message);
            return null;
        }
    }

    private static Type Parse(string name)
    {
        if (String.IsNullOrEmpty(name))
        {
            return null;
        }
        else
        {
            return Type.GetType(name);
        }
    }

    private static bool IsValidShipConsumable(Type consumableType)
    {
        // IsAssignableFrom also accepts ShipConsumableHandler itself, not only subclasses.
        return consumableType != null && typeof(ShipConsumableHandler).IsAssignableFrom(consumableType);
    }
}

public class ShipConsumable_TrainingCodex : ShipConsumableHandler
{
    public ShipConsumable_TrainingCodex()
    {
        consumableType = ShipConsumableType.trainingCodex;
    }

    public override void Use(InventoryShipConsumableMiscItem item, CrewMember selectedMember)
    {
        base.Use(item, selectedMember);

        // Runs after base.Use, so even a null item is recorded before returning.
        if (item == null) return;

        // Neither failure dialog passes a callback, so nothing is consumed.
        if (selectedMember == null)
        {
            CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO USE"),
                                        String.Format(Language.GetTranslationByOriginal("{0} requires the target character to be selected first"), item.baseName),
                                        null,
                                        Language.GetTranslationByOriginal("OK"));
        }
        else if (!selectedMember.IsOwnedByLocalPlayer())
        {
            CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO USE"),
                                        String.Format(Language.GetTranslationByOriginal("Target character for the {0} must be a member of the crew"), item.baseName),
                                        null,
                                        Language.GetTranslationByOriginal("OK"));
        }
        else
        {
            // The pronoun is chosen from gender: male gives "him", anything else gives "her".
            string message = String.Format(Language.GetTranslationByOriginal("Using a {0} on {1} will give {2} 2 additional training points and consume the item."),
                                            item.baseName,
                                            selectedMember.name,
                                            selectedMember.stats.gender == EntityGender.male ? "him" : "her");
            string message2 = Language.GetTranslationByOriginal("Do you want to proceed?");
            string finalMessage = String.Format("{0}\n\n {1}", message, message2);

            // Passes ActuallyUse as the callback, so consumption waits for the dialog answer and
            // then reads the fields stored by Use.
            CautionBox.instance.Display(String.Format(Language.GetTranslationByOriginal("USE {0}"), item.baseName.ToUpper()),
                                        finalMessage,
                                        ActuallyUse,
                                        null,
                                        Language.GetTranslationByOriginal("USE"),
                                        Language.GetTranslationByOriginal("CANCEL"));
        }
    }

    /// <summary>
    /// Reads itemToBeUsed and crewMemberTouseTheItemOn from the last Use; the bool argument is not
    /// read.
    /// </summary>
    private void ActuallyUse(bool ignoreMeLol)
    {
        UIInventoryItem selectedUIItem = CrewScreen.instance.itemGrid.GetUIInventoryItem(itemToBeUsed);
        if (selectedUIItem != null)
            CrewScreen.instance.itemGrid.InstantiateItemEffect(selectedUIItem, CrewScreen.instance.loadFuelEffectPrefab);

        AudioHandler.instance.PlayUISound(MetagameSound.load_matter);

        // The item leaves the inventory before its UI object is destroyed and the points are
        // granted.
        Singleton<InventoryManager>.instance.RemoveFromInventory(itemToBeUsed);
        if (selectedUIItem != null)
            NGUITools.Destroy(selectedUIItem.gameObject);

        crewMemberTouseTheItemOn.stats.SetFreeTP(crewMemberTouseTheItemOn.stats.freeTP + 2);
        // Codex points are tracked separately as a byte; the cast wraps past 255, e.g. 255 + 2
        // stores 1.
        crewMemberTouseTheItemOn.stats.SetTPFromCodexes((byte)(crewMemberTouseTheItemOn.stats.tpFromCodexes + 2));
        // Pushes the changed stats to the crew manager before the panel redraws.
        Singleton<CrewManager>.instance.UpdateCrewMember(crewMemberTouseTheItemOn);

        if (CrewScreen.instance != null)
        {
            CrewScreen.instance.charInfoPanel.DisplayInfo(crewMemberTouseTheItemOn);
            CrewScreen.instance.charInfoPanel.SwitchTabs(CrewScreen.instance.charInfoPanel.CurrentTab);
        }
    }
}

public class ShipConsumable_ItemUpgrader : ShipConsumableHandler
{
    public ShipConsumable_ItemUpgrader()
    {
        consumableType = ShipConsumableType.itemUpgrader;
    }

    public override void Use(InventoryShipConsumableMiscItem item, CrewMember selectedMember)
    {
        base.Use(item, selectedMember);

        if (item == null) return;
        // Outside the crew screen the call stores the item but does nothing else.
        if (MonoSingleton<MetaGameHandler>.instance.visibleScreen.screen != MetaGameScreen.Screen.crew) return;

        // Passes the handler itself, with its stored itemToBeUsed, to the grid.
        CrewScreen.instance.itemGrid.ToggleItemUpgradeMode(this);
    }

    /// <summary>
    /// The checks run in order and only the first failure shows a dialog; level 100 is treated as
    /// the cap.
    /// </summary>
    public virtual bool CanUpgradeItem(InventoryItem item)
    {
        if (!item.IsUpgradeable())
        {
            CautionBox.instance.Display(Language.GetTranslationByOriginal("ITEM UPGRADE"),
                                        Language.GetTranslationByOriginal("The selected item is not upgradeable"),
                                        null,
                                        Language.GetTranslationByOriginal("OK"));
            return false;
        }

        if (item.itemLevel == 100)
        {
            CautionBox.instance.Display(Language.GetTranslationByOriginal("ITEM UPGRADE"),
                                        Language.GetTranslationByOriginal("The item can't be upgraded any further."),
                                        null,
                                        Language.GetTranslationByOriginal("OK"));
            return false;
        }

        if (item.IsEquipped())
        {
            CautionBox.instance.Display(Language.GetTranslationByOriginal("ITEM UPGRADE"),
                                        Language.GetTranslationByOriginal("Can't upgrade equipped items."),
                                        null,
                                        Language.GetTranslationByOriginal("OK"));
            return false;
        }

        return true;
    }

    public virtual string GetUpgradeMessage(InventoryItem item)
    {
        return String.Format(Language.GetTranslationByOriginal("Are you sure you want to level up {0} by one? This will consume the item upgrader."), item.name);
    }

    public virtual void UpgradeItem(InventoryItem item)
    {
        // Raises the level by exactly one, e.g. level 7 becomes 8.
        ActuallyUpgradeItem(item, item.itemLevel + 1);
    }

    protected void ActuallyUpgradeItem(InventoryItem item, int level)
    {
        UIInventoryItem selectedUIItem = CrewScreen.instance.itemGrid.GetUIInventoryItem(item);
        if (selectedUIItem != null && CrewScreen.instance != null)
            CrewScreen.instance.itemGrid.InstantiateItemEffect(selectedUIItem, CrewScreen.instance.loadFuelEffectPrefab);

        AudioHandler.instance.PlayUISound(MetagameSound.upper3);
        // Removes the upgrader consumable stored by Use, not the item being upgraded.
        Singleton<InventoryManager>.instance.RemoveFromInventory(itemToBeUsed);

        UIInventoryItem usedUIItem = CrewScreen.instance.itemGrid.GetUIInventoryItem(usedItem);
        if (usedUIItem != null)
            NGUITools.Destroy(usedUIItem.gameObject);

        // The new level is set first, then the stats are rebuilt: actions cleared, stats reset to
        // base and scaled, inherent modifiers recloned from the template found by baseName and
        // scaled, and actual stats recalculated.
        item.itemLevel = level;

        item.actions.Clear();

        item.ResetToBaseStats();
        item.ScaleBaseStats();
        item.CloneInherentOnEquipModifiers(MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(item.baseName));
        item.ScaleModifiers();
        item.CalculateActualStats();
    }
}

public class ShipConsumable_MajorItemUpgrader : ShipConsumable_ItemUpgrader
{
    public ShipConsumable_MajorItemUpgrader()
    {
        consumableType = ShipConsumableType.itemUpgraderMajor;
    }

    public override bool CanUpgradeItem(InventoryItem item)
    {
        bool baseResult = base.CanUpgradeItem(item);

        // Checked only when the base checks pass, so at most one dialog appears; e.g. an item at
        // level 20 with crew level 20 is refused.
        if (baseResult && item.itemLevel >= Singleton<CrewManager>.instance.GetCrewLevel())
        {
            CautionBox.instance.Display(Language.GetTranslationByOriginal("ITEM UPGRADE"),
                                        Language.GetTranslationByOriginal("The level of the item is already higher or equal to the crew's level."),
                                        null,
                                        Language.GetTranslationByOriginal("OK"));
            return false;
        }

        return baseResult;
    }

    public override string GetUpgradeMessage(InventoryItem item)
    {
        return String.Format(Language.GetTranslationByOriginal("Are you sure you want to upgrade {0} to level {1}? This will consume the item upgrader."), item.name, Singleton<CrewManager>.instance.GetCrewLevel());
    }

    public override void UpgradeItem(InventoryItem item)
    {
        // Jumps straight to the crew level, e.g. an item at level 12 with crew level 18 becomes
        // level 18.
        ActuallyUpgradeItem(item, Singleton<CrewManager>.instance.GetCrewLevel());
    }
}
