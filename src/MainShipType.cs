/// <summary>
/// Main ship layouts; classic is the only one, so numTypes equals 1.
/// </summary>
public enum MainShipType
{
    classic,
    numTypes
}
