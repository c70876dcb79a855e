/// <summary>
/// Broad loot categories; numLootTypes equals 5 and counts the kinds above it.
/// </summary>
public enum LootType
{
    weapon,
    armour,
    tool,
    helmet,
    misc,
    numLootTypes
}
