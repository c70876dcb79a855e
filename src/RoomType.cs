/// <summary>
/// notSet and any are both -1, and bossRoom is 5, the same as numTypes, so each pair compares
/// equal.
/// </summary>
public enum RoomType
{
    notSet=-1,
    room,
    slopeRoom,
    corridor,

    elevator,

    outside,
    numTypes,

    any = -1,
	bossRoom = 5
}
