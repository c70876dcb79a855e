/// <summary>
/// Indexes the prefabs used to assemble the main ship: wall sets, room backgrounds, doors, bunker
/// rooms, elevator parts and infested room backgrounds.
/// </summary>
public enum MainShipPrefabs
{
    rearWalls,
    frontWalls,
    middleWalls,
    commandBridgeBG,
    engineRoomBG,
    storageRoomBG,
    doorframe,
    door,
    barBG,
    doorPanel,

    //New bunker prefabs
    emptyRoom,
    /// <summary>
    /// Values keep counting on from the first group, so emptyRoom is 10 and armory is 11; no count
    /// member closes the list.
    /// </summary>
    armory,
    livingQuarters,
    scienceLab,
    shipCouncelor,
    elevatorRoom,
    elevatorBottomWall,
    elevatorTopWall,
    elevatorShaftBG,
    elevatorShaftWalls,
    sideWallNoDoor,
    sideWallWithDoor,
    elevatorCar,
    elevatorButton,

    //Version 2 (infested)
    infestedCantineBG,
    infestedCommandBridgeBG,
    infestedEngineRoomBG,
    infestedStorageRoomBG,
    medicalBayBG,
    merchantRoomBG,
    trainingModuleBG,
    transporterRoomBG,
    securityStationBG
}
