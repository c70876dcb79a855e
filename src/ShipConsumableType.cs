/// <summary>
/// Ship consumable kinds; numTypes equals 4 and counts them.
/// </summary>
public enum ShipConsumableType
{
    trainingCodex,
    itemUpgrader,
    itemUpgraderMajor,
    techTreeRespec,
    numTypes
}
