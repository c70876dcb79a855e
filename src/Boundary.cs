/// <summary>
/// Room counts for Room.DoorsOpenToRoom: how far through open doors the walk may go.
/// </summary>
public static class Boundary
{
    /// <summary>
    /// No limit: the walk ends only at the target room, a closed door or a dead end.
    /// </summary>
    public const int everything = int.MaxValue;
}
