/*
 * Builds a horizontal corridor room. Generate sets its type, ambience, floor height and wall size,
 * then Generate2 searches for a random rectangle beside a door that overlaps no existing room.
 * Instantiate is a coroutine that runs after both. It lays tiles, quads, doors, corners and lamps
 * inside dimensions, sets instantiated, and then hands off to InstantiateNearbyRooms so that
 * neighbouring rooms are built from this one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpaceStationCorridor : SpaceStationRoom {
	public SpaceStationCorridor()
	{
	}

	/// <summary>
	/// Wall thickness and wall element length both come from the dimensions of prefab 49. The
	/// height is then reduced by a random 0.25 to 0.75 pixelUnits, so corridors are not all the
	/// same height.
	/// </summary>
	public override bool Generate()
	{
		this.GenerateLists();
		this.roomType = RoomType.corridor;
		this.ambienceType = this.GetAmbienceSoundType();
		this.SetFloorHeight(this.parentMap.prefabDimensions[0].height);
		this.wallThickness = this.parentMap.prefabDimensions[49].height;
		this.wallElementLength = this.parentMap.prefabDimensions[49].width;
		this.dimensions.height -= UnityEngine.Random.Range(0.25f * MapNodeLoader.pixelUnits, 0.75f * MapNodeLoader.pixelUnits);
		return true;
	}

	/// <summary>
	/// Tries up to 11 random sizes, 2 to 6 wide when going right and 5 to 15 wide when going left,
	/// each 0.85 to 1.1 high. The first rectangle that pMap reports as overlapping no room is kept.
	/// Going right, the rectangle starts at doorX. Going left, it ends at doorX, because x is doorX
	/// - w.
	/// </summary>
	public override bool Generate2(float doorX, float doorY, bool directionRight)
	{
		int i = 0;
		while (i < 11)
		{
			if (directionRight)
			{
				this.SetDimensions(doorX, doorY, UnityEngine.Random.Range(2f, 6f), UnityEngine.Random.Range(0.85f, 1.1f));
				if (!this.pMap.RectOverlapsWithRoom(this.dimensions))
				{
					break;
				}
			}
			else
			{
				float w = UnityEngine.Random.Range(5f, 15f);
				float h = UnityEngine.Random.Range(0.85f, 1.1f);
				this.SetDimensions(doorX - w, doorY, w, h);
				if (!this.pMap.RectOverlapsWithRoom(this.dimensions))
				{
					break;
				}
			}
			i++;
		}
		// If the loop ran out, i is 11 only then, so every attempt overlapped and the caller gets
		// false.
		if (i == 11)
		{
			return false;
		}
		this.SetFloorHeight(this.parentMap.prefabDimensions[0].height);
		return true;
	}

	public override IEnumerator Instantiate(Room fromRoom = null)
	{
		this.floorDecalZ = 0.0001f;
		this.floorDecalExtraFloorHeight = 0f;
		// A neighbouring corridor's boundary height overrides this corridor's own height, with the
		// left neighbour checked first, so joined corridors line up.
		Room roomLeft = this.GetRoomAtDirection(true, false, false, 0f);
		Room roomRight = this.GetRoomAtDirection(false, false, false, 0f);
		if (roomLeft != null && roomLeft.type == RoomType.corridor)
		{
			this.dimensions.height = roomLeft.boundaries.height;
		}
		else if (roomRight != null && roomRight.type == RoomType.corridor)
		{
			this.dimensions.height = roomRight.boundaries.height;
		}
		// The rectangle is grown by 0.06 on every side, which makes it 0.12 wider and taller, so
		// the fill overlaps its edges.
		Rect rect = new Rect(this.dimensions.x - 0.06f, this.dimensions.y - 0.06f, this.dimensions.width - this.wallThickness + 0.12f, this.dimensions.height - this.wallThickness + 0.12f);
		this.FillRoomWithEdgeCutCustomRoom(this.roomPrefabs[1], rect, -1, 0f);
		// This area starts one floor height above the room bottom, so the animated fill and the
		// lighting quad below cover only the space above the floor.
		Rect area = new Rect(this.dimensions.x, this.dimensions.y + this.parentMap.prefabDimensions[0].height, this.dimensions.width - this.wallThickness, this.dimensions.height - this.parentMap.prefabDimensions[0].height - this.wallThickness);
		this.FillAreaWithAnimatedChild(this.roomPrefabs[31], area, -1);
		rect = new Rect(this.dimensions.x, this.dimensions.y + this.parentMap.prefabDimensions[0].height, this.dimensions.width - this.wallThickness, this.dimensions.height - this.wallThickness - this.parentMap.prefabDimensions[0].height);
		GameObject lighting = this.AddQuad(rect, false, -1);
		lighting.renderer.material = this.lightMaterial;
		lighting.renderer.material.SetFloat("_RoomHeight", rect.height);
		rect = new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width - this.wallThickness, this.dimensions.height - this.wallThickness);
		GameObject shadow = this.AddQuad(rect, false, -1);
		shadow.renderer.material = this.shadowMaterial;
		shadow.renderer.material.SetVector("_Bounds", new Vector4(rect.width, rect.height, 0f, 0f));
		this.FillRowWithEdgeCut(this.roomPrefabs[0], this.dimensions.y, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.wallThickness + this.dimensions.width, this.dimensions.height), false, -1, 0f);
		this.FillRoomSideStartingCenter(this.roomPrefabs[49], WallSide.ceiling, new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width - this.wallThickness, this.dimensions.height), -1, false, "no name");
		this.FillRoomSideStartingCenter(this.roomPrefabs[49], WallSide.bottom, new Rect(this.dimensions.x, this.dimensions.y - this.wallThickness, this.dimensions.width - this.wallThickness, this.dimensions.height), -1, false, "no name");
		// Door tiles are placed only when neither room on the door is instantiated yet and a
		// fromRoom was given. The shared door is therefore built once, by whichever side gets
		// there first.
		foreach (Door door in this.doorList)
		{
			Room[] rooms = door.getRooms;
			if (!rooms[0].instantiated && !rooms[1].instantiated && fromRoom != null)
			{
				this.AddSingleTileWithCustomRoom(this.roomPrefabs[27], door.position.x - this.wallThickness / 2f - this.parentMap.prefabDimensions[27].width / 2f, door.position.y + 0.121366f, new Rect(this.dimensions.x - this.parentMap.prefabDimensions[27].width, this.dimensions.y - this.wallThickness, this.dimensions.width + this.parentMap.prefabDimensions[27].width * 3f, this.dimensions.height + this.wallThickness), false, false, false, false, false, -1, "corrodirista");
				int doorLayer = this.AddSingleTileWithCustomRoom(this.roomPrefabs[3], door.position.x - this.wallThickness / 2f - this.parentMap.prefabDimensions[3].width / 2f, door.position.y + 0.121366f, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.dimensions.width + 2f * this.wallThickness, this.dimensions.height), true, false, false, false, false, -1, "Door ( " + door.getRooms[0].roomID + ", " + door.getRooms[1].roomID + ")");
				// Both this room's Door and the matching Door in the other room receive the same
				// DoorOpenAutomatic and bounds, so either side can drive the one door object.
				DoorOpenAutomatic doorScript = this.layerList[doorLayer].itemList[0].gameObject.GetComponent<DoorOpenAutomatic>();
				if (doorScript != null)
				{
					doorScript.SetDoor(door);
				}
				Vector2 doorBounds = new Vector2(this.parentMap.prefabDimensions[3].width, this.parentMap.prefabDimensions[3].height);
				door.SetDoorData(doorScript, doorBounds);
				door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(doorScript, doorBounds);
				// The flag is set when the room further left is not the taller one. On equal
				// heights it is set only if the first room has the smaller x. Example: first at
				// x=0 with height 3, second at x=5 with height 5, gives true.
				bool flipTheSpecialWall = false;
				Room firstRoom = door.getRooms[0];
				Room secondRoom = door.getRooms[1];
				if (firstRoom.boundaries.x < secondRoom.boundaries.x)
				{
					if (firstRoom.boundaries.height > secondRoom.boundaries.height)
					{
						flipTheSpecialWall = false;
					}
					else
					{
						flipTheSpecialWall = true;
					}
				}
				else if (firstRoom.boundaries.height > secondRoom.boundaries.height)
				{
					flipTheSpecialWall = true;
				}
				else
				{
					flipTheSpecialWall = false;
				}
				// Next to an elevator, the height is the part of the elevator above this
				// corridor's bottom, or the corridor height if that is larger. Example: an
				// elevator at y=0 with height 20 beside a corridor at y=6 with height 1 gives
				// max(14, 1) = 14. Otherwise it is the taller of the two rooms.
				float actualAvailableHeight = 0f;
				Room otherRoom = (firstRoom.roomID == this.roomID) ? secondRoom : firstRoom;
				if (otherRoom.IsElevator())
				{
					actualAvailableHeight = Mathf.Max(otherRoom.boundaries.height - (this.dimensions.y - otherRoom.boundaries.y), this.dimensions.height);
				}
				else
				{
					actualAvailableHeight = Mathf.Max(firstRoom.boundaries.height, secondRoom.boundaries.height);
				}
				this.AddSingleTileWithCustomRoom(this.roomPrefabs[2], door.position.x - this.parentMap.prefabDimensions[2].width, door.position.y - this.wallThickness, new Rect(this.dimensions.x - this.parentMap.prefabDimensions[2].width, this.dimensions.y - this.wallThickness, this.dimensions.width + this.parentMap.prefabDimensions[2].width * 3f, actualAvailableHeight), true, flipTheSpecialWall, false, false, false, -1, "corrista " + actualAvailableHeight.ToString() + " " + firstRoom.roomID.ToString() + " " + secondRoom.roomID.ToString());
			}
		}
		// Probes two points just outside the top-left corner, one left of the wall at ceiling
		// level and one just above it. A room at either point selects prefab 50, and none selects
		// prefab 51.
		if (this.parentMap.GetRoom(new Vector3(this.dimensions.x - this.wallThickness - 0.1f, this.dimensions.y + this.dimensions.height - this.wallThickness / 2f, 0f)) != null || this.parentMap.GetRoom(new Vector3(this.dimensions.x - this.wallThickness / 2f, this.dimensions.y + this.dimensions.height + 0.1f, 0f)) != null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[50], this.dimensions.x - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "no name (AddSingleTile)");
		}
		else
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[51], this.dimensions.x - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "no name (AddSingleTile)");
		}
		// The same probe at the top-right corner. The prefab-51 variant passes true in the
		// argument position that carries flipTheSpecialWall in the door call.
		if (this.parentMap.GetRoom(new Vector3(this.dimensions.x + this.dimensions.width + this.wallThickness + 0.1f, this.dimensions.y + this.dimensions.height - this.wallThickness / 2f, 0f)) != null || this.parentMap.GetRoom(new Vector3(this.dimensions.x + this.dimensions.width + this.wallThickness - this.wallThickness / 2f, this.dimensions.y + this.dimensions.height + 0.1f, 0f)) != null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[50], this.dimensions.x + this.dimensions.width - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "top right corneri");
		}
		else
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[51], this.dimensions.x + this.dimensions.width - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, true, false, false, false, -1, "top right corneri");
		}
		// Lamp count example: width 10, wallThickness 0.5 and lamp width 1 give max (10-1)/1 = 9.
		// The integer Random.Range excludes its upper bound, so Range(2, 4) yields 2 or 3 lamps.
		// With 3 lamps the offset is 9.5/4 = 2.375, and the lamps are centred at x+2.375, x+4.75
		// and x+7.125.
		int maxNumberOfLamps = (int)((this.dimensions.width - this.wallThickness * 2f) / this.parentMap.prefabDimensions[22].width);
		int numberOfLamps = UnityEngine.Random.Range(2, (int)((float)maxNumberOfLamps / 2f));
		float lampOffset = (this.dimensions.width - this.wallThickness) / (float)(numberOfLamps + 1);
		int k = 0;
		while (k < numberOfLamps)
		{
			this.AddSingleTile(this.roomPrefabs[22], this.dimensions.x + lampOffset * (float)(k + 1) - this.parentMap.prefabDimensions[22].width / 2f, this.dimensions.y + this.dimensions.height - this.parentMap.prefabDimensions[22].height - this.wallThickness, true, -1, "no name (AddSingleTile)", 0f);
			// Relies on the lamp just added being the first item of the last layer in layerList.
			this.layerList[this.layerList.Count - 1].itemList[0].GetComponent<LampLight>().SetRoom(this, true);
			k++;
		}
		this.InstantiateShadow();
		this.InstantiateLights();
		// The flag is set before neighbours are built, because door placement and neighbour
		// instantiation test instantiated on both rooms of a door.
		this.instantiated = true;
		this.elevatorPanelDimensions = this.parentMap.prefabDimensions[26];
		this.elevatorPanelPrefab = this.roomPrefabs[26];
		this.doorButtonDimensions = this.parentMap.prefabDimensions[52];
		this.doorButtonPrefab = this.roomPrefabs[52];
		this.InstantiateEventElements();
		// The seed is saved across the frame skip and restored afterwards. Random calls made
		// elsewhere during that frame then do not change the sequence that InstantiateNearbyRooms
		// draws from.
		int tempSeed = UnityEngine.Random.seed;
		yield return null;
		UnityEngine.Random.seed = tempSeed;
		yield return StartCoroutine(this.InstantiateNearbyRooms(fromRoom));
		yield break;
	}
}
