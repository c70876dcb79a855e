/*
 * Two small read-only records of room state on a map. One stores an elevator's room and platform
 * height. The other stores a door's ID, with its open, locked and blown-up states packed as flag
 * bits.
 */
using System;
using UnityEngine;

public class MapTargetElevator
{
	private int roomID;
	private float elevatorPlatformHeight;

	public MapTargetElevator (int room, float platformHeight)
	{
		roomID = room;
		elevatorPlatformHeight = platformHeight;
	}

	public int room {
		get {
			return roomID;
		}
	}

	public float platformHeight {
		get {
			return elevatorPlatformHeight;
		}
	}
}

public class MapTargetDoor
{
	/// <summary>
	/// Each state uses its own bit, so states combine: an open, blown-up door has the value 5.
	/// </summary>
	[Flags]
	enum DoorFlags : int
	{
		none   = 0,
		open   = 1 << 0,
		locked = 1 << 1,
		blownUp= 1 << 2
	}

	private int doorID;
	private DoorFlags doorFlags;

	public MapTargetDoor (int door, bool open, bool locked, bool blownUp)
	{
		doorID = door;
		if (open) {
			doorFlags |= DoorFlags.open;
		}
		if (locked) {
			doorFlags |= DoorFlags.locked;
		}
		if (blownUp) {
			doorFlags |= DoorFlags.blownUp;
		}
	}

	/// <summary>
	/// Rebuilds a door from the byte that flags returns. All three bits fit in a byte, so the round
	/// trip keeps every state.
	/// </summary>
	public MapTargetDoor (int door, byte flags)
	{
		doorID = door;
		doorFlags = (DoorFlags)flags;
	}

	public int door {
		get {
			return doorID;
		}
	}

	public byte flags {
		get {
			return (byte)doorFlags;
		}
	}

	public bool open {
		get {
			return ((doorFlags & DoorFlags.open) != 0);
		}
	}

	public bool locked {
		get {
			return ((doorFlags & DoorFlags.locked) != 0);
		}
	}

	public bool blownUp {
		get {
			return ((doorFlags & DoorFlags.blownUp) != 0);
		}
	}
}
