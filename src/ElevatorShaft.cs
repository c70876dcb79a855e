/*
 * Runs an elevator inside a room: it maps door heights to floor numbers, records which
 * neighbouring room sits on which floor, and drives a Platform through a close-doors-then-move
 * sequence. CalculateFloorHeights must run before any floor lookup, because floorLevels and
 * roomFloors are filled only there. StartMoving or CallElevator records a request; Update then
 * waits for the landing party to clear the doorways, closes the doors, waits until every door
 * reports closed and hands the target floor or direction to the platform. When the platform stops,
 * the doors at its height reopen, and the host sends door changes to clients, which skip this
 * movement logic. In combat mode two box colliders above and below the platform are built and
 * resized as it moves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ElevatorShaft : Room
{
	protected Platform platform;

	protected PlatformDisplay platformDisplay;

	protected float eleCarWidth;

	protected float eleCarHeight;

	protected bool hasFullSizePlatform;

	/// <summary>
	/// Set while a crew member stands where the closing doors would catch them; cleared at the
	/// start of every landing-party check.
	/// </summary>
	protected bool waitingForDudes;

	/// <summary>
	/// Marks that the deferred collider setup has run, even when no colliders were made; resizing
	/// does nothing before that.
	/// </summary>
	private bool collidersInstantiated;

	private BoxCollider colliderUpper;

	private BoxCollider colliderLower;

	protected GameObject elevatorCarGameObject;

	/// <summary>
	/// Door heights in the order CalculateFloorHeights found them; the list index is the floor
	/// number used everywhere else.
	/// </summary>
	protected List<float> floorLevels;

	/// <summary>
	/// Neighbouring room to the floor number of the door that joins it.
	/// </summary>
	private Dictionary<Room, int> roomFloors;

	private bool doorsInitialized;

	protected float initialPlatformHeight;

	protected bool initialPlatformHeightSet;

	/// <summary>
	/// A pending move request; moveToFloor decides whether movementFloor or movementDirection is
	/// handed to the platform.
	/// </summary>
	protected bool startMoving;

	protected bool moveToFloor;

	protected bool movementDirection;

	protected bool doorsClosing;

	protected int movementFloor;

	protected Entity callerEntity;

	protected GameObject colliderParent;

	public Platform elevatorPlatform
	{
		get
		{
			return platform;
		}
	}

	public PlatformDisplay display
	{
		get
		{
			return platformDisplay;
		}
	}

	public float elevatorCarWidth
	{
		get
		{
			return eleCarWidth;
		}
	}

	public float elevatorCarHeight
	{
		get
		{
			return eleCarHeight;
		}
	}

	public bool fullSizePlatform
	{
		get
		{
			return hasFullSizePlatform;
		}
	}

	/// <summary>
	/// The floor is the platform top plus 0.1 for every x and y, so anything in the shaft stands on
	/// the moving platform.
	/// </summary>
	public override float FloorHeight(float x, float y, bool isOnPlatform)
	{
		return platform.height + 0.1f;
	}

	public override float BaseFloorHeight(float x)
	{
		return floorDimensions.y;
	}

	/// <summary>
	/// With ignorePlatform, floor i spans from its level up to the next level, and the top floor
	/// reaches the room's inner ceiling; otherwise a y matches floor i if it lies within twice the
	/// floor height plus the door offset above that level, and the first match wins. Example with
	/// levels 0, 5, 10 and ignorePlatform: y 7 gives 1. Any y that matches nothing, including one
	/// below the lowest level, gives 0.
	/// </summary>
	public int GetFloor(float y, bool ignorePlatform = true)
	{
		for (int i = 0; i < floorLevels.Count; i++)
		{
			if (!ignorePlatform && y >= floorLevels[i] && y <= floorLevels[i] + 2f * floorDimensions.height + GetDoorPositionY())
			{
				return i;
			}
			float floorBottom = floorLevels[i];
			float floorTop = ((i >= floorLevels.Count - 1) ? (dimensions.y + dimensions.height - thicknessOfWalls) : floorLevels[i + 1]);
			if (ignorePlatform && y >= floorBottom && y < floorTop)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// A floor number at or past the count falls back to floor 0.
	/// </summary>
	public float GetFloorHeight(int floor)
	{
		if (floor < floorLevels.Count)
		{
			return floorLevels[floor] + GetDoorPositionY();
		}
		return floorLevels[0] + GetDoorPositionY();
	}

	public float GetFloorHeightForFloorWhichIsRelativelyClose(float y, bool ignoreMagicConstants = true)
	{
		int floor = GetFloor(y, false);
		float floorLevel = floorLevels[0];
		if (floor < floorLevels.Count)
		{
			floorLevel = floorLevels[floor];
		}
		// The default true returns the raw door level; false adds the door offset, as
		// GetFloorHeight does.
		return floorLevel + (ignoreMagicConstants ? 0f : GetDoorPositionY());
	}

	public GameObject platformGO
	{
		get
		{
			return elevatorCarGameObject;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		hasFullSizePlatform = true;
	}

	protected override void Start()
	{
		base.Start();
		// Colliders exist only in combat mode and are built later through Utils.ExecuteAfter
		// rather than here.
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			Utils.ExecuteAfter(InstantiateElevatorColliders, 1);
		}
	}

	protected override void Update()
	{
		base.Update();
		// Runs once after instantiation: puts the platform at its stored start height, then opens
		// the doors that face it.
		if (!doorsInitialized && instantiated)
		{
			if (initialPlatformHeightSet)
			{
				platform.SetPlatformHeight(initialPlatformHeight, GetFloorNumber(initialPlatformHeight));
				ResizeElevatorColliders();
			}
			if (!platform.isSpecialPlatform)
			{
				OpenDoorsLeadingToPlatform(false);
			}
			doorsInitialized = true;
		}
		// Clients stop here; movement requests are handled only on the host or in single player.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		bool isHost = MonoSingletonMultiScene<NetworkManager>.instance.isHost;
		if (startMoving)
		{
			// The landing-party check runs again each frame while a request is pending, and it may
			// give blocking crew a task to step away before the doors close.
			if (!doorsClosing && WaitForLandingPartyIfNecessary())
			{
				if (!platform.isSpecialPlatform)
				{
					CloseDoors();
				}
				doorsClosing = true;
				waitingForDudes = false;
				if (isHost && !platform.isSpecialPlatform)
				{
					HostSend.WorldSync.ToggleElevatorDoors(this, false);
				}
			}
			// Movement starts only after every door reports closed; special platforms neither
			// close doors nor wait.
			if (doorsClosing && WaitForDoorsToClose())
			{
				startMoving = false;
				if (moveToFloor)
				{
					platform.StartMoving(movementFloor);
				}
				else
				{
					platform.StartMoving(movementDirection);
				}
			}
		}
	}

	private void LateUpdate()
	{
		if (platform.moving)
		{
			ResizeElevatorColliders();
		}
	}

	protected override void GenerateLists()
	{
		base.GenerateLists();
		floorLevels = new List<float>();
		roomFloors = new Dictionary<Room, int>();
	}

	/// <summary>
	/// Walks the doors in list order and starts a new floor whenever a door is higher than every
	/// earlier one; any other door joins the current floor, so the doors must come in rising
	/// height. Example: door heights 0, 0, 5 give levels [0, 5], with the first two rooms on floor
	/// 0 and the third on floor 1. Dictionary.Add throws if a room is added twice, including on a
	/// second call.
	/// </summary>
	public void CalculateFloorHeights()
	{
		int floor = -1;
		float highestDoorY = -1000f;
		foreach (Door door in doors)
		{
			Room otherRoom = ((door.getRooms[0] == this) ? door.getRooms[1] : door.getRooms[0]);
			if (door.position.y > highestDoorY)
			{
				highestDoorY = door.position.y;
				floorLevels.Add(highestDoorY);
				roomFloors.Add(otherRoom, ++floor);
			}
			else
			{
				roomFloors.Add(otherRoom, floor);
			}
		}
	}

	public float GetDoorHeight(int floor)
	{
		if (floor >= 0 && floor < floorLevels.Count)
		{
			return floorLevels[floor];
		}
		// Out-of-range floors return the fixed value -13.37 instead of throwing.
		return -13.37f;
	}

	/// <summary>
	/// A height matches a level within 0.2 on either side; with levels 0 and 5, a height of 4.9
	/// gives 1. No match gives 0.
	/// </summary>
	protected int GetFloorNumber(float height)
	{
		int floor = 0;
		foreach (float floorLevel in floorLevels)
		{
			if (height > floorLevel - 0.2f && height < floorLevel + 0.2f)
			{
				return floor;
			}
			floor++;
		}
		return 0;
	}

	/// <summary>
	/// Steps one floor in the requested direction and turns back at either end, writing the new
	/// floor to targetFloor and the direction to movingUp. Example with three floors: current 2,
	/// moving up, gives movingUp false, targetFloor 1 and floorLevels[1]. Needs at least two
	/// levels.
	/// </summary>
	public float GetNextDoorHeight(int currentFloor, ref bool movingUp, ref int targetFloor)
	{
		targetFloor = currentFloor;
		if (movingUp)
		{
			if (currentFloor + 1 >= floorLevels.Count)
			{
				movingUp = false;
				return floorLevels[targetFloor = (currentFloor = currentFloor - 1)];
			}
			movingUp = true;
			return floorLevels[targetFloor = (currentFloor = currentFloor + 1)];
		}
		if (currentFloor - 1 < 0)
		{
			movingUp = true;
			return floorLevels[targetFloor = (currentFloor = currentFloor + 1)];
		}
		movingUp = false;
		return floorLevels[targetFloor = (currentFloor = currentFloor - 1)];
	}

	public int GetStops()
	{
		return floorLevels.Count;
	}

	public override bool IsRandomEventCompleted()
	{
		return base.IsRandomEventCompleted() && !platform.moving;
	}

	/// <summary>
	/// Tests only x: a full-size platform keeps one wall thickness clear on the left and two on the
	/// right.
	/// </summary>
	public override bool IsSafelyInsideRoom(Vector3 position)
	{
		if (hasFullSizePlatform)
		{
			return position.x > dimensions.x + 1f * wallThickness && position.x < dimensions.x + dimensions.width - 2f * wallThickness;
		}
		return position.x > dimensions.x && position.x < dimensions.x + dimensions.width - wallThickness;
	}

	/// <summary>
	/// Looser margins of 0.75 and 1.75 wall thicknesses; used to check the riders on the platform.
	/// </summary>
	protected bool IsNotSoSafelyInsideRoom(Vector3 position)
	{
		return position.x > dimensions.x + 0.75f * wallThickness && position.x < dimensions.x + dimensions.width - 1.75f * wallThickness;
	}

	public override bool IsOnPlatform(Vector3 position)
	{
		if (!IsInRoom(position))
		{
			return false;
		}
		return position.y >= platform.height && position.y <= platform.height + platform.size;
	}

	public Vector3 GetClosestPlatformPosition(Vector3 position)
	{
		if (IsInRoom(position))
		{
			// Keeps y 0.01 inside the platform band; positions outside the room come back
			// unchanged.
			position.y = Mathf.Clamp(position.y, platform.height + 0.01f, platform.height + platform.size - 0.01f);
		}
		return position;
	}

	public virtual Rect GetPlatformBoundaries(bool safe = false)
	{
		// Treats the platform object's x as the centre of a rectangle as wide as the room.
		return new Rect(platformGO.transform.position.x - dimensions.width / 2f, platformGO.transform.position.y, dimensions.width, floorDimensions.height);
	}

	public override bool IsOnSpecialPlatform(Vector3 position)
	{
		return !hasFullSizePlatform && IsOnPlatform(position);
	}

	/// <summary>
	/// Keeps x at least margin wall thicknesses from the left and margin plus one from the right,
	/// then sets y to the platform floor. Example: room x 0, width 10, wall 0.5, margin 2.5: the
	/// right limit is 8.25, so x 9 becomes 8.25.
	/// </summary>
	public override Vector3 GetClosestSafePositionInsideRoom(Vector3 pos, float marginAsAMultipleOfWallThickness = 2.5f)
	{
		float x = dimensions.x;
		float width = dimensions.width;
		if (pos.x > x + width - (marginAsAMultipleOfWallThickness + 1f) * wallThickness)
		{
			x += width - (marginAsAMultipleOfWallThickness + 1f) * wallThickness;
		}
		else if (pos.x < x + marginAsAMultipleOfWallThickness * wallThickness)
		{
			x += marginAsAMultipleOfWallThickness * wallThickness;
		}
		else
		{
			x = pos.x;
		}
		return new Vector3(x, FloorHeight(x, pos.y, false), 0f);
	}

	public override bool CanBeAccessedBy(Entity entity)
	{
		if (entity.currentRoom == this)
		{
			return true;
		}
		// A room that no door joins maps to -1, so only an entity inside the shaft or in the room
		// on the platform's current floor gets access.
		int value = (roomFloors.ContainsKey(entity.currentRoom) ? roomFloors[entity.currentRoom] : (-1));
		return platform.level == value;
	}

	public void CallElevator(Entity caller, Room room)
	{
		// Ignored while the platform moves or when no door joins the room; QueueCall covers the
		// moving case.
		if (!platform.moving && roomFloors.ContainsKey(room))
		{
			int floor = roomFloors[room];
			StartMoving(caller, floor);
		}
	}

	public void QueueCall(Entity caller, Room room)
	{
		if (roomFloors.ContainsKey(room) && platform.moving)
		{
			platform.QueueCall(roomFloors[room]);
		}
	}

	public void HaltElevatorBetweenFloors()
	{
		if (fullSizePlatform)
		{
			platform.HaltElevatorBetweenFloors();
		}
	}

	public void ReleaseElevator()
	{
		if (fullSizePlatform)
		{
			platform.ReleaseElevator();
		}
	}

	/// <summary>
	/// Keeps the request for Update; when the landing party already blocks it, the error is
	/// reported but the request stays pending and Update retries.
	/// </summary>
	public void StartMoving(Entity caller, bool up)
	{
		startMoving = true;
		moveToFloor = false;
		movementDirection = up;
		callerEntity = caller;
		doorsClosing = false;
		if (!WaitForLandingPartyIfNecessary())
		{
			OnElevatorBlocked();
		}
	}

	public void StartMoving(Entity caller, int floor)
	{
		startMoving = true;
		moveToFloor = true;
		movementFloor = floor;
		callerEntity = caller;
		doorsClosing = false;
		if (!WaitForLandingPartyIfNecessary())
		{
			OnElevatorBlocked();
		}
	}

	public bool IsPlatformMoving()
	{
		return platform.moving;
	}

	public bool IsPlatformAtFloor(Room room)
	{
		if (!roomFloors.ContainsKey(room))
		{
			return false;
		}
		return roomFloors[room] == platform.level;
	}

	public bool IsEveryoneSafelyOnPlatform()
	{
		// An empty shaft counts as everyone safe.
		foreach (Entity entity in entityList)
		{
			if (!IsNotSoSafelyInsideRoom(entity.transform.position))
			{
				return false;
			}
		}
		return true;
	}

	protected void OnPlatformStartMoving(bool up)
	{
	}

	/// <summary>
	/// Colliders are resized on every peer; doors reopen only where the movement logic runs.
	/// </summary>
	protected void OnPlatformStopMoving()
	{
		ResizeElevatorColliders();
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		if (!platform.isSpecialPlatform)
		{
			OpenDoorsLeadingToPlatform(false);
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && !platform.isSpecialPlatform)
		{
			HostSend.WorldSync.ToggleElevatorDoors(this, true);
		}
	}

	/// <summary>
	/// Opens closed doors whose height lies within 0.2 of the platform on clients and 0.01
	/// otherwise. A door into another elevator opens only when that shaft's platform is at the same
	/// height, within 0.3 on clients and 0.1 otherwise; if not, that elevator is called to this
	/// shaft.
	/// </summary>
	public void OpenDoorsLeadingToPlatform(bool overrideHeight, float height = 0f)
	{
		float platformHeight = (overrideHeight ? height : platform.height);
		foreach (Door door in doorList)
		{
			if ((MonoSingletonMultiScene<NetworkManager>.instance.isClient ? (platformHeight > door.position.y - 0.2f && platformHeight < door.position.y + 0.2f) : (platformHeight > door.position.y - 0.01f && platformHeight < door.position.y + 0.01f)) && !door.open)
			{
				Room otherRoom = door.GetOtherRoom(this);
				if (otherRoom != null && otherRoom.IsElevator())
				{
					ElevatorShaft elevatorShaft = (ElevatorShaft)otherRoom;
					if (MonoSingletonMultiScene<NetworkManager>.instance.isClient ? (platformHeight > elevatorShaft.platform.height + 0.3f || platformHeight < elevatorShaft.platform.height - 0.3f) : (platformHeight > elevatorShaft.platform.height + 0.1f || platformHeight < elevatorShaft.platform.height - 0.1f))
					{
						elevatorShaft.CallElevator(null, this);
					}
					else
					{
						door.automatic.OpenDoor(true);
					}
				}
				else
				{
					door.automatic.OpenDoor(true);
				}
			}
		}
	}

	public void CloseDoors()
	{
		foreach (Door door in doorList)
		{
			if (door.open)
			{
				door.automatic.CloseDoor();
			}
		}
	}

	/// <summary>
	/// A moving or halted platform cannot start; a special one can whenever it is still; otherwise
	/// a closed door at the current stop blocks it, so doors must be open at the platform.
	/// </summary>
	public bool CanStartMoving()
	{
		if (platform.moving)
		{
			return false;
		}
		if (platform.isSpecialPlatform)
		{
			return true;
		}
		if (platform.halted)
		{
			return false;
		}
		foreach (Door door in doorList)
		{
			if (platform.height > door.position.y - 0.01f && platform.height < door.position.y + 0.01f && !door.open)
			{
				return false;
			}
		}
		return true;
	}

	public bool CanMoveToDirection(bool up)
	{
		if (!up && platform.level == 0)
		{
			return false;
		}
		if (up && platform.level == floorLevels.Count - 1)
		{
			return false;
		}
		return true;
	}

	protected bool WaitForDoorsToClose()
	{
		if (!platform.isSpecialPlatform)
		{
			foreach (Door door in doorList)
			{
				if (door.open)
				{
					return false;
				}
			}
		}
		return true;
	}

	private bool WaitForLandingPartyIfNecessary(bool ignoreNonLocalCharacters = false)
	{
		// Returns true at once for no caller or an NPC caller; only a full-size platform can wait
		// on crew. Living, able crew who can reach the shaft and stand inside it or under a door
		// outside the safe band, or whose formation leader is inside while they are outside that
		// band, get one move-away task and make the check fail. With ignoreNonLocalCharacters,
		// crew owned by other players are skipped.
		waitingForDudes = false;
		if (callerEntity == null || callerEntity.isNPC)
		{
			return true;
		}
		foreach (Character crew in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			if ((ignoreNonLocalCharacters && !crew.IsOwnedByLocalPlayer()) || crew.dead || crew.incapacitated || !CanBeAccessedBy(crew))
			{
				continue;
			}
			Vector3 position = crew.transform.position;
			if (hasFullSizePlatform && (IsInRoom(position) || IsUnderDoor(position)))
			{
				if (!IsSafelyInsideRoom(position))
				{
					if (!crew.ai.HasTasksOfType(GameEntityAITask.moveAwayFromElevatorDoors))
					{
						crew.ai.AddTask(new GameEntityAITask_MoveAwayFromElevatorDoors(crew.ai));
					}
					waitingForDudes = true;
					return false;
				}
			}
			if (hasFullSizePlatform && IsCharacterFormationMovingToElevator(crew) && !IsSafelyInsideRoom(position) && CanBeAccessedBy(crew))
			{
				if (!crew.ai.HasTasksOfType(GameEntityAITask.moveAwayFromElevatorDoors))
				{
					crew.ai.AddTask(new GameEntityAITask_MoveAwayFromElevatorDoors(crew.ai));
				}
				waitingForDudes = true;
				return false;
			}
		}
		return true;
	}

	private bool IsCharacterFormationMovingToElevator(Character character)
	{
		// Only a character following a leader who is already inside the shaft, and not held back
		// by death, incapacity, holding position, stopped tasks or combat, counts.
		if (character.formation == null || character.formation.group == null || character.formation.group.leader == null)
		{
			return false;
		}
		if (character.dead || character.incapacitated || character.HoldingPosition() || character.stopAllTasks || character.inCombat)
		{
			return false;
		}
		Vector3 position = character.formation.group.leader.transform.position;
		return IsInRoom(position);
	}

	public void OnElevatorBlocked()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.ElevatorBlocked(this);
		}
		// In multiplayer the message shows only when a locally owned crew member is among those
		// blocking the doors.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer || !WaitForLandingPartyIfNecessary(true))
		{
			SkillBar.instance.DisplayError(Language.GetTranslationByOriginal("Elevator doors blocked, can't move"));
		}
	}

	private void InstantiateElevatorColliders()
	{
		collidersInstantiated = true;
		if (!hasFullSizePlatform)
		{
			return;
		}
		// The container sits at the room's lower-left corner under the map container rather than
		// under this room, so OnDestroy removes it explicitly.
		GameObject colliderContainer = new GameObject(base.name + " collider container");
		colliderContainer.transform.position = new Vector3(dimensions.x, dimensions.y, 0f);
		colliderContainer.transform.parent = InitGame.mapContainer.transform;
		colliderParent = colliderContainer;
		colliderLower = colliderContainer.AddComponent<BoxCollider>();
		colliderUpper = colliderContainer.AddComponent<BoxCollider>();
		ResizeElevatorColliders();
	}

	/// <summary>
	/// The lower box fills the shaft from the room bottom up to the platform plus half the door
	/// offset; the upper box runs from 1.57 above the platform to the inner ceiling. Example: room
	/// y 0, height 10, wall 0.5, platform 3, offset 0: lower height 3, centred at 1.5; upper height
	/// 4.93, centred at 7.035.
	/// </summary>
	private void ResizeElevatorColliders()
	{
		if (hasFullSizePlatform && collidersInstantiated)
		{
			float x = dimensions.width - wallThickness;
			float boxHeight = Mathf.Max(0f, platform.height - dimensions.y) + GetDoorPositionY() / 2f;
			float centerX = x / 2f;
			float centerY = boxHeight / 2f;
			colliderLower.center = new Vector3(centerX, centerY, 0f);
			colliderLower.size = new Vector3(x, boxHeight, 10f);
			boxHeight = Mathf.Max(0f, dimensions.height - (platform.height - dimensions.y + 1.57f) - wallThickness) + GetDoorPositionY();
			centerY = platform.height - dimensions.y + 1.57f + boxHeight / 2f - GetDoorPositionY();
			colliderUpper.center = new Vector3(centerX, centerY, 0f);
			colliderUpper.size = new Vector3(x, boxHeight, 10f);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		UnityEngine.Object.Destroy(colliderParent);
		colliderParent = null;
	}
}
