/// <summary>
/// At generation, and only if WillHappen allows it, tells the map to use this event's room as its
/// start room.
/// </summary>
public class Action_SetAsStartRoom : EventAction
{
    public Action_SetAsStartRoom()
    {
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        MonoSingleton<IMap>.instance.OverrideStartRoom(randomEvent.eventRoom);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetAsStartRoom clone = new Action_SetAsStartRoom();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
