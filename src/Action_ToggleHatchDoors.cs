/// <summary>
/// When triggered, opens or closes the event room's hatches: all of them, or only the occupied ones
/// when onlyOccupied is set.
/// </summary>
public class Action_ToggleHatchDoors : EventCinematicAction
{
    private bool openHatches;
    private bool onlyOccupied;

    public Action_ToggleHatchDoors(bool open, bool occupied)
    {
        openHatches = open;
        onlyOccupied = occupied;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        var hatches = randomEvent.eventRoom.hatches;
        // RoomHatch.Type.any is passed here instead of a configured type, so occupancy is the only
        // filter. With onlyOccupied false, every hatch returned passes.
        var launchHatches = hatches.GetHatches(RoomHatch.Type.any, x => !onlyOccupied || x.IsOccupied());
        foreach (var hatch in launchHatches)
        {
            hatch.ToggleHatch(openHatches);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_ToggleHatchDoors(openHatches, onlyOccupied);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
