/*
 * Holds the runtime state of one ship built from a ShipTemplateData. This covers a ShipRoomData
 * per layout room (also reachable from its tilemap room), a market index, a vacuum-cleaner flag
 * and a bit mask of NPC kinds aboard. Room queries match room types, and the module helpers decide
 * which types count as refundable and hand the matching item back through InventoryManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipData
{
	string shipName;
	ShipTemplateData shipLayout;
	ShipRoomData[] shipRooms;
	public Dictionary<TileMapRoom, ShipRoomData> tilemapRoomToShipRoomData;

	byte shipMarketIndex;
	uint shipNPCs;

	bool hasVacuumCleaners;

	public ShipData(ShipTemplateData layout, string name) {
		shipLayout = layout;
		shipName = name;

		// One entry per layout room; bridge, engine, cantina and elevator nodes map to their room
		// types and all others start empty.
		shipRooms = new ShipRoomData[layout.rooms];
		tilemapRoomToShipRoomData = new Dictionary<TileMapRoom, ShipRoomData>();
		for(int i = 0; i < layout.rooms; ++i) {
			shipRooms[i] = new ShipRoomData(GetRoomTypeFromNode(layout.layout.rooms[i].type), layout.layout.rooms[i]);
			tilemapRoomToShipRoomData.Add(layout.layout.rooms[i], shipRooms[i]);
		}

		// All bits set means every NPC kind starts aboard; only the bar patron bit is cleared
		// next.
		shipNPCs = uint.MaxValue;
		
		// Don't know if we want bar patrons in here or not at the moment
		RemoveNPC(ShipNPC.numBarPatrons);
	}

	public string name {
		get { return shipName; }
	}

	public ShipTemplateData layout {
		get { return shipLayout; }
	}

	public ShipRoomData[] rooms {
		get { return shipRooms; }
	}

	public byte marketIndex {
		get { return shipMarketIndex; }
		set { shipMarketIndex = value; }
	}

	public uint npcs {
		get { return shipNPCs; }
	}

	public bool HasNPC(ShipNPC npc) {
		// Each ShipNPC value is a bit index: for a value of 3, the mask is shifted right by 3 and
		// its lowest bit is tested.
		return (( shipNPCs >> (int)npc ) & 0x01) == 0x01;
	}

	public void AddNPC(ShipNPC npc) {
		// Sets that single bit, leaving the others unchanged; RemoveNPC clears it the same way.
		shipNPCs = (uint)(shipNPCs | ( 1 << ((int)npc )));
	}

	public void RemoveNPC(ShipNPC npc) {
		shipNPCs = (uint)(shipNPCs & ~(1 << ((int)npc)));
	}

	public void SetNPCs(uint npcs) {
		shipNPCs = npcs;
	}

	public bool HasMusiciansAboard() {
		// True when any of the three lowest bits is set.
		return ( shipNPCs & 7u ) != 0;
	}

	public bool vacuumCleaners {
		get { return hasVacuumCleaners; }
	}

	public void SetHasVacuumCleaners(bool cleaners) {
		hasVacuumCleaners = cleaners;
	}

	private MainShipRoomType GetRoomTypeFromNode(TileMapRoomType type) {
		switch(type) {
			case TileMapRoomType.shipBridge: return MainShipRoomType.commandBridge;
			case TileMapRoomType.shipEngine: return MainShipRoomType.engineRoom;
			case TileMapRoomType.shipCantina: return MainShipRoomType.cantine;
			case TileMapRoomType.elevator: return MainShipRoomType.elevator;
		}
		return MainShipRoomType.empty;
	}
	
	public bool HasModuleOfType(MainShipRoomType type) {
		foreach(ShipRoomData room in shipRooms) {
			if(room.roomType == type) { return true; }
		}
		return false;
	}

	public int GetNumberOfModules(MainShipRoomType type) {
		int count = 0;
		foreach(ShipRoomData room in shipRooms) {
			if(room.roomType == type) { count++; }
		}
		return count;
	}
	
	/// <summary>
	/// Any type not listed, including empty and the fixed rooms, returns false.
	/// </summary>
	public static bool IsRefundableShipModule(MainShipRoomType type) {
		switch(type) {
			case MainShipRoomType.armory:
			case MainShipRoomType.livingQuarters:
			case MainShipRoomType.scienceLab:
			case MainShipRoomType.shipCouncelor:
			case MainShipRoomType.storageRoom:
			case MainShipRoomType.infestedStorageRoom:
			case MainShipRoomType.medicalBay:
			case MainShipRoomType.merchantRoom:
			case MainShipRoomType.trainingModule:
			case MainShipRoomType.transporterRoom:
			case MainShipRoomType.securityStation:
				return true;
			default: 
				return false;
		}
	}

	public void RefundInstalledShipModules() {
		foreach(ShipRoomData room in shipRooms) {
			if(IsRefundableShipModule(room.roomType)) {
				// Storage is checked before each refund; a module that doesn't fit is skipped with
				// an error and not retried.
				if(!InventoryManager.instance.IsShipStorageFull) {
					RefundShipModule(room.roomType);
				} else {
					Debug.LogError("Couldn't refund ship module; not enough inventory space");
				}
			}
		}
	}
	
	public int GetTotalNumberOfInstalledRefundableShipModules() {
		int count = 0;
		foreach(ShipRoomData room in shipRooms) {
			if(IsRefundableShipModule(room.roomType)) {
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Gives back the item by name; both storage room variants return a Storage Room, and unlisted
	/// types give nothing.
	/// </summary>
	public void RefundShipModule(MainShipRoomType moduleType) {
		switch(moduleType) {
			case MainShipRoomType.armory:
				InventoryManager.instance.GiveItem("Armory");
				break;
			case MainShipRoomType.shipCouncelor:
				InventoryManager.instance.GiveItem("Therapy Room");
				break;
			case MainShipRoomType.storageRoom:
			case MainShipRoomType.infestedStorageRoom:
				InventoryManager.instance.GiveItem("Storage Room");
				break;
			case MainShipRoomType.livingQuarters:
				InventoryManager.instance.GiveItem("Living Quarters");
				break;
			case MainShipRoomType.scienceLab:
				InventoryManager.instance.GiveItem("Advanced Science Lab");
				break;
			case MainShipRoomType.medicalBay:
				InventoryManager.instance.GiveItem("Medical Bay");
				break;
			case MainShipRoomType.merchantRoom:
				InventoryManager.instance.GiveItem("Merchant Room");
				break;
			case MainShipRoomType.trainingModule:
				InventoryManager.instance.GiveItem("Training Room");
				break;
			case MainShipRoomType.transporterRoom:
				InventoryManager.instance.GiveItem("Transporter Room");
				break;
			case MainShipRoomType.securityStation:
				InventoryManager.instance.GiveItem("Security Station");
				break;
		}
	}
}
