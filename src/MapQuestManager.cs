/*
 * Loads quest text, quest item rules and environment sample definitions from XML, then answers
 * queries about them. ParseXml picks one of two loaders by the document's root element name. Each
 * loader returns early once its collection holds data, so only the first document of each kind is
 * read. While loading, UpdateLanguageReference gives elements a StringTabKey attribute, and the
 * quest item loader writes its file back when it added any key. The GetRandom methods pick text by
 * quest type and enemy group, falling back to the "generic" group, and the other queries filter
 * items and samples by zone and room type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using Extensions;

public class MapQuestManager : DataHandler<MapQuestManager>
{
    /// <summary>
    /// Quest name entry. The loader sets stringKey after construction, and it stays null when
    /// UpdateLanguageReference returns no key. type and enemyGroup are the keys that
    /// GetRandomQuestName filters on.
    /// </summary>
    public class MapQuestNameText
    {
        public string stringKey;
        public string questName;
        public MapQuestType type;
        public string enemyGroup;

        public MapQuestNameText(string questName, MapQuestType type, string enemyGroup)
        {
            this.questName = questName;
            this.type = type;
            this.enemyGroup = enemyGroup;
        }
    }

    /// <summary>
    /// Description entry with the same layout as MapQuestNameText, matched by
    /// GetRandomQuestDescription.
    /// </summary>
    public class MapQuestDescriptionText
    {
        public string stringKey;
        public string questDescription;
        public MapQuestType type;
        public string enemyGroup;
        public MapQuestDescriptionText(string questDescription, MapQuestType type, string enemyGroup)
        {
            this.questDescription = questDescription;
            this.type = type;
            this.enemyGroup = enemyGroup;
        }
    }

    /// <summary>
    /// Completion message entry with the same layout, matched by GetRandomQuestCompletionMessage.
    /// </summary>
    public class MapQuestCompletionText
    {
        public string stringKey;
        public string questCompletionMessage;
        public MapQuestType type;
        public string enemyGroup;
        public MapQuestCompletionText(string questCompletionMessage, MapQuestType type, string enemyGroup)
        {
            this.questCompletionMessage = questCompletionMessage;
            this.type = type;
            this.enemyGroup = enemyGroup;
        }
    }

    /// <summary>
    /// Sub-kinds of random text. ScannableHotspotDescription is also the default when a
    /// QuestRandomText element has no type attribute.
    /// </summary>
    public enum MapQuestRandomTextType
    {
        ScannableHotspotDescription
    }

    /// <summary>
    /// Random text entry, which also needs textType to match on lookup. The loader always sets its
    /// stringKey to null, because UpdateLanguageReference has no case for QuestRandomText elements.
    /// </summary>
    public class MapQuestRandomText
    {
        public string stringKey;
        public string randomText;
        public MapQuestType type;
        public string enemyGroup;
        public MapQuestRandomTextType textType;

        public MapQuestRandomText(string randomText, MapQuestType type, string enemyGroup, MapQuestRandomTextType textType)
        {
            this.randomText = randomText;
            this.type = type;
            this.enemyGroup = enemyGroup;
            this.textType = textType;
        }
    }

    /// <summary>
    /// Where a sample may appear. Both lists are de-duplicated at load time. An empty list never
    /// matches on its side in GetValidEnvironmentSampleDefinitions, so a definition with both lists
    /// empty is never returned.
    /// </summary>
    public class EnvironmentSampleDefinition
    {
        public string name;
        public string nameStringKey;
        public string prefabName;
        public List<OutsideZoneType> outsideZoneTypes = new List<OutsideZoneType>();
        public List<InsideRoomType> insideRoomTypes = new List<InsideRoomType>();
    }

    
    /// <summary>
    /// Filled in document order by LoadQuestNamesAndDescriptionsFromXML. A non-empty questNames is
    /// what tells that loader the texts are already loaded.
    /// </summary>
    public List<MapQuestNameText> questNames = new List<MapQuestNameText>();
    public List<MapQuestDescriptionText> questDescriptions = new List<MapQuestDescriptionText>();
    public List<MapQuestCompletionText> questCompletionTexts = new List<MapQuestCompletionText>();

    public List<MapQuestRandomText> questRandomTexts = new List<MapQuestRandomText>();

    // This is a dictionary of item names, and what enemyGroups they are allowed to appear for
    public Dictionary<string, List<string>> enemyQuestItemNames = new Dictionary<string, List<string>>();

    /// <summary>
    /// Gets one template per QuestItem element, including elements whose name was not added to
    /// enemyQuestItemNames.
    /// </summary>
    public List<QuestMiscItem> RandomQuestItemTemplates = new List<QuestMiscItem>();

    // This is a dictionary of environment sample names, and information about when they are valid
    public Dictionary<string, EnvironmentSampleDefinition> EnvironmentSampleDefinitions = new Dictionary<string, EnvironmentSampleDefinition>();

    private static Dictionary<string, int> bld;
    /// <summary>
    /// Set to true by UpdateLanguageReference whenever it adds a StringTabKey attribute, and reset
    /// at the start of each loader.
    /// </summary>
    private bool saveToo;

    /// <summary>
    /// Receives a parsed document and its file name, and returns at once when the document has no
    /// root element.
    /// </summary>
    protected override void ParseXml(XmlDocument xmlDoc, string fileName)
    {
        if (xmlDoc.DocumentElement == null)
        {
            return;
        }

        // A root named QuestItems holds quest items and environment samples. A root named
        // MapQuestTexts holds quest text. Any other root is ignored.
        if (xmlDoc.DocumentElement.Name == "QuestItems")
        {
            LoadEnemyQuestItemsFromFile(xmlDoc, fileName);
        }
        else if (xmlDoc.DocumentElement.Name == "MapQuestTexts")
        {
            LoadQuestNamesAndDescriptionsFromXML(xmlDoc, fileName);
        }
    }

    private void LoadEnemyQuestItemsFromFile(XmlDocument doc, string fileName)
    {
        // we don't need to load this twice, since it is all static data
        if (enemyQuestItemNames.Count > 0)
        {
            // A second QuestItems document is skipped completely, environment samples included, as
            // soon as any quest item name is loaded.
            return;
        }

        saveToo = false; // make sure we don't save to XML needlessly
        XmlElement documentElement = doc.DocumentElement;
        if (documentElement != null)
        {
            // Loading Quest Items
            foreach (XmlElement questItemNode in documentElement.ChildNodes.OfType<XmlElement>())
            {
                // The key is computed for every child element before its name is checked. Elements
                // other than QuestItem and EnvironmentSample get null and are then ignored.
                string stringKey = UpdateLanguageReference(questItemNode);

                if (questItemNode.Name == "QuestItem")
                {
                    List<string> validEnemies = new List<string>();
                    string name = null;
                    // Icon used when the element has no iconName attribute.
                    string iconName = "misc_neural_interface";

                    foreach (XmlAttribute att in questItemNode.Attributes)
                    {
                        if (att.Name == "enemyGroups")
                        {
                            // Example: enemyGroups="a, b" splits into "a" and " b", and trimming
                            // gives the list ["a","b"].
                            string[] enemies = att.InnerText.Split(new[] { ',' });
                            foreach (string e in enemies)
                            {
                                validEnemies.Add(e.Trim());
                            }
                        }
                        if (att.Name == "name")
                        {
                            name = att.Value;
                        }
                        if (att.Name == "iconName")
                        {
                            iconName = att.Value;
                        }
                    }

                    // An entry needs at least one group and a name. If the same name appears
                    // again, the first entry is kept and later ones are dropped.
                    if (validEnemies.Count > 0 && name != null && !enemyQuestItemNames.ContainsKey(name))
                    {
                        enemyQuestItemNames.Add(name, validEnemies);
                    }

                    // Add to RandomQuestItemTemplates
                    QuestMiscItem templateItem = new QuestMiscItem(name, iconName, 1.0f, 1, 1.0f, MiscItemType.questItem, "lol", false, new QualityTable(ItemQuality.uncommon), null);
                    // The template's name key is the StringTabKey from UpdateLanguageReference. It
                    // is null when the element has no name attribute.
                    templateItem.SetStringKeyForName(stringKey);

                    RandomQuestItemTemplates.Add(templateItem);
                }

                if (questItemNode.Name == "EnvironmentSample")
                {
                    EnvironmentSampleDefinition definition = new EnvironmentSampleDefinition();
                    foreach (XmlAttribute att in questItemNode.Attributes)
                    {
                        if (att.Name == "name")
                        {
                            definition.name = att.Value;
                        }
                        if (att.Name == "nameStringKey")
                        {
                            definition.nameStringKey = att.Value;
                        }
                        if (att.Name == "prefabName")
                        {
                            definition.prefabName = att.Value;
                        }
                        if (att.Name == "insideRoomTypes")
                        {
                            string[] types = att.InnerText.Split(new[] { ',' });
                            foreach (string t in types)
                            {
                                try
                                {
                                    // Enum.Parse is case-sensitive here. A token it cannot parse
                                    // throws, is caught below, is logged, and is skipped while the
                                    // rest of the list is still read. For "A, Bogus", A is kept
                                    // and Bogus is logged.
                                    InsideRoomType type = (InsideRoomType)System.Enum.Parse(typeof(InsideRoomType), t.Trim());
                                    if (!definition.insideRoomTypes.Contains(type))
                                    {
                                        definition.insideRoomTypes.Add(type);
                                    }
                                }
                                catch
                                {
                                    Debug.Log("Unable to parse InsideRoomType from '" + t + "'");
                                }
                            }
                        }
                        if (att.Name == "outsideZoneTypes")
                        {
                            string[] types = att.InnerText.Split(new[] { ',' });
                            foreach (string t in types)
                            {
                                try
                                {
                                    // Same per-token parsing, de-duplication and logging as
                                    // insideRoomTypes, done against OutsideZoneType.
                                    OutsideZoneType type = (OutsideZoneType)System.Enum.Parse(typeof(OutsideZoneType), t.Trim());
                                    if (!definition.outsideZoneTypes.Contains(type))
                                    {
                                        definition.outsideZoneTypes.Add(type);
                                    }
                                }
                                catch
                                {
                                    Debug.Log("Unable to parse OutsideZoneType from '" + t + "'");
                                }
                            }
                        }
                    }
                    
                    // Both name and prefabName must be present. When a name repeats, the earlier
                    // definition is kept.
                    if (!string.IsNullOrEmpty(definition.name) && 
                        !string.IsNullOrEmpty(definition.prefabName) &&
                        !EnvironmentSampleDefinitions.ContainsKey(definition.name))
                    {
                        EnvironmentSampleDefinitions.Add(definition.name, definition);
                    }

                }
            }
        }
        // The file is written back only when at least one StringTabKey was added during this load.
        // The Language reverse dictionary is saved with it so the keys stay in step.
        if (saveToo)
        {
            doc.Save(fileName);
            Language.SaveReverseDictionary();
        }
    }

    /* Updates the language string id fields for any quest strings or item names
     * 
     * Adds 'StringTabKey=' to any destibution variations that dont have it. The idea is to make
     * it easier for any potential translators to replace the text. 
     */
    private string UpdateLanguageReference(XmlElement element)
    {
        if (element == null)
        {
            return null;
        }

        // QuestItem and EnvironmentSample elements use their name attribute as the source text.
        // The three quest text elements use their inner text. An existing StringTabKey is returned
        // unchanged. Any other element, QuestRandomText included, gets null.
        switch (element.Name)
        {
            case "QuestItem":
            case "EnvironmentSample":
                if (!element.HasAttribute("name"))
                {
                    return null;
                }
                string name = element.GetAttribute("name");
                if (!element.HasAttribute("StringTabKey"))
                {
                    // The new key is whatever Language.AddToReverseDictionary returns for the
                    // source text. Setting saveToo makes the quest item loader persist the updated
                    // element.
                    string stringKey = Language.AddToReverseDictionary(name);
                    element.SetAttribute("StringTabKey", stringKey);
                    saveToo = true;
                    return stringKey;
                }
                return element.GetAttribute("StringTabKey");
            case "QuestName":
            case "QuestDescription":
            case "QuestCompletionMessage":
                if (!element.HasAttribute("StringTabKey"))
                {
                    string stringKey = Language.AddToReverseDictionary(element.InnerText);
                    element.SetAttribute("StringTabKey", stringKey);
                    saveToo = true;
                    return stringKey;
                }
                return element.GetAttribute("StringTabKey");
        }
        return null;
    }

    /// <summary>
    /// Expected layout: root, then one element per enemy group, then one element per quest type,
    /// then the text elements. The groups and types come from element names, not attributes.
    /// </summary>
    private void LoadQuestNamesAndDescriptionsFromXML(XmlDocument doc, string fileName)
    {
        // The texts are treated as loaded once any quest name exists. A later MapQuestTexts
        // document is then skipped.
        if (questNames.Count > 0)
        {
            return;
        }

        saveToo = false; // Don't save automatically
        XmlElement documentElement = doc.DocumentElement;

        if (documentElement != null)
        {
            foreach (XmlElement enemyGroupNode in documentElement.ChildNodes.OfType<XmlElement>())
            {
                // The element name itself is the enemy group, for example "generic", which the
                // lookups use as their fallback.
                string enemyGroup = enemyGroupNode.Name;
                
                // read in all the values from this node
                foreach (XmlElement questTypeNode in enemyGroupNode.ChildNodes.OfType<XmlElement>())
                {
                    // There is no try/catch here. An element name that is not a MapQuestType
                    // throws out of the loader and leaves the lists partly filled.
                    MapQuestType questType = (MapQuestType)System.Enum.Parse(typeof(MapQuestType), questTypeNode.Name);

                    foreach (XmlElement distribution in questTypeNode.ChildNodes.OfType<XmlElement>())
                    {
                        // Keys added here change only the in-memory document. Unlike the quest
                        // item loader, this method does not write the file back.
                        string stringKey = UpdateLanguageReference(distribution);

                        if (distribution.Name == "QuestName")
                        {
                            MapQuestNameText mqnt = new MapQuestNameText(distribution.InnerText, questType, enemyGroup);
                            mqnt.stringKey = stringKey;
                            questNames.Add(mqnt);
                        }

                        if (distribution.Name == "QuestDescription")
                        {
                            MapQuestDescriptionText mqdt = new MapQuestDescriptionText(distribution.InnerText, questType, enemyGroup);
                            mqdt.stringKey = stringKey;
                            questDescriptions.Add(mqdt);
                        }

                        if (distribution.Name == "QuestCompletionMessage")
                        {
                            MapQuestCompletionText mqct = new MapQuestCompletionText(distribution.InnerText, questType, enemyGroup);
                            mqct.stringKey = stringKey;
                            questCompletionTexts.Add(mqct);
                        }

                        if (distribution.Name == "QuestRandomText")
                        {
                            // Default text type when there is no type attribute. An unknown type
                            // value makes Enum.Parse throw.
                            MapQuestRandomTextType textType = MapQuestRandomTextType.ScannableHotspotDescription;
                            if (distribution.HasAttribute("type"))
                            {
                                textType = (MapQuestRandomTextType)System.Enum.Parse(typeof(MapQuestRandomTextType), distribution.GetAttribute("type"));
                            }
                            MapQuestRandomText mqrt = new MapQuestRandomText(distribution.InnerText, questType, enemyGroup, textType);
                            mqrt.stringKey = stringKey;
                            questRandomTexts.Add(mqrt);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects the names matching questType and, unless enemyGroup is null, that exact group, then
    /// picks one through the GetRandom extension. If none match, it retries once with "generic",
    /// and if that also finds none it returns a fixed placeholder. Example: with group "x" having
    /// no names but "generic" having two, the recursive call returns one of the two.
    /// </summary>
    public string GetRandomQuestName(MapQuestType questType, string enemyGroup = null)
    {
        List<MapQuestNameText> tempList = new List<MapQuestNameText>();

        foreach (MapQuestNameText mqnt in questNames)
        {
            if (mqnt.type == questType)
            {
                if (enemyGroup == null || mqnt.enemyGroup == enemyGroup)
                {
                    tempList.Add(mqnt);
                }
            }
        }

        if (tempList.Count == 0)
        {
            string defaultText = null;
            // Recursion stops after one level, because the "generic" call does not retry.
            if (enemyGroup != "generic")
            {
                defaultText = GetRandomQuestName(questType, "generic");
            }

            return defaultText == null ? "Default MapQuest Name" : defaultText;
        }

        return tempList.GetRandom().questName;
    }

    /// <summary>
    /// Same filter and fallback as GetRandomQuestName, applied to descriptions. A null group
    /// matches every group.
    /// </summary>
    public string GetRandomQuestDescription(MapQuestType questType, string enemyGroup)
    {
        List<MapQuestDescriptionText> tempList = new List<MapQuestDescriptionText>();

        foreach (MapQuestDescriptionText mqnt in questDescriptions)
        {
            if (mqnt.type == questType)
            {
                if (enemyGroup == null || mqnt.enemyGroup == enemyGroup)
                {
                    tempList.Add(mqnt);
                }
            }
        }

        if (tempList.Count == 0)
        {
            string defaultText = null;
            if (enemyGroup != "generic")
            {
                defaultText = GetRandomQuestDescription(questType, "generic");
            }

            return defaultText == null ? "Default MapQuest Description" : defaultText;
        }

        return tempList.GetRandom().questDescription;
    }

    /// <summary>
    /// Same filter and fallback, applied to completion messages.
    /// </summary>
    public string GetRandomQuestCompletionMessage(MapQuestType questType, string enemyGroup)
    {
        List<MapQuestCompletionText> tempList = new List<MapQuestCompletionText>();

        foreach (MapQuestCompletionText mqnt in questCompletionTexts)
        {
            if (mqnt.type == questType)
            {
                if (enemyGroup == null || mqnt.enemyGroup == enemyGroup)
                {
                    tempList.Add(mqnt);
                }
            }
        }

        if (tempList.Count == 0)
        {
            string defaultText = null;
            if (enemyGroup != "generic")
            {
                defaultText = GetRandomQuestCompletionMessage(questType, "generic");
            }

            return defaultText == null ? "Default MapQuest Completion Message" : defaultText;
        }

        return tempList.GetRandom().questCompletionMessage;
    }

    /// <summary>
    /// Like the other lookups, but textType must also match. The fallback to "generic" keeps the
    /// same textType, so text of another type is never returned.
    /// </summary>
    public string GetRandomQuestRandomText(MapQuestType questType, string enemyGroup, MapQuestRandomTextType textType)
    {
        List<MapQuestRandomText> tempList = new List<MapQuestRandomText>();
        
        foreach (MapQuestRandomText mqrt in questRandomTexts)
        {
            if (mqrt.type == questType)
            {
                // if we specify an enemy group we'll match against the exact enemy group, otherwise get anything available
                // the random text type always has to match
                if ((enemyGroup == null || mqrt.enemyGroup == enemyGroup) && mqrt.textType == textType)
                {
                    tempList.Add(mqrt);
                }
            }
        }

        if (tempList.Count == 0)
        {
            string defaultText = null;
            if (enemyGroup != "generic")
            {
                defaultText = GetRandomQuestRandomText(questType, "generic", textType);
            }

            return defaultText == null ? "Default Mapquest random text" : defaultText;
        }

        return tempList.GetRandom().randomText;
    }

    /// <summary>
    /// With no arguments, returns every quest item name. Otherwise returns the names whose allowed
    /// groups include at least one of the given groups. The order follows the dictionary's
    /// enumeration.
    /// </summary>
    public List<string> GetAllQuestItemNames(params string[] enemyGroups)
    {
        List<string> itemNames = new List<string>();
        foreach (KeyValuePair<string, List<string>> pair in enemyQuestItemNames)
        {
            if (enemyGroups.Length == 0)
            {
                itemNames.Add(pair.Key);
            }
            else
            {
                foreach(string enemyGroup in enemyGroups)
                {
                    if (pair.Value.Contains(enemyGroup))
                    {
                        itemNames.Add(pair.Key);
                        // Stopping at the first match keeps each item name in the list once, even
                        // when several given groups match.
                        break;
                    }
                }
            }
        }

        return itemNames;
    }

    /// <summary>
    /// Returns an empty list for an empty or unknown item name. Otherwise returns the enemy groups
    /// that Utils.DoesEnemyTypeSpawnInMap accepts for the given zone and room.
    /// </summary>
    public List<string> GetValidEnemyTypesForQuestItem(string itemName, OutsideZoneType zoneType, InsideRoomType bunkerType, string enemyGroup = null)
    {
        List<string> validEnemies = new List<string>();
        if (string.IsNullOrEmpty(itemName) || !enemyQuestItemNames.ContainsKey(itemName))
        {
            return validEnemies;
        }

        // An explicit group is only checked for spawning in the map. It is not checked against the
        // item's allowed group list.
        if (enemyGroup != null)
        {
            if (Utils.DoesEnemyTypeSpawnInMap(enemyGroup, zoneType, bunkerType))
            {
                validEnemies.Add(enemyGroup);
            }
        }
        else
        {
            foreach (string enemy in enemyQuestItemNames[itemName])
            {
                if (Utils.DoesEnemyTypeSpawnInMap(enemy, zoneType, bunkerType))
                {
                    validEnemies.Add(enemy);
                }
            }
        }

        return validEnemies;
    }

    /// <summary>
    /// A definition matches when either of its lists contains the given type. The two special
    /// values below act as wildcards.
    /// </summary>
    public List<EnvironmentSampleDefinition> GetValidEnvironmentSampleDefinitions(OutsideZoneType zoneType, InsideRoomType bunkerType)
    {
        List<EnvironmentSampleDefinition> validDefinitions = new List<EnvironmentSampleDefinition>();

        foreach (KeyValuePair<string, EnvironmentSampleDefinition> kp in EnvironmentSampleDefinitions)
        {
            EnvironmentSampleDefinition def = kp.Value;
            
            if (def.insideRoomTypes.Contains(bunkerType) || def.outsideZoneTypes.Contains(zoneType))
            {
                validDefinitions.Add(def);
            }
            else if (bunkerType == InsideRoomType.any && def.insideRoomTypes.Count > 0)
            {
                // InsideRoomType.any accepts any definition that has at least one inside room
                // type.
                validDefinitions.Add(def);
            }
            else if (zoneType == OutsideZoneType.numTypes && def.outsideZoneTypes.Count > 0)
            {
                // OutsideZoneType.numTypes likewise accepts any definition that has at least one
                // outside zone type.
                validDefinitions.Add(def);
            }
        }

        return validDefinitions;
    }

    /// <summary>
    /// A collectible with an enemyType is decided only by whether that enemy spawns in the map.
    /// Otherwise its item must be known, and at least one of the item's allowed groups must spawn
    /// there.
    /// </summary>
    public bool CanQuestItemBeSpawnedInMap(EventQuest.Collectible collectible, OutsideZoneType zoneType, InsideRoomType bunkerType)
    {
        if (!string.IsNullOrEmpty(collectible.enemyType))
        {
            return Utils.DoesEnemyTypeSpawnInMap(collectible.enemyType, zoneType, bunkerType);
        }

        if (string.IsNullOrEmpty(collectible.itemName) || !enemyQuestItemNames.ContainsKey(collectible.itemName))
        {
            return false;
        }

        foreach (string enemy in enemyQuestItemNames[collectible.itemName])
        {
            if (Utils.DoesEnemyTypeSpawnInMap(enemy, zoneType, bunkerType))
            {
                return true;
            }
        }

        return false;
    }
}
