/*
 * Builds a weighted pool of events for one room or one map quest and draws random events from it.
 * CreateForRoom picks a template and filters its entries, then gives the finished table to the
 * room. For a secret room, the template is a random secret table from EventTableHandler rather
 * than the room's own. CreateForMap looks up a template by name and filters its entries by
 * requirements only. Both builders call CalculateWeightSums once, after every entry has been
 * added. EventTableTemplate holds one parsed table definition and decides which room, zone and
 * bunker combinations it serves, using sentinel values that mean "any".
 */
using System.Collections.Generic;
using UnityEngine;

public class EventTable
{
    /// <summary>
    /// Filled only by BuildFromTemplate and read by GetRandomItem and GetEventCount.
    /// </summary>
    private WeightedList<EventData> events;

    /// <summary>
    /// Private, so tables come only from the two factory methods.
    /// </summary>
    private EventTable()
    {
        events = new WeightedList<EventData>();
    }

    public static EventTable CreateForRoom(Room room)
    {
        var table = new EventTable();
        var template = room.eventTableTemplate;

        // The room's own template is only a gate here: OutsideZoneType.numTypes means any zone,
        // and rooms that are not InsideRoom ask for any bunker type. If no secret table matches,
        // template becomes null and the error branch below runs.
        if (room.secretRoom && template != null)
        {
            var insideRoom = room as InsideRoom;
            var bunkerType = insideRoom != null ? insideRoom.insideRoomType : InsideRoomType.any;
            template = MonoSingletonMultiScene<EventTableHandler>.instance.GetRandomTable(room.type, OutsideZoneType.numTypes, bunkerType, true);
        }

        if (template != null)
        {
            table.BuildFromTemplate(template, room);
        }
        else if (!MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
        {
            // Map view mode skips the log, but the empty table is still assigned to the room.
            Debug.LogError("Could not create an event table for room " + room.name + (room.secretRoom ? " (secret)" : string.Empty) + ", because its table template is not valid!");
        }

        // Runs even when nothing was added, so the room always receives a table object, possibly
        // with zero events.
        room.SetEventTable(table);
        return table;
    }

    public static EventTable CreateForMap(MapTarget map, string questTableName)
    {
        var template = MonoSingletonMultiScene<EventTableHandler>.instance.GetTable(questTableName);
        if (template == null)
        {
            Debug.LogError("Something went really wrong because event table template for map quests does not exist!");
            // Unlike CreateForRoom, this returns null instead of an empty table.
            return null;
        }

        var table = new EventTable();
        table.BuildFromTemplate(template, map);
        return table;
    }

    private void BuildFromTemplate(EventTableTemplate template, Room room)
    {
        var map = MonoSingleton<IMap>.instance as GameMap;

        foreach (var entry in template.entries)
        {
            var data = entry.data;

            // Quest events are skipped while the map is post-generating
            if (map.postGenerating && data.quest != null)
                continue;

            // A unique event already completed on another planet, but not on this map target's
            // planet, is replaced by the next event in its chain. Prerequisites and the level
            // window are then checked on the replacement, which keeps the original entry's weight.
            // If the chain has no next event, the entry is dropped.
            if (data.unique)
            {
                if (MonoSingletonMultiScene<GameManager>.instance.IsUniqueEventCompleted(data) &&
                    !MonoSingletonMultiScene<GameManager>.instance.IsUniqueEventCompletedOnPlanet(data, (ushort)((GameMap)room.parentMap).mapTarget.ID))
                {
                    data = data.GetNextEventInChain(room);
                }

                if (data == null)
                    continue;

                if (!MonoSingletonMultiScene<GameManager>.instance.UniqueEventMeetsPrerequisites(data))
                    continue;
            }

            // Event levels are relative to the playthrough start level. For example, start level 5
            // with minLevel 1 and maxLevel 3 gives a window of 5 to 7, with both ends clamped to
            // 1..100. The event is kept only if the map's initial danger level lies inside that
            // inclusive window.
            int minLevel = Mathf.Clamp(MonoSingletonMultiScene<GameManager>.instance.playthroughStartLevel + data.minLevel - 1, 1, 100);
            int maxLevel = Mathf.Clamp(MonoSingletonMultiScene<GameManager>.instance.playthroughStartLevel + data.maxLevel - 1, 1, 100);

            if (minLevel > Singleton<MapManager>.instance.map.mapGenerationInitialDangerLevel || maxLevel < Singleton<MapManager>.instance.map.mapGenerationInitialDangerLevel)
                continue;

            if (data.MeetsRequirementsFor(room))
                events.Add(data, entry.weight);
        }

        events.CalculateWeightSums();
    }

    /// <summary>
    /// The map overload applies no quest, uniqueness or level filtering; only MeetsRequirementsFor
    /// decides.
    /// </summary>
    private void BuildFromTemplate(EventTableTemplate template, MapTarget target)
    {
        foreach (var entry in template.entries)
        {
            if (entry.data.MeetsRequirementsFor(target))
                events.Add(entry.data, entry.weight);
        }

        events.CalculateWeightSums();
    }

    public EventData GetRandomItem()
    {
        return events.GetRandom();
    }

    /// <summary>
    /// Zero when every template entry was filtered out or the template was missing.
    /// </summary>
    public int GetEventCount()
    {
        return events.Count;
    }
}

/// <summary>
/// Pairs an event with its relative weight; both are fixed at construction.
/// </summary>
public class EventTableEntry
{
    private EventData eventData;
    private float eventWeight;

    public EventTableEntry(EventData data, float weight)
    {
        eventData = data;
        eventWeight = weight;
    }

    public EventData data
    {
        get { return eventData; }
    }

    public float weight
    {
        get { return eventWeight; }
    }
}

/// <summary>
/// Each type list holds the accepted values. A sentinel in a list (RoomType.notSet,
/// OutsideZoneType.numTypes, InsideRoomType.any) turns the matching check off.
/// </summary>
public class EventTableTemplate
{
    private string tableName;
    private List<RoomType> roomTypes;
    private List<OutsideZoneType> zoneTypes;
    private List<InsideRoomType> bunkerTypes;
    private bool secretRoom;
    /// <summary>
    /// Ignored tables are still returned by GetTable but are left out of random selection.
    /// </summary>
    private bool ignoreTable;
    private List<EventTableEntry> entryList;
    private bool validForAnyRoom;
    private bool validForAnyZone;
    private bool validForAnyBunker;

    public EventTableTemplate(string name, List<RoomType> rooms, List<OutsideZoneType> zones, List<InsideRoomType> bunkers, bool secret, bool ignore)
    {
        tableName = name;
        roomTypes = rooms;
        zoneTypes = zones;
        bunkerTypes = bunkers;
        secretRoom = secret;
        ignoreTable = ignore;
        entryList = new List<EventTableEntry>();

        validForAnyRoom = rooms.Contains(RoomType.notSet);
        validForAnyZone = zones.Contains(OutsideZoneType.numTypes);
        validForAnyBunker = bunkers.Contains(InsideRoomType.any);
    }

    public string name
    {
        get { return tableName; }
    }

    public bool ignore
    {
        get { return ignoreTable; }
    }

    public List<EventTableEntry> entries
    {
        get { return entryList; }
    }

    public void AddEntry(EventData data, float weight)
    {
        entryList.Add(new EventTableEntry(data, weight));
    }

    public bool IsValidForRoomType(RoomType room, OutsideZoneType zone, InsideRoomType bunker, bool secret)
    {
        // A query of RoomType.notSet passes the room check against any table.
        if (!validForAnyRoom && room != RoomType.notSet && !roomTypes.Contains(room))
            return false;

        if (!validForAnyZone && zone != OutsideZoneType.numTypes && !zoneTypes.Contains(zone))
            return false;

        // Because && binds tighter than ||, this fails when a specific bunker is not listed, or
        // when the room is outside. So a table limited to particular bunker types never matches an
        // outside room.
        if (!validForAnyBunker && (bunker != InsideRoomType.any && !bunkerTypes.Contains(bunker) || room == RoomType.outside))
            return false;

        // Secret must match exactly, so secret tables never serve normal rooms and the reverse.
        if (secretRoom != secret)
            return false;

        return true;
    }
}
