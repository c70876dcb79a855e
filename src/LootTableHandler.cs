/*
 * Loads loot tables from XML into a dictionary keyed by name and rolls drops from them.
 * ParseLootTables or LoadFiles must run first: LoadFiles recreates the dictionary before calling
 * the base LoadFiles, and ParseXml hands each document to LootTable.LoadFromXML with the stored
 * level cap. Both GetRandomLoot overloads follow one pattern. For each item slot and each player,
 * they draw a level from that player's level array and filter the table to entries whose minILvl
 * is at or below it. They then pick one item and wrap it with a combined quality table.
 * GenerateLoot turns such containers into inventory items.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Extensions;

public class LootTableHandler : DataHandler<LootTableHandler>
{
    /// <summary>
    /// Keyed by each table's groupName; null until LoadFiles runs, so every lookup below requires
    /// loading first.
    /// </summary>
    private Dictionary<string, LootTable> lootTables;
    /// <summary>
    /// Level cap passed to LootTable.LoadFromXML for every parsed file.
    /// </summary>
    private int maxLootLevel;

    public LootTableHandler()
    {
    }

    public void ParseLootTables(int level)
    {
        // Stored before LoadFiles because ParseXml reads it for each file.
        maxLootLevel = level;
        LoadFiles();
    }

    public override void LoadFiles()
    {
        // A fresh dictionary on each load, so reloading drops earlier tables instead of reporting
        // them as duplicates.
        lootTables = new Dictionary<string, LootTable>();
        base.LoadFiles();
    }

    protected override void ParseXml(XmlDocument document, string fileName)
    {
        LootTable.LoadFromXML(document, fileName, maxLootLevel);
    }

    public void AddLootTable(LootTable table)
    {
        // The first definition of a group name wins; later ones are logged and discarded.
        if (!lootTables.ContainsKey(table.groupName))
        {
            lootTables.Add(table.groupName, table);
        }
        else
        {
            Debug.LogWarning("Loot table '" + table.groupName + "' has already been defined!");
        }
    }

    /// <summary>
    /// A null input and an all-failed result both return null, never an empty list; containers
    /// whose item cannot be created are skipped.
    /// </summary>
    public List<InventoryItem> GenerateLoot(List<DroppedLootContainer> lootList, bool ignoreQualityLevelRestriction = false)
    {
        if (lootList == null)
            return null;

        List<InventoryItem>  lootItems = new List<InventoryItem>();
        foreach (DroppedLootContainer x in lootList)
        {
            // The quality level restriction flag is passed negated, so
            // ignoreQualityLevelRestriction = true sends false.
            InventoryItem generatedItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(x.template.lootName,
                x.lootLvl, x.quality, true, true, !ignoreQualityLevelRestriction, true);
            if (generatedItem != null)
                lootItems.Add(generatedItem);
        }
        return lootItems.Count == 0 ? null : lootItems;
    }

    public List<DroppedLootContainer>[] GetRandomLoot(ModelInfo info, int[][] lootLevels, float overrideChance = 0.0f, int overrideLootCount = -1, int overrideLootCountPlayerIndex = -1, QualityTable qualityMultiplier = null)
    {
        if (info == null || info.modelGroups == null || info.modelGroups.Length == 0)
            return null;

        int numPlayers = lootLevels.Length;
        if (numPlayers == 0)
            return null;

        // oneTable has every weight at 1, so multiplying by it leaves a table's weights unchanged;
        // that makes it the neutral default.
        qualityMultiplier = qualityMultiplier ?? QualityTable.oneTable;

        // One list per player, index-aligned with lootLevels.
        List<DroppedLootContainer>[] loot = new List<DroppedLootContainer>[numPlayers];
        for (int l = 0; l < loot.Length; l++)
        {
            loot[l] = new List<DroppedLootContainer>();
        }

        int lootCount = 0;
        for (int i = 0; i < info.modelGroups.Length; i++)
        {
            if (lootTables.ContainsKey(info.modelGroups[i]))
            {
                // With an override, each group is tested at overrideChance divided by the group
                // count, e.g. 0.6 over 3 groups gives 0.2 per group; a zero override defers to the
                // table's own drop roll.
                LootTable table = lootTables[info.modelGroups[i]];
                // flip a coin for whether we get to test a certain model group for possible loot
                // ie) if props has 2 model groups then there's a 50/50 chance for each one to actually be tested for loot
                if ((overrideChance != 0.0f && Utils.FlipCoin(overrideChance / info.modelGroups.Length)) ||
                    (overrideChance == 0.0f && table.WillDropItems()))
                {
                    // -1 is this overload's sentinel for using the table's own count; the string
                    // overload uses 0 instead.
                    int itemsToLoot = overrideLootCount == -1 ? table.GetItemCount() : overrideLootCount;
                    lootCount += itemsToLoot;

                    for (int l = 0; l < itemsToLoot; l++)
                    {
                        for (int j = 0; j < numPlayers; j++)
                        {
                            // some target may not have any loot, so skip this player...
                            if (overrideLootCountPlayerIndex >= 0 && j != overrideLootCountPlayerIndex)
                                continue;

                            // Drawn once per player and per slot, so the filter and the container
                            // below share the same level.
                            int level = lootLevels[j].GetRandom();

                            Predicate<Loot> conditionFunc =
                                (x2) =>
                                {
                                    return x2.minILvl <= level;
                                };

                            // The predicate captures this iteration's level; setting it before
                            // GetRandomItem limits the draw to entries with minILvl at or below
                            // that level.
                            table.SetItemCondition(conditionFunc);
                            Loot item = table.GetRandomItem();
                            if (item != null)
                                loot[j].Add(new DroppedLootContainer(item, level, table.quality != null ? table.quality * qualityMultiplier : (QualityTable.defaultTable * qualityMultiplier)));

                            // Cleared after every draw because the table is shared through the
                            // dictionary; a left-over predicate would filter later draws by a
                            // stale level.
                            table.SetItemCondition(null);
                        }
                    }
                }
            }
        }

        // The result is null only when no player received any item.
        return (HasAnyLoot(loot) ? loot : null);
    }

    public List<DroppedLootContainer>[] GetRandomLoot(string tableName, int[][] lootLevels, int overrideLootCount = 0, int overrideLootCountPlayerIndex = -1, QualityTable qualityModifier = null)
    {
        if (string.IsNullOrEmpty(tableName))
        {
            Debug.LogError("Could not get random loot, loot table name is empty!");
            return null;
        }

        int numPlayers = lootLevels.Length;
        if (numPlayers == 0) return null;

        qualityModifier = qualityModifier ?? QualityTable.oneTable;

        List<DroppedLootContainer>[] loot = new List<DroppedLootContainer>[numPlayers];
        for (int l = 0; l < loot.Length; l++)
        {
            loot[l] = new List<DroppedLootContainer>();
        }

        // An unknown table name is not logged; it just leads to a null result.
        if (lootTables.ContainsKey(tableName))
        {
            LootTable table = lootTables[tableName];
            // Any nonzero override forces a drop even when the table's own roll says no.
            if (table.WillDropItems() || overrideLootCount != 0)
            {
                // Here 0 means use the table's count; a negative override gives no iterations.
                int itemsToLoot = overrideLootCount == 0 ? table.GetItemCount() : overrideLootCount;
                for (int i = 0; i < itemsToLoot; i++)
                {
                    for (int j = 0; j < numPlayers; j++)
                    {
                        // some target may not have any loot, so skip this player...
                        if (overrideLootCountPlayerIndex >= 0 && j != overrideLootCountPlayerIndex)
                            continue;

                        int level = lootLevels[j].GetRandom();

                        Predicate<Loot> conditionFunc =
                            (x) =>
                            {
                                return x.minILvl <= level;
                            };

                        table.SetItemCondition(conditionFunc);
                        Loot item = table.GetRandomItem();
                        if (item != null)
                            loot[j].Add(new DroppedLootContainer(item, level, table.quality != null ? table.quality * qualityModifier : (QualityTable.defaultTable * qualityModifier)));
                        
                        table.SetItemCondition(null);
                    }
                }
            }
        }

        // As in the other overload, the result is null only when no player received any item.
        return (HasAnyLoot(loot) ? loot : null);
    }

    /// <summary>
    /// Stops at the first non-empty player list.
    /// </summary>
    private static bool HasAnyLoot(List<DroppedLootContainer>[] loot)
    {
        for (int i = 0; i < loot.Length; i++)
        {
            if (loot[i].Count > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null for unknown names instead of throwing.
    /// </summary>
    public LootTable GetLootTable(string name)
    {
        if (lootTables.ContainsKey(name)) return lootTables[name];
        return null;
    }

    public bool IsValidTable(string name)
    {
        return lootTables.ContainsKey(name);
    }
}
