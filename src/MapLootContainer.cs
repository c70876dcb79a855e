/// <summary>
/// Records a loot container's room ID, its ID within the room, and whether it was opened. The
/// values are copied from a live RoomLootContainer or given directly, and then exposed read-only.
/// </summary>
public class MapLootContainer
{
	private ushort roomID;
	private byte containerID;
	private bool hasBeenOpened;

	public MapLootContainer (RoomLootContainer container)
	{
		roomID = container.room.roomID;
		containerID = container.id;
		hasBeenOpened = container.opened;
	}

	public MapLootContainer (ushort room, byte container, bool opened)
	{
		roomID = room;
		containerID = container;
		hasBeenOpened = opened;
	}

	public ushort room {
		get{ return roomID; }
	}

	public byte id {
		get{ return containerID; }
	}

	public bool opened {
		get{ return hasBeenOpened; }
	}

}
