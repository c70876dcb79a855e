/// <summary>
/// When triggered, finds on each side of the event room the first non-virtual door, walking past
/// virtual ones. It then opens or closes that door and locks or unlocks it.
/// </summary>
public class Action_ToggleNearestActualDoors : EventCinematicAction
{
    private bool open;
    private bool locked;

    public Action_ToggleNearestActualDoors(bool openDoors, bool lockDoors)
    {
        open = openDoors;
        locked = lockDoors;
    }

    public override void Trigger()
    {
        ToggleActualDoorAtDirection(true);
        ToggleActualDoorAtDirection(false);
    }

    private void ToggleActualDoorAtDirection(bool left)
    {
        Door actualDoor = null;
        Room fromRoom = randomEvent.eventRoom;

        // Trace: room E has a virtual door to A, and A has a real door to B. The walk continues
        // past E-A and stops on A-B; with no room in that direction it ends with no door.
        while (fromRoom != null)
        {
            Room toRoom = fromRoom.GetRoomAtDirection(left, false, false, 0f);
            actualDoor = fromRoom.GetDoorLeadingTo(toRoom);
            fromRoom = toRoom;
            if (actualDoor != null && actualDoor.isVirtual)
            {
                actualDoor = null;
                continue;
            }
            break;
        }

        if (actualDoor != null)
        {
            // The door is toggled only when its state differs from the wanted one.
            if (actualDoor.open != open)
            {
                actualDoor.ToggleState(open);
            }
            // The lock applies to the automatic opener, if there is one, and to every button of
            // the door.
            if (actualDoor.automatic != null)
            {
                actualDoor.automatic.SetLocked(locked);
            }
            foreach (DoorControl doorControl in actualDoor.doorButtons)
            {
                doorControl.roomControl.disabled = locked;
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_ToggleNearestActualDoors clone = new Action_ToggleNearestActualDoors(open, locked);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
