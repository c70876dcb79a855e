/// <summary>
/// Weight class of an armour item, read from the loot data ("light", "heavy"); anything else is
/// none.
/// </summary>
public enum ArmorType
{
    none,
    light,
    heavy
}
