/*
 * Holds the generated map as a singleton: room and door id tables, the room list, the start room,
 * the camera rectangle, the visible-room list and the special-enemy counters. Concrete maps build
 * it through GenerateMap and PostGenerateMap; every lookup here reads roomList or roomTable, so
 * these must be filled first. Start caches event-element prefabs and their sprite sizes by prefab
 * name in combat mode. Update then refreshes the camera rectangle each frame and hands it to every
 * room's visibility check. Graph queries walk rooms breadth-first through their doors, and the
 * path and sight checks combine door reachability with bulkhead tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class IMap : MonoSingleton<IMap>
{
	/// <summary>
	/// Id-to-room table read by GetRoom(int); an unknown id yields null rather than an exception.
	/// </summary>
	protected Dictionary<int, Room> roomTable = new Dictionary<int, Room>();

	/// <summary>
	/// AddDoor keeps the first door seen for each id and ignores later ones with the same id.
	/// </summary>
	protected Dictionary<int, Door> doorTable = new Dictionary<int, Door>();

	public GameObject[] roomElementPrefabs;

	public GameObject[] roomCollidableElementPrefabs;

	/// <summary>
	/// Filled in Start from the event, collidable and loot prefabs, keyed by prefab name; the first
	/// prefab with a given name wins.
	/// </summary>
	public Dictionary<string, GameObject> roomEventElements;

	public SpriteDimensions[] prefabDimensions;

	/// <summary>
	/// Width and height, in world units, of each element's size-defining sprite, keyed by prefab
	/// name; zero by zero when the element has no such sprite.
	/// </summary>
	public Dictionary<string, SpriteDimensions> elementPrefabDimensions;

	public Dictionary<GameObject, SpriteDimensions> prefabDimensionsDict = new Dictionary<GameObject, SpriteDimensions>();

	/// <summary>
	/// Static, like cachedBoundaries, so the boundary cache is shared by all instances; it is
	/// compared with the current singleton to tell when the cache belongs to another map.
	/// </summary>
	private static GameMap prevGameMap = null;

	protected int totalRoomCount;

	protected int nonSecretRoomCount;

	protected List<Room> roomList = new List<Room>();

	/// <summary>
	/// Created in Awake and kept free of duplicates by SetRoomVisibility.
	/// </summary>
	protected List<Room> visibleRoomList;

	private IRoomGenerator roomGen;

	private IEventGenerator eventGen;

	protected int seed;

	protected Rect cameraRect;

	protected Room mapStartRoom;

	protected Room mapOriginalStartRoom;

	/// <summary>
	/// Cap on special enemies, set by SetSpecialEnemyMaxCoun; specialEnemyCurrentCount counts those
	/// added and specialEnemyRoomCounter counts rooms since the last one.
	/// </summary>
	protected int specialEnemyMaxCount;

	protected int specialEnemyCurrentCount;

	protected int specialEnemyRoomCounter;

	private bool roomShadowsActive = true;

	private static Vector4 cachedBoundaries;

	public ushort nextFreeRoomID { get; set; }

	public List<Room> rooms => roomList;

	public List<Room> visibleRooms => visibleRoomList;

	public IRoomGenerator roomGenerator
	{
		get
		{
			return roomGen;
		}
		set
		{
			roomGen = value;
		}
	}

	public IEventGenerator eventGenerator
	{
		get
		{
			return eventGen;
		}
		set
		{
			eventGen = value;
		}
	}

	public int mapSeed => seed;

	public Rect camRect => cameraRect;

	public Room startRoom => mapStartRoom;

	public Room originalStartRoom => mapOriginalStartRoom;

	/// <summary>
	/// True once at least five SpecialEnemyCounterPlusPlus calls have followed the last
	/// AddSpecialEnemy and the cap is not yet reached.
	/// </summary>
	public bool specialEnemyAvailable => specialEnemyRoomCounter > 4 && specialEnemyCurrentCount < specialEnemyMaxCount;

	public bool shadowsActive => roomShadowsActive;

	/// <summary>
	/// Adds max(-1, level - 2) to the given cap, with the level taken from the settings. Example:
	/// cap 3 at level 0 or 1 gives 2, at level 2 stays 3, at level 4 gives 5.
	/// </summary>
	public virtual void SetSpecialEnemyMaxCoun(int maxCount)
	{
		specialEnemyMaxCount = maxCount;
		specialEnemyMaxCount += Mathf.Max(-1, (int)SettingsManager.instance.actualASSLevel - 2);
	}

	/// <summary>
	/// Resetting the room counter makes specialEnemyAvailable false until five more rooms are
	/// counted.
	/// </summary>
	public virtual void AddSpecialEnemy()
	{
		specialEnemyCurrentCount++;
		specialEnemyRoomCounter = 0;
	}

	public virtual void SpecialEnemyCounterPlusPlus()
	{
		specialEnemyRoomCounter++;
	}

	public abstract IEnumerator GenerateMap(int seed);

	public abstract void PostGenerateMap();

	protected override void Awake()
	{
		base.Awake();
		visibleRoomList = new List<Room>();
	}

	/// <summary>
	/// The prefab dictionaries are recreated on every Start but only filled in combat mode, so
	/// elsewhere they stay empty.
	/// </summary>
	public virtual void Start()
	{
		roomEventElements = new Dictionary<string, GameObject>();
		elementPrefabDimensions = new Dictionary<string, SpriteDimensions>();
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			List<GameObject> roomEventElementPrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.roomEventElementPrefabs;
			foreach (GameObject prefab in roomEventElementPrefabs)
			{
				AddInstantiableElement(prefab);
			}
			foreach (GameObject prefab in roomCollidableElementPrefabs)
			{
				AddInstantiableElement(prefab);
			}
			List<GameObject> lootContainerPrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.lootContainerPrefabs;
			foreach (GameObject prefab in lootContainerPrefabs)
			{
				AddInstantiableElement(prefab);
			}
		}
		// Without a main camera cameraRect keeps its default until Update calls UpdateCameraRect.
		if (Camera.main != null)
		{
			UpdateCameraRect();
		}
	}

	/// <summary>
	/// A null prefab is skipped. A non-null one must carry a RoomEventElement component, whose
	/// sizeDefiningObject sprite bounds give the stored size, for example bounds from -1 to 1.5 on
	/// x give width 2.5.
	/// </summary>
	private void AddInstantiableElement(GameObject prefab)
	{
		if (prefab == null)
		{
			return;
		}
		if (!roomEventElements.ContainsKey(prefab.name))
		{
			roomEventElements.Add(prefab.name, prefab);
		}
		SpriteRenderer sizeDefiningObject = prefab.GetComponent<RoomEventElement>().sizeDefiningObject;
		SpriteDimensions dimensions = new SpriteDimensions(0f, 0f);
		if (sizeDefiningObject != null)
		{
			Sprite sprite = sizeDefiningObject.sprite;
			dimensions.width = sprite.bounds.max.x - sprite.bounds.min.x;
			dimensions.height = sprite.bounds.max.y - sprite.bounds.min.y;
		}
		if (!elementPrefabDimensions.ContainsKey(prefab.name))
		{
			elementPrefabDimensions.Add(prefab.name, dimensions);
		}
	}

	protected virtual void Update()
	{
		// Skipped while no GameManager exists, in the meta game scene, before startup finishes or
		// before camera constraints are set.
		if (!(MonoSingletonMultiScene<GameManager>.instance == null) && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame && ((GameMap)this).finishedStartup && MonoSingleton<InitGame>.instance.cameraConstraintsSet)
		{
			UpdateCameraRect();
			foreach (Room room in rooms)
			{
				room.UpdateVisibility(cameraRect);
			}
		}
	}

	public void UpdateCameraRect()
	{
		// Corner 0 is used as the rectangle origin and corner 2 as the opposite corner, so width
		// and height are their x and y differences.
		Vector3[] worldCorners = NGUITools.GetWorldCorners(Camera.main);
		cameraRect = new Rect(worldCorners[0].x, worldCorners[0].y, worldCorners[2].x - worldCorners[0].x, worldCorners[2].y - worldCorners[0].y);
	}

	/// <summary>
	/// Draws random rooms until one has type 0 and stores it as both current and original start;
	/// OverrideStartRoom later changes only the current one.
	/// </summary>
	public virtual void SetStartRoom()
	{
		if (roomList.Count == 0)
		{
			Debug.LogError("IMap.SetStartRoom: No rooms added");
			return;
		}
		Room room = default(Room);
		do
		{
			room = roomList[UnityEngine.Random.Range(0, roomList.Count)];
		}
		while (room.type != 0);
		mapStartRoom = room;
		mapOriginalStartRoom = room;
	}

	public void OverrideStartRoom(Room room)
	{
		if (room != null)
		{
			mapStartRoom = room;
		}
	}

	/// <summary>
	/// Returns the room that follows the given one in list order; null when it is the last room or
	/// not in the list.
	/// </summary>
	public virtual Room GetNextRoom(Room room)
	{
		bool foundRoom = false;
		for (int i = 0; i < roomList.Count; i++)
		{
			if (foundRoom)
			{
				return roomList[i];
			}
			if (roomList[i] == room)
			{
				foundRoom = true;
			}
		}
		return null;
	}

	/// <summary>
	/// First room in list order whose boundaries contain the position's x and y; null when none
	/// does.
	/// </summary>
	public Room GetRoom(Vector3 position)
	{
		for (int i = 0; i < roomList.Count; i++)
		{
			Room room = roomList[i];
			Rect boundaries = room.boundaries;
			if (boundaries.Contains(position))
			{
				return room;
			}
		}
		return null;
	}

	public Room GetRoom(int id)
	{
		if (roomTable.ContainsKey(id))
		{
			return roomTable[id];
		}
		return null;
	}

	/// <summary>
	/// A containing room is returned at once; otherwise the room whose boundaries are nearest wins,
	/// and on equal distances the earlier room in the list is kept.
	/// </summary>
	public Room GetClosestRoomByDistance(Vector3 position)
	{
		Room result = null;
		for (int i = 0; i < roomList.Count; i++)
		{
			Room room = roomList[i];
			Rect boundaries = room.boundaries;
			if (boundaries.Contains(position))
			{
				return room;
			}
			if (result == null)
			{
				result = room;
			}
			else if (Utils.DistancePointToRectangle(position, room.boundaries, false) < Utils.DistancePointToRectangle(position, result.boundaries, false))
			{
				result = room;
			}
		}
		return result;
	}

	/// <summary>
	/// Breadth-first walk through doors, one ring of rooms per pass, with visited preventing a room
	/// from entering two rings. Because distance is tested after incrementing, maxDistance 0
	/// returns the rooms one door away and maxDistance 1 those two doors away. A start room with no
	/// reachable neighbours is returned alone.
	/// </summary>
	public List<Room> GetFurthestRooms(Room startRoom, int maxDistance = 10000)
	{
		List<Room> currentRing = new List<Room>();
		List<Room> nextRing = new List<Room>();
		HashSet<Room> visited = new HashSet<Room>();
		int distance = 0;
		currentRing.Add(startRoom);
		visited.Add(startRoom);
		do
		{
			foreach (Room room in currentRing)
			{
				foreach (Door door in room.doors)
				{
					Room otherRoom = door.GetOtherRoom(room);
					if (otherRoom != null && !visited.Contains(otherRoom))
					{
						nextRing.Add(otherRoom);
						visited.Add(otherRoom);
					}
				}
			}
			// Stopping before the swap keeps the deepest ring in currentRing instead of an empty one.
			if (nextRing.Count == 0)
			{
				break;
			}
			currentRing.Clear();
			currentRing.AddRange(nextRing);
			nextRing.Clear();
		}
		while (currentRing.Count != 0 && distance++ < maxDistance);
		return currentRing;
	}

	/// <summary>
	/// Same ring-by-ring walk, but the condition is tested on each room as its ring is reached,
	/// starting with startRoom, so the match with the fewest doors between is returned. Null when
	/// every reachable room fails or the ring limit runs out.
	/// </summary>
	public Room GetClosestRoom(Room startRoom, Predicate<Room> condition)
	{
		List<Room> currentRing = new List<Room>();
		List<Room> nextRing = new List<Room>();
		HashSet<Room> visited = new HashSet<Room>();
		int stepsLeft = 10000;
		currentRing.Add(startRoom);
		visited.Add(startRoom);
		do
		{
			foreach (Room room in currentRing)
			{
				if (condition(room))
				{
					return room;
				}
				foreach (Door door in room.doors)
				{
					Room otherRoom = door.GetOtherRoom(room);
					if (otherRoom != null && !visited.Contains(otherRoom))
					{
						nextRing.Add(otherRoom);
						visited.Add(otherRoom);
					}
				}
			}
			currentRing.Clear();
			currentRing.AddRange(nextRing);
			nextRing.Clear();
			if (currentRing.Count == 0)
			{
				break;
			}
		}
		while (stepsLeft-- > 0);
		return null;
	}

	/// <summary>
	/// Draws again while the draw equals ignoreRoom.
	/// </summary>
	public Room GetRandomRoom(Room ignoreRoom = null)
	{
		Room room = null;
		do
		{
			room = roomList[UnityEngine.Random.Range(0, roomList.Count)];
		}
		while (ignoreRoom != null && room == ignoreRoom);
		return room;
	}

	/// <summary>
	/// With excludeLockedRooms, a room whose only door is locked is skipped. Only InsideRoom
	/// instances whose insideRoomType equals roomType are returned, after the excluded room types
	/// are filtered out.
	/// </summary>
	public List<Room> GetRoomsOfType(InsideRoomType roomType, bool excludeLockedRooms = true, params RoomType[] excludeRoomTypes)
	{
		List<Room> matches = new List<Room>();
		foreach (Room room in roomList)
		{
			if (excludeLockedRooms && room.doors.Count == 1 && room.doors[0].locked)
			{
				continue;
			}
			bool excluded = false;
			foreach (RoomType excludedType in excludeRoomTypes)
			{
				if (room.type == excludedType)
				{
					excluded = true;
				}
			}
			if (!excluded)
			{
				InsideRoom insideRoom = room as InsideRoom;
				if (insideRoom != null && insideRoom.insideRoomType == roomType)
				{
					matches.Add(room);
				}
			}
		}
		return matches;
	}

	public List<Room> GetAllOutsideRooms()
	{
		List<Room> outsideRooms = new List<Room>();
		foreach (Room room in roomList)
		{
			OutsideRoom outsideRoom = room as OutsideRoom;
			if (outsideRoom != null)
			{
				outsideRooms.Add(room);
			}
		}
		return outsideRooms;
	}

	public void AddDoor(Door door)
	{
		if (!doorTable.ContainsKey(door.id))
		{
			doorTable.Add(door.id, door);
		}
	}

	public Door GetDoor(int id)
	{
		if (doorTable.ContainsKey(id))
		{
			return doorTable[id];
		}
		return null;
	}

	public bool RectOverlapsWithRoom(Rect rect)
	{
		for (int i = 0; i < roomList.Count; i++)
		{
			Room room = roomList[i];
			if (room.OverlapsWithRect(rect))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds only when absent and removes only when present, so repeated calls with the same flag
	/// change nothing.
	/// </summary>
	public void SetRoomVisibility(Room room, bool visible)
	{
		if (visible && !visibleRoomList.Contains(room))
		{
			visibleRoomList.Add(room);
		}
		else if (!visible && visibleRoomList.Contains(room))
		{
			visibleRoomList.Remove(room);
		}
	}

	/// <summary>
	/// Fraction of non-secret rooms whose random event is complete; for example 3 completed out of
	/// 12 non-secret rooms gives 0.25.
	/// </summary>
	public float GetCompletionPercentage()
	{
		int completedRooms = 0;
		for (int i = 0; i < roomList.Count; i++)
		{
			Room room = roomList[i];
			if (room.IsRandomEventCompleted() && !room.secretRoom)
			{
				completedRooms++;
			}
		}
		return (float)completedRooms / (float)nonSecretRoomCount;
	}

	/// <summary>
	/// Returns (minX, minY, maxX, maxY) over all room boundaries. Example: rooms at (0,0) sized
	/// 10x5 and at (12,-3) sized 4x4 give (0,-3,16,5). The static result is reused until the cache
	/// is the zero vector or another map becomes the singleton.
	/// </summary>
	public Vector4 GetMapBoundaries()
	{
		if (cachedBoundaries == Vector4.zero || (GameMap)MonoSingleton<IMap>.instance != prevGameMap)
		{
			Room room = roomList[0];
			float minX = room.boundaries.x;
			float maxX = minX;
			float minY = room.boundaries.y;
			float maxY = minY;
			foreach (Room room2 in roomList)
			{
				if (room2.boundaries.x < minX)
				{
					minX = room2.boundaries.x;
				}
				if (room2.boundaries.y < minY)
				{
					minY = room2.boundaries.y;
				}
				if (room2.boundaries.x + room2.boundaries.width > maxX)
				{
					maxX = room2.boundaries.x + room2.boundaries.width;
				}
				if (room2.boundaries.y + room2.boundaries.height > maxY)
				{
					maxY = room2.boundaries.y + room2.boundaries.height;
				}
			}
			cachedBoundaries = new Vector4(minX, minY, maxX, maxY);
			prevGameMap = (GameMap)MonoSingleton<IMap>.instance;
		}
		return cachedBoundaries;
	}

	public Vector4 GetRoomBoundaries(Room r)
	{
		// Same (minX, minY, maxX, maxY) layout as GetMapBoundaries, for one room.
		return new Vector4(r.boundaries.x, r.boundaries.y, r.boundaries.x + r.boundaries.width, r.boundaries.y + r.boundaries.height);
	}

	/// <summary>
	/// Returns the first room in list order whose event data name matches, or null.
	/// </summary>
	public Room FindRoomWithEvent(string eventName)
	{
		foreach (Room room in roomList)
		{
			if (room.randomEvent.eventData.name == eventName)
			{
				return room;
			}
		}
		return null;
	}

	public bool IsPathBetweenTwoPointsClear(Vector3 p1, Vector3 p2, Room room1, Room room2)
	{
		// Across rooms, the path needs DoorsOpenToRoom to reach room2 and then each room in the
		// chain is checked for a blocking bulkhead. The first blocking one decides: the path
		// counts as clear only when that bulkhead has an entity and p2.x lies strictly within its
		// position.x plus or minus its width.
		if (room1 != room2)
		{
			if (room1.DoorsOpenToRoom(room2, 6) != room2)
			{
				return false;
			}
			List<Room> roomChain = room1.GetRoomChain(room2, 6);
			foreach (Room item in roomChain)
			{
				if (item.IsBulkheadBlockingPath(p1, p2))
				{
					RoomBulkhead bulkheadBlockingPath = item.GetBulkheadBlockingPath(p1, p2);
					if (bulkheadBlockingPath != null && bulkheadBlockingPath.entity != null && p2.x > bulkheadBlockingPath.position.x - bulkheadBlockingPath.width && p2.x < bulkheadBlockingPath.position.x + bulkheadBlockingPath.width)
					{
						return true;
					}
					return false;
				}
			}
			return true;
		}
		// Within one room the same bulkhead rule applies to room1 alone.
		if (room1.IsBulkheadBlockingPath(p1, p2))
		{
			RoomBulkhead bulkheadBlockingPath = room1.GetBulkheadBlockingPath(p1, p2);
			if (bulkheadBlockingPath != null && bulkheadBlockingPath.entity != null && p2.x > bulkheadBlockingPath.position.x - bulkheadBlockingPath.width && p2.x < bulkheadBlockingPath.position.x + bulkheadBlockingPath.width)
			{
				return true;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns false when either room is null or room2 cannot be reached through open doors;
	/// otherwise false as soon as any room on the chain has a bulkhead blocking sight between the
	/// points.
	/// </summary>
	public bool IsLineOfSightBetweenTwoPointsClear(Vector3 p1, Vector3 p2, Room room1, Room room2, Entity entity = null)
	{
		if (room1 == null || room2 == null)
		{
			return false;
		}
		if (room1 != room2)
		{
			if (room1.DoorsOpenToRoom(room2, 6) != room2)
			{
				return false;
			}
			List<Room> roomChain = room1.GetRoomChain(room2, 6);
			foreach (Room item in roomChain)
			{
				if (item.IsBulkheadBlockingLineOfSight(p1, p2, entity))
				{
					return false;
				}
			}
			return true;
		}
		return !room1.IsBulkheadBlockingLineOfSight(p1, p2, entity);
	}

	public void SetRoomShadowsActive(bool active)
	{
		roomShadowsActive = active;
	}
}
