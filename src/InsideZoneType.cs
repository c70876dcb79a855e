/// <summary>
/// Interior zone kinds; pacifierBunker is the only one, so numInsideZoneTypes equals 1.
/// </summary>
public enum InsideZoneType
{
    pacifierBunker,
    numInsideZoneTypes
}
