/// <summary>
/// StrongholdTypes is either no stronghold (0) or the single stronghold1 type (1).
/// </summary>
public enum StrongholdTypes
{
    no_stronghold = 0,
    stronghold1 = 1,
}
