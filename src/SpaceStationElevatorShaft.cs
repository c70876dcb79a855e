/*
 * Builds a vertical elevator shaft room around a moving Platform. Generate creates the platform
 * and subscribes to its start and stop events. Generate2 searches for a non-overlapping shaft one
 * car wide beside a door. Instantiate, a coroutine, places the car and registers its buttons and
 * controls. It then builds walls broken by door openings on each side, adds corner pieces chosen
 * from neighbouring rooms, restores a saved platform height, and builds each unbuilt neighbour in
 * turn. Update advances the platform every frame.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpaceStationElevatorShaft : ElevatorShaft
{

	public SpaceStationElevatorShaft()
	{
	}

	public override bool Generate()
	{
		this.GenerateLists();
		this.roomType = RoomType.elevator;
		this.ambienceType = this.GetAmbienceSoundType();
		this.SetFloorHeight(this.parentMap.prefabDimensions[0].height);
		this.wallThickness = this.parentMap.prefabDimensions[49].height;
		this.wallElementLength = this.parentMap.prefabDimensions[49].width;
		this.eleCarHeight = this.parentMap.prefabDimensions[4].height;
		float y = this.dimensions.y;
		// The platform starts at the room bottom and is given the floor height of prefab 0.
		this.platform = new Platform(this, y, this.parentMap.prefabDimensions[0].height);
		this.platform.OnStartMoving += new Platform.OnStartMovingCB(this.OnPlatformStartMoving);
		this.platform.OnStopMoving += new Platform.OnStopMovingCB(this.OnPlatformStopMoving);
		return true;
	}

	/// <summary>
	/// The width is fixed at wallThickness plus the width of the car prefab, while the height is a
	/// random 8 to 35. Up to 11 placements are tried, and the first one that overlaps no room is
	/// kept. Going left, the shaft ends at doorX.
	/// </summary>
	public override bool Generate2(float doorX, float doorY, bool directionRight)
	{
		int i = 0;
		while (i < 11)
		{
			float w = this.wallThickness + this.parentMap.prefabDimensions[4].width;
			float h;
			if (directionRight)
			{
				this.SetDimensions(doorX, doorY, w, UnityEngine.Random.Range(8f, 35f));
				if (!this.pMap.RectOverlapsWithRoom(this.dimensions))
				{
					break;
				}
			}
			else
			{
				h = UnityEngine.Random.Range(8f, 35f);
				this.SetDimensions(doorX - w, doorY, w, h);
				if (!this.pMap.RectOverlapsWithRoom(this.dimensions))
				{
					break;
				}
			}
			i++;
		}
		// When i reaches 11, every attempt overlapped and false is returned.
		if (i == 11)
		{
			return false;
		}
		this.SetFloorHeight(this.parentMap.prefabDimensions[0].height);
		// After a successful placement, wallThickness is taken from the width of prefab 13,
		// replacing the value that Generate read from prefab 49.
		this.wallThickness = this.parentMap.prefabDimensions[13].width;
		this.eleCarHeight = this.parentMap.prefabDimensions[4].height;
		return true;
	}

	public override IEnumerator Instantiate(Room fromRoom = null)
	{
		this.floorDecalZ = 0.0001f;
		this.floorDecalExtraFloorHeight = 0f;
		Rect rect = new Rect(this.dimensions.x - 0.06f, this.dimensions.y - 0.06f, this.dimensions.width - this.wallThickness + 0.12f, this.dimensions.height - this.wallThickness + 0.12f);
		this.FillRoomWithEdgeCutCustomRoom(this.roomPrefabs[1], rect, -1, 0f);
		// The car tile sits at the room origin. Its layer index is passed to the platform, which
		// is how InitPlatform finds the car.
		int layer = this.AddSingleTile(this.roomPrefabs[4], this.dimensions.x, this.dimensions.y, false, -1, base.gameObject.name, 0f);
		this.elevatorCarGameObject = this.layerList[layer].itemList[0];
		this.platformDisplay = this.layerList[layer].itemList[0].GetComponent<PlatformDisplay>();
		this.platform.InitPlatform(layer);
		// Each button in the car is told which shaft it belongs to. Any RoomControl on a button
		// joins controlList.
		ElevatorButton[] buttons = this.layerList[layer].itemList[0].GetComponentsInChildren<ElevatorButton>();
		for (int j = 0; j < buttons.Length; j++)
		{
			ElevatorButton button = buttons[j];
			button.SetElevatorShaft(this);
			RoomControl control = button.GetComponent<RoomControl>();
			if (control != null)
			{
				this.controlList.Add(control);
			}
		}
		this.FillRoomSideStartingCenter(this.roomPrefabs[49], WallSide.ceiling, new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width - this.wallThickness, this.dimensions.height), -1, false, "hissi");
		this.FillRoomSideStartingCenter(this.roomPrefabs[49], WallSide.bottom, new Rect(this.dimensions.x, this.dimensions.y - this.wallThickness, this.dimensions.width - this.wallThickness, this.dimensions.height), -1, false, "hissi");
		bool doorLeft = false;
		bool doorRight = false;
		// A door for which IsRoomToLeft(this) is true counts as a right-side opening, and any
		// other door counts as a left-side opening. The same mapping fills the side lists below.
		foreach (Door door in this.doorList)
		{
			Room[] rooms = door.getRooms;
			if (door.IsRoomToLeft(this))
			{
				doorRight = true;
			}
			else
			{
				doorLeft = true;
			}
			// Door objects are placed only if neither room on the door is built yet and fromRoom
			// is set. Both rooms' Door records then share one DoorOpenAutomatic and bounds.
			if (!rooms[0].instantiated && !rooms[1].instantiated && fromRoom != null)
			{
				this.AddSingleTileWithCustomRoom(this.roomPrefabs[27], door.position.x - this.wallThickness / 2f - this.parentMap.prefabDimensions[27].width / 2f, door.position.y + 0.121366f, new Rect(this.dimensions.x - this.parentMap.prefabDimensions[27].width, this.dimensions.y - this.wallThickness, this.dimensions.width + this.parentMap.prefabDimensions[27].width * 3f, this.dimensions.height + this.wallThickness), false, false, false, false, false, -1, "elevatorstasta");
				int doorLayer = this.AddSingleTileWithCustomRoom(this.roomPrefabs[3], door.position.x - this.wallThickness / 2f - this.parentMap.prefabDimensions[3].width / 2f, door.position.y + 0.121366f, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.dimensions.width + 2f * this.wallThickness, this.dimensions.height), true, false, false, false, false, -1, "Door ( " + door.getRooms[0].roomID + ", " + door.getRooms[1].roomID + ")");
				DoorOpenAutomatic doorScript = this.layerList[doorLayer].itemList[0].gameObject.GetComponent<DoorOpenAutomatic>();
				if (doorScript != null)
				{
					doorScript.SetDoor(door);
				}
				Vector2 doorBounds = new Vector2(this.parentMap.prefabDimensions[3].width, this.parentMap.prefabDimensions[3].height);
				door.SetDoorData(doorScript, doorBounds);
				door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(doorScript, doorBounds);
			}
		}
		List<Door> leftSideDoors = new List<Door>();
		List<Door> rightSideDoors = new List<Door>();
		foreach (Door door in this.doorList)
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
		// The wall loops below treat each list as ordered from bottom to top, using the next
		// door's y as the top of the current wall segment.
		leftSideDoors.Sort();
		rightSideDoors.Sort();
		float x = 0f;
		float y = 0f;
		float y2 = 0f;
		// A side with no door gets one continuous wall.
		if (!doorLeft)
		{
			this.FillRoomSideStartingCenter(this.roomPrefabs[49], WallSide.left, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.dimensions.width, this.dimensions.height - this.wallThickness), -1, false, "no name");
		}
		else
		{
			// Each left door splits the wall into segments. Example: room y=0, height 20,
			// wallThickness 0.5, prefab 2 height 2.5, with doors at y=5 and y=12. The segments run
			// from 0 to 4.5 (below the first door), from 7 to 12, and from 14 to 20. Each segment
			// starts above a door at door.y + 2.5 - 0.5.
			for (int i = 0; i < leftSideDoors.Count; i++)
			{
				if (i == 0)
				{
					// The gap below the first door is filled only when that door is above the room
					// bottom.
					if (leftSideDoors[i].position.y > this.dimensions.y)
					{
						x = leftSideDoors[i].position.x;
						y = this.dimensions.y;
						y2 = leftSideDoors[i].position.y - this.wallThickness;
						this.FillColumnRangeWithCustomRoom(this.roomPrefabs[49], x, y, y2, new Rect(this.dimensions.x - this.wallThickness, y, this.dimensions.width + this.wallThickness, y2 - y), -1, true, false, 0f, "no name");
					}
				}
				x = leftSideDoors[i].position.x;
				y = leftSideDoors[i].position.y + this.parentMap.prefabDimensions[2].height - this.wallThickness;
				if (leftSideDoors.Count > 1)
				{
					if (i < leftSideDoors.Count - 1)
					{
						y2 = leftSideDoors[i + 1].position.y;
					}
					else
					{
						y2 = this.dimensions.y + this.dimensions.height;
					}
				}
				else
				{
					y2 = this.dimensions.y + this.dimensions.height;
				}
				this.FillColumnRangeWithCustomRoom(this.roomPrefabs[49], x, y, y2, new Rect(this.dimensions.x - this.wallThickness, y, this.dimensions.width + this.wallThickness, y2 - y - this.wallThickness), -1, true, false, 0f, "no name");
				// The prefab-2 tile is placed so that its top-right corner is at (x, y), the start
				// of the wall segment above this door.
				this.AddSingleTileWithCustomRoom(this.roomPrefabs[2], x - this.parentMap.prefabDimensions[2].width, y - this.parentMap.prefabDimensions[2].height, new Rect(this.dimensions.x - this.parentMap.prefabDimensions[2].width, leftSideDoors[i].position.y - this.wallThickness, this.dimensions.width + this.parentMap.prefabDimensions[2].width * 3f, this.dimensions.height - (leftSideDoors[i].position.y - this.dimensions.y)), true, false, false, false, false, -1, "elevatrsta");
			}
		}
		if (!doorRight)
		{
			this.FillRoomSideStartingCenter(this.roomPrefabs[49], WallSide.right, new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width + 2000f * this.wallThickness, this.dimensions.height - this.wallThickness), -1, false, "no name");
		}
		else
		{
			// Mirrors the left side, except that columns are shifted by -2 * wallThickness and the
			// extra boolean flag is true.
			for (int i = 0; i < rightSideDoors.Count; i++)
			{
				if (i == 0)
				{
					if (rightSideDoors[i].position.y > this.dimensions.y)
					{
						x = rightSideDoors[i].position.x;
						y = this.dimensions.y;
						y2 = rightSideDoors[i].position.y - this.wallThickness;
						this.FillColumnRangeWithCustomRoom(this.roomPrefabs[49], x - 2f * this.wallThickness, y, y2, new Rect(this.dimensions.x - this.wallThickness, y, this.dimensions.width + this.wallThickness, y2 - y), -1, true, true, 0f, "no name");
					}
				}
				x = rightSideDoors[i].position.x;
				y = rightSideDoors[i].position.y + this.parentMap.prefabDimensions[2].height - this.wallThickness;
				if (rightSideDoors.Count > 1)
				{
					if (i < rightSideDoors.Count - 1)
					{
						y2 = rightSideDoors[i + 1].position.y;
					}
					else
					{
						y2 = this.dimensions.y + this.dimensions.height;
					}
				}
				else
				{
					y2 = this.dimensions.y + this.dimensions.height;
				}
				this.FillColumnRangeWithCustomRoom(this.roomPrefabs[49], x - 2f * this.wallThickness, y, y2, new Rect(this.dimensions.x - this.wallThickness, y, this.dimensions.width + this.wallThickness, y2 - y - this.wallThickness), -1, true, true, 0f, "no name");
				this.AddSingleTileWithCustomRoom(this.roomPrefabs[2], x - this.parentMap.prefabDimensions[2].width, y - this.parentMap.prefabDimensions[2].height, new Rect(this.dimensions.x - this.parentMap.prefabDimensions[2].width, rightSideDoors[i].position.y - this.wallThickness, this.dimensions.width + this.parentMap.prefabDimensions[2].width * 3f, this.dimensions.height - (rightSideDoors[i].position.y - this.dimensions.y)), true, false, false, false, false, -1, "elevatrsta");
			}
		}
		// The top corners use the same probes as the corridor. Points just outside the corner that
		// lie in another room select prefab 50, and otherwise prefab 51 is used, flipped for the
		// top right.
		if (this.parentMap.GetRoom(new Vector3(this.dimensions.x - this.wallThickness - 0.1f, this.dimensions.y + this.dimensions.height - this.wallThickness / 2f, 0f)) != null || this.parentMap.GetRoom(new Vector3(this.dimensions.x - this.wallThickness / 2f, this.dimensions.y + this.dimensions.height + 0.1f, 0f)) != null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[50], this.dimensions.x - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "no name (AddSingleTile)");
		}
		else
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[51], this.dimensions.x - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "no name (AddSingleTile)");
		}
		if (this.parentMap.GetRoom(new Vector3(this.dimensions.x + this.dimensions.width + this.wallThickness + 0.1f, this.dimensions.y + this.dimensions.height - this.wallThickness / 2f, 0f)) != null || this.parentMap.GetRoom(new Vector3(this.dimensions.x + this.dimensions.width + this.wallThickness - this.wallThickness / 2f, this.dimensions.y + this.dimensions.height + 0.1f, 0f)) != null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[50], this.dimensions.x + this.dimensions.width - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "top right corneri");
		}
		else
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[51], this.dimensions.x + this.dimensions.width - this.wallThickness, this.dimensions.y + this.dimensions.height - this.wallThickness, new Rect(this.dimensions.x, this.dimensions.y, this.dimensions.width, this.dimensions.height), false, true, false, false, false, -1, "top right corneri");
		}
		// For the bottom-right corner, a room diagonally below selects prefab 50. Otherwise prefab
		// 51 is placed only when there is no right door or no room at floor level to the right. In
		// the remaining case no corner tile is added.
		if (this.parentMap.GetRoom(new Vector3(this.dimensions.x + this.dimensions.width + this.wallThickness + 0.1f, this.dimensions.y - this.wallThickness - this.wallThickness / 2f, 0f)) != null || this.parentMap.GetRoom(new Vector3(this.dimensions.x + this.dimensions.width + this.wallThickness - this.wallThickness / 2f, this.dimensions.y - this.wallThickness - 0.1f, 0f)) != null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[50], this.dimensions.x + this.dimensions.width - this.wallThickness, this.dimensions.y - this.wallThickness, new Rect(this.dimensions.x, this.dimensions.y - this.wallThickness, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "bottom right corneri");
		}
		else if (!doorRight || this.parentMap.GetRoom(new Vector3(this.dimensions.x + this.dimensions.width + this.wallThickness + 0.1f, this.dimensions.y + this.wallThickness / 2f, 0f)) == null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[51], this.dimensions.x + this.dimensions.width - this.wallThickness, this.dimensions.y - this.wallThickness, new Rect(this.dimensions.x, this.dimensions.y - this.wallThickness, this.dimensions.width, this.dimensions.height), false, true, false, true, false, -1, "bottom right corneri");
		}
		// The bottom-left corner follows the same three-way choice, using the left door flag and a
		// probe at floor level near the left wall.
		if (this.parentMap.GetRoom(new Vector3(this.dimensions.x - this.wallThickness - 0.1f, this.dimensions.y - this.wallThickness - this.wallThickness / 2f, 0f)) != null || this.parentMap.GetRoom(new Vector3(this.dimensions.x - this.wallThickness / 2f, this.dimensions.y - this.wallThickness - 0.1f, 0f)) != null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[50], this.dimensions.x - this.wallThickness, this.dimensions.y - this.wallThickness, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y - this.wallThickness, this.dimensions.width, this.dimensions.height), false, false, false, false, false, -1, "no name (AddSingleTile)");
		}
		else if (!doorLeft || this.parentMap.GetRoom(new Vector3(this.dimensions.x - this.wallThickness + 0.1f, this.dimensions.y + this.wallThickness / 2f, 0f)) == null)
		{
			this.AddSingleTileWithCustomRoom(this.roomPrefabs[51], this.dimensions.x - this.wallThickness, this.dimensions.y - this.wallThickness, new Rect(this.dimensions.x - this.wallThickness, this.dimensions.y - this.wallThickness, this.dimensions.width, this.dimensions.height), false, false, false, true, false, -1, "bottom left corneri");
		}
		this.InstantiateShadow();
		this.CalculateFloorHeights();
		// A platform height saved in the map for this roomID is kept as the initial height, and
		// the flag records that one was found.
		MapTargetElevator elevatorData = Singleton<MapManager>.instance.map.GetElevator(this.roomID);
		if (elevatorData != null)
		{
			this.initialPlatformHeight = elevatorData.platformHeight;
			this.initialPlatformHeightSet = true;
		}
		this.instantiated = true;
		// Neighbours are built one after another, each finishing before the next starts. This room
		// is already marked instantiated, so the door end that is this shaft is skipped, and so is
		// the room it was reached from.
		foreach (Door door in this.doorList)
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

	/// <summary>
	/// The platform is processed after the base update on every frame, but only once Generate has
	/// created it.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (this.platform != null)
		{
			this.platform.Process();
		}
	}
}
