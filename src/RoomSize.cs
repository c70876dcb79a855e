/// <summary>
/// Room size classes; any is zero, the default, ahead of small, medium and large.
/// </summary>
public enum RoomSize
{
    any,

    small,

    medium,

    large,
}
