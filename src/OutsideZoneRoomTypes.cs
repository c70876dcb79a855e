/// <summary>
/// Room kinds in an outdoor zone, with the virtual outside room first at zero.
/// </summary>
public enum OutsideZoneRoomTypes
{
    outsideVirtualRoom,
    room,
    corridor,
    elevator
}
