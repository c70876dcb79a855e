/// <summary>
/// Space station room kinds with explicit values 0 to 2, so reordering the members keeps their
/// numbers.
/// </summary>
public enum SpaceStationRoomType
{
    room = 0,
    corridor = 1,
    elevator = 2,
}
