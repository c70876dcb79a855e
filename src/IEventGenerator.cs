using UnityEngine;

/// <summary>
/// This is used to generate events, used whenever a cutscene need to be created, or an event is played.
/// There is only one implementation of this, but custom ones can be made to handle events differently.
/// </summary>
public abstract class IEventGenerator
{
    /// <summary>
    /// Set by subclasses. This base class never changes it.
    /// </summary>
    protected bool  isOverrideGenerator;

    public abstract RandomEvent CreateEvent(Room room);
    public abstract RandomEvent CreateEventFromTemplate(Room room, EventData template);

    public bool overrideGenerator
    {
        get { return isOverrideGenerator; }
    }
}
