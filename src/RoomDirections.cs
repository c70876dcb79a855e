/// <summary>
/// Vertical direction of a room link: none, up or down, valued 0 to 2.
/// </summary>
public enum RoomDirections
{
    none,
    up,
    down
}
