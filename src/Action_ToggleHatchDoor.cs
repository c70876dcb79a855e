/// <summary>
/// When triggered, opens or closes a single hatch of the event room, found by name.
/// </summary>
public class Action_ToggleHatchDoor : EventCinematicAction
{
    private string hatchName;
    private bool openHatch;

    public Action_ToggleHatchDoor(string name, bool open)
    {
        hatchName = name;
        openHatch = open;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        RoomHatch hatch = randomEvent.eventRoom.hatches.GetHatchByName(hatchName);
        // A name that matches no hatch leaves the action doing nothing.
        if (hatch != null)
        {
            hatch.ToggleHatch(openHatch);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_ToggleHatchDoor(hatchName, openHatch);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
