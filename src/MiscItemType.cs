/// <summary>
/// Subtypes of misc items; none is zero, and numTypes equals 12 counting none.
/// </summary>
public enum MiscItemType
{
    none,
    alienItem,
    fuelPacket,
    credits, 
    questItem,
    matterPacket,
    shipModule,
    consumable,
    shipDefence,
    shipConsumable, 

    abyssGem,
    craftingMaterial,
	numTypes
}
