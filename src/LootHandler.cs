/*
 * Loads item templates from XML loot files into a name-keyed dictionary and per-category lists,
 * and serves lookups and random picks from them. Awake, on the singleton instance only, creates
 * the collections. LoadFiles then builds the static empty placeholder items and the credits
 * template, runs the base loader, and finally, when LoadThings is set, merges the map's random
 * quest item templates. ParseXml reads each <loot> element: first the shared base flags, then a
 * branch chosen by the <type> text builds a weapon, armor, helmet, tool or misc item, registers it
 * and attaches its on-event actions. For lootlist.xml it also assigns string-table keys to names
 * and descriptions, and writes the file back when any key is new.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System;
using System.Reflection;
using System.Linq;
using System.Globalization;
using Extensions;

/// <summary>
/// Every registration path (ParseXml, AddQuestItemToLists and CreateCreditsTemplate) adds a
/// template to lootTemplateList, lootNameList and lootList together. This keeps lookups by name and
/// random picks over all loot in step.
/// </summary>
public class LootHandler : DataHandler<LootHandler> {

	/// <summary>
	/// When false, LoadFiles skips merging MapQuestManager's random quest item templates; the XML
	/// files themselves are still loaded.
	/// </summary>
	public bool LoadThings = true;

    /** A list of data about Loot that can be fetched based on Loot names */
    private Dictionary<string, Loot> lootTemplateList;

    /// <summary>
    /// Holds every registered template in load order. It is the fallback pool for GetRandomTemplate
    /// and the only pool GetTemplates searches. The lists below split it by item kind, and each has
    /// a matching name list.
    /// </summary>
    private List<Loot> lootList;
    private List<Loot> weaponList;
    private List<Loot> armorList;
    private List<Loot> helmetList;
    private List<Loot> toolList;
    /// <summary>
    /// Holds every misc subtype built by ParseXml and every quest item added later, but not the
    /// credits template. Credits appear only in the all-loot lists and miscNameList.
    /// </summary>
    private List<Loot> miscList;
    private List<Loot> alienMiscList;
    private List<Loot> fuelPacketMiscList;
    private List<Loot> matterPacketMiscList;
    private List<Loot> questItemMiscList;
    private List<Loot> consumableMiscList;
    private List<Loot> shipDefenceMiscList;
    private List<Loot> shipConsumableMiscList;

    /// <summary>
    /// Names are stored in the same order as lootList. Unlike miscList, miscNameList also includes
    /// the credits name.
    /// </summary>
    private List<string> lootNameList;
    private List<string> weaponNameList;
    private List<string> armorNameList;
    private List<string> helmetNameList;
    private List<string> toolNameList;
    private List<string> miscNameList;
    private List<string> alienMiscNameList;
    private List<string> fuelPacketMiscNameList;
    private List<string> matterPacketMiscNameList;
    private List<string> questItemMiscNameList;
    private List<string> consumableMiscNameList;
    private List<string> shipDefenceMiscNameList;
    private List<string> shipConsumableMiscNameList;
    private List<LootItem> lootableItemList;

    /// <summary>
    /// Returns the list itself rather than a copy, so callers share and can change the same list
    /// object.
    /// </summary>
    public List<LootItem> lootableItems { get { return lootableItemList; } }

    /// <summary>
    /// Raised by UpdateLanguageReference when a name or description gains a new StringTabKey. It is
    /// reset at the start of every ParseXml call, so it reflects only the document being parsed.
    /// </summary>
    private bool saveAfterLoading = false;

    /// <summary>
    /// Collections are created only when the base reports this object as the instance. On any other
    /// copy they stay null, so every other method here assumes it runs on the instance.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        if(isInstance) {
            lootTemplateList = new Dictionary<string, Loot>();
            lootList = new List<Loot>();
            weaponList = new List<Loot>();
            armorList = new List<Loot>();
            helmetList = new List<Loot>();
            toolList = new List<Loot>();
            miscList = new List<Loot>();
            alienMiscList = new List<Loot>();
            fuelPacketMiscList = new List<Loot>();
            matterPacketMiscList = new List<Loot>();
            questItemMiscList = new List<Loot>();
            consumableMiscList = new List<Loot>();
            shipDefenceMiscList = new List<Loot>();
            shipConsumableMiscList = new List<Loot>();
            lootNameList = new List<string>();
            weaponNameList = new List<string>();
            armorNameList = new List<string>();
            helmetNameList = new List<string>();
            toolNameList = new List<string>();
            miscNameList = new List<string>();
            alienMiscNameList = new List<string>();
            fuelPacketMiscNameList = new List<string>();
            matterPacketMiscNameList = new List<string>();
            questItemMiscNameList = new List<string>();
            consumableMiscNameList = new List<string>();
            shipDefenceMiscNameList = new List<string>();
            shipConsumableMiscNameList = new List<string>();
            lootableItemList = new List<LootItem>();
        }
    }
    
    /// <summary>
    /// The order matters. The empty placeholders and the credits template exist before any file is
    /// parsed. Map quest items come last, so AddQuestItemToLists can skip names already defined by
    /// the files. The credits entry goes in through Dictionary.Add, so this is meant to run once
    /// per instance; a second run would throw on the repeated credits name.
    /// </summary>
    public override void LoadFiles() {
        CreateEmptyInventoryItems();
        CreateCreditsTemplate();
        base.LoadFiles();

        // Map needs to be loaded first, always, so quest items can get added
        if(LoadThings) {
            // AddQuestItemToLists logs and skips a name that is already registered instead of
            // throwing, so one clash does not stop the remaining quest items from loading.
            foreach(QuestMiscItem item in MapQuestManager.instance.RandomQuestItemTemplates) {
                AddQuestItemToLists(item);
            }
        }
    }

	/// <summary>
	/// Returns the string-table key for a &lt;name&gt; or &lt;description&gt; node and creates one
	/// when the node has none. The inner text is registered through
	/// Language.AddToReverseDictionary, the returned id is written back as a StringTabKey
	/// attribute, and saveAfterLoading is raised so ParseXml saves both the edited document and the
	/// dictionary. A null node, or any other element name, yields null. Example:
	/// &lt;name&gt;Rifle&lt;/name&gt; gets a new StringTabKey on its first load, and on later loads
	/// that attribute is read back instead.
	/// </summary>
	private string UpdateLanguageReference(XmlNode node)
	{
		string id = null;
		if (node == null)
			return id;
		switch (node.Name)
		{
			case "name":
			case "description":
				// The cast relies on name and description nodes being elements, which holds for
				// nodes matched by element name.
				XmlElement element = node as XmlElement;
				if (!element.HasAttribute("StringTabKey"))
				{
					id = Language.AddToReverseDictionary(node.InnerText);
					element.SetAttribute("StringTabKey", id);
					saveAfterLoading = true;
				}
				else
				{
					id = element.GetAttribute("StringTabKey");
				}
				break;
		}
		return id;
	}

    /// <summary>
    /// Builds one template per &lt;loot&gt; element. The type branches are separate if statements,
    /// not else-if. The weapon test finds &lt;type&gt; anywhere among the children, while armor,
    /// helmet, tool and misc require &lt;type&gt; to be the very first child node, so a comment
    /// placed before it leaves the entry unbuilt. Names key the dictionary through Dictionary.Add,
    /// so a name already present throws ArgumentException and aborts the rest of the document. The
    /// clash can come from this file, an earlier file or the credits template.
    /// </summary>
    protected override void ParseXml(XmlDocument xmlDoc, string fileName) {
        saveAfterLoading = false;
        // GetElementsByTagName searches all descendants, so <loot> elements need not be direct
        // children of the root.
        XmlNodeList loot = xmlDoc.GetElementsByTagName("loot");

        if(loot != null) {
            foreach(XmlNode node in loot) {
                XmlNodeList contentSet = node.ChildNodes;
				// These keys stay null for every file other than lootlist.xml, and are still
				// passed on to SetStringKeyForName and SetStringKeyForDescription.
				string nameKey = null;
				string descriptionKey = null;

                //*****
                //BASE DATA LOADING
                //*****
                LootBaseData baseData = new LootBaseData();

                // bool.Parse accepts only "true" or "false", in any letter case and with
                // surrounding whitespace. Text such as "1" or "yes" throws and aborts the whole
                // document. Flags that are absent keep whatever LootBaseData starts with.
                XmlNode nodeLootBaseTradeable = contentSet.FindFirstChild(x => x.Name == "tradeable");
                if(nodeLootBaseTradeable != null) {
                    baseData.tradeable = bool.Parse(nodeLootBaseTradeable.InnerText);
                }

                XmlNode nodeLootBaseDestroyable = contentSet.FindFirstChild(x => x.Name == "destroyable");
                if(nodeLootBaseDestroyable != null) {
                    baseData.destroyable = bool.Parse(nodeLootBaseDestroyable.InnerText);
                }

                XmlNode nodeLootBaseSellable = contentSet.FindFirstChild(x => x.Name == "sellable");
                if(nodeLootBaseSellable != null) {
                    baseData.sellable = bool.Parse(nodeLootBaseSellable.InnerText);
                }
                
                XmlNode nodeLootBaseReplicable = contentSet.FindFirstChild(x => x.Name == "replicable");
                if(nodeLootBaseReplicable != null) {
                    baseData.replicable = bool.Parse(nodeLootBaseReplicable.InnerText);
                }

                XmlNode nodeLootBaseQDTExclude = contentSet.FindFirstChild(x => x.Name == "QDTExclude");
                if(nodeLootBaseQDTExclude != null) {
                    baseData.qdtExclude = bool.Parse(nodeLootBaseQDTExclude.InnerText);
                }

                //*****
				//ACTUAL DATA LOADING
				//*****
                XmlNode nodeLootTypeDescriptor = contentSet.FindFirstChild(x => x.Name == "type");
				XmlNode nodeLootName = contentSet.FindFirstChild(x => x.Name == "name");
				XmlNode nodeLootDescription = contentSet.FindFirstChild(x => x.Name == "description");

                // The comparison is exact and case-sensitive. Keys are assigned, and the file
                // rewritten, only when fileName is exactly "lootlist.xml".
                if (fileName == "lootlist.xml")
				{
					// Keys are taken before the type branches so that every item kind receives
					// them.
					nameKey = UpdateLanguageReference(nodeLootName);
					descriptionKey = UpdateLanguageReference(nodeLootDescription);
				}
				
                #region Load Weapons
		        // Each recognised child overwrites its local default, so if a tag repeats, the
		        // last one wins. Unknown tags are ignored here but still reach ParseActions below.
		        // Floats use the invariant culture, so "1.5" parses the same on any device locale.
		        if(nodeLootTypeDescriptor != null && nodeLootTypeDescriptor.InnerText == "weapon") { 
                    string name = string.Empty;
                    string icon = string.Empty;
                    string model = string.Empty;
                    float minDmg = 0;
                    float maxDmg = 0;
                    float fireDmg = 0;
                    float corrDmg = 0;
                    float radDmg = 0;
                    float fireRate = 1.0f;
                    float weaponRange = 0;
                    WeaponItem.Type weaponType = WeaponItem.Type.projectile;
                    WeaponItem.MeleeWeaponType meleeType = WeaponItem.MeleeWeaponType.none;
                    int clipSize = 0;
                    float warmupTime = 0.0f;
                    float reloadTime = 0.0f;
                    int maxClips = 0;
                    float weight = 0.0f;
                    bool equippable = true;
                    int minLevel = 1;
                    // A weapon without <basePrice> costs 777, unlike the 10 used as the default by
                    // the other item kinds.
                    float basePrice = 777;
                    bool twoHanded = false;
                    QualityTable qualityTable = null;
                    AreaDamageEffectProperties dmgEffect = null;

                    foreach(XmlNode item in contentSet) {
                        if(item.Name == "name") {
                            name = item.InnerText;
                        } else if(item.Name == "icon") {
                            icon = item.InnerText;
                        } else if(item.Name == "model") {
                            model = item.InnerText;
                        } else if(item.Name == "minDmg") {
                            minDmg = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "maxDmg") {
                            maxDmg = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "fireDmg") {
                            fireDmg = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "corrDmg") {
                            corrDmg = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "radDmg") {
                            radDmg = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "fireRate") {
                            fireRate = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "weaponRange") {
                            weaponRange = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "weaponType") {
                            weaponType = ParseWeaponType(item.InnerText);
                        } else if(item.Name == "meleeWeaponType") {
                            meleeType = ParseMeleeWeaponType(item.InnerText);
                        } else if(item.Name == "clipSize") {
                            // The int fields use int.Parse without a culture, so they follow the
                            // current culture's integer format, while the floats around them are
                            // culture-invariant.
                            clipSize = int.Parse(item.InnerText);
                        } else if(item.Name == "warmupTime") {
                            warmupTime = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "reloadTime") {
                            reloadTime = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "maxClips") {
                            maxClips = int.Parse(item.InnerText);
                        } else if(item.Name == "weight") {
                            weight = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "canBeEquipped") {
                            // This is an integer flag: any nonzero value, for example "2", means
                            // equippable. Text such as "true" throws FormatException.
                            equippable = (int.Parse(item.InnerText) != 0);
                        } else if(item.Name == "minLevel") {
                            minLevel = (int.Parse(item.InnerText));
                        } else if(item.Name == "basePrice") {
                            basePrice = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "twoHanded") {
                            // The same integer rule applies here: "0" means one-handed and any
                            // other integer means two-handed.
                            twoHanded = (int.Parse(item.InnerText) != 0);
                        } else if(item.Name == "quality") {
                            qualityTable = ParseQualityTable(item);
                        } else if(item.Name == "areaDamageEffect") {
                            // Area settings come from attributes on the <areaDamageEffect>
                            // element, not from child elements. Radius and angle are used only by
                            // a sector; width and height only by a rectangle.
                            string areaType = string.Empty;
                            float tickTime = 1.0f;
                            // tickDuration stays -1 when the attribute is absent, and tickTime
                            // stays 1. Both are passed unchanged to AreaDamageEffectProperties.
                            float tickDuration = -1;
                            float firstTickDelay = 0;
                            AreaDamageEffect.DamageArea area = null;
                            float w = 0;
                            float h = 0;
                            float range = 0;
                            float angle = 0;

                            foreach(XmlAttribute attrib in item.Attributes) {
                                if(attrib.Name == "areaType") {
                                    areaType = attrib.InnerText;
                                }
                                else if(attrib.Name == "tickTime") {
                                    tickTime = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
                                }
                                else if(attrib.Name == "tickDuration") {
                                    tickDuration = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
                                }
                                else if(attrib.Name == "firstTickDelay") {
                                    firstTickDelay = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
                                }
                                else if(attrib.Name == "radius") {
                                    range = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
                                }
                                else if(attrib.Name == "angle") {
                                    angle = float.Parse( attrib.InnerText, CultureInfo.InvariantCulture);
                                }
                                else if(attrib.Name == "width") {
                                    w = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
                                }
                                else if(attrib.Name == "height") {
                                    h = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
                                }

                            }

                            // Any areaType other than "sector" or "rectangle", including a missing
                            // one, leaves area null, yet a properties object is still built around
                            // it. Example: areaType="sector" radius="3" angle="90" gives a
                            // SectorArea at Vector2.zero with range 3 and angle 90.
                            if(areaType == "sector") {
                                area = new AreaDamageEffect.SectorArea(Vector2.zero, range, angle);
                            }
                            else if(areaType == "rectangle") {
                                // The rectangle is anchored at 0,0. For example, width="2"
                                // height="4" gives Rect(0, 0, 2, 4).
                                area = new AreaDamageEffect.RectangleArea(new Rect(0,0,w,h));
                            }

                            dmgEffect = new AreaDamageEffectProperties(area, tickTime, tickDuration, firstTickDelay);
                        }

                    }

                    // An entry with a model but no icon reuses the model string as its icon. With
                    // neither, both stay empty.
                    if(icon.Length == 0 && model.Length != 0)
                        icon = model;

                    // Arguments are positional, and many neighbouring parameters are floats. A
                    // swapped pair would still compile, so new fields must follow the
                    // constructor's order exactly.
                    WeaponItem newItem = new WeaponItem(name, icon, model, minDmg, maxDmg, fireDmg, corrDmg, radDmg, fireRate, weaponRange, weaponType, meleeType, clipSize, warmupTime, reloadTime, maxClips, weight, minLevel, basePrice, twoHanded, dmgEffect, equippable, qualityTable, baseData);
					newItem.SetStringKeyForName(nameKey);
					newItem.SetStringKeyForDescription(descriptionKey);

                    // The template is registered before its actions are attached. ParseActions
                    // then changes this same object, so the stored template ends up carrying them.
                    lootTemplateList.Add(name, newItem);
                    lootNameList.Add(name);
                    weaponNameList.Add(name);
                    lootList.Add(newItem);
                    weaponList.Add(newItem);

                    // Every child is offered to ParseActions, which ignores any child whose name
                    // does not start with 'o'.
                    foreach(XmlNode item in contentSet) {
                        ParseActions(item, newItem);
                    }
                }
                #endregion

                #region Load Armor
		        // Only node.FirstChild is tested, so <type>armor</type> must be the first child
		        // node of <loot>. Name and icon default to a single space, so an entry without
		        // <name> is registered under " ".
		        if(node.FirstChild.Name == "type" && node.FirstChild.InnerText == "armor") { 
                    string name = " ";
                    string icon = " ";
                    ArmorType armorType = ArmorType.none;
                    int sheetInd = 0;
                    int sheetNum = 0;
                    float armor = 0.0f;
                    float fireResist = 0.0f;
                    float radResist = 0.0f;
                    float corrosiveResist = 0.0f;
                    float weight = 0.0f;
                    int minLevel = 1;
                    float basePrice = 10.0f;
                    ModifiableStats secondaryStat = ModifiableStats.none;
                    QualityTable qualityTable = null;

                    foreach(XmlNode item in contentSet) {
                        if(item.Name == "name") {
                            name = item.InnerText;
                        } else if(item.Name == "icon") {
                            icon = item.InnerText;
                        } else if(item.Name == "model") {
                            // The sheet attributes on <model> are read by position: the first must
                            // be named sheetNum and the second sheetInd. Example: sheetNum="2"
                            // sheetInd="5" gives 2 and 5, but the same pair in the reverse order
                            // leaves both at 0.
                            if(item.Attributes[0].Name == "sheetNum") {
                                sheetNum = int.Parse(item.Attributes[0].InnerText);
                            }
                            if(item.Attributes[1].Name == "sheetInd") {
                                sheetInd = int.Parse(item.Attributes[1].InnerText);
                            }
                        } else if(item.Name == "armortype") {
                            armorType = ParseArmorType(item.InnerText);
                        } else if(item.Name == "armor") {
                            armor = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "secondaryStat") {
                            secondaryStat = ParseSecondaryStat(item.InnerText);
                        } else if(item.Name == "fireResistance") {
                            fireResist = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "radiationResistance") {
                            radResist = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "corrosionResistance") {
                            corrosiveResist = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "weight") {
                            weight = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "minLevel") {
                            minLevel = (int.Parse(item.InnerText));
                        } else if(item.Name == "basePrice") {
                            basePrice = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "quality") {
                            qualityTable = ParseQualityTable(item);
                        }
                    }

                    // The parsed armor value fills two constructor arguments, and equippable is
                    // fixed to true for every armor loaded from a file.
                    ArmorItem newItem = new ArmorItem(name, icon, armorType, sheetNum, sheetInd, armor, armor, fireResist, radResist, corrosiveResist, weight, minLevel, basePrice, secondaryStat, true, qualityTable, baseData);
					newItem.SetStringKeyForName(nameKey);
					newItem.SetStringKeyForDescription(descriptionKey);

                    lootTemplateList.Add(name, newItem);
                    lootNameList.Add(name);
                    armorNameList.Add(name);
                    lootList.Add(newItem);
                    armorList.Add(newItem);

                    foreach(XmlNode item in contentSet) {
                        ParseActions(item, newItem);
                    }
                }
                #endregion

                #region Load Helmets
                // Helmets follow the same layout as armor, without armortype or secondaryStat. The
                // first-child rule for <type> and the positional sheet attributes apply here too.
                if(node.FirstChild.Name == "type" && node.FirstChild.InnerText == "helmet") {
                    string name = " ";
                    string icon = " ";
                    int sheetInd = 0;
                    int sheetNum = 0;
                    float armor = 0.0f;
                    float fireResist = 0.0f;
                    float radResist = 0.0f;
                    float corrosiveResist = 0.0f;
                    float weight = 0.0f;
                    int minLevel = 1;
                    float basePrice = 10.0f;
                    QualityTable qualityTable = null;

                    foreach(XmlNode item in contentSet) {
                        if(item.Name == "name") {
                            name = item.InnerText;
                        } else if(item.Name == "icon") {
                            icon = item.InnerText;
                        } else if(item.Name == "model") {
                            if(item.Attributes[0].Name == "sheetNum") {
                                sheetNum = int.Parse(item.Attributes[0].InnerText);
                            }
                            if(item.Attributes[1].Name == "sheetInd") {
                                sheetInd = int.Parse(item.Attributes[1].InnerText);
                            }
                        } else if(item.Name == "armor") {
                            armor = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "fireResistance") {
                            fireResist = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "radiationResistance") {
                            radResist = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "corrosionResistance") {
                            corrosiveResist = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "weight") {
                            weight = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "minLevel") {
                            minLevel = (int.Parse(item.InnerText));
                        } else if(item.Name == "basePrice") {
                            basePrice = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                        } else if(item.Name == "quality") {
                            qualityTable = ParseQualityTable(item);
                        }
                    }

                    HelmetItem newItem = new HelmetItem(name, icon, sheetNum, sheetInd, armor, fireResist, radResist, corrosiveResist, weight, minLevel, basePrice, true, qualityTable, baseData);
					newItem.SetStringKeyForName(nameKey);
					newItem.SetStringKeyForDescription(descriptionKey);

                    lootTemplateList.Add(name, newItem);
                    lootNameList.Add(name);
                    helmetNameList.Add(name);
                    lootList.Add(newItem);
                    helmetList.Add(newItem);

                    foreach(XmlNode item in contentSet) {
                        ParseActions(item, newItem);
                    }
                }
                #endregion

                #region Load Tools
                // Tools read usage, class and AI profile. Without <model>, sheetNum and sheetInd
                // stay at -1 rather than 0.
                if(node.FirstChild.Name == "type" && node.FirstChild.InnerText == "tool") {
                    string name = " ";
                    string icon = " ";
                    float weight = 0.0f;
                    CharacterClass usableByClass = CharacterClass.none;
            	    ToolUsage usage = ToolUsage.none;
					string description = string.Empty;
					int minLevel = 1;
					float basePrice = 10.0f;
                    // An entry without <aiProfile> gets character_default, the same value the
                    // empty tool placeholder uses.
                    string aiProfile = "character_default";
                    int sheetNum = -1;
                    int sheetInd = -1;
                    QualityTable qualityTable = null;

					foreach (XmlNode item in contentSet) {
						if (item.Name == "name") {
							name = item.InnerText;
                        }
                        else if (item.Name == "icon") {
                            icon = item.InnerText;
                        }
                        else if (item.Name == "model") {
                            if (item.Attributes[0].Name == "sheetNum") {
                                sheetNum = int.Parse(item.Attributes[0].InnerText);
                            }
                            if (item.Attributes[1].Name == "sheetInd") {
                                sheetInd = int.Parse(item.Attributes[1].InnerText);
                            }
						} else if (item.Name == "cctoggle") {
							// The element text names the class that may use the tool. See
							// ParseCharacterClass for the words it maps.
							usableByClass = ParseCharacterClass(item.InnerText);
						} else if (item.Name == "usage") {
							usage = ParseToolUsage(item.InnerText);
                        } else if (item.Name == "aiProfile") {
                            aiProfile = item.InnerText;
						} else if (item.Name == "weight") {
							weight = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
						} else if (item.Name == "description") {
                            // Only tool descriptions pass through ParseDescription. Misc
                            // descriptions keep any literal backslash-n pairs as written.
                            description = ParseDescription(item.InnerText);
						} else if (item.Name == "minLevel") {
							minLevel = (int.Parse(item.InnerText));
						} else if (item.Name == "basePrice") {
							basePrice = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
						} else if(item.Name == "quality") {
                            qualityTable = ParseQualityTable(item);
                        }
					}

                    ToolItem newItem = new ToolItem(name, icon, usableByClass, usage, aiProfile, weight, minLevel, basePrice, description, sheetNum, sheetInd, true, qualityTable, baseData);
					newItem.SetStringKeyForName(nameKey);
					newItem.SetStringKeyForDescription(descriptionKey);

                    lootTemplateList.Add(name, newItem);
                    lootNameList.Add(name);
                    toolNameList.Add(name);
                    lootList.Add(newItem);
                    toolList.Add(newItem);

                    foreach (XmlNode item in contentSet) {
                        ParseActions(item, newItem);
                    }
                }
                #endregion

                #region Load Misc
                // The item kind is set by <misctype>, and the per-kind checks below compare
                // miscType as each child is visited. Kind-specific tags such as <fuelAmount> or
                // <maxStack> are therefore seen only when they come after <misctype> within the
                // entry.
                if(node.FirstChild.Name == "type" && node.FirstChild.InnerText == "misc") {
                    string name = " ";
                    string icon = " ";
                    float weight = 0.0f;
                    MiscItemType miscType = MiscItemType.none;
                    string mType = " ";
                    // researchPoints also holds the fuel amount for fuel packets and the matter
                    // amount for matter packets. Each is passed as the same constructor argument.
                    float researchPoints = 0.0f;
                    string description = string.Empty;
                    int minLevel = 1;
                    float basePrice = 10.0f;
                    bool shipInventory = false;
                    MainShipRoomType shipRoom = MainShipRoomType.empty;
                    QualityTable qualityTable = null;
                    Loot newItem = null;
                    // byte.Parse limits <maxStack> to 0 to 255; a larger value throws
                    // OverflowException.
                    byte maxStack = 0;
                    string skillbarIcon = string.Empty;
                    ConsumableHandler consumable = null;
                    ShipDefenceObject defenceObject = null;
                    ShipConsumableHandler moduleConsumable = null;
                    // numTypes means no gem has been parsed yet. The abyss gem item is built only
                    // when <gem> has set a value below numTypes.
                    AbyssGemMiscItem.Type gemType = AbyssGemMiscItem.Type.numTypes;

					foreach (XmlNode item in contentSet) {
                        if (item.Name == "name") {
                            name = item.InnerText;
						} else if (item.Name == "icon") {
							icon = item.InnerText;
                        } else if (item.Name == "misctype") {
                            mType = item.InnerText;
                            miscType = ParseMiscItemType(mType);
						} else if (item.Name == "weight") {
							weight = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
						} else if (item.Name == "minLevel") {
							minLevel = (int.Parse(item.InnerText));
						} else if (item.Name == "basePrice") {
							basePrice = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
						} else if (item.Name == "description") {
                            description = item.InnerText;
                        } else if(item.Name == "quality") {
                            qualityTable = ParseQualityTable(item);
                        }

                        // At most one branch applies, chosen by the current miscType. Before
                        // <misctype> is seen, miscType is none and nothing here matches.
                        if(miscType == MiscItemType.alienItem) {
                            if(item.Name == "researchPoints") {
                                researchPoints = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                            }
                        }
                        else if(miscType == MiscItemType.fuelPacket) {
                            if(item.Name == "fuelAmount") {
                                researchPoints = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                            }
                        }
                        else if(miscType == MiscItemType.matterPacket) {
                            if(item.Name == "matterAmount") {
                                researchPoints = float.Parse(item.InnerText, CultureInfo.InvariantCulture);
                            }
                        }
                        else if(miscType == MiscItemType.questItem) {
                            if(item.Name == "shownInShipInventory") {
                                shipInventory = bool.Parse(item.InnerText);
                            }
                        }
                        else if(miscType == MiscItemType.shipModule) {
                            if (item.Name == "shipRoom") {
                                shipRoom = Utils.ParseEnum<MainShipRoomType>(item.InnerText, MainShipRoomType.empty);
                            }
                        }
                        else if(miscType == MiscItemType.consumable) {
                            if(item.Name == "maxStack") {
                                maxStack = byte.Parse(item.InnerText);
                            }
                            else if(item.Name == "skillbarIcon") {
                                skillbarIcon = item.InnerText;
                            }
                            else if(item.Name == "consumable") {
                                // consumeOnUse defaults to true and comes from an attribute on
                                // <consumable>. The element text goes to ConsumableHandler.Create.
                                bool consumeOnUse = true;
                                XmlElement elem = item as XmlElement;
                                if(elem.HasAttribute("consumeOnUse"))
                                    consumeOnUse = bool.Parse(elem.GetAttribute("consumeOnUse"));
                                consumable = ConsumableHandler.Create(item.InnerText, consumeOnUse);
                            }
                        }
                        else if(miscType == MiscItemType.shipDefence) {
                            if(item.Name == "maxStack") {
                                maxStack = byte.Parse(item.InnerText);
                            }
                            else if(item.Name == "defenceObject") {
                                // The defence element text is parsed and then handed to
                                // ShipDefenceObject.Create with a null second argument. If the
                                // result is null, no item is built for this entry.
                                defenceObject = ShipDefenceObject.Create(ShipDefenceObject.Parse(item.InnerText), null);
                            }
                        }
                        else if(miscType == MiscItemType.shipConsumable) {
                            // If ShipConsumableHandler.Create gives null, the ship consumable
                            // entry is skipped below.
                            if(item.Name == "consumable") {
                                moduleConsumable = ShipConsumableHandler.Create(item.InnerText);
                            }
                        }
                        else if(miscType == MiscItemType.abyssGem) {
                            if(item.Name == "gem") {
                                // Enum.Parse is case-sensitive here. A name that is not a gem type
                                // throws and aborts the document.
                                gemType = (AbyssGemMiscItem.Type)Enum.Parse(typeof(AbyssGemMiscItem.Type), item.InnerText);
                            }
                        }
					}

                    // Exactly one branch builds the item. Ship modules and abyss gems join
                    // lootList and miscList but have no subtype list. An unrecognised misctype
                    // builds nothing and is skipped silently. So is a ship defence, ship
                    // consumable or gem entry whose required part did not parse.
                    if(miscType == MiscItemType.alienItem) {
                        AlienMiscItem item = new AlienMiscItem(name, icon, researchPoints, weight, minLevel, basePrice, miscType, description, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        alienMiscNameList.Add(name);
                        lootList.Add(item);
                        alienMiscList.Add(item);
                        miscList.Add(item);
                    } else if(miscType == MiscItemType.fuelPacket) {
                        FuelPacketMiscItem item = new FuelPacketMiscItem(name, icon, researchPoints, weight, minLevel, basePrice, miscType, description, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        fuelPacketMiscNameList.Add(name);
                        lootList.Add(item);
                        fuelPacketMiscList.Add(item);
                        miscList.Add(item);
                    }
                    else if(miscType == MiscItemType.matterPacket) {
                        MatterPacketMiscItem item = new MatterPacketMiscItem(name, icon, researchPoints, weight, minLevel, basePrice, miscType, description, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        matterPacketMiscNameList.Add(name);
                        lootList.Add(item);
                        matterPacketMiscList.Add(item);
                        miscList.Add(item);
                    }
                    else if(miscType == MiscItemType.questItem) {
                        // A quest item name that clashes here throws from Dictionary.Add, whereas
                        // AddQuestItemToLists logs the clash and skips the item.
                        QuestMiscItem item = new QuestMiscItem(name, icon, weight, minLevel, basePrice, miscType, description, shipInventory, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        questItemMiscNameList.Add(name);
                        lootList.Add(item);
                        questItemMiscList.Add(item);
                        miscList.Add(item);
                    }
                    else if(miscType == MiscItemType.shipModule) {
                        ShipModuleMiscItem item = new ShipModuleMiscItem(name, icon, weight, minLevel, basePrice, miscType, description, shipRoom, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        lootList.Add(item);
                        miscList.Add(item);
                    }
                    else if(miscType == MiscItemType.consumable) {
                        ConsumableMiscItem item = new ConsumableMiscItem(name, icon, weight, minLevel, basePrice, miscType, description, maxStack, skillbarIcon, consumable, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        consumableMiscNameList.Add(name);
                        lootList.Add(item);
                        consumableMiscList.Add(item);
                        miscList.Add(item);
                    }
                    else if(miscType == MiscItemType.shipDefence && defenceObject != null) {
                        ShipDefenceMiscItem item = new ShipDefenceMiscItem(name, icon, weight, minLevel, basePrice, miscType, description, maxStack, defenceObject, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        shipDefenceMiscNameList.Add(name);
                        lootList.Add(item);
                        shipDefenceMiscList.Add(item);
                        miscList.Add(item);
                    }
                    else if(miscType == MiscItemType.shipConsumable && moduleConsumable != null) {
                        ShipConsumableMiscItem item = new ShipConsumableMiscItem(name, icon, weight, minLevel, basePrice, miscType, description, moduleConsumable, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        shipConsumableMiscNameList.Add(name);
                        lootList.Add(item);
                        shipConsumableMiscList.Add(item);
                        miscList.Add(item);
                    }
                    else if (miscType == MiscItemType.abyssGem && gemType < AbyssGemMiscItem.Type.numTypes) {
                        AbyssGemMiscItem item = new AbyssGemMiscItem(name, icon, weight, minLevel, basePrice, miscType, description, gemType, qualityTable, baseData);
						item.SetStringKeyForName(nameKey);
						item.SetStringKeyForDescription(descriptionKey);
						newItem = item;
                        lootTemplateList.Add(name, item);
                        lootNameList.Add(name);
                        miscNameList.Add(name);
                        lootList.Add(item);
                        miscList.Add(item);
                    }

                    // newItem is null exactly when no branch above built an item, so actions are
                    // parsed only for registered templates.
                    if(newItem != null) {
                        foreach(XmlNode item in contentSet) {
                            ParseActions(item, newItem);
                        }
                    }

                }
                #endregion

            }
        }

        // Rewrites the document, using fileName as the path, so the new StringTabKey attributes
        // are kept. It then saves the language reverse dictionary, so the ids in the file and in
        // the dictionary stay matched. When no key was added, neither is saved.
        if (saveAfterLoading)
        {
            xmlDoc.Save(fileName);
			Language.SaveReverseDictionary();
        }
        
        ValidateReadData();
    }

    /// <summary>
    /// Registers a quest item built elsewhere in the same seven collections that ParseXml uses for
    /// quest items, but checks the name first. If the name already exists, for example from a loot
    /// file, the clash is logged and the new item dropped, so the earlier template stays.
    /// </summary>
    public void AddQuestItemToLists(QuestMiscItem item) {
        if(lootTemplateList.ContainsKey(item.lootName)) {
            Debug.Log("Can't add a duplicate item: " + item.lootName);
            return;
        }

        lootTemplateList.Add(item.lootName, item);
        lootNameList.Add(item.lootName);
        miscNameList.Add(item.lootName);
        questItemMiscNameList.Add(item.lootName);
        lootList.Add(item);
        questItemMiscList.Add(item);
        miscList.Add(item);
    }

    /// <summary>
    /// Attaches modifiers and event actions described by a single child node of a &lt;loot&gt;
    /// entry. Any node whose name does not start with 'o' returns at once, so data tags such as
    /// name or icon cost one character test. The onEquipModifier block and the action chain are
    /// separate statements, but their names differ, so at most one applies per node.
    /// </summary>
    private void ParseActions(XmlNode node, Loot loot) {
        if(node.Name[0] != 'o')
            return;

        // The attributes read are ModifiableStats, OnEquipOperation, Value and Immunity. One node
        // can produce both a stat modifier and an immunity, each wrapped in its own ItemModifier
        // named "I".
        if(node.Name == "onEquipModifier") {
            string statsString              = string.Empty;
            string operString               = string.Empty;
            float value                     = 0;
            string immunityString           = string.Empty;

            foreach(XmlAttribute attrib in node.Attributes) {
                if(attrib.Name == "ModifiableStats") {
                    statsString = attrib.InnerText;
                }
                else if(attrib.Name == "OnEquipOperation") {
                    operString = attrib.InnerText;
                }
                else if(attrib.Name == "Value") {
                    value = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
                }
                else if(attrib.Name == "Immunity") {
                    immunityString = attrib.InnerText;
                }
            }

            // A stat modifier needs both names and a nonzero Value. For example, Value="0.5" with
            // both names present adds one modifier, while Value="0" or no Value adds none. Names
            // that match no enum member fall back without a message: the stat to none, the
            // operation to addition.
            if(statsString != string.Empty && operString != string.Empty && value != 0) {
                string cmpString = string.Empty;
                ModifiableStats stat = ModifiableStats.none;
                // Scans every value from 0 up to numTypes - 1 and compares names case-sensitively.
                // Enum names are distinct, so at most one matches.
                for (int i = 0; i < (int)ModifiableStats.numTypes; i++) {
                    cmpString = ((ModifiableStats)i).ToString();
                    if (cmpString == statsString){
                        stat = (ModifiableStats)i;
                    }
                }

                OnEquipOperation oper = OnEquipOperation.addition;
                // The bound includes division, so the scan covers members numbered 0 through
                // division's value.
                for (int i = 0; i <= (int)OnEquipOperation.division; i++) {
                    cmpString = ((OnEquipOperation)i).ToString();
                    if (cmpString == operString)
                        oper = (OnEquipOperation)i;
                }

                ItemModifier mod = new ItemModifier("I");
                mod.onEquipModifiers.Add(new OnEquipModifier(stat, oper, value));
                loot.onEquipModifiers.Add(mod);
            }

            // An immunity name that matches no status effect keeps stunned as the effect instead
            // of skipping the modifier.
            if(immunityString != string.Empty) {
                string cmpString = string.Empty;
                StatusEffectType effect = StatusEffectType.stunned;
                for (int i = 0; i < (int)StatusEffectType.numEffects; i++) { 
                    cmpString = ((StatusEffectType)i).ToString();
                    if (cmpString == immunityString) {
                        effect = (StatusEffectType)i;
                    }
                }

                ItemModifier mod = new ItemModifier("I");
                mod.onEquipModifiers.Add(new ImmunityModifier(effect));
                loot.onEquipModifiers.Add( mod );
            }

        }

        // Each event tag names one action class, and repeating a tag adds one action per
        // occurrence. A name that cannot be resolved logs a warning inside ParseModifierAction and
        // adds nothing.
        if(node.Name == "onEquipAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onEquipActions.Add(action);
        }
        else if(node.Name == "onUseToolAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onToolUseActions.Add(action);
        }
        else if(node.Name == "onWeaponFireAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onWeaponFireActions.Add(action);
        }
        else if(node.Name == "onWeaponReloadAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onWeaponReloadActions.Add (action);
        }
        else if(node.Name == "onWeaponHitAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onWeaponHitActions.Add(action);
        }
        else if(node.Name == "onWeaponCritAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onWeaponCritActions.Add(action);
        }
        else if(node.Name == "onDeathAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onDeathActions.Add(action);
        }
        else if(node.Name == "onKillAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onKillActions.Add(action);
        }
        else if(node.Name == "onHealthChangeAction") {
        	ItemModifierAction action = ParseModifierAction(node.InnerText);
        	if (action != null)
        		loot.onHealthChangeActions.Add(action);
        }
        else if (node.Name == "onEquipperBeingHitAction") {
            ItemModifierAction action = ParseModifierAction(node.InnerText);
            if (action != null)
                loot.onEquipperBeingHitActions.Add(action);
        }

    }

    /// <summary>
    /// Resolves the text as a type name with Type.GetType and instantiates it through its
    /// parameterless constructor. Without an assembly-qualified name, Type.GetType finds only types
    /// in the calling assembly or mscorlib. A type that is not found, or not assignable to
    /// ItemModifierAction, logs a warning and returns null. Empty or null text returns null with no
    /// warning.
    /// </summary>
    private ItemModifierAction ParseModifierAction(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        var type = Type.GetType(name);
        if (type != null && typeof(ItemModifierAction).IsAssignableFrom(type))
        {
            var action = Activator.CreateInstance(type) as ItemModifierAction;
            if (action != null)
                return action;
        }
        else
        {
            Debug.LogWarning("Could not find item modifier action '" + name + "'");
        }

        return null;
    }

    private void ValidateReadData() {
    }

    /**
     * Replace explicit "\n" character strings with newlines in descriptions.
     */
    private string ParseDescription(string text) {
        // Walks the text up to the second-to-last character. Each backslash followed by 'n'
        // becomes a newline and the 'n' is skipped. newLineChecked records whether such a pair
        // ended the text, so the final character is appended only when it was not consumed.
        // Example: x, backslash, n, y becomes x, newline, y; a, backslash, n becomes a and a
        // newline; a one-character text is returned as is.
        string returnValue = string.Empty;
        if(text.Length == 0)
            return returnValue;
        bool newLineChecked = false;
        for(int i = 0; i < text.Length - 1; i++) {
            if(text[i] == '\\' && text[i+1] == 'n') {
                newLineChecked = (i + 1 == text.Length - 1);
                returnValue += "\n";
                i++;
            }
            else {
                returnValue += text[i];
                newLineChecked = false;
            }
        }

        if(newLineChecked == false)
            returnValue += text[text.Length - 1];

        return returnValue;
    }

    /// <summary>
    /// Maps &lt;misctype&gt; words to the enum. For fuel, matter and ship modules the file words
    /// ("fuelItem", "matterItem", "shipModuleItem") differ from the member names. Any other word,
    /// including a different letter case, gives none, and ParseXml then builds no misc item.
    /// </summary>
    private MiscItemType ParseMiscItemType(string type) {
        if(type == "alienItem")
            return MiscItemType.alienItem;
        if(type == "fuelItem")
            return MiscItemType.fuelPacket;
        if(type == "matterItem")
            return MiscItemType.matterPacket;
        if(type == "questItem")
            return MiscItemType.questItem;
        if(type == "shipModuleItem")
            return MiscItemType.shipModule;
        if(type == "consumable")
            return MiscItemType.consumable;
        if(type == "shipDefence")
            return MiscItemType.shipDefence;
        if(type == "shipConsumable")
            return MiscItemType.shipConsumable;
        if (type == "abyssGem")
            return MiscItemType.abyssGem;

        return MiscItemType.none;
    }

    /// <summary>
    /// Compares the text case-sensitively against the ToString of each enum value from 0 to
    /// numTypes - 1 and returns the first match. This relies on the members being numbered
    /// consecutively from 0. No match returns none.
    /// </summary>
    private WeaponItem.MeleeWeaponType ParseMeleeWeaponType(string type) {
        string cmpString = string.Empty;

        for(int i = 0; i < (int)WeaponItem.MeleeWeaponType.numTypes; i++) {
            cmpString = ((WeaponItem.MeleeWeaponType)i).ToString();
            if(cmpString == type) {
                return (WeaponItem.MeleeWeaponType)i;
            }
        }
        return WeaponItem.MeleeWeaponType.none;
    }

    /// <summary>
    /// Uses the same name scan as ParseMeleeWeaponType, over ModifiableStats. Unknown or missing
    /// text gives none.
    /// </summary>
    private ModifiableStats ParseSecondaryStat(string stat) {
        string cmpString = string.Empty;

        for(int i = 0; i < (int)ModifiableStats.numTypes; i++) {
            cmpString = ((ModifiableStats)i).ToString();
            if(cmpString == stat) {
                return (ModifiableStats)i;
            }
        }
        return ModifiableStats.none;
    }

    /// <summary>
    /// Only the exact words "light" and "heavy" are recognised. Anything else means none.
    /// </summary>
    private ArmorType ParseArmorType(string type) {
        if(type == "light")
            return ArmorType.light;
        if(type == "heavy")
            return ArmorType.heavy;

        return ArmorType.none;
    }

    /** Parse in the weapon type */
    private WeaponItem.Type ParseWeaponType(string type) {
            if (type == "projectile")
                    return WeaponItem.Type.projectile;
            if (type == "energy")
                    return WeaponItem.Type.energy;
            if (type == "melee")
                    return WeaponItem.Type.melee;
            if (type == "throwable")
                    return WeaponItem.Type.throwable;
            if (type == "bullet")
                    return WeaponItem.Type.bullet;
            if (type == "special")
                    return WeaponItem.Type.special;

            // An unrecognised weaponType falls back to bullet. An entry with no <weaponType> at
            // all keeps the projectile default set in ParseXml.
            return WeaponItem.Type.bullet;
    }

    /// <summary>
    /// File words map to classes through a fixed table: "hacker" gives engineer and "sniper" gives
    /// scout, while the other words match their member names. Unknown text gives none.
    /// </summary>
    private CharacterClass ParseCharacterClass(string charClass) {
            if (charClass == "vanguard")
                    return CharacterClass.vanguard;
            if (charClass == "medic")
                    return CharacterClass.medic;
            if (charClass == "hacker")
                    return CharacterClass.engineer;
            if (charClass == "sniper")
                    return CharacterClass.scout;
            if (charClass == "marine")
                    return CharacterClass.marine;

            return CharacterClass.none;
    }

    /// <summary>
    /// Each accepted word is the enum member's own name. Unlike the other enum parsers here, an
    /// unknown word logs a warning before returning none.
    /// </summary>
    private ToolUsage ParseToolUsage(string usage) {
            if (usage == "nanobot_injection")
                    return ToolUsage.nanobot_injection;
            if (usage == "defib")
                    return ToolUsage.defib;
            if (usage == "tissue_repair")
                    return ToolUsage.tissue_repair;
            if (usage == "mphaseboost")
                    return ToolUsage.mphaseboost;
            if (usage == "automatic_reload")
                    return ToolUsage.automatic_reload;
            if (usage == "hastefield")
                    return ToolUsage.hastefield;
            if (usage == "drone_launch")
                    return ToolUsage.drone_launch;
            if (usage == "grenades")
                    return ToolUsage.grenades;
            if (usage == "personal_shield")
                    return ToolUsage.personal_shield;
            if (usage == "assault_frame")
                    return ToolUsage.assault_frame;
            if (usage == "aura_shield")
                    return ToolUsage.aura_shield;
            if (usage == "microwave_shield")
                    return ToolUsage.microwave_shield;
            if (usage == "cast_shield")
                    return ToolUsage.cast_shield;
            if (usage == "ampfield")
                    return ToolUsage.ampfield;
            if (usage == "stealth_device")
                    return ToolUsage.stealth_device;
            if (usage == "laser_scope")
                    return ToolUsage.laser_scope;
            if (usage == "biocidic_suppressor")
                    return ToolUsage.biocidic_suppressor;
            if (usage == "holoprojector")
                    return ToolUsage.holoprojector;
            if (usage == "weapon_malfunction")
                    return ToolUsage.weapon_malfunction;
            if (usage == "nerve_gas_aerosol")
                    return ToolUsage.nerve_gas_aerosol;
            if (usage == "multibot")
                    return ToolUsage.multibot;
            if (usage == "multiturret")
                    return ToolUsage.multiturret;

        Debug.LogWarning("Tool usage '" + usage + "' is unknown");
            return ToolUsage.none;
    }

    /// <summary>
    /// Reads the nine quality values from attributes on the &lt;quality&gt; element. Absent
    /// attributes are 0 and unknown ones are ignored. Example: &lt;quality common="60"
    /// rare="5"/&gt; gives common 60, rare 5 and 0 for the other seven.
    /// </summary>
    private QualityTable ParseQualityTable(XmlNode table) {
        float poor = 0;
        float common = 0;
        float uncommon = 0;
        float exceptional = 0;
        float rare = 0;
        float epic = 0;
        float artifact = 0;
        float legendary = 0;
        float ultimate = 0;

        foreach(XmlAttribute attrib in table.Attributes) {
            if(attrib.Name == "poor") {
                poor = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "common") {
                common = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "uncommon") {
                uncommon = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "exceptional") {
                exceptional = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "rare") {
                rare = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "epic") {
                epic = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "artifact") {
                artifact = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "legendary") {
                legendary = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            } else if(attrib.Name == "ultimate") {
                ultimate = float.Parse(attrib.InnerText, CultureInfo.InvariantCulture);
            }
        }

        return new QualityTable(poor, common, uncommon, exceptional, rare, epic, artifact, legendary, ultimate);
    }

    /** Is this item name loaded in the LootHandler? */
    public bool IsValidItemName(string modelName) {
        // The null test comes first because Dictionary.ContainsKey throws ArgumentNullException on
        // a null key.
        return (modelName != null && lootTemplateList.ContainsKey(modelName));
    }
    
    /** Get an item template */
    public Loot GetItemTemplate(string itemName) {
        // Returns null both for null and for names never registered. The returned template is the
        // stored object itself, so changes to it affect every later lookup.
        if(itemName == null || !IsValidItemName(itemName)) {
            return null;
        }

        return lootTemplateList[itemName];
    }

    /// <summary>
    /// Picks the pool by item kind, and any kind without its own case uses the whole lootList. The
    /// optional predicate first filters the pool into a new list. UnityEngine.Random.Range with
    /// ints excludes its upper bound, so the index always falls inside the list. Example: five
    /// weapons of which two pass match gives Range(0, 2), returning one of those two; if none pass,
    /// the result is null.
    /// </summary>
    public Loot GetRandomTemplate(InventoryItem.Type type, Predicate<Loot> match)
    {
        List<Loot> list;
        switch (type)
        {
            default: list = lootList; break;
            case InventoryItem.Type.weapon: list = weaponList; break;
            case InventoryItem.Type.armour: list = armorList; break;
            case InventoryItem.Type.helmet: list = helmetList; break;
            case InventoryItem.Type.tool: list = toolList; break;
            case InventoryItem.Type.misc: list = miscList; break;
        }

        // Without a predicate, the stored list itself is used rather than a copy, and it is only
        // read here.
        var templates = match != null ? list.FindAll(match) : list;
        if (templates.Count == 0)
            return null;

        return templates[UnityEngine.Random.Range(0, templates.Count)];
    }

    public List<Loot> GetTemplates(Predicate<Loot> match)
    {
		// A null predicate returns null rather than all templates. Otherwise FindAll returns a new
		// list, which is empty when nothing matches.
		List<Loot> templates = match != null ? lootList.FindAll(match) : null;

		return templates;
    }

    /** Create an empty inventory item */
    public void CreateEmptyInventoryItems() {
        // Each placeholder is static and created only while it is still null, so repeated calls
        // keep the first instances. By the constructor's argument order, the empty weapon is a
        // melee item dealing 1 to 5 damage at fire rate 1 and range 0.25. Only the weapon
        // placeholder has CalculateActualStats called on it.
        if(InventoryWeaponItem.empty == null) {
            InventoryWeaponItem.empty = new InventoryWeaponItem("none",
                                                                new WeaponItem("none", string.Empty, string.Empty, 1f, 5f, 0, 0, 0, 1f, 0.25f, WeaponItem.Type.melee, WeaponItem.MeleeWeaponType.none, 0, 0, 0, 0, 0, 0, 0, false, null, true, null, null),
                                                                0);
            InventoryWeaponItem.empty.CalculateActualStats();
        }
        if(InventoryArmorItem.empty == null) {
            InventoryArmorItem.empty = new InventoryArmorItem("none",
                                                              new ArmorItem("none", string.Empty, ArmorType.none, 0, 63, 0, 0, 0, 0, 0, 0, 0, 0, ModifiableStats.none, true, null, null),
                                                              0);
        }
        if(InventoryHelmetItem.empty == null) {
            InventoryHelmetItem.empty = new InventoryHelmetItem("none",
                                                                new HelmetItem("none", string.Empty, 0, 63, 0, 0, 0, 0, 0, 0, 0, true, null, null),
                                                                0);
        }
        if(InventoryToolItem.empty == null) {
            // Its AI profile and sheet values of -1 match the defaults ParseXml uses for tools
            // loaded without those tags.
            InventoryToolItem.empty = new InventoryToolItem("none", 
                                                            new ToolItem("none", string.Empty, CharacterClass.none, ToolUsage.none,
                                                                        "character_default", 0, 0, 0, string.Empty, -1, -1, true, null, null),
                                                            0);
        }
    }

    /** Generate the credits item template */
    private void CreateCreditsTemplate() {
        // The credits template is built with 1 as its only argument, and its lootName is the key.
        // It goes into miscNameList but not miscList. GetRandomTemplate for the misc kind
        // therefore never returns it, while the default all-loot pool can.
        CreditsMiscItem creditsItem = new CreditsMiscItem(1);
        lootTemplateList.Add(creditsItem.lootName, creditsItem);
        lootNameList.Add(creditsItem.lootName);
        miscNameList.Add(creditsItem.lootName);
        lootList.Add(creditsItem);
    }
}
