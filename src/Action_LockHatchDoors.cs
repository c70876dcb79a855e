/// <summary>
/// After generation, enables or disables the room controls of the event room's hatches of one type.
/// It can be limited to hatches that have an occupant.
/// </summary>
public class Action_LockHatchDoors : EventCinematicAction
{
    private bool lockHatches;
    private bool onlyOccupied;
    private RoomHatch.Type hatchType;

    public Action_LockHatchDoors(bool lockEm, bool occupied, RoomHatch.Type type)
    {
        lockHatches = lockEm;
        onlyOccupied = occupied;
        hatchType = type;
    }

    public override void PostGenerate()
    {
        if (!happened)
            return;

        var hatches = randomEvent.eventRoom.hatches;
        // With onlyOccupied false the filter accepts every hatch of the type. With it true, only
        // occupied hatches pass.
        var launchHatches = hatches.GetHatches(hatchType, x => !onlyOccupied || x.IsOccupied());
        foreach (var hatch in launchHatches)
        {
            var comp = hatch.GetComponent<RoomControl>();
            if (comp != null)
            {
                // Setting disabled to true locks the hatch control. Hatches without a RoomControl
                // are skipped.
                comp.disabled = lockHatches;

                // The combat UI is told the cursor has left this control right after its disabled
                // flag changes.
                MonoSingleton<CombatUI>.instance.OnCursorLeave(comp.gameObject);
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_LockHatchDoors(lockHatches, onlyOccupied, hatchType);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
