/// <summary>
/// Indexes the prefabs used to build interior rooms and, separately, the interior room themes; each
/// list ends with a count member, and numPrefabs equals 16.
/// </summary>
public enum InsidePrefabs
{
    wall,
    wall_T,
    wall_Corner,
    doorFrame,
    door,
    doorPanel,
    doorFloor,
    entranceRight,
    entranceLeft,
    elevatorCar,
    elevatorBG,
    elevatorPanel,
    pillarTop,
    pillarMid,
    pillarBottom,
    lockedDoor,
    numPrefabs
}

/// <summary>
/// any is -1, so the real themes still start at 0 with cyborgBunkerLegacy and numTypes equals 17.
/// </summary>
public enum InsideRoomType
{
    any=-1,
    cyborgBunkerLegacy,
    pacifierBunker,
    imperiumSafeHouse,
    cyborgBunker,
    desertCave,
    gloriousCave,
    snowCave,
    gloriousBunker,
    gloriousBunkerGreen,
    gloriousBunkerPurple,
    cyborgBunkerBlue,
    cyborgBunkerGreen,
    cyborgBunkerRed,
    templeBunkerWarm,
    templeBunkerCool,
    mine,
    forestCave,
    numTypes
}
