/// <summary>
/// Map kinds; any is -1, so cyborgShip_0 is 0 and numTypes equals 13.
/// </summary>
public enum MapType
{
    any = -1,
    cyborgShip_0,
    cyborgSpaceStation,
    startingZone,
    forestZone,
    palmDesertZone,
    snowZone,

    //Special Facility Types
    mainShip,
    ruinedCity,

    mushroomForest,
    tutorialForest,
    trychForest,
    abyss,

    asteroid,
    numTypes
}
