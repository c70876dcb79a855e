/// <summary>
/// Layered prefabs for outdoor rooms, from background to floor; numPrefabs equals 4.
/// </summary>
public enum OutsideRoomPrefab
{
    background1,

    middle1,

    front1,

    floor1,

    numPrefabs
}
