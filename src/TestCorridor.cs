/*
 * Lays out and builds a corridor in two phases. Generate2 picks a random rectangle against a door
 * so that it overlaps no other room of the map. Instantiate later tiles that rectangle from
 * roomPrefabs by fixed index, then recursively builds every unbuilt room its doors lead to.
 * Generate only sets the room type and measures floor height and wall thickness. Every sprite size
 * here is bounds.max minus bounds.min of a prefab's SpriteRenderer sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestCorridor : Room
{
	public TestCorridor()
	{
	}
	
	public override bool Generate()
	{
		GenerateLists();
		roomType = RoomType.corridor;
		SetFloorHeight(roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.min.y);
		wallThickness = roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		return true;
	}
	
	public override bool Generate2(float doorX, float doorY, bool directionRight)
	{
		base.Generate2(doorX, doorY, directionRight);
		
		int safeguard;
		// Up to 11 random rectangles are tried, and the first one that overlaps no room ends the
		// loop. So safeguard equals 11 afterwards only when every try overlapped.
		for (safeguard = 0; safeguard < 11; safeguard++)
		{
			if (directionRight)
			{
				SetDimensions(
					doorX,
					doorY,
					Random.Range(2.0f, 6.0f),
					Random.Range(0.55f, 0.8f)
				);
				if (!pMap.RectOverlapsWithRoom(dimensions)) break;
			}
			else
			{
				// Going left, the rectangle ends at the door: width 8 with doorX 20 gives x 12,
				// spanning 12 to 20.
				float width = Random.Range(5.0f, 15.0f);
				float height = Random.Range(2.0f, 4.0f);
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
		
		float sideWallSpriteWidth = roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[11].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		wallThickness = sideWallSpriteWidth;
		
		return true;
	}
	
	public override System.Collections.IEnumerator Instantiate(Room fromRoom = null)
	{
		// Floor
		FillRoomWithEdgeCut(roomPrefabs[1]);
		FillRowWithEdgeCut(roomPrefabs[0], dimensions.y);
		float floorSpriteHeight = roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[0].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		SetFloorHeight(floorSpriteHeight);
		
		// Walls
		float sideWallSpriteWidth = roomPrefabs[10].GetComponent<SpriteRenderer>().sprite.bounds.max.x - roomPrefabs[10].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		
		// Ceiling, floor step, below floor step (I suppose that could require its own function at some point if more irreg rooms need to use it)
		// Ceiling
		float ceilingSpriteHeight = roomPrefabs[7].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[7].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		FillRowWithEdgeCut(roomPrefabs[7], dimensions.y + dimensions.height - ceilingSpriteHeight);
		
		// Parallax in
		floorSpriteHeight = roomPrefabs[9].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[9].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		FillRowWithEdgeCut(roomPrefabs[9], dimensions.y - floorSpriteHeight);
	
		// Parallax out
		floorSpriteHeight += roomPrefabs[8].GetComponent<SpriteRenderer>().sprite.bounds.max.y - roomPrefabs[8].GetComponent<SpriteRenderer>().sprite.bounds.min.y;//Because we need it to be below the second parallax
	
		// Door in wall if room to left
		bool doorLeft = false, doorRight = false;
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
			
			// The door tile is placed only when neither room on the door is built yet and this
			// call came from another room. It is offset by half the side-wall width less half the
			// door width.
			if (!connectingRooms[0].instantiated && !connectingRooms[1].instantiated && fromRoom != null)
			{
				AddSingleTile(roomPrefabs[4], door.position.x + sideWallSpriteWidth/2.0f - doorWidth/2.0f, door.position.y);
			}
		}
		// A wall column is drawn on a side only when no door was counted there, so one door on a
		// side removes that whole column.
		if (!doorLeft)
		{
			FillColumnWithEdgeCutFlipEveryOther(roomPrefabs[10], dimensions.x, -1);
		}
		if (!doorRight)
		{
			FillColumnWithEdgeCutFlipEveryOther(roomPrefabs[10], dimensions.x + dimensions.width, -1);
		}
		
		// The room is set as built before recursing, so neighbours reached through the doors skip
		// it. Each unbuilt neighbour other than fromRoom is then built depth first, one coroutine
		// at a time.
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
}
