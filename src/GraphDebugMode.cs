/// <summary>
/// Lists the modes a graph debug view can pick; with no explicit values, the modes run from 0 to 6
/// in order.
/// </summary>
public enum GraphDebugMode
{
    Areas,
    G,
    H,
    F,
    Penalty,
    Connections,
    Tags,
}
