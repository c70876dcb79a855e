/// <summary>
/// Distance heuristic choices for pathfinding, including None; the values run 0 to 3.
/// </summary>
public enum Heuristic
{
    Manhattan,
    DiagonalManhattan,
    Euclidean,
    None
}
