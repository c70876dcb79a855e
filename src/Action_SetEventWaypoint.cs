/// <summary>
/// When triggered, finds the room on the current map that hosts the named event and turns its
/// waypoint on. A null or empty name, or no such room, does nothing.
/// </summary>
public class Action_SetEventWaypoint : EventCinematicAction
{
    private string eventName;

    public Action_SetEventWaypoint(string questEventName)
    {
        eventName = questEventName;
    }

    public override void Trigger()
    {
        if (string.IsNullOrEmpty(eventName)) { return; }

        Room eventRoom = MonoSingleton<IMap>.instance.FindRoomWithEvent(eventName);
        if (eventRoom != null)
        {
            eventRoom.SetWaypoint(true);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetEventWaypoint clone = new Action_SetEventWaypoint(eventName);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
