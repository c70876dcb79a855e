/// <summary>
/// Kinds of destination on the map, from planets and ships to stations and wormholes.
/// </summary>
public enum MapTargetType
{
    planet,
    enemyShip,
    strongHold,
    tutorialZone,
    wormhole,
    playerShip,
    marketStation,
    shipYard
}
