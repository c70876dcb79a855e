/*
 * Loads event table definitions from XML into EventTableTemplates and serves them by name or at
 * random by room criteria. The first ParseXml reads each eventtable element's attributes and fills
 * any empty type list with the "any" sentinel. It rejects tables with no name or a name already
 * registered. The second ParseXml resolves child event names through EventHandler and registers
 * the table only if at least one event resolved. Registered tables go into the name dictionary
 * and, unless marked ignore, into the list used by GetRandomTable. Awake must run before parsing,
 * since it creates both collections.
 */
using System.Collections.Generic;
using System.Xml;
using Extensions;
using UnityEngine;

public class EventTableHandler : DataHandler<EventTableHandler>
{
    private Dictionary<string, EventTableTemplate> tables;
    private List<EventTableTemplate> tableList;

    protected override void Awake()
    {
        base.Awake();
        tables = new Dictionary<string, EventTableTemplate>();
        tableList = new List<EventTableTemplate>();
    }

    protected override void ParseXml(XmlDocument xmlDoc, string fileName)
    {
        XmlNodeList tableNodes = xmlDoc.GetElementsByTagName("eventtable");
        if (tableNodes == null)
            return;

        foreach (XmlNode tableNode in tableNodes)
        {
            string tableName = null;
            var roomTypes = new List<RoomType>();
            var zoneTypes = new List<OutsideZoneType>();
            var bunkerTypes = new List<InsideRoomType>();
            bool secret = false;
            bool ignore = false;

            // Unknown attributes are ignored. secret and ignore are integers where any nonzero
            // value is true, and int.Parse throws on non-numeric text.
            foreach (XmlAttribute attribute in tableNode.Attributes)
            {
                if (attribute.Name == "name")
                    tableName = attribute.InnerText;
                else if (attribute.Name == "roomType")
                    Utils.ParseEnumList<RoomType>(attribute.InnerText, roomTypes);
                else if (attribute.Name == "zoneType")
                    Utils.ParseEnumList<OutsideZoneType>(attribute.InnerText, zoneTypes);
                else if (attribute.Name == "bunkerType")
                    Utils.ParseEnumList<InsideRoomType>(attribute.InnerText, bunkerTypes);
                else if (attribute.Name == "secret")
                    secret = int.Parse(attribute.InnerText) != 0;
                else if (attribute.Name == "ignore")
                    ignore = int.Parse(attribute.InnerText) != 0;
            }

            // Empty lists mean the table is valid for any type
            if (roomTypes.Count == 0)
                roomTypes.Add(RoomType.notSet);
            if (zoneTypes.Count == 0)
                zoneTypes.Add(OutsideZoneType.numTypes);
            if (bunkerTypes.Count == 0)
                bunkerTypes.Add(InsideRoomType.any);

            // The dictionary persists across files, so the first registration of a name wins and
            // later duplicates are logged and dropped.
            if (string.IsNullOrEmpty(tableName))
            {
                Debug.LogError("An event table with no name was found in " + fileName + "!");
            }
            else if (tables.ContainsKey(tableName))
            {
                Debug.LogError("A duplicate event table (" + tableName + ")  was found in " + fileName + "!");
            }
            else
            {
                var table = new EventTableTemplate(tableName, roomTypes, zoneTypes, bunkerTypes, secret, ignore);
                ParseXml(table, tableNode);
            }
        }
    }

    private void ParseXml(EventTableTemplate table, XmlNode tableNode)
    {
        foreach (XmlNode eventNode in tableNode.ChildNodes)
        {
            if (eventNode.Name != "event")
                continue;

            string eventName = eventNode.InnerText;
            // The weight comes from the event element's first attribute, whatever its name.
            // Invariant culture makes "0.5" parse the same in every locale, and a missing
            // attribute throws.
            float weight = float.Parse(eventNode.Attributes[0].InnerText, System.Globalization.CultureInfo.InvariantCulture);

            EventData data = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(eventName);
            // Event names that EventHandler cannot find are silently skipped.
            if (data != null)
                table.AddEntry(data, weight);
        }

        ValidateReadData();

        // A table whose events all failed to resolve is never registered. GetTable then reports it
        // as missing, and its name stays free for a later table.
        if (table.entries.Count != 0)
        {
            tables.Add(table.name, table);
            if (!table.ignore)
                tableList.Add(table);
        }
    }

    private void ValidateReadData()
    {
    }

    /// <summary>
    /// Returns null with a warning for unknown names; a null name throws from
    /// Dictionary.ContainsKey.
    /// </summary>
    public EventTableTemplate GetTable(string name)
    {
        if (tables.ContainsKey(name))
            return tables[name];

        Debug.LogWarning("Could not find event table '" + name + "'");
        return null;
    }

    /// <summary>
    /// The default arguments are the "any" sentinels, so a call without arguments matches every
    /// non-ignored, non-secret table. One match is picked via GetRandom, or null is returned when
    /// nothing matches.
    /// </summary>
    public EventTableTemplate GetRandomTable(RoomType room = RoomType.notSet, OutsideZoneType zone = OutsideZoneType.numTypes, InsideRoomType bunker = InsideRoomType.any, bool secret = false)
    {
        var validTables = tableList.FindAll(t => t.IsValidForRoomType(room, zone, bunker, secret));
        if (validTables.Count == 0)
            return null;

        return validTables.GetRandom();
    }
}
