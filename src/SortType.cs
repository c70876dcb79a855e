/// <summary>
/// Sort keys; none is zero, followed by name, quality, level, stat, price, weight and others.
/// </summary>
public enum SortType
{
    none,
    name,
    quality,
    level,
    primaryStat,
    price,
    weight,
    type,
    condense,
    damage,
    armor
}
