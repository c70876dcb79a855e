/// <summary>
/// WallSide names four sides: ceiling, left, right and bottom.
/// </summary>
public enum WallSide
{
    ceiling,
    left,
    right,
    bottom,
}
