/// <summary>
/// Main ship room kinds, with empty at zero and numTypes equal to 19; MainShipRoomTypes separately
/// classes ship layout pieces as room, elevator or corridor.
/// </summary>
public enum MainShipRoomType
{
    empty,

    commandBridge,
    engineRoom,
    cantine,
    armory,
    livingQuarters,
    scienceLab,
    shipCouncelor,
    storageRoom,
    elevator,

    //Infested Versions
    infestedCommandBridge,
    infestedEngineRoom,
    infestedCantine,
    infestedStorageRoom,
    medicalBay,
	merchantRoom,
	trainingModule,
	transporterRoom,
	securityStation,
    numTypes
}
public enum MainShipRoomTypes
{
    room,
    elevator,
    corridor
}
