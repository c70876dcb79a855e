/// <summary>
/// Decides whether the start room lies on the chosen side of the event's room, and may serve as a
/// room requirement. A room with a single door passes only if it has a neighbour on that side. Any
/// other non-elevator room compares the distanceFromStartRoom values of its left and right
/// neighbours: for left, distances of 2 on the left and 3 on the right pass, and a tie passes for
/// either side. Elevators always pass.
/// </summary>
public class EventCondition_StartRoomAtDirection : EventCondition
{
    private bool directionLeft;

    public EventCondition_StartRoomAtDirection(bool left) 
    {
        directionLeft = left;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        if (randomEventRoom.doors.Count == 1)
        {
            if (randomEventRoom.GetRoomAtDirection(directionLeft, false, false) != null)
                return true;
            return false;
        }

        if (!randomEventRoom.IsElevator())
        {
            Room leftRoom = randomEventRoom.GetRoomAtDirection(true, false, false, 0f);
            Room rightRoom = randomEventRoom.GetRoomAtDirection(false, false, false, 0f);

            if (directionLeft && leftRoom.distanceFromStartRoom <= rightRoom.distanceFromStartRoom)
                return true;
            else if (directionLeft)
                return false;

            if (!directionLeft && leftRoom.distanceFromStartRoom >= rightRoom.distanceFromStartRoom)
                return true;
            else if (!directionLeft)
                return false;

            return true;
        }

        return true;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_StartRoomAtDirection condition = new EventCondition_StartRoomAtDirection(directionLeft);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
