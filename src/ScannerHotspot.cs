/*
 * Holds one scan point of a room: its world position, description, byte id, owning room and a
 * scanned flag that starts false.
 */
using UnityEngine;

public class ScannerHotspot
{
    public byte hotspotID;
	public Vector3 worldPosition;
    public string description;
    public bool scanned;
    public Room room;

    public ScannerHotspot(Vector3 worldPosition, string description, byte id, Room room)
    {
		this.worldPosition = worldPosition;
        this.scanned = false;
        this.description = description;
        this.room = room;
        this.hotspotID = id;
    }
}
