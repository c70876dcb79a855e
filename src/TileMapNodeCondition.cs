/// <summary>
/// A tile map node can require a connection, forbid one, or not care.
/// </summary>
public enum TileMapNodeCondition
{
    connection = 0,
    noConnection = 1,
    dontCare = 2,
}
