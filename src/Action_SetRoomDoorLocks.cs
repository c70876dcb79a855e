/// <summary>
/// When triggered, and only if the action happened, locks or unlocks every non-virtual door of the
/// event room by disabling or enabling its buttons.
/// </summary>
public class Action_SetRoomDoorLocks : EventCinematicAction
{
    private bool locked;

    public Action_SetRoomDoorLocks(bool locked)
    {
        this.locked = locked;
    }

    public override void Trigger()
    {
        if (!happened) { return; }

        foreach (Door door in randomEvent.eventRoom.doors)
        {
            if (!door.isVirtual)
            {
                foreach (DoorControl doorControl in door.doorButtons)
                {
                    doorControl.roomControl.disabled = locked;
                }

                ElevatorShaft elevator = door.GetOtherRoom(randomEvent.eventRoom) as ElevatorShaft;
                // Unlocking also opens a door into an elevator shaft whose platform is at this
                // room's floor. Locking never closes any door.
                if (elevator != null && elevator.IsPlatformAtFloor(randomEvent.eventRoom) && !locked)
                {
                    door.ToggleState(true);
                }
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetRoomDoorLocks clone = new Action_SetRoomDoorLocks(locked);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
