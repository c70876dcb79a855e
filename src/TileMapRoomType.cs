/// <summary>
/// numTypes (7) counts the types from room through shipCantina, so empty sits past it at 8.
/// </summary>
public enum TileMapRoomType
{
    room = 0,
    corridor = 1,
    elevator = 2,
    entrance = 3,
    shipBridge = 4,
    shipEngine = 5,
    shipCantina = 6,
    numTypes = 7,
    empty = 8,
}
