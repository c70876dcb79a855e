/// <summary>
/// Indexes four heads from left to right; numHeads equals 4 and counts them.
/// </summary>
public enum HydraHead
{
    left,
    leftMiddle,
    rightMiddle,
    right,
    numHeads
}
