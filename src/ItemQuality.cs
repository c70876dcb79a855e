/// <summary>
/// There are 9 types of item quality tiers.
/// </summary>
public enum ItemQuality
{
    /// <summary>
    /// Tiers are ordered by value; numTypes is 9, matching the count of tiers.
    /// </summary>
    poor,
    common,
    uncommon,
    exceptional,
    rare,
    epic,
    artifact,
    legendary,
    ultimate,
    numTypes
}
