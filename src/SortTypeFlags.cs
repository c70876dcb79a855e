/// <summary>
/// Bit flags for item categories; all is 15, the OR of armour, weapon, helmet and tool (1 | 2 | 4 |
/// 8).
/// </summary>
public enum SortTypeFlags
{
    none = 0,
    armour = 1,
    weapon = 2,
    helmet = 4,
    tool = 8,
    all = 15
}
