/*
 * Builds named tables of ship events from XML documents, along with a flat lookup of every parsed
 * event by name. LoadFiles empties both dictionaries and then defers to the base loader, while
 * ParseXml, the per-document override, turns each shipEventTable element into a ShipEventTable via
 * ParseEvent. Title, description and objective elements that lack a StringTabKey attribute get a
 * key assigned in place, which makes the parser write the modified document back to disk and save
 * the language reverse dictionary. GetRandomEvent and GetEvent only read the dictionaries, so they
 * depend on LoadFiles having run first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class ShipEventHandler : DataHandler<ShipEventHandler>
{
    /// <summary>
    /// Keyed by each table's name attribute. Holds only tables that ended up with at least one
    /// event.
    /// </summary>
    private Dictionary<string, ShipEventTable> tables;
    /// <summary>
    /// Every parsed event, keyed by the text of its name child, whichever table it came from. When
    /// two events share a name, the first one parsed stays here.
    /// </summary>
    private Dictionary<string, ShipEvent> events;

    /// <summary>
    /// Set by UpdateLanguageReference when it adds a StringTabKey, and nothing here resets it. Once
    /// it is true, every later document parsed in the session is saved as well.
    /// </summary>
    private bool saveToo = false;
    private static Dictionary<string, int> agn = null; //attributeGeneralNull;

    public ShipEventHandler()
    {
      
    }

    /// <summary>
    /// The dictionaries must exist before base.LoadFiles, because ParseXml adds to them. Recreating
    /// them also drops anything from an earlier load.
    /// </summary>
    public override void LoadFiles()
    {
        tables = new Dictionary<string, ShipEventTable>();
        events = new Dictionary<string, ShipEvent>();
        base.LoadFiles();
    }

    protected override void ParseXml(XmlDocument xmlDoc, string fileName)
    {
        // GetElementsByTagName matches shipEventTable elements at any depth, not only top-level
        // ones.
        XmlNodeList xmlTables = xmlDoc.GetElementsByTagName("shipEventTable");
        if (xmlTables != null)
        {
            foreach (XmlNode xmlTable in xmlTables)
            {
                string tableName = null;
                foreach (XmlAttribute attribute in xmlTable.Attributes)
                {
                    if (attribute.Name == "name")
                    {
                        tableName = attribute.InnerText;
                    }
                }

                // A table with no name attribute is logged and skipped, so its events are never
                // parsed and never reach the events lookup.
                if (tableName == null)
                {
                    Debug.LogError("A ship event table with no name was found in " + fileName + "!");
                    continue;
                }

                // Names are checked across all documents loaded so far, so the first table loaded
                // under a name wins and later ones are skipped.
                if (tables.ContainsKey(tableName))
                {
                    Debug.LogError("A duplicate ship event table (" + tableName + ")  was found in " + fileName + "!");
                    continue;
                }

                ShipEventTable table = ParseXml(xmlTable);

                if (table != null)
                {
                    if (!tables.ContainsKey(tableName))
                    {
                        tables.Add(tableName, table);
                    }
                }
            }
        }

        // Writes the document back to fileName, so the name passed in has to be a writable path.
        // Doing this after the loop means the saved document includes every StringTabKey added
        // while parsing this file.
        if (saveToo)
        {
            xmlDoc.Save(fileName);
            Language.SaveReverseDictionary();
        }
    }

    /// <summary>
    /// Only direct children named shipEvent are read; other children are ignored. Returns null when
    /// no event was added, and the caller then drops the table.
    /// </summary>
    private ShipEventTable ParseXml(XmlNode tableNode)
    {
        ShipEventTable table = new ShipEventTable();
        foreach (XmlNode node in tableNode.ChildNodes)
        {
            if (node.Name != "shipEvent")
            {
                continue;
            }

            ShipEvent evnt = ParseEvent(node);

            if (evnt != null)
            {
                table.AddEvent(evnt);
            }
        }

        if (table.GetEventCount() == 0)
        {
            return null;
        }

        return table;
    }

    /// <summary>
    /// For the four tag names listed, returns a key and persists it on the element. For example, a
    /// title element without the attribute gets a fresh key from Language.AddToReverseDictionary
    /// built from its text, and saveToo is set; an element that already has the attribute just
    /// returns the stored key. Any other node name yields null.
    /// </summary>
    private string UpdateLanguageReference(XmlNode node)
    {
        if (node == null)
        {
            return null;
        }
        switch (node.Name)
        {
            case ("name"):
			case ("description"):
			case ("title"):
			case ("objective"):
                XmlElement element = node as XmlElement;
                if (!element.HasAttribute("StringTabKey"))
                {
                    string key = Language.AddToReverseDictionary(node.InnerText);
                    element.SetAttribute("StringTabKey", key);
                    saveToo = true;
                    return key;
                }
                else
                {
                    return element.GetAttribute("StringTabKey");
                }
        }
        return null;
    }

    /// <summary>
    /// Fields that are absent keep their defaults: weight 0, eventName "empty_event", mapType
    /// mainShip, seed 0, and no ship. If a simple child repeats, the last one wins. Unrecognised
    /// children are ignored, and a malformed number makes int.Parse or float.Parse throw out of
    /// this method.
    /// </summary>
    private ShipEvent ParseEvent(XmlNode eventNode)
    {
        string titleKey = null;
        string descriptionKey = null;
        string objectiveKey = null;

        string name = string.Empty;
        string title = string.Empty;
        string description = string.Empty;
        string objective = string.Empty;

        float weight = 0f;
        bool canBeIgnored = false;
        bool isCancellable = false;
        int minLevel = 0;
        string eventName = "empty_event";
        string postMinibossEvent = null;

        MapType mapType = MapType.mainShip;
        int seed = 0;
        Dictionary<MainShipRoomType, string> eventDictionary = new Dictionary<MainShipRoomType, string>();
        ShipData shipData = null;

        XmlNodeList children = eventNode.ChildNodes;
        foreach (XmlNode node in children)
        {
            if (node.Name == "name")
            {
                name = node.InnerText;
            }
            else if (node.Name == "title")
            {
                title = node.InnerText;
                titleKey = UpdateLanguageReference(node);
            }
            else if (node.Name == "description")
            {
                description = node.InnerText;
                descriptionKey = UpdateLanguageReference(node);
            }

            else if (node.Name == "objective")
            {
                objective = node.InnerText;
                objectiveKey = UpdateLanguageReference(node);
            }
            else if (node.Name == "weight")
            {
                // The invariant culture makes "0.5" parse the same whatever the machine's locale.
                weight = float.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (node.Name == "canBeIgnored")
            {
                // Any non-zero integer counts as true, so "2" gives true and "0" gives false.
                canBeIgnored = !(int.Parse(node.InnerText) == 0);
            }
            else if (node.Name == "isCancellable")
            {
                isCancellable = !(int.Parse(node.InnerText) == 0);
            }
            else if (node.Name == "minLevel")
            {
                minLevel = int.Parse(node.InnerText);
            }
            else if (node.Name == "event")
            {
                string room = null;
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    if (attribute.Name == "room")
                    {
                        room = attribute.InnerText;
                    }
                }

                // Without a room attribute the text becomes the default eventName. With one, the
                // attribute is parsed into a list of room types, and each type maps to this text
                // unless an earlier event element already claimed it.
                if (room == null)
                {
                    eventName = node.InnerText;
                }
                else
                {
                    List<MainShipRoomType> rooms = new List<MainShipRoomType>();
                    Utils.ParseEnumList<MainShipRoomType>(room, rooms);
                    foreach (MainShipRoomType t in rooms)
                    {
                        if (!eventDictionary.ContainsKey(t))
                        {
                            eventDictionary.Add(t, node.InnerText);
                        }
                    }
                }
            }
            else if (node.Name == "minibossEvent")
            {
                postMinibossEvent = node.InnerText;
            }
            else if (node.Name == "map")
            {
                XmlNodeList children2 = node.ChildNodes;
                foreach (XmlNode node2 in children2)
                {
                    if (node2.Name == "type")
                    {
                        try
                        {
                            // The match ignores case. Text that names no MapType is swallowed by
                            // the empty catch and leaves the previous mapType in place.
                            mapType = (MapType)System.Enum.Parse(typeof(MapType), node2.InnerText, true);
						}
						catch
						{
						}
                    }
                    else if (node2.Name == "seed")
                    {
                        seed = int.Parse(node2.InnerText);
                    }
                    else if (node2.Name == "ship")
                    {
                        // Template -1 is the fallback when the ship has no layout child. A later
                        // layout child replaces it.
                        ShipTemplateData layoutData = MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplate(-1);
                        List<Extensions.Tuple<int, MainShipRoomType>> rooms = new List<Extensions.Tuple<int, MainShipRoomType>>();
                        XmlNodeList children3 = node2.ChildNodes;
                        foreach (XmlNode node3 in children3)
                        {
                            if (node3.Name == "layout")
                            {
                                int templateID = int.Parse(node3.InnerText);
                                layoutData = MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplate(templateID);
                            }
                            else if (node3.Name == "shipRoom")
                            {
                                // The room attribute gives the slot index. An unparseable type
                                // attribute falls back to MainShipRoomType.empty.
                                int shipSlot = -1;
                                MainShipRoomType roomType = MainShipRoomType.empty;
                                foreach (XmlAttribute attribute in node3.Attributes)
                                {
                                    if (attribute.Name == "room")
                                    {
                                        shipSlot = int.Parse(attribute.InnerText);
                                    }
                                    else if (attribute.Name == "type")
                                    {
                                        roomType = Utils.ParseEnum<MainShipRoomType>(attribute.InnerText, MainShipRoomType.empty);
                                    }
                                }
                                rooms.Add(new Extensions.Tuple<int, MainShipRoomType>(shipSlot, roomType));
                            }
                        }
                        // The ship is built only after every child has been read, so layout and
                        // shipRoom children can come in any order. Slots at or beyond rooms.Length
                        // are skipped: with four rooms, room="6" is ignored.
                        shipData = new ShipData(layoutData, Utils.GetRandomShipName());
                        shipData.SetNPCs(0);
                        foreach (Extensions.Tuple<int, MainShipRoomType> t in rooms)
                        {
                            if (t.Item1 < shipData.rooms.Length)
                            {
                                shipData.rooms[t.Item1].ChangeRoomType(t.Item2);
                            }
                        }
                    }
                }
            }
        }

        ShipEvent result = new ShipEvent(name, title, description, objective, weight, canBeIgnored, isCancellable, minLevel, eventName, mapType, seed, shipData, eventDictionary, postMinibossEvent);
        result.objectiveKey = objectiveKey;
        result.titleKey = titleKey;
        result.descriptionKey = descriptionKey;
        // A duplicate name is not stored here, but the new event is still returned and added to
        // its table.
        if (!events.ContainsKey(name))
        {
            events.Add(name, result);
        }
        return result;
    }

    /// <summary>
    /// A missing name logs a warning and returns null.
    /// </summary>
    private ShipEventTable GetTable(string name)
    {
        if (tables.ContainsKey(name))
        {
            return tables[name];
        }

        Debug.LogWarning("Could not find ship event table '" + name + "'");
        return null;
    }

    /// <summary>
    /// Returns null when the table is missing. Otherwise the level is passed on to the table's own
    /// random selection.
    /// </summary>
    public ShipEvent GetRandomEvent(string eventTable, int level)
    {
        ShipEventTable table = GetTable(eventTable);

        if (table != null)
        {
            return table.GetRandomEvent(level);
        }

        return null;
    }

    /// <summary>
    /// An exact, case-sensitive lookup on the event's name child. Returns null when no event has
    /// that name.
    /// </summary>
    public ShipEvent GetEvent(string eventName)
    {
        if (events.ContainsKey(eventName))
        {
            return events[eventName];
        }

        return null;
    }
}
