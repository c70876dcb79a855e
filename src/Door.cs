/*
 * Models a doorway between two rooms. It registers itself with the map singleton when built and
 * derives an id from the two room ids. Its open, locked, blocked and moving state comes from a
 * DoorOpenAutomatic that is attached later through SetDoorData; until then the door reports open
 * and unlocked. On the host, toggling also sends the change over the network. CloseDoorWhenSafe
 * runs a coroutine on the map that waits until nobody is horizontally near before closing. Doors
 * sort by vertical position.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Door : IComparable
{
	private Vector3 pos;
	private Room[] rooms = new Room[2];
	private bool isBreakableDoor = true;
	private bool isVirtualDoor;
	private Vector2 doorBounds;
	private DoorOpenAutomatic openAutomatic;
	public List<DoorControl> doorButtons = new List<DoorControl>();
	private int doorID;
	private bool shouldBeLocked;

	public Door( Vector3 posit, Room room1, Room room2, bool virtualDoor = false )
	{
		pos = posit;
		rooms[0] = room1;
		rooms[1] = room2;
		isVirtualDoor = virtualDoor;
		if ( room1.roomID > room2.roomID )
		{
			// The larger room id goes in the high 16 bits and the smaller in the low bits, so
			// either argument order gives the same id. For example, ids 3 and 5 give 5<<16|3 =
			// 327683. Pairs stay distinct only while each room id fits in 16 bits.
			doorID = room1.roomID << 16 | room2.roomID;
		}
		else
		{
			doorID = room2.roomID << 16 | room1.roomID;
		}

		IMap iMap = MonoSingleton<IMap>.instance;
		if ( iMap != null )
		{
			iMap.AddDoor( this );
		}
	}

	public bool isVirtual
	{
		get
		{
			return isVirtualDoor;
		}
	}
	
	public bool isBreakable
	{
		get
		{
			return isBreakableDoor;
		}
	}

	public Vector2 boundaries
	{
		get
		{
			return doorBounds;
		}
	}
	
	public Rect ActualDoorwayRect
	{
		get
		{
			Room doorwayRoom = null;
			if ( rooms[0] is InsideRoom )
			{
				doorwayRoom = rooms[0];
			}
			else if ( rooms[1] is InsideRoom )
			{
				doorwayRoom = rooms[1];
			}
			else
			{
				// Neither is a valid, inside room. Get the room with thicker walls.
				doorwayRoom = rooms[0].thicknessOfWalls > rooms[1].thicknessOfWalls ? rooms[0] : rooms[1];
			}

			Rect returnBounds = new Rect();
			// The rect sits just left of the door's x and is one wall thickness wide. Its height
			// is doorBounds.y, which is zero until SetDoorData runs.
			returnBounds.x = position.x - doorwayRoom.thicknessOfWalls;
			returnBounds.width = doorwayRoom.thicknessOfWalls;
			returnBounds.y = position.y;
			if ( doorwayRoom is InsideRoom )
			{
				returnBounds.y += ( (InsideRoom)doorwayRoom ).GetDoorFloorPositionY();
			}
			returnBounds.height = doorBounds.y;
			return returnBounds;
		}
	}

	public DoorOpenAutomatic automatic
	{
		get
		{
			return openAutomatic;
		}
	}

	public bool open
	{
		get
		{
			// A door with no automatic attached counts as permanently open, while the other state
			// flags read false.
			return openAutomatic == null || openAutomatic.open;
		}
	}

	public bool blocked
	{
		get
		{
			return openAutomatic != null && openAutomatic.isBlocked;
		}
	}

	public bool moving
	{
		get
		{
			return openAutomatic != null && openAutomatic.moving;
		}
	}

	public bool locked
	{
		get
		{
			return openAutomatic != null && openAutomatic.locked;
		}
	}

	public bool blownUp
	{
		get
		{
			return openAutomatic != null && openAutomatic.blownUp;
		}
	}

	public int id
	{
		get
		{
			return doorID;
		}
	}

	public void SetDoorData( DoorOpenAutomatic automatic, Vector2 bounds )
	{
		openAutomatic = automatic;
		doorBounds = bounds;

		// A lock requested through SetShouldBeLocked before the automatic existed is applied here.
		// Calling SetShouldBeLocked afterwards only stores the flag.
		if ( shouldBeLocked ) 
		{
			automatic.SetLocked( true );
		}
	}

	public int CompareTo( object obj )
	{
		Door objd = obj as Door;
		// Only y is compared, so doors at equal height compare as 0 whatever their x.
		if ( objd.position.y < position.y )
		{
			return 1;
		}
		
		if ( objd.position.y > position.y )
		{
			return -1;
		}
		
		return 0;
	} 

	public Vector3 position
	{
		get
		{
			return pos;
		}
	}

	public Room[] getRooms
	{
		get
		{
			return rooms;
		}
	}

	public bool IsRoomToLeft( Room room )
	{
		// True when the door lies right of the room's horizontal centre, meaning the room is on
		// the door's left.
		if ( position.x > room.boundaries.x + room.boundaries.width / 2f )
		{
			return true;
		}
		return false;
	}
	
	public bool CanBeAccessedBy( Entity entity )
	{
		Vector3 entityPosition = entity.transform.position;
		// An entity can use the door only when its y lies within [door y, door y + 0.5].
		if ( entityPosition.y >= position.y &&
			 entityPosition.y <= position.y + 0.5f )
		{
			return true;
		}
		return false;
	}
	
	public bool ReplaceRooms( Room fromRoom, Room toRoom )
	{
		if ( rooms[0] == fromRoom )
		{
			rooms[0] = toRoom;
			return true;
		}
		else if ( rooms[1] == fromRoom )
		{
			rooms[1] = toRoom;
			return true;
		}

		return false;
	}

	public Entity GetClosestEntity( Room room, bool playerCharacter = false )
	{
		// This is a squared distance, so entities about 31.6 units away or farther (√1000) are
		// never picked. If none qualify, the result is null.
		float smallestDistance = 1000f;
		Entity closestEntity = null;
		foreach ( Entity entity in room.entities )
		{
			if ( entity.dead )
			{
				continue;
			}
			else if ( playerCharacter && entity.isNPC )
			{
				continue;
			}
			
			// Converting to Vector2 drops z, so depth does not affect the distance.
			Vector2 distanceFromDoor = entity.transform.position - position;
			float distanceSquared = distanceFromDoor.sqrMagnitude;
			if ( distanceSquared < smallestDistance )
			{
				smallestDistance = distanceSquared;
				closestEntity = entity;
			}
		}

		return closestEntity;
	}
	
	public Room GetOtherRoom( Room myRoom )
	{
		// Any room other than rooms[0] maps to rooms[0], even a room this door does not join.
		return myRoom == rooms[0] ? rooms[1] : rooms[0];
	}
	
	public void ToggleState( bool open )
	{
		if ( openAutomatic == null )
		{
			return;
		}

		if ( open )
		{
			openAutomatic.OpenDoor( true );
		}
		else
		{
			openAutomatic.CloseDoor();
		}
		
		#region NETWORKING_CHECK
		// The broadcast happens after the local change. A door without an automatic has already
		// returned and sends nothing.
		if ( MonoSingletonMultiScene<NetworkManager>.instance.isHost )
		{
			HostSend.WorldSync.ToggleDoor( this, open );
		}
		#endregion NETWORKING_CHECK
	}

	public void SetDoorOpen()
	{
		// Both rooms' shadows are updated before the door opens. openAutomatic must already be set
		// by SetDoorData.
		if ( rooms[0].shadow != null )
		{
			rooms[0].shadow.SetDoorState( this, openAutomatic, true, false );
		}
		if ( rooms[1].shadow != null )
		{
			rooms[1].shadow.SetDoorState( this, openAutomatic, true, false );
		}

		if ( openAutomatic.doorLight != null )
		{
			openAutomatic.doorLight.SetGreenLightActive( true );
		}
		openAutomatic.OpenDoor( false );
	}

	public void SetShouldBeLocked( bool locked )
	{
		shouldBeLocked = locked;
	}

	public bool IsConnectedToAnElevator()
	{
		return rooms[0].IsElevator() || rooms[1].IsElevator();
	}

	public bool ConnectsRooms( Room room1, Room room2 )
	{
		return rooms[0] == room1 && rooms[1] == room2 || rooms[1] == room1 && rooms[0] == room2;
	}

	public void CloseDoorWhenSafe()
	{
		MonoSingleton<IMap>.instance.StartCoroutine( CloseDoorSometimeInTheFutureWhenNobodyIsNearIt() );
	}

	private IEnumerator CloseDoorSometimeInTheFutureWhenNobodyIsNearIt()
	{
		while ( IsSomeoneNearDoor( 0.5f ) )
		{
			// Polls every half second. It closes only if the door is still open and not
			// mid-motion, so a door closed or moving in the meantime is left alone.
			yield return new WaitForSeconds( 0.5f );
		}

		if ( open && !moving )
		{
			ToggleState( false );
		}
		yield break;
	}

	// Range is horizontal range only
	private bool IsSomeoneNearDoor( float range )
	{
		// We want to check if there's an entity near the door in both rooms. If there is,
		// don't close the door yet.
		if ( rooms[0].IsTrueForEachEntity( 
			(e) => { return Mathf.Abs( e.transform.position.x - position.x ) > range; }, false, true ) && 
			 rooms[1].IsTrueForEachEntity( 
			(e) => { return Mathf.Abs( e.transform.position.x - position.x ) > range; }, false, true ) )
		{
			// Not near only when the predicate holds for the entities of both rooms, each more
			// than range away on x.
			return false;
		}

		return true;
	}
	
	public void SetBreakable( bool breakable )
	{
		// Only stores the flag for isBreakable; nothing here acts on it.
		isBreakableDoor = breakable;
	}
}
