/*
 * Lays out and builds a vertical elevator shaft using the same two-phase flow as other rooms.
 * Generate2 fixes the width and picks a random height that overlaps no other room. Instantiate
 * tiles the shaft, places the car sprite on its floor, and builds the neighbouring rooms. Generate
 * and Generate2 also record the car height from prefab 11. Every frame, Update drives the platform
 * when one is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestElevatorShaft : ElevatorShaft
{
	public TestElevatorShaft()
	{
	}
	
	public override bool Generate()
	{
		GenerateLists();
		roomType = RoomType.elevator;
		SetFloorHeight(roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.min.y);
		wallThickness = roomPrefabs[12].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[12].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		eleCarHeight = roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		return true;
	}
	
	public override bool Generate2(float doorX, float doorY, bool directionRight)
	{
		base.Generate2(doorX, doorY, directionRight);
		
		int safeguard;
		// Up to 11 tries are made. Only the height is random, between 8 and 35, because the width
		// is always the same. A result of 11 means every try overlapped.
		for (safeguard = 0; safeguard < 11; safeguard++)
		{
			float width;
			// The shaft width is the side-wall sprite width plus the car sprite width. So with 0.5
			// and 2.0, every try is 2.5 wide.
			float sideWallSpriteWidth = roomPrefabs[10].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[10].GetComponent<SpriteRenderer>().sprite.bounds.min.x
									   +roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
			if (directionRight)
			{
				width = sideWallSpriteWidth;
				SetDimensions(
					doorX,
					doorY,
					width,
					Random.Range(8.0f, 35.0f)
				);
				if (!pMap.RectOverlapsWithRoom(dimensions)) break;
			}
			else
			{
				// Going left, x is doorX minus that fixed width, so the shaft's right edge sits on
				// the door.
				float height = Random.Range(8.0f, 35.0f);
				width = sideWallSpriteWidth;
				SetDimensions(
					doorX - width,
					doorY,
					width,
					height
				);
				if (!pMap.RectOverlapsWithRoom(dimensions)) break;
			}
		}
		if (safeguard == 11) return false; // Failed to generate this room
		
		float floorSpriteHeight = roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		SetFloorHeight(floorSpriteHeight);
		
		float sideWallSpriteWidth2 = roomPrefabs[12].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[12].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		wallThickness = sideWallSpriteWidth2;
		
		// eleCarHeight is the car sprite's height, the same value Generate sets.
		eleCarHeight = roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		
		return true;
	}
	
	public override System.Collections.IEnumerator Instantiate(Room fromRoom = null)
	{
		float sideWallSpriteWidth = roomPrefabs[10].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[10].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		// (Border walls on both sides are set differently depending on where doors are)
		
		// Floor
		FillRoomWithEdgeCut(roomPrefabs[1]);
		FillRowWithEdgeCut(roomPrefabs[0], dimensions.y);
		float floorSpriteHeight = roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		SetFloorHeight(floorSpriteHeight);
		// The car tile sits on the floor row, one side-wall width in from the left edge.
		AddSingleTile(roomPrefabs[11], dimensions.x + sideWallSpriteWidth, dimensions.y);
		
		
		// Ceiling, floor step, below floor step (I suppose that could require its own function at some point if more irreg rooms need to use it)
		// Ceiling
		float ceilingSpriteHeight = roomPrefabs[7].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[7].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		FillRowWithEdgeCut(roomPrefabs[7], dimensions.y + dimensions.height - ceilingSpriteHeight);
		
		// Parallax in
		floorSpriteHeight = roomPrefabs[9].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[9].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		FillRowWithEdgeCut(roomPrefabs[9], dimensions.y - floorSpriteHeight);
	
		// Parallax out
		floorSpriteHeight += roomPrefabs[8].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[8].GetComponent<SpriteRenderer>().sprite.bounds.min.y;//Because we need it to be below the second parallax
	
		// Doors and side walls
		bool doorLeft = false, doorRight = false;
		float doorHeight = roomPrefabs[4].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[4].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		float doorWidth = roomPrefabs[4].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[4].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		foreach (Door door in doorList) // This will go off of y pos of all doors in doorlist
		{
			Room[] connectingRooms = door.getRooms;
			if (door.IsRoomToLeft(this))
			{
				doorRight = true;
			}
			else
			{
				doorLeft = true;
			}
			
			// The same build condition as plain rooms applies. In addition, a prefab 12 tile is
			// stacked on top of the door, one door height above the door's y.
			if (!connectingRooms[0].instantiated && !connectingRooms[1].instantiated && fromRoom != null)
			{
				AddSingleTile(roomPrefabs[4], door.position.x + sideWallSpriteWidth/2.0f - doorWidth/2.0f, door.position.y);
				AddSingleTile(roomPrefabs[12], door.position.x, door.position.y + doorHeight);
			}
		}
		
		// side walls but they have doors or don't
		List<Door> leftSideDoors = new List<Door>();
		List<Door> rightSideDoors = new List<Door>();
		foreach (Door door in doorList)
		{
			if (door.IsRoomToLeft(this))
			{
				rightSideDoors.Add(door);
			}
			else
			{
				leftSideDoors.Add(door);
			}
		}
		leftSideDoors.Sort();
		rightSideDoors.Sort();
		
		if (!doorLeft)
		{
			FillColumnWithEdgeCutFlipEveryOther(roomPrefabs[10], dimensions.x);
		}
		if (!doorRight)
		{
			FillColumnWithEdgeCutFlipEveryOther(roomPrefabs[10], dimensions.x + dimensions.width);
		}
		
		// floorSpriteHeight now holds the parallax-in plus parallax-out heights. This drops these
		// corner tiles below both rows and below floorDimensions. The right-hand tile is a
		// horizontal mirror, and each tile is placed only on a side with no door.
		if (!doorLeft)
			AddSingleTile(roomPrefabs[5], dimensions.x, dimensions.y - floorDimensions.height - floorSpriteHeight);
		if (!doorRight)
			AddSingleTileMirroredHorizontal(roomPrefabs[5], dimensions.x + dimensions.width, dimensions.y - floorDimensions.height - floorSpriteHeight);
	
		// The shaft is set as built before recursing, so rooms built from it do not return to it.
		// Neighbours other than fromRoom are built one coroutine at a time.
		instantiated = true;
		foreach (Door door in doorList)
		{
			if ((fromRoom == null || door.getRooms[0].roomID != fromRoom.roomID) && !door.getRooms[0].instantiated)
			{
				yield return StartCoroutine(door.getRooms[0].Instantiate(this));
			}
			if ((fromRoom == null || door.getRooms[1].roomID != fromRoom.roomID) && !door.getRooms[1].instantiated)
			{
				yield return StartCoroutine(door.getRooms[1].Instantiate(this));
			}
		}
		yield break;
	}
	
	protected override void Update()
	{
		base.Update();
		
		// platform.Process runs once per frame, after the base room update.
		if (platform != null)
		{
			platform.Process();
		}
	}
}
