/*
 * Holds one ship event's data, fixed at construction apart from the public key fields and miniboss
 * event name, which stay assignable. Weight and minimum level feed ShipEventTable's random pick.
 * GetEventForRoom maps a main-ship room type to an event name, falling back to the default event
 * for room types missing from the dictionary.
 */
using System.Collections.Generic;

public class ShipEvent
{
    private string eventName;
    private string eventTitle;
    private string eventDescription;
    private string eventObjective;
    private float eventWeight;
    private bool eventCanBeIgnored;
    private bool eventIsCancellable;
    private int eventMinLevel;
    private string eventDefaultEvent;
    private MapType eventMapType;
    private int eventMapSeed;
    private ShipData eventShipData;
    private Dictionary<MainShipRoomType, string> eventEventList;

    public string titleKey;
    public string descriptionKey;
    public string objectiveKey;
    public string minibossEventName;

    /// <summary>
    /// minibossEventName is the only optional argument and defaults to null.
    /// </summary>
    public ShipEvent(string name, string title, string description, string objective, float weight, bool canBeIgnored, bool isCancellable, int minLevel, string defaultEvent, MapType mapType, int mapSeed, ShipData mapShip, Dictionary<MainShipRoomType, string> events, string minibossEventName = null)
    {
        eventName = name;
        eventTitle = title;
        eventDescription = description;
        eventObjective = objective;
        eventWeight = weight;
        eventCanBeIgnored = canBeIgnored;
        eventIsCancellable = isCancellable;
        eventMinLevel = minLevel;
        eventDefaultEvent = defaultEvent;
        eventMapType = mapType;
        eventMapSeed = mapSeed;
        eventShipData = mapShip;
        // The dictionary is stored as given and the events property returns the same reference, so
        // changes made through either one affect GetEventForRoom.
        eventEventList = events;
        this.minibossEventName = minibossEventName;
    }

    public string name
    {
        get
        {
            return eventName;
        }
    }

    public string title
    {
        get
        {
            return eventTitle;
        }
    }

    public string description
    {
        get
        {
            return eventDescription;
        }
    }

    public string objective
    {
        get
        {
            return eventObjective;
        }
    }

    public float weight
    {
        get
        {
            return eventWeight;
        }
    }

    public bool canBeIgnored
    {
        get
        {
            return eventCanBeIgnored;
        }
    }

    public bool isCancellable
    {
        get
        {
            return eventIsCancellable;
        }
    }

    public int minLevel
    {
        get
        {
            return eventMinLevel;
        }
    }

    public string defaultEvent
    {
        get
        {
            return eventDefaultEvent;
        }
    }

    public MapType mapType
    {
        get
        {
            return eventMapType;
        }
    }

    public int mapSeed
    {
        get
        {
            return eventMapSeed;
        }
    }

    public ShipData shipData
    {
        get
        {
            return eventShipData;
        }
    }

    public Dictionary<MainShipRoomType, string> events
    {
        get
        {
            return eventEventList;
        }
    }

    /// <summary>
    /// A null dictionary makes this throw; an entry whose value is null returns null rather than
    /// the default event.
    /// </summary>
    public string GetEventForRoom(MainShipRoomType roomType)
    {
        if (eventEventList.ContainsKey(roomType))
        {
            return eventEventList[roomType];
        }
        else
        {
            return eventDefaultEvent;
        }
    }
}
