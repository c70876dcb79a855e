/// <summary>
/// When triggered, finds the room on the current map that hosts the named event and turns its
/// waypoint off. A null or empty event name, or a map with no such room, leaves every waypoint
/// unchanged.
/// </summary>
public class Action_HideEventWaypoint : EventCinematicAction
{
    private string eventName;

    public Action_HideEventWaypoint(string questEventName)
    {
        eventName = questEventName;
    }

    public override void Trigger()
    {
        if (string.IsNullOrEmpty(eventName)) { return; }

        Room eventRoom = MonoSingleton<IMap>.instance.FindRoomWithEvent(eventName);
        if (eventRoom != null)
        {
            eventRoom.SetWaypoint(false);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_HideEventWaypoint clone = new Action_HideEventWaypoint(eventName);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
