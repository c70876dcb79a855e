/// <summary>
/// After generation, walks left and then right from the event room, skipping virtual doors. The
/// first real door found on each side is made unbreakable from both of the rooms it joins.
/// </summary>
public class Action_MarkNearestActualDoorsUnbreakable : EventAction
{
    public Action_MarkNearestActualDoorsUnbreakable()
    {
    }

    public override void PostGenerate()
    {
        MarkActualDoorAtDirectionUnbreakable(true);
        MarkActualDoorAtDirectionUnbreakable(false);
    }

    private void MarkActualDoorAtDirectionUnbreakable(bool left)
    {
        Door actualDoor = null;
        Room fromRoom = randomEvent.eventRoom;

        // Trace: room E has a virtual door to A, and A has a real door to B. The first pass moves
        // to A and continues; the second finds A-B and stops with fromRoom = B.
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
            actualDoor.SetBreakable(false);
            // fromRoom is now the far room, so otherSide is the near room, and the next call
            // reaches the far room's matching door object.
            Room otherSide = actualDoor.GetOtherRoom(fromRoom);
            fromRoom.GetDoorLeadingTo(otherSide).SetBreakable(false);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_MarkNearestActualDoorsUnbreakable clone = new Action_MarkNearestActualDoorsUnbreakable();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
