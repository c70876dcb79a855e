/// <summary>
/// Indexes the pieces a space station room is built from: floors, walls, doors, lights, spawn
/// chambers, loot containers, and outdoor and desert scenery layers. No count member closes the
/// list.
/// </summary>
public enum SpaceStationRoomElementType
{
    floor,
    background,
    doorWall,
    door,
    elevatorCar,
    /// <summary>
    /// Horizontal walls take values 5 to 12 and vertical walls 13 to 20, each in the same two-digit
    /// pattern of names.
    /// </summary>
    wallHorizontal11,
    wallHorizontal12,
    wallHorizontal21,
    wallHorizontal22,
    wallHorizontal31,
    wallHorizontal32,
    wallHorizontal41,
    wallHorizontal42,
    wallVertical11,
    wallVertical12,
    wallVertical21,
    wallVertical22,
    wallVertical31,
    wallVertical32,
    wallVertical41,
    wallVertical42,
    wallShadow,
    ceilingLight,
    doorLightGreen,
    doorLightRed,
    lightOverlay,
    elevatorPanel,

    floorUnderDoor,

    cyborgSpawnChamber1,
    cyborgSpawnChamber2,
    cyborgSpawnChamber3,

    A01,
    backwall2,
    backwall3,
    backwallSide1,
    backwall4,
    backwall5,

    O2_7,
    O2_9,
    FloorLight,
    O2_7_dark,
    O2_9_dark,

    twoLights,

    bigPillar1,
    floorShadow1,

    O2_17,
    O2_16,

    /// <summary>
    /// Loot containers do not share one value range: lootChest001 is 47, lootToiletContainer is 48
    /// and lootFuelContainer is 58.
    /// </summary>
    lootChest001,
    lootToiletContainer,

    sideWall,
    sideWall_T,
    sideWall_Corner,
    doorButton1,

    /// <summary>
    /// The outdoor scenery pieces take 53 to 57, just before lootFuelContainer at 58.
    /// </summary>
    outside1_floor,
    outside1_mountains1,
    outside1_mountains2,
    outside1_cloud1,
    outside1_cloud2,

    lootFuelContainer,

    /// <summary>
    /// Desert pieces start at 59 with desert_middle_smallrock7; within each group the rock numbers
    /// fall as the values rise, ending at desert_back_bigrock1 at 97.
    /// </summary>
    desert_middle_smallrock7,
    desert_middle_smallrock6,
    desert_middle_smallrock5,
    desert_middle_smallrock4,
    desert_middle_smallrock3,
    desert_middle_smallrock2,
    desert_middle_smallrock1,
    desert_middle_bigrock8,
    desert_middle_bigrock7,
    desert_middle_bigrock6,
    desert_middle_bigrock5,
    desert_middle_bigrock4,
    desert_middle_bigrock3,
    desert_middle_bigrock2,
    desert_middle_bigrock1,
    desert_ground_dark,
    desert_front_smallrock6,
    desert_front_smallrock5,
    desert_front_smallrock4,
    desert_front_smallrock3,
    desert_front_smallrock2,
    desert_front_smallrock1,
    desert_front_bigrock7,
    desert_front_bigrock6,
    desert_front_bigrock5,
    desert_front_bigrock4,
    desert_front_bigrock3,
    desert_front_bigrock2,
    desert_front_bigrock1,
    desert_floor,
    desert_background,
    desert_back_bigrock8,
    desert_back_bigrock7,
    desert_back_bigrock6,
    desert_back_bigrock5,
    desert_back_bigrock4,
    desert_back_bigrock3,
    desert_back_bigrock2,
    desert_back_bigrock1,
    /// <summary>
    /// entrance1 is last at 98; appending new pieces after it keeps every earlier value the same.
    /// </summary>
    entrance1
}
