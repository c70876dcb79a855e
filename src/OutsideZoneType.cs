/// <summary>
/// Outdoor zone kinds; numTypes is 9 and any is set to the same value, so the two compare equal.
/// </summary>
public enum OutsideZoneType
{
    forest,
    palmDesert,
    snow,
    ruinedCity,

    mushroomForest,
    tutorialForest,
    trychForest,
    abyss,

    asteroid,
    numTypes,
    any=numTypes
}
