/*
 * Holds a ship room's type, the tile map room it belongs to, and a list of defence items tied to
 * hardpoint bytes. Changing the room type discards every installed defence item.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipRoomDefenceData
{
	public byte hardpoint;
	public InventoryShipDefenceMiscItem item;
}

public class ShipRoomData
{

	private MainShipRoomType shipRoomType;
	private List<ShipRoomDefenceData> defenceObjects;
	private TileMapRoom parentRoom;

    public ShipRoomData(MainShipRoomType roomType, TileMapRoom parentTileMapRoom)
    {
        parentRoom = parentTileMapRoom;
        shipRoomType = roomType;
        defenceObjects = new List<ShipRoomDefenceData>();
    }
	
	public MainShipRoomType roomType
	{
		get {
			return shipRoomType;
		}
	}

	public TileMapRoom tileMapRoom
	{
		get {
			return parentRoom;
		}
	}

	public void ChangeRoomType(MainShipRoomType type) {
		shipRoomType = type;
		ClearDefenceObjects();
	}

	/// <summary>
	/// Duplicates are not checked, so adding twice to the same hardpoint keeps both entries.
	/// </summary>
	public void AddDefenceObject(byte defenceHardpoint, InventoryShipDefenceMiscItem obj) {
		ShipRoomDefenceData d = new ShipRoomDefenceData();
		d.hardpoint = defenceHardpoint;
		d.item = obj;

		defenceObjects.Add(d);
	}

	/// <summary>
	/// Returns the first entry added for this hardpoint, or null when none matches.
	/// </summary>
	public InventoryShipDefenceMiscItem GetDefenceObject(byte hardpoint) {
		foreach(ShipRoomDefenceData d2 in defenceObjects)
		{
			if (d2.hardpoint == hardpoint)
				return d2.item;
		}
		return null;
	}

	public void ClearDefenceObjects() {
		defenceObjects.Clear();
	}

	/// <summary>
	/// Returns the live list, so changes a caller makes alter this room's data.
	/// </summary>
	public List<ShipRoomDefenceData> installedDefenceObjects
	{
		get {
			return defenceObjects;
		}
	}
}
