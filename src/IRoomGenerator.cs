/// <summary>
/// Abstract room factory: builds rooms from a type index and door coordinates, and accepts a parent
/// map.
/// </summary>
public abstract class IRoomGenerator
{
    public abstract Room CreateRoom(int roomTypeIndex, float doorX, float doorY);
    public abstract void SetParentMap(IMap p);
}
