/// <summary>
/// The arithmetic an on-equip stat change applies: addition, reduction, multiply or division.
/// </summary>
public enum OnEquipOperation
{
    addition,
    reduction,
    multiply,
    division
}
