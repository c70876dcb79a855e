/*
 * Builds the elevator shaft room for the main ship map and drives its moving platform. Generate
 * reads prefab sizes and creates the Platform with start and stop handlers. SetupShipElevator must
 * supply the level count and the per-level side door arrays before Instantiate runs. Instantiate
 * then places the car, the shaft column, per-level backgrounds whose controls link to nearby
 * rooms, the caps, the doors and the side walls. After that it instantiates neighbouring rooms
 * through each door, one after another. Update advances the platform every frame, and FloorHeight
 * picks between platform-relative and per-floor heights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainShipElevator : ElevatorShaft {

	/// <summary>
	/// Set through SetRoomType(MainShipRoomType) and read through mainShipRoomType.
	/// </summary>
	protected MainShipRoomType shipRoomType;

	/// <summary>
	/// Indexed by level from the bottom. A non-null entry puts a door wall on that side at that
	/// level. Entries at or above numElevatorLevels are ignored.
	/// </summary>
	private TileMapDoor[] leftSideLevels;
	private TileMapDoor[] rightSideLevels;

	public GameObject[] insidePrefabs;
	/// <summary>
	/// Overwritten for each level in Instantiate, so it ends up holding the top level's background.
	/// </summary>
	protected GameObject backgroundObject;

	protected int numElevatorLevels;

	public MainShipRoomType mainShipRoomType { get { return shipRoomType; } }

	protected override void Start() {
		base.Start();

		hasFullSizePlatform = false;
	}

	public override float FloorHeight(float x, float y, bool isOnPlatform) {
		// The height follows the platform when the caller says the point is on it, or when the
		// platform is still and the point lies inside its rectangle. Example: platform height 3
		// and a floor minimum of 0.1 at x gives 3.1. With no floor and no platform the result is
		// 0.
		if (isOnPlatform || (!platform.moving && IsOnPlatform(new Vector3(x, y)))) {
			if (floor != null)
				return platform != null ? platform.height + floor.GetMinYforX(x) : floor.GetMinYforX(x);
			else
				return platform != null ? platform.height + GetDoorPositionY() : 0f;
		}
		else {
			// This local shadows the floor field inside the else branch only.
			int floor = GetFloor(y);
			return GetFloorHeight(floor);
		}
	}

	/// <summary>
	/// Instantiate loops over these arrays and numElevatorLevels, so this must run before it.
	/// </summary>
	public virtual void SetupShipElevator(int levels, TileMapDoor[] leftSideLevels, TileMapDoor[] rightSideLevels) {
		numElevatorLevels = levels;
		this.leftSideLevels = leftSideLevels;
		this.rightSideLevels = rightSideLevels;
	}

	public virtual void SetRoomType(InsideRoomType type) {
		roomInsideRoomType = type;
		GetZonePrefabs();
	}

	public void GetZonePrefabs() {

		// The prefab list is chosen by insideRoomType, while the switch reads roomInsideRoomType.
		// Both switch labels share the same decal values.
		insidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)insideRoomType].standardPrefabs;

		switch (roomInsideRoomType) {
			case InsideRoomType.pacifierBunker:
			default:
				floorDecalZ = 2.5009f;
				floorDecalExtraFloorHeight = 0.21f;
				break;
			
		}
	}

	public virtual float GetDoorOffset() {
		// Example: a wall thickness of 0.2 gives an offset of -0.194.
		return (-GetWallThickness()) + 0.006f;
	}

	public override float GetDoorPositionY() {
		return 0.100366f;
	}

	public virtual float GetWallThickness() {
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).height;
	}

	public virtual float GetWallLength() {
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).width;
	}

	/// <summary>
	/// Sets the floor height from the map's first prefab dimensions before measuring the walls and
	/// car. It then passes dimensions.y as the platform's starting value and subscribes the move
	/// handlers. It returns true in every case.
	/// </summary>
	public override bool Generate() {

		GenerateLists();

		roomType = RoomType.elevator;
		ambienceType = GetAmbienceSoundType();

		SetFloorHeight(parentMap.prefabDimensions[0].height);

		wallThickness = GetWallThickness();

		wallElementLength = GetWallLength();
		eleCarHeight = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorCar).height;
		eleCarWidth = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorCar).width;

		float platformX = dimensions.y;

		platform = new Platform(this, platformX, eleCarHeight);

		platform.OnStartMoving += OnPlatformStartMoving;
		platform.OnStopMoving += OnPlatformStopMoving;

		return true;
	}

	public void SetRoomType(MainShipRoomType type) {
		shipRoomType = type;
	}

	public override GameObject GetDoorPanelPrefab() {
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(MainShipPrefabs.doorPanel);
	}

	public override SpriteDimensions GetDoorPanelDimensions() {
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.doorPanel);
	}

	public override IEnumerator Instantiate(Room fromRoom = null) {

		// Replaces the decal values set by GetZonePrefabs while this room is being instantiated.
		floorDecalZ = 0.0001f;
		floorDecalExtraFloorHeight = 0f;

		MainShipMap p = (MainShipMap)parentMap;

		float floorX = 0f;
		// The car is centred at x + (width - wallThickness) / 2. For example, x 10, width 4 and
		// thickness 0.2 give 11.9.
		int id = AddSingleTile(p.mainShipPrefabs[22],dimensions.x + ((dimensions.width - wallThickness) / 2f), dimensions.y, false, -1, gameObject.name, 2.9f);
		elevatorCarGameObject = layerList[id].itemList[0];
		ElevatorButton[] buttons = layerList[id].itemList[0].GetComponentsInChildren<ElevatorButton>();

		foreach (var button in buttons) {
			button.SetElevatorShaft(this);
			RoomControl rc = button.GetComponent<RoomControl>();
			if (rc != null)
				controlList.Add(rc);
		}

		// move little bit to left since there are pivot issues
		FillColumnRangeWithCustomRoom(p.mainShipPrefabs[18],dimensions.x - 0.0133f + ((dimensions.width - thicknessOfWalls) / 2f), dimensions.y + 0.431f, (dimensions.y + dimensions.height), dimensions);

		// Each level sits roomHeight + shaftWallHeight above the one below. With a wall height of
		// 0.3, level i starts at dimensions.y + 2.56 * i.
		float shaftWallHeight = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.elevatorShaftWalls).height;
			// this is inner height
		float roomHeight = 2.26f;

		// There are numElevatorLevels - 1 separators, and the first one sits a full roomHeight
		// above the shaft bottom.
		for (int i = 0; i < numElevatorLevels - 1; ++i) {
			id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[19], dimensions.x, dimensions.y + roomHeight + (roomHeight + shaftWallHeight) * i, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height * 2f));
		}
		// setup roomcontrols next every level
		for (int i = 0; i < numElevatorLevels; ++i) {
			backgroundObject = AddBulkElement(p.mainShipPrefabs[15], new Vector3(dimensions.x, dimensions.y + (roomHeight + shaftWallHeight) * i, p.mainShipPrefabs[15].transform.position.z + 5f), ref floorX, null, "engine room BG");
			ElevatorControl[] bgButtons = backgroundObject.GetComponentsInChildren<ElevatorControl>();
			foreach (var button in bgButtons) {
				button.SetElevatorShaft(this);
				// The lookup at this level's height is tried first with the first flag true, then
				// with it false. If both fail, the control is logged, gets no override room and is
				// not registered.
				Room linkRoom = GetRoomAtDirection(true, true, true, dimensions.y + (roomHeight + shaftWallHeight) * i) ?? GetRoomAtDirection(false, true, true, dimensions.y + (roomHeight + shaftWallHeight) * i);
				if (linkRoom == null)
					Debug.LogError("Unable to find a link room for elevator control in room " + name);
				else {
					button.SetOverrideControlRoom(linkRoom);
					RoomControl rc = button.GetComponent<RoomControl>();
					if (rc != null)
						controlList.Add(rc);
				}
			}
		}

		id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[17], dimensions.x, dimensions.y + dimensions.height, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height * 2f));
		// The bottom cap's clip rectangle is extended downward by the bottom wall prefab's height.
		id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[16], dimensions.x, dimensions.y, new Rect(dimensions.x, dimensions.y - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.elevatorBottomWall).height, dimensions.width, dimensions.height * 2f));

		// Doors are placed before the side walls that frame them.
		InstantiateDoors(fromRoom);

		float doorWallWidth = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.sideWallWithDoor).width;

		for (int i = 0; i < leftSideLevels.Length; ++i) {

			if (i > numElevatorLevels - 1) 
				break;

			if (leftSideLevels[i] != null) {
				// The left door wall sits its own width left of the shaft edge and 0.2714 below
				// the level base.
				id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[21], dimensions.x - doorWallWidth, dimensions.y - 0.2714f + (roomHeight + shaftWallHeight) * i, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height * 2f));
			}
			else {
				id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[20], dimensions.x, dimensions.y + (roomHeight + shaftWallHeight) * i, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height * 2f));
			}
		}

		for (int i = 0; i < rightSideLevels.Length; ++i) {

			if (i > numElevatorLevels - 1) 
				break;

			if (rightSideLevels[i] != null) {
				// On the right, the door wall starts at the right edge minus thicknessOfWalls. The
				// plain wall is shifted further left by its own width.
				id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[21], dimensions.x + dimensions.width - thicknessOfWalls, dimensions.y - 0.2714f + (roomHeight + shaftWallHeight) * i, new Rect(dimensions.x, dimensions.y, dimensions.width * 2, dimensions.height * 2f));
			}
			else {
				id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[20], dimensions.x + dimensions.width - (MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.sideWallNoDoor).width) - thicknessOfWalls
					, dimensions.y + (roomHeight + shaftWallHeight) * i, new Rect(dimensions.x, dimensions.y, dimensions.width * 2f, dimensions.height * 2f), true, true);
			}
		}

		// Runs after every tile is placed so the floor heights can account for them.
		CalculateFloorHeights();

		// Saved elevator data, when present, restores the platform's height.
		MapTargetElevator elevatorData = Singleton<MapManager>.instance.map.GetElevator(roomID);

		if (elevatorData != null) {
			initialPlatformHeight = elevatorData.platformHeight;
			initialPlatformHeightSet = true;
		}

		// Set before recursing: this room is one of each door's two rooms, and the instantiated
		// checks below then skip it.
		instantiated = true;

		foreach (Door d in doorList) {
			Room otherRoom = (d.getRooms[0].roomID == roomID) ? d.getRooms[1] : d.getRooms[0];

			InstantiateAdjacentRoomRelatedItems(d, otherRoom);

			// Instantiate neighbours immediately on floor change / respawn
			if ((fromRoom == null || d.getRooms[0].roomID != fromRoom.roomID) && !d.getRooms[0].instantiated)
				yield return StartCoroutine(d.getRooms[0].Instantiate(this));
			if ((fromRoom == null || d.getRooms[1].roomID != fromRoom.roomID) && !d.getRooms[1].instantiated)
				yield return StartCoroutine(d.getRooms[1].Instantiate(this));
		}

		yield break;
	}

	protected override void Update() {

		base.Update();

		// The platform is processed after the base update each frame.
		if (platform != null)
			platform.Process();
	}

	protected virtual void InstantiateTopAndBottomWalls() {
		// Both rows are narrowed by wallThickness, and the bottom row is lowered by it.
		FillRoomSideStartingCenter(insidePrefabs[0], WallSide.ceiling, new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height), -1, true);
		FillRoomSideStartingCenter(insidePrefabs[0], WallSide.bottom, new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width - wallThickness, dimensions.height), -1, true);
	}

	protected virtual void InstantiateDoors(Room fromRoom) {
		MainShipMap p = (MainShipMap)parentMap;

		foreach (var door in doorList) {
			Room[] doorRooms = door.getRooms;
			// A door is built only when neither of its rooms exists yet or the arrival is from an
			// outside room. fromRoom must also be non-null.
			if ((!doorRooms[0].instantiated && !doorRooms[1].instantiated) || (fromRoom != null && fromRoom.type == RoomType.outside)) {
				if (fromRoom != null) {
					float offset = GetDoorOffset();
					float doorY = GetDoorPositionY();

					int id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[6],
						door.position.x - wallThickness, door.position.y + (GetDoorFloorPositionY()), new Rect(dimensions.x - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.doorframe).width, dimensions.y - wallThickness + offset, dimensions.width + (MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.doorframe).width) * 3, dimensions.height + wallThickness + offset), false, false, false, false, false, -1,
						"roomista3");

					id = AddSingleTileWithCustomRoom(p.mainShipPrefabs[7],
						door.position.x - wallThickness / 2f, door.position.y + doorY, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width + 2f * wallThickness, dimensions.height), true, false, false, false, false, -1,
						"Door ( " + door.getRooms[0].roomID + ", " + (int)door.getRooms[1].roomID + ")");

					GameObject doorObject = layerList[id].itemList[0].gameObject;
					DoorOpenAutomatic doorObjectAutomatic = doorObject.GetComponent<DoorOpenAutomatic>();

					SpriteRenderer sr = doorObject.GetComponent<SpriteRenderer>();
					// Clips the door sprite to thicknessOfWalls on each side of its x. Vertically
					// it runs from the room bottom to the top minus half a wall thickness.
					sr.material.SetVector("_CutRect", new Vector4(doorObject.transform.position.x - thicknessOfWalls, dimensions.y, doorObject.transform.position.x + thicknessOfWalls, dimensions.y + dimensions.height - thicknessOfWalls / 2f));

					// Packs the door prefab width and the texture size times 0.01. The w component
					// is left at zero.
					sr.material.SetVector("_Size", new Vector4(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.door).width, sr.sprite.texture.width * 0.01f, sr.sprite.texture.height * 0.01f));

					if (doorObjectAutomatic != null) {
						doorObjectAutomatic.SetDoor(door);
					}
		
					Vector2 doorDimensions = new Vector2(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.door).width,
						MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(MainShipPrefabs.door).height);

					// The door height is fixed at 0.54 instead of the prefab height.
					doorDimensions.y = 0.54f;

					door.SetDoorData(doorObjectAutomatic, doorDimensions);

					if (door.GetOtherRoom(this) == null) {
						Debug.Log("other roomi oli nulli");
					}
					if (door.GetOtherRoom(this).GetDoorLeadingTo(this) == null) {
						Debug.Log("doori oli nulli");
					}
					if (doorObjectAutomatic == null) {
						Debug.Log("automatic oli nulli");
					}
					
					// The matching door in the other room receives the same door object and size,
					// so both sides share one door.
					door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(doorObjectAutomatic, doorDimensions);
				}
			}
		}
	}

	protected void InstantiateAdjacentRoomRelatedItems(Door door, Room otherRoom) {

		// Generate the door control for the other room

		// If the door is a virtual door, we don't need to do anything.
		if (door.isVirtual)
			return;

		GameObject goToDestroyOnReloadLevel = null;

		SpriteDimensions d = otherRoom.GetDoorPanelDimensions();

		// The panel rises by the other room's floor height plus its panel offset. Horizontally it
		// shifts left by 1.15 widths plus wall thickness when IsRoomToLeft is true, and otherwise
		// right by 0.15 widths. With width 0.4 and thickness 0.2 that is -0.66 or +0.06.
		Vector3 pos = new Vector3(door.position.x, door.position.y + otherRoom.floorBoundaries.height + otherRoom.GetDoorPanelFloorOffset(), 0f);
		pos.x += door.IsRoomToLeft(this) ? -1.15f * d.width - wallThickness : 0.15f * d.width;

		int id = AddSingleTile(otherRoom.GetDoorPanelPrefab(), pos.x, pos.y, false, -1, "DoorButton " + name + " to " + otherRoom.name, -0.01f);

		goToDestroyOnReloadLevel = layerList[id].itemList[0];

		DoorControl doorControl = goToDestroyOnReloadLevel.GetComponent<DoorControl>();
		if (doorControl != null) {
			doorControl.SetDoor(door);
		}

		RoomControl roomControl = goToDestroyOnReloadLevel.GetComponent<RoomControl>();
		if (roomControl != null)
			controlList.Add(roomControl);
	}

	public override bool IsOnPlatform(Vector3 position) {
		// Points outside the room are rejected before the platform rectangle is checked.
		if (!IsInRoom(position))
			return false;

		Rect rect = GetPlatformBoundaries();

		return rect.Contains(position);
	}

	public override Rect GetPlatformBoundaries(bool safe = false) {
		Vector3 pos = platformGO.transform.position;
		if (!safe)
			return new Rect(pos.x - eleCarWidth / 2f, pos.y + 0.4f, eleCarWidth, floorDimensions.height);
		else
			return new Rect(pos.x - eleCarWidth / 2f + 0.2f, pos.y + 0.4f + 0.1f, eleCarWidth - 0.4f, floorDimensions.height - 0.2f);
	}

	public override float CalculateZFromFloorOffset(float x, float floorOffset, bool forcePlatformHax = false) {
		if (forcePlatformHax) {
			float minZ = 3f;
			float maxZ = 4.9f;

			// Maps a floor offset of 0 to twice the floor height linearly onto z 3 to 4.9, clamped
			// at both ends. With a height of 1, an offset of 1 gives 3.95.
			return Mathf.Lerp(minZ, maxZ, Mathf.Clamp01(floorOffset / (2f * floorDimensions.height)));
		}
		else
			return base.CalculateZFromFloorOffset(x, floorOffset);
	}
}
