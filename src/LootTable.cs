/*
 * Builds weighted loot tables from XML and rolls drops from them. LoadFromXML turns each loot
 * element into a LootTable, fills its WeightedList from direct tableitem entries and from the
 * items of included tables, rescales included weights when include weights are given, and
 * registers the result with LootTableHandler. At drop time WillDropItems decides whether the table
 * yields anything, GetItemCount picks how many items, and GetRandomItem draws each one, optionally
 * filtered by a condition.
 */
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using UnityEngine;
using Extensions;

public class LootTable {
    internal WeightedList<Loot> table;
    private int minLoot;
    private int maxLoot;
    private string group;
    private float tableChance;
    private QualityTable qualityTable;

    public LootTable(string name, int minItems, int maxItems, float chance) {
        table = new WeightedList<Loot>();
        group = name;
        minLoot = minItems;
        // A maximum below the minimum is raised to it; for example, min 2 and max 0 become 2 and
        // 2.
        maxLoot = maxItems < minItems ? minItems : maxItems;
        tableChance = chance;
    }

    public string groupName { get { return group; } }

    //How likely is one of those items to actually drop.
    public float chance { get { return tableChance; } }
    public QualityTable quality { get { return qualityTable; } }

    /// <summary>
    /// Always returns true once it finishes; elements without a group name are skipped.
    /// </summary>
    public static bool LoadFromXML(XmlDocument xmlDoc, string fileName, int level) {
        XmlNodeList l_existingTables = xmlDoc.GetElementsByTagName("loot");
        List<Tuple<LootTable, float>> includedTables = new List<Tuple<LootTable, float>>();
        bool containsWeightedTable = false;


        if (l_existingTables != null) {
            foreach (XmlNode child in l_existingTables) {
                string name = string.Empty;
                int minItems = 0;
                int maxItems = 0;
                float tableChance = 1.0f;
                // These are reused across elements, so each loot element starts with no includes
                // and no weighting.
                containsWeightedTable = false;
                includedTables.Clear();


                foreach (XmlAttribute attr in child.Attributes) {
                    if (attr.Name == "group") {
                        name = attr.InnerText;
                    } else if (attr.Name == "minLoot") {
                        minItems = int.Parse(attr.InnerText);
                    }
                    else if (attr.Name == "maxLoot")
                    {
                        maxItems = int.Parse(attr.InnerText);
                    }
                    else if (attr.Name == "chance")
                    {
                        tableChance = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
                    }
                }

                if (name.Length == 0) {
                    continue;
                }

                LootTable parentTable = new LootTable(name, minItems, maxItems, tableChance);

                XmlNodeList children = child.ChildNodes;
                foreach (XmlNode node in children)
                {
                    if (node.Name == "quality") {
                        parentTable.ParseQualityTable(node);
                    }
                    else if (node.Name == "include")
                    {
                        //Weight of the included table.
                        float iweight = -1;

                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            if (attr.Name == "weight")
                            {
                                iweight = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
                            }
                        }

                        //Doing out checks for valid setting here
                        if(containsWeightedTable && iweight <= 0)
                        {
                            Debug.LogError("MISSING INCLUDE WEIGHT ON A LOOT TABLE(" + name + "! Either you use them or not, can't mix two systems! (table skipped)");
                            continue;
                        }
                        else if(iweight > 0)
                        {
                            containsWeightedTable = true;
                        }

                        // The lookup happens at parse time, so the included table has to be added
                        // to the handler before this element is read; otherwise an error is logged
                        // and the include is dropped.
                        LootTable included = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable(node.InnerText);
                        if (included != null) {
                            includedTables.Add(new Tuple<LootTable, float>(included, iweight));
                        } else {
                            Debug.LogError("Loot table '" + node.InnerText + "' was not found!");
                        }
                    } else if (node.Name == "tableitem") {
                        Loot item = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(node.InnerText);
                        if (item != null) {
                            // The weight comes from the first attribute of the tableitem, whatever
                            // its name.
                            parentTable.table.Add(item, float.Parse(node.Attributes[0].InnerText, CultureInfo.InvariantCulture));
                        }
                    }
                }

                /*
                    We summarize all the weights of included tables VS the owning table.
                    The weights are calculated to the exact chances by the size of the loot tables
                    so each item from any loot table has the same chance to appear since we drop only one
                    single item.
                */

                float overallWeightSums = 0.0f;
                foreach (Tuple<LootTable, float> includedTable in includedTables)
                {
                    overallWeightSums += includedTable.Item2;
                }

                foreach (Tuple<LootTable, float> includedTable in includedTables) {
                    foreach (var kv in includedTable.Item1.table.itemArray) {
                        if (containsWeightedTable == true)
                        {
                            //Calculate the weight based on the sums and the count of the included loot tables
                            float weight = kv.weight * ((includedTable.Item2 / overallWeightSums) / includedTable.Item1.table.Count);

                            // An include that kept the −1 weight yields a negative value here, so
                            // its items are left out.
                            if(weight < 0)
                            {
                                Debug.LogError("yhyy");
                                continue;
                            }

                            parentTable.table.Add(kv.item, weight);
                        }
                        else
                            parentTable.table.Add(kv.item, kv.weight);
                    }
                }

                // Sums are recalculated after all additions, and draws are limited to items whose
                // minimum item level is at most the load level.
                parentTable.table.CalculateWeightSums();
                parentTable.table.SetRandomCondition(x => x.minILvl <= level);

                MonoSingletonMultiScene<LootTableHandler>.instance.AddLootTable(parentTable);
            }
        }

        return true;
    }

    /// <summary>
    /// Quality attributes left out of the node stay at 0, and unknown attribute names are ignored.
    /// </summary>
    private void ParseQualityTable(XmlNode table) {
        float qpoor = 0.0f;
        float qcom = 0.0f;
        float qunc = 0.0f;
        float qex = 0.0f;
        float qrare = 0.0f;
        float qepic = 0.0f;
        float qart = 0.0f;
        float qleg = 0.0f;
        float quult = 0.0f;

        foreach (XmlAttribute attr in table.Attributes) {
            if (attr.Name == "poor") {
                qpoor = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "common") {
                qcom = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "uncommon") {
                qunc = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "exceptional") {
                qex = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "rare") {
                qrare = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "epic") {
                qepic = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "artifact") {
                qart = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "legendary") {
                qleg = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            } else if (attr.Name == "ultimate") {
                quult = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
            }
        }
        qualityTable = new QualityTable(qpoor, qcom, qunc, qex, qrare, qepic, qart, qleg, quult);
    }

    /// <summary>
    /// Passing null removes any filter instead of setting one.
    /// </summary>
    public void SetItemCondition(System.Predicate<Loot> condition) {
        if (condition != null) {
            table.SetRandomCondition(condition);
        } else {
            table.ResetRandomCondition();
        }
    }

    /// <summary>
    /// Draws straight from the weighted list with no check for an empty table.
    /// </summary>
    public Loot GetRandomItem() {
        return table.GetRandom();
    }

    public Loot GetRandomItem(System.Predicate<Loot> condition)
    {
        if (table.GetItemCount() == 0)
        {
            return null;
        }

        // The do-while runs once before the first test and then while tries-- > 0 succeeds, so it
        // draws up to 21 times before giving up with null.
        int tries = 20;
        do
        {
            Loot item = table.GetRandom();
            if (condition(item) == true)
            {
                return item;
            }
        } while (tries-- > 0);

        return null;
    }

    public int GetItemCount() {
        // Unity's integer Random.Range excludes its maximum, hence the +1; min 1 and max 3 give 1,
        // 2 or 3.
        return Random.Range(minLoot, maxLoot + 1);
    }

    public bool WillDropItems() {
        float rollChance = chance;

        // The boosts apply only when this instance is not a client; for example, chance 0.5 with
        // an armory and a 0.2 multiplier becomes 0.5 × 1.1 × 1.2 = 0.66.
        if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.HasAnyoneArmory)
            {
                rollChance *= 1.1f;
            }
            rollChance *= (1 + MonoSingleton<LandingPartyHandler>.instance.totalLootDropChanceIncreaseMultiplier);
        }

        return Utils.FlipCoin(rollChance);
    }
}
