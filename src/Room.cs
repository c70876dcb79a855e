using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;

////////////////////////////////////////////////////////////////////////////////
public abstract class Room : MonoBehaviour
{
	/// <summary>
	/// Backing field for isVisible. It starts true, so a room counts as shown until
	/// SetVisible(false) or ForceUnvisibility clears it. SetVisible only notifies animators,
	/// entities and the map when the requested value differs from this field.
	/// </summary>
	private	bool	lolisible = true;
	////////////////////////////////////////////////////////////////////////////
	// this callback is invoked whenever the room's visibility changes
	//
	public delegate void OnVisibilityChangeCB(Room room, bool visible);
	/// <summary>
	/// Raised from SetVisible after animators, entities and the map have been told. The bool it
	/// receives is roomVisible, the camera-overlap flag kept by UpdateVisibility, not SetVisible's
	/// own argument.
	/// </summary>
	public event OnVisibilityChangeCB OnVisibilityChange;
	////////////////////////////////////////////////////////////////////////////
	private float roomDangerLevel;
	/// <summary>
	/// SetDangerLevel writes this together with roomDangerLevel. ResetDangerLevel copies it back,
	/// so the current level can always be restored to the value first assigned.
	/// </summary>
	private float roomOriginalDangerLevel;
	/// <summary>
	/// Set only by SetDangerLevel and never cleared in this class. dangerLevelAssigned exposes it
	/// so callers can tell an unassigned level of 0 from an assigned one.
	/// </summary>
	private bool roomDangerLevelAssigned;
	/// <summary>
	/// Separate danger value for the room's event, stored by SetDangerLevel next to the room level
	/// and read through eventDangerLevel.
	/// </summary>
	private float roomEventDangerLevel;
	////////////////////////////////////////////////////////////////////////////
    public float dangerLevel
    {
        get { return roomDangerLevel; }
    }

    public float eventDangerLevel
    {
        get { return roomEventDangerLevel; }
    }

    public bool dangerLevelAssigned
    {
        get { return roomDangerLevelAssigned; }
    }
    ////////////////////////////////////////////////////////////////////////////
    public static int numSpriteCreate = 0;
    ////////////////////////////////////////////////////////////////////////////
    public static float timeInSpriteCreate = 0f;
    ////////////////////////////////////////////////////////////////////////////

    public bool overrideEventAssigned;
	/// <summary>
	/// Written only by SetDangerLevel along with the danger levels, so it stays 0 until that call.
	/// </summary>
	protected int roomDistanceFromStart;

	public int distanceFromStartRoom
	{
		get
		{
			return roomDistanceFromStart;
		}
	}

	public  bool    toBeDestroyed;
	////////////////////////////////////////////////////////////////////////////
	private bool	multiplayerClientVisibility;	// what the client thinks the room's visibility is according to the server
	////////////////////////////////////////////////////////////////////////////
	public	ushort	roomID;						// the room's unique ID
	////////////////////////////////////////////////////////////////////////////
	public	bool	instantiated;				// in: the room's graphics have been instantiated
	////////////////////////////////////////////////////////////////////////////
	public bool isVisible
	{
		get
		{
			return lolisible;
		}

		set
		{
			lolisible = value;
		}
	}

	/// <summary>
	/// Each concrete room builds its own layout here. The meaning of the returned bool is left to
	/// the subclass.
	/// </summary>
	public abstract bool Generate ();
	////////////////////////////////////////////////////////////////////////////
	protected float                 wallThickness;
	/// <summary>
	/// FillRoomSideStartingCenter divides half of a wall's length by this to decide how many tile
	/// pairs to lay, so it must be positive before that runs.
	/// </summary>
	protected float                 wallElementLength;
    ////////////////////////////////////////////////////////////////////////////
    public float thicknessOfWalls
    {
        get { return wallThickness; }
    }

    public float lengthOfWallElements
    {
        get { return wallElementLength; }
    }
	////////////////////////////////////////////////////////////////////////////
	protected RoomType		        roomType = RoomType.notSet;
	/// <summary>
	/// Read by isCave, GetDoorFloorPositionY, GetAmbienceSoundType and CanSpawnEnemyGroup, so it
	/// should be set before any of them are used.
	/// </summary>
	protected InsideRoomType		roomInsideRoomType;
	protected AmbienceSound			ambienceType;
	/// <summary>
	/// GenerateLists overwrites this with parentMap.roomElementPrefabs. Entries are fetched by
	/// casting a SpaceStationRoomElementType value to int, so the array order must follow that
	/// enum.
	/// </summary>
	public GameObject[]	            roomPrefabs;				// the room element prefabs
	public GameObject				shadowPrefab;
	/// <summary>
	/// Stays null unless InstantiateShadow runs while the map has shadows active. IsDark treats a
	/// null shadow as not dark.
	/// </summary>
	protected RoomShadow			roomShadow;
	/// <summary>
	/// Kept in step with playerEntityCount by RegisterEntity and UnregisterEntity. Each adds or
	/// removes a non-NPC entity and changes the count by one in the same step.
	/// </summary>
	protected List<Entity>          playerEntityList;			// List of player entities present in this room
	protected int					playerEntityCount;			// Cached number of players in this room
	/// <summary>
	/// Set through SetParentMap. GenerateLists, InstantiateShadow, ForceUnvisibility, prop
	/// placement and many lookups read it without a null check.
	/// </summary>
	protected IMap                         pMap;
	/// <summary>
	/// Works out to 1.026 world units, read through entranceWidth.
	/// </summary>
	protected float                 roomEntranceWidth = 4f * 0.2565f;
	/// <summary>
	/// Small positive Z offset exposed as decalZ.
	/// </summary>
	protected float                 floorDecalZ = 0.0001f;
	protected float                 doorButtonFloorOffset;		// the button is separated from the floor by this many pixels
	protected float                 floorDecalExtraFloorHeight;
	protected RoomSettings          roomSettings;
	public RoomType type
	{
		get
		{
			return roomType;
		}
	}

	public bool isOutsideRoom
	{
		get
		{
			// The same test that AddBulkElement uses to choose between outside and inside floor
			// props.
			return (roomType == RoomType.outside);
		}
	}

	public InsideRoomType insideRoomType
	{
		get
		{
			return roomInsideRoomType;
		}
	}

	public bool isCave
	{
		get
		{
			// True for exactly four inside types: desert, glorious, snow and forest caves. A new
			// cave type must be added here to count.
			return roomInsideRoomType == InsideRoomType.desertCave || roomInsideRoomType == InsideRoomType.gloriousCave || roomInsideRoomType == InsideRoomType.snowCave || roomInsideRoomType == InsideRoomType.forestCave;
		}
	}

	public AmbienceSound ambience
	{
		get
		{
			return ambienceType;
		}
	}

	public RoomShadow shadow
	{
		get
		{
			return roomShadow;
		}
	}

	/// <summary>
	/// Dark only when a shadow exists and its state is invisible. A room with no shadow object
	/// always reads as lit.
	/// </summary>
	public bool IsDark
	{
		get
		{
			if (roomShadow == null)
			{
				return false;
			}
			if (roomShadow.state == RoomShadow.State.invisible)
			{
				return true;
			}
			return false;
		}
	}

	public List<Entity> playerEntities
	{
		get
		{
			return playerEntityList;
		}
	}

	public int pcCount
	{
		get
		{
			return playerEntityCount;
		}
	}

	/// <summary>
	/// Must run before GenerateLists, which reads parentMap.roomElementPrefabs on its last line.
	/// </summary>
	public void SetParentMap(IMap map)
	{
		pMap = map;
	}

	public IMap parentMap
	{
		get
		{
			return pMap;
		}
	}

	public float entranceWidth
	{
		get
		{
			return roomEntranceWidth;
		}
	}

	public float decalZ
	{
		get
		{
			return floorDecalZ;
		}
	}

	public float doorPanelFloorOffset
	{
		get
		{
			return doorButtonFloorOffset;
		}
	}

	public float decalExtraFloorHeight
	{
		get
		{
			return floorDecalExtraFloorHeight;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	public YetAnotherMapNode parentNode
	{
		get
		{
			return parentTileMapNode;
		}
	}

	/// <summary>
	/// Stores the node returned by parentNode; nothing else in this class reads it.
	/// </summary>
	public void						SetParentMapNode(YetAnotherMapNode newParent)
	{
		parentTileMapNode = newParent;
	}
    ////////////////////////////////////////////////////////////////////////////
    [HideInInspector]
    public bool                     visited;				// this room has been visited by the player before
    [HideInInspector]
    public bool 					visitedDuringThisSession;           // this room has been visited by the player before
    ////////////////////////////////////////////////////////////////////////////
    protected YetAnotherMapNode		parentTileMapNode;
	/// <summary>
	/// Each door links exactly two rooms through getRooms[0] and getRooms[1], and one of them is
	/// this room. Traversals such as GetRoomAtDirection and IsNeighbourRoom check both entries.
	/// </summary>
	protected List<Door>			doorList;				// a list of doors in the room
	/// <summary>
	/// With a Floor component the result is the floor's lowest y at x, found with its second
	/// argument true. Without one it is the constant bottom of floorDimensions. The base version
	/// ignores y and isOnPlatform; overrides may use them, and FloorBoundaries calls through this
	/// virtual.
	/// </summary>
	public virtual float			FloorHeight(float x, float y, bool isOnPlatform = false)
	{
		if (this.floor != null)
		{
			return this.floor.GetMinYforX(x, true);
		}
		return floorDimensions.y;
	}

	/// <summary>
	/// Same two sources as FloorHeight, but not virtual-dispatched through FloorBoundaries and
	/// without the y and platform parameters.
	/// </summary>
	public virtual float BaseFloorHeight(float x)
	{
		if (this.floor != null)
		{
			return this.floor.GetMinYforX(x, true);
		}
		return floorDimensions.y;
	}

	/// <summary>
	/// Without a Floor this is the top of floorBoundaries. For example, y 0.1 and height 0.4 give
	/// 0.5.
	/// </summary>
	public virtual float GetMaxFloorHeight()
	{
		if (this.floor != null)
		{
			return this.floor.top;
		}
		return floorBoundaries.y + floorBoundaries.height;
	}

	/// <summary>
	/// The Floor's bottom, or the bottom edge of floorBoundaries when there is no Floor.
	/// </summary>
	public virtual float GetMinFloorHeight()
	{
		if (this.floor != null)
		{
			return this.floor.bottom;
		}
		return floorBoundaries.y;
	}

	/// <summary>
	/// minY comes from the virtual FloorHeight, so subclass overrides shape the band. maxY comes
	/// from the Floor's top at x, or minY plus the floor rectangle's height. For example, minY 0.1
	/// and height 0.4 give maxY 0.5. IsOnFloor, CalculateFloorOffset, GetFloorPosition and the
	/// nav-grid checks all measure against this band.
	/// </summary>
	public void FloorBoundaries(float x, float y, bool isOnPlatform, out float minY, out float maxY)
	{
		minY = FloorHeight(x, y, isOnPlatform);
		maxY = 0f;
		if (this.floor != null)
		{
			maxY = this.floor.GetMaxYforX(x, true);
		}
		else
		{
			maxY = minY + floorDimensions.height;
		}
	}

	public List<Door> doors
	{
		get
		{
			return doorList;
		}
	}

	/// <summary>
	/// Collects objects made by the cuttable-tile helpers, bulk elements, props, quads and event
	/// elements. Tiles made by the column, random-scatter and mirrored helpers go only into their
	/// layer's itemList.
	/// </summary>
	protected List<GameObject>    goList;						// a list of all instances in this room
    public List<GameObject> instancedItems
    {
        get
        {
            return goList;
        }
    }
	////////////////////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////////////////////
	protected List<RoomControl>		controlList;			// a list of all controls in this room (there should be BUTTONS and TERMINALS)
	public List<RoomControl> controls
	{
		get
		{
			return controlList;
		}
	}

	protected List<Entity>			entityList;				// a list of all of the entities in this room
	public List<Entity> entities
	{
		get
		{
			return entityList;
		}
	}

	protected List<CollisionEntity>	collisionEntityList;	// a list of all of the collision entities in this room
	public List<CollisionEntity> collisionEntities
	{
		get
		{
			return collisionEntityList;
		}
	}

	protected List<RoomLootContainer>	roomLootContainerList;				// a list of all of the room lootables in this room
	public List<RoomLootContainer> lootContainers
	{
		get
		{
			return roomLootContainerList;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	protected List<Trap> trapList;          				// a list of all of the traps in this room
	/// <summary>
	/// List.AsReadOnly wraps the live list, so callers see later AddTrap and RemoveTrap changes but
	/// cannot edit it themselves.
	/// </summary>
	public System.Collections.ObjectModel.ReadOnlyCollection<Trap> traps
	{
		get
		{
			return trapList.AsReadOnly();
		}
	}
	////////////////////////////////////////////////////////////////////////////
	protected List<LootItem> moneyDropList;					// list of all money drops in this room
	/// <summary>
	/// Read-only view over money drops. RegisterMoney also puts each credit drop into lootDrops, so
	/// money appears in both views.
	/// </summary>
	public System.Collections.ObjectModel.ReadOnlyCollection<LootItem> moneyDrops
	{
		get
		{
			return moneyDropList.AsReadOnly();
		}
	}
	////////////////////////////////////////////////////////////////////////////
	protected List<LootItem> lootDropList;					// list of all item drops in this room
	public System.Collections.ObjectModel.ReadOnlyCollection<LootItem> lootDrops
	{
		get
		{
			return lootDropList.AsReadOnly();
		}
	}
	////////////////////////////////////////////////////////////////////////////
	private RandomEvent roomEvent;
	/// <summary>
	/// Assigned by SetEvent. Update processes it, and OnDestroy destroys it and clears the
	/// reference.
	/// </summary>
	public RandomEvent randomEvent
	{
		get
		{
			return roomEvent;
		}
	}
	protected EventTableTemplate roomEventTableTemplate;
	public EventTableTemplate eventTableTemplate
	{
		get
		{
			return roomEventTableTemplate;
		}
	}

	protected EventTable roomEventTable;
	public EventTable eventTable
	{
		get
		{
			return roomEventTable;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	protected string critterType;
	/// <summary>
	/// InstantiateRandomCritters returns at once when this is false.
	/// </summary>
	public bool critterTypeDefined { get { return !string.IsNullOrEmpty(critterType); } }
	////////////////////////////////////////////////////////////////////////////
	protected List<RoomLayer> layerList;                    // tile graphics are organized into layers for easy visibility turning on / off
	////////////////////////////////////////////////////////////////////////////
	protected Rect dimensions;
	/// <summary>
	/// The room's outer rectangle, including its walls. Most placement, containment and
	/// neighbour-direction tests compare against it.
	/// </summary>
	public Rect boundaries { get { return dimensions; } }
    ////////////////////////////////////////////////////////////////////////////
    public Rect safeBoundaries { get { Rect rv = dimensions; rv.width -= wallThickness; rv.height -= wallThickness; return rv; } }
	////////////////////////////////////////////////////////////////////////////
	protected List<Vector3>			occupiedRoofSpots;	// List of spots in the roof and occupied by something
    /// <summary>
    /// Created lazily by AddRoofPropSpot when ceiling tiles are laid, and consumed by
    /// ProcessRoofProps.
    /// </summary>
    private List<Vector3>			roofPropSpots;		// List of spots in the roof ready for instantiating some prop
    ////////////////////////////////////////////////////////////////////////////
    protected	Rect                        floorDimensions;
    /// <summary>
    /// Set by SetFloorHeight. It is the fallback for every floor query when no Floor component
    /// exists.
    /// </summary>
    public Rect floorBoundaries { get { return floorDimensions; } }
    ////////////////////////////////////////////////////////////////////////////
    protected int							elementCount;
    ////////////////////////////////////////////////////////////////////////////
	protected List<RoomEventElement>		eventElementList;
	public List<RoomEventElement> elementList
	{
		get
		{
			return eventElementList;
		}
	}

	protected List<RoomCollidableElement>	collidableElementList;
	public List<RoomCollidableElement> collidableElements
	{
		get
		{
			return collidableElementList;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	private static Vector2 textureSizeInWorldUnits;
	/// <summary>
	/// Static, so the value set through any room is shared by all rooms. The fuzzy fill helpers
	/// start their minimum tile width from its x.
	/// </summary>
	public static Vector2 atlasTextureSizeInWorldUnits { get { return textureSizeInWorldUnits; } }
	/// <summary>
	/// When non-null, floor heights come from this component and GenerateNavGrid builds a
	/// FloorNavGrid instead of a RoomNavGrid.
	/// </summary>
	protected Floor floorComponent;
	public Floor floor { get { return floorComponent; } }
	////////////////////////////////////////////////////////////////////////////
	public void SetTextureSizeInWorldUnits(Vector2 newSize)
	{
		// Writes the static field, so this changes the value for every room, not just this one.
		textureSizeInWorldUnits = newSize;
	}

	/// <summary>
	/// Base rooms report no offset; subclasses may override.
	/// </summary>
	public virtual float GetDoorPanelFloorOffset()
	{
		return 0f;
	}
	////////////////////////////////////////////////////////////////////////////
	protected bool roomVisible;
	/// <summary>
	/// The camera-overlap flag from UpdateVisibility, distinct from isVisible, which follows
	/// SetVisible.
	/// </summary>
	public bool visible { get { return roomVisible; } }
	/// <summary>
	/// Count of reasons for the room to be shown. UpdateVisibility adds or removes one as the
	/// camera enters or leaves, and other code can adjust it through visibilityCounter.
	/// </summary>
	protected int visibilityRefCount;
	/// <summary>
	/// Any positive count calls SetVisible(true), and zero or below calls SetVisible(false). For
	/// example, a count of 2 that drops to 1 keeps the room shown, while 1 dropping to 0 hides it.
	/// </summary>
	public int visibilityCounter { get { return visibilityRefCount; } set { visibilityRefCount = value; if (value > 0) { this.SetVisible(true); } else { this.SetVisible(false); } } }
	////////////////////////////////////////////////////////////////////////////
	protected List<Animator>		animatorList;
	/// <summary>
	/// Queue filled by AddEventObject. InstantiateEventElements builds and clears it once the room
	/// is instantiated.
	/// </summary>
	protected List<RoomObjectDefinition>		roomObjectDefinitions;
	/// <summary>
	/// Maps event and object identifiers to spawned objects. The first registration for a key is
	/// kept and later ones for the same key are skipped.
	/// </summary>
	protected Dictionary<string, GameObject>	instantiatedEventObjects;
	////////////////////////////////////////////////////////////////////////////
	private INavGrid				roomNavGrid;
	/// <summary>
	/// Null until GenerateNavGrid first runs. The path checks near the end of the class pass it to
	/// PathFinding as is.
	/// </summary>
	public INavGrid navGrid { get { return roomNavGrid; } }
	private bool isSecretRoom;
	public bool secretRoom { get { return isSecretRoom; } }
	/// <summary>
	/// One-way: nothing in this class clears the flag again.
	/// </summary>
	public void SetSecretRoom()
	{
		isSecretRoom = true;
	}
	////////////////////////////////////////////////////////////////////////////
	protected List<RoomBulkhead>		bulkheadList;
	public List<RoomBulkhead> bulkheads { get { return bulkheadList; } }
	/// <summary>
	/// Byte counter handed out to controls by Initialize and by the add-element paths. Byte ++
	/// wraps from 255 to 0 in an unchecked context.
	/// </summary>
	protected byte					nextRoomControlID;
	protected byte					nextLootContainerID;
	/// <summary>
	/// Post-increment, so the first call returns 0, the next 1, and so on.
	/// </summary>
	public byte GetNextLootContainerID()
	{
		return nextLootContainerID++;
	}
	/// <summary>
	/// Destroyables registered as elements and props are added. ForEachDestroyableObject and
	/// GetIHoverablesAroundPosition read this list, and GetDestroyableObject searches it.
	/// </summary>
	protected List<DestroyableObject>		 destroyableObjects;
	protected byte							 nextDestroyableID;
	/// <summary>
	/// Post-increment like GetNextLootContainerID. IDs are handed out in creation order, and that
	/// order decides which saved destroyed-state records match.
	/// </summary>
	public byte GetNextDestroyableID()
	{
		return nextDestroyableID++;
	}
	public List<DestroyableObject> destroyables { get { return destroyableObjects; } }
	////////////////////////////////////////////////////////////////////////////
	private RoomHatchHandler hatchHandler;
	/// <summary>
	/// Created in GenerateLists with this room. AddInstantiatedHatches adds hatches to the handler
	/// of whichever room contains them.
	/// </summary>
	public RoomHatchHandler hatches
	{
		get
		{
			return hatchHandler;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	private ScannerHotspotHandler hotspotHandler;
	/// <summary>
	/// Created empty in GenerateLists; this class never adds to it.
	/// </summary>
	public ScannerHotspotHandler hotspots
	{
		get
		{
			return hotspotHandler;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	private GameObject DebugRectObject;
	public bool ShowDebugRect;
	/// <summary>
	/// Created and removed by SetWaypoint; non-null while an arrow exists.
	/// </summary>
	private PointyArrow waypointArrow;
	/// <summary>
	/// Sprites made with Sprite.Create for cropped column ends. OnDestroy destroys each one because
	/// they are separate objects owned by this room.
	/// </summary>
	protected List<Sprite> cutTileList;
	/// <summary>
	/// Cached on the first InstantiateRoofProp call by casting parentMap.
	/// </summary>
	private OutsideMap outsideMap;
	/// <summary>
	/// Holds roomVisible from before the latest UpdateVisibility so a change can be detected.
	/// </summary>
	protected bool prevVisibility;
	public bool roomHasAlreadyChampionInIt;
	/// <summary>
	/// Cached floor sample points, refilled by RepopulatePoissonDiskPoints when null or empty.
	/// </summary>
	private List<Vector2> PoissonDiscPoints;
	////////////////////////////////////////////////////////////////////////////
	public bool AllDoorsClosed
    {
        // Returns false as soon as any door is virtual or open. A room with no doors counts as all
        // closed.
        get
        {
			foreach(var d in doors)
			{
				if(d.isVirtual == true || d.open == true)
				{
					return false;
				}
			}
			return true;
        }
    }

	/// <summary>
	/// Exactly one door means a dead end. doorList must already exist, so this throws before
	/// GenerateLists.
	/// </summary>
	public bool isEndRoom
	{
		get
		{
			return this.doorList.Count == 1;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	private BossType				roomBoss = BossType.invalid;
	/// <summary>
	/// BossType.invalid until SetBoss is called; hasBoss gives the meaning of the stored value.
	/// </summary>
	public BossType boss
	{
		get
		{
			return roomBoss;
		}
	}

	public bool hasBoss
	{
		get
		{
			// Boss types count as a boss only when they are valid and ordered before numTypes
			// in the enum, so reordering BossType changes this result.
			return this.roomBoss != BossType.invalid && this.roomBoss < BossType.numTypes;
		}
	}

	/// <summary>
	/// Stores the value as given; hasBoss decides whether it counts as a boss.
	/// </summary>
	public void SetBoss(BossType boss)
	{
		this.roomBoss = boss;
	}

	/// <summary>
	/// Base rooms cannot generate from a door position and report failure; subclasses override.
	/// </summary>
	public virtual bool Generate2(float doorX, float doorY, bool directionRight)
	{
		return false;
	}

	/// <summary>
	/// Creates every list, the dictionary and both handlers. Nearly all later methods, Update
	/// included, use these collections without null checks, so this must run first. Calling it
	/// again drops everything registered before. The final line reads parentMap, so SetParentMap
	/// must already have run.
	/// </summary>
	protected virtual void GenerateLists()
	{
		layerList = new List<RoomLayer>();
		doorList = new List<Door>();
		controlList = new List<RoomControl>();
		entityList = new List<Entity>();
		playerEntityList = new List<Entity>();
		collisionEntityList = new List<CollisionEntity>();
		moneyDropList = new List<LootItem>();
		lootDropList = new List<LootItem>();
		eventElementList = new List<RoomEventElement>();
		collidableElementList = new List<RoomCollidableElement>();
		trapList = new List<Trap>();
		goList = new List<GameObject>();
		animatorList = new List<Animator>();
		instantiatedEventObjects = new Dictionary<string, GameObject>();
		bulkheadList = new List<RoomBulkhead>();
		this.destroyableObjects = new List<DestroyableObject>();
		this.roomLootContainerList = new List<RoomLootContainer>();
		this.roomObjectDefinitions = new List<RoomObjectDefinition>();
		this.hatchHandler = new RoomHatchHandler(this);
		this.hotspotHandler = new ScannerHotspotHandler();
		this.roomPrefabs = this.parentMap.roomElementPrefabs;
	}

	/// <summary>
	/// Coroutine that finishes on its first step. For each door where neither linked room is
	/// instantiated yet, it adds a door tile at the door's position. With fromRoom null every such
	/// door gets a tile. Otherwise a door is skipped when either linked room has the same x as
	/// fromRoom, which is how the room we came from is recognised.
	/// </summary>
	public virtual IEnumerator Instantiate(Room fromRoom = null)
	{
		// add a tile on doors between rooms that have not been instantiated yet
		foreach (Door door in this.doorList)
		{
			// getRooms must hold two rooms; indices 0 and 1 are read without a length check.
			Room[] rooms = door.getRooms;
			if (!rooms[0].instantiated && !rooms[1].instantiated)
			{
				if (fromRoom == null)
				{
					this.AddSingleTile(this.roomPrefabs[(int)SpaceStationRoomElementType.door], door.position.x, door.position.y, false, -1, "no name (AddSingleTile)", 0f);
				}
				else if(fromRoom.dimensions.x != rooms[0].dimensions.x && fromRoom.dimensions.x != rooms[1].dimensions.x)
				{
					this.AddSingleTile(this.roomPrefabs[(int)SpaceStationRoomElementType.door], door.position.x, door.position.y, false, -1, "no name (AddSingleTile)", 0f);
				}
			}
		}
		// Set after the tiles. From here Update builds queued event objects, and collidable
		// elements added later get their control IDs at once.
		this.instantiated = true;
		yield break;
	}

	/// <summary>
	/// Gives every listed control the next byte ID in list order, then lets each automatic door set
	/// up its initial state. Controls added later get IDs in the add methods when instantiated is
	/// true.
	/// </summary>
	public void Initialize()
	{
		foreach (RoomControl c in this.controlList)
		{
			c.SetRoom(this, this.nextRoomControlID++);
		}
		foreach (Door d in this.doorList)
		{
			if (d.automatic != null)
			{
				d.automatic.SetupDoorState();
			}
		}
	}

	/// <summary>
	/// Does nothing when the map's shadows are off, leaving roomShadow null. shadowPrefab must
	/// carry a RoomShadow component.
	/// </summary>
	public void InstantiateShadow()
	{
		if (parentMap.shadowsActive)
		{
			GameObject shadow = (GameObject)Object.Instantiate(shadowPrefab);
			roomShadow = shadow.GetComponent<RoomShadow>();
			roomShadow.SetRoom(this);
		}
	}

	public void SetEvent(RandomEvent e)
	{
		roomEvent = e;
	}

	/// <summary>
	/// Only in combat mode, and only when a GameManager exists, is the forced-hide coroutine
	/// started.
	/// </summary>
	protected virtual void Start()
	{
		if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			StartCoroutine(ForceUnvisibility());
		}
	}

	/// <summary>
	/// First waits while the map's startup and the camera constraints are both unfinished; it stops
	/// waiting when either is done. Then it waits until every entity reports hasStarted, recounting
	/// each frame because the list may change. Each entity is cast to GameEntity for this. With no
	/// entities the second loop never runs.
	/// </summary>
	protected virtual IEnumerator ForceUnvisibility()
	{
		int started = 0;
		while (!((GameMap)MonoSingleton<IMap>.instance).finishedStartup && !InitGame.instance.cameraConstraintsSet)
		{
			yield return null;
		}
		while (started < entities.Count)
		{
			yield return null;
			started = 0;
			foreach (Entity entity in entities)
			{
				if (((GameEntity)entity).hasStarted)
				{
					started++;
				}
			}
		}
		// Clearing isVisible directly, rather than through SetVisible, hides the room without
		// notifying anyone. Resetting roomVisible to false means the next UpdateVisibility sees a
		// change if the camera overlaps. That raises the counter and calls SetVisible(true), which
		// then fires all notifications.
		this.isVisible = false; // force turning off tileVisibility
		roomVisible = false;
		parentMap.UpdateCameraRect();
		this.UpdateVisibility(parentMap.camRect);
	}

	/// <summary>
	/// Destroys the room's event first and clears the reference, then destroys every cropped
	/// sprite. Null entries in cutTileList are skipped.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (roomEvent != null)
		{
			roomEvent.Destroy();
			roomEvent = null;
		}

		if (cutTileList != null)
		{
			foreach (Sprite createdTile in cutTileList)
			{
				if (createdTile != null)
				{
					Object.Destroy(createdTile);
				}
			}
		}
	}

	protected virtual void Awake()
	{
		// Room IDs come from a counter on the map, so IMap.instance must exist before any room
		// wakes. The ID is later used to match saved destroyable records and to name event
		// elements.
		roomID = IMap.instance.nextFreeRoomID++;
	}

	/// <summary>
	/// Runs every frame. It purges null entries from the entity and collision lists with an error
	/// message, processes the event only once the landing party has landed or the map view is open,
	/// builds queued event objects after instantiation, and rebuilds the nav grid when
	/// navgridIsDirty was set. Setting that flag therefore delays the rebuild to the next frame.
	/// </summary>
	protected virtual void Update()
	{
		if (collisionEntityList.Contains(null))
		{
			MonoSingleton<DebugDisplay>.instance.AddErrorMessage(name + " collision entity list contains a destroyed entry! This is most likely caused by a bug in the game. Please report this to someone.", Color.red, 0f);
			collisionEntityList.RemoveAll((CollisionEntity c) => c == null);
		}
		if (entityList.Contains(null))
		{
			MonoSingleton<DebugDisplay>.instance.AddErrorMessage(name + " entity list contains a destroyed entry! This is most likely caused by a bug in the game. Please report this to someone.", Color.red, 0f);
			entityList.RemoveAll((Entity e) => e == null);
		}
		if (roomEvent != null)
		{
			if (MonoSingleton<InitGame>.instance.landingPartyExactlyLanded || MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
			{
				roomEvent.Process();
			}
		}
		if (this.instantiated && roomObjectDefinitions.Count > 0)
		{
			InstantiateEventElements();
		}
		if (this.navgridIsDirty)
		{
			GenerateNavGrid();
		}
	}

	/// <summary>
	/// Strict inequalities, so rectangles that only share an edge do not overlap. For example, a
	/// room spanning x 0 to 10 and a rect starting at x 10 gives 10 &lt; 10, which is false.
	/// </summary>
	public bool OverlapsWithRect(Rect rect)
	{
		if (rect.x < dimensions.x + dimensions.width && rect.x + rect.width > dimensions.x && rect.y < dimensions.y + dimensions.height && rect.y + rect.height > dimensions.y)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shrinks or disables go's BoxCollider so it covers only the part inside cutRect, given in
	/// go's local space as xMin, yMin, xMax, yMax. World bounds are brought into local space first.
	/// For example, local x -0.5 to 0.5 against a cut of 0 to 2 clamps min.x to 0, giving centre
	/// 0.25 and size 0.5. The width and height arguments do not take part in the result.
	/// </summary>
	public void UpdateBoxCollider(GameObject go, Vector4 cutRect, float width, float height)
	{
		BoxCollider bc = go.GetComponent<BoxCollider>();
		if (bc == null)
		{
			return;
		}
		Vector3 max = go.transform.InverseTransformPoint(bc.bounds.max);
		Vector3 min = go.transform.InverseTransformPoint(bc.bounds.min);

		// Rotations or negative scales can flip the axes when bounds are converted to local space.
		// Swapping keeps min below max so the tests below work.
		if (min.x > max.x)
		{
			float t = min.x;
			min.x = max.x;
			max.x = t;
		}
		if (min.y > max.y)
		{
			float t = min.y;
			min.y = max.y;
			max.y = t;
		}

		// check for zero collider
		if (min.x > cutRect.z || max.x < cutRect.x || min.y > cutRect.w || max.y < cutRect.y)
		{
			// disable collider
			bc.enabled = false;
			return;
		}

		// clamp to room dimension (sometimes sprites increase the dimensions world size)
		if (max.x > cutRect.z)
		{
			max.x = cutRect.z;
		}
		if (max.y > cutRect.w)
		{
			max.y = cutRect.w;
		}
		if (min.x < cutRect.x)
		{
			min.x = cutRect.x;
		}
		if (min.y < cutRect.y)
		{
			min.y = cutRect.y;
		}

		bc.center = new Vector3(min.x + (max.x - min.x) / 2, min.y + (max.y - min.y) / 2, go.transform.position.z);
		bc.size = new Vector3(max.x - min.x, max.y - min.y, bc.size.z);
	}

	/// <summary>
	/// Instantiates the tile under the map container and converts the room's min and max corners
	/// into the tile's local space, swapping components if the transform flipped them. Those
	/// corners become _CutRect. _Size holds the tile's world size and its texture size times 0.01,
	/// so a 256-pixel texture gives 2.56. The same local rectangle clips the collider, and the
	/// object is added to goList.
	/// </summary>
	private GameObject InstantiateCuttableTile(GameObject prefab, Vector3 pos, float spriteWidth, float spriteHeight)
	{
		GameObject ob;
		ob = (GameObject)Object.Instantiate(prefab, pos, prefab.transform.rotation);
		ob.transform.parent = InitGame.mapContainer.transform;
		Vector3 br = new Vector3(dimensions.x, dimensions.y);
		Vector3 ul = new Vector3(dimensions.x + dimensions.width, dimensions.y + dimensions.height);

		br = ob.transform.InverseTransformPoint(br);
		ul = ob.transform.InverseTransformPoint(ul);
		if(br.x > ul.x)
		{
			float t = br.x;
			br.x = ul.x;
			ul.x = t;
		}

		if(br.y > ul.y)
		{
			float t = br.y;
			br.y = ul.y;
			ul.y = t;
		}

		if (ob.GetComponent<SpriteRenderer>() != null)
		{
			// Reading .material gives each renderer its own material instance, so every tile
			// carries its own cut rectangle.
			ob.GetComponent<SpriteRenderer>().material.SetVector("_CutRect", new Vector4(br.x, br.y, ul.x, ul.y));
			ob.GetComponent<SpriteRenderer>().material.SetVector("_Size", new Vector4(spriteWidth, spriteHeight, ob.GetComponent<SpriteRenderer>().sprite.texture.width * 0.01f, ob.GetComponent<SpriteRenderer>().sprite.texture.height * 0.01f));
			
			UpdateBoxCollider(ob, new Vector4(br.x, br.y, ul.x, ul.y), spriteWidth, spriteHeight);
		}

        goList.Add(ob);
        
        return ob;
    }

    /// <summary>
    /// Like InstantiateCuttableTile but clipped to dim instead of the room. makeVertical adds 90
    /// degrees around Z and swaps the width and height read from MapPrefabManager. When the root
    /// has no SpriteRenderer the first child's renderer is used. The collider is always passed to
    /// UpdateBoxCollider, which returns when there is none.
    /// </summary>
    private GameObject InstantiateCuttableTileWithCustomRoom(GameObject prefab, Vector3 pos, float spriteWidth, float spriteHeight, Rect dim, bool makeVertical = false)
    {
        GameObject ob;
        Vector3 rot = prefab.transform.rotation.eulerAngles;
        ob = (GameObject)Object.Instantiate(prefab, pos, Quaternion.Euler(new Vector3(rot.x, rot.y, rot.z + (makeVertical ? 90f : 0f))));
        // Both sizes come from MapPrefabManager only when makeVertical is set; otherwise the
        // caller's sprite sizes are used unchanged.
        float width = makeVertical ? MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[prefab].height : spriteWidth;
        float height = makeVertical ? MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[prefab].width : spriteHeight;
        ob.transform.parent = InitGame.mapContainer.transform;
        Vector3 br = new Vector3(dim.x, dim.y, ob.transform.position.z);
        Vector3 ul = new Vector3(dim.x + dim.width, dim.y + dim.height, ob.transform.position.z);

        br = ob.transform.InverseTransformPoint(br);
        ul = ob.transform.InverseTransformPoint(ul);
        if (br.x > ul.x)
        {
            float t = br.x;
            br.x = ul.x;
            ul.x = t;
        }

        if (br.y > ul.y)
        {
            float t = br.y;
            br.y = ul.y;
            ul.y = t;
        }
        
        SpriteRenderer sprRenderer = ob.GetComponent<SpriteRenderer>();
        if (sprRenderer == null)
        {
            sprRenderer = ob.transform.GetChild(0).GetComponent<SpriteRenderer>();
        }
        if (sprRenderer != null)
        {
            sprRenderer.material.SetVector("_CutRect", new Vector4(br.x, br.y, ul.x, ul.y));
            sprRenderer.material.SetVector("_Size", new Vector4(width, height, sprRenderer.sprite.texture.width * 0.01f, sprRenderer.sprite.texture.height * 0.01f));
        }
        
        UpdateBoxCollider(ob, new Vector4(br.x, br.y, ul.x, ul.y), width, height);
        
        goList.Add(ob);
        
        return ob;
    }

    /// <summary>
    /// For prefabs with a background renderer on the root and one animated child renderer. The root
    /// is clipped to dim like the other helpers. The child keeps the root's min corner but its own
    /// max corner, and its _Size comes from its sprite bounds. The child's Animator joins
    /// animatorList so SetVisible can pause it. The prefab must have a root SpriteRenderer and at
    /// least one more in its children.
    /// </summary>
    private GameObject InstantiateCuttableTileWithCustomRoomAndAnimatedChild(GameObject prefab, Vector3 pos, float spriteWidth, float spriteHeight, Rect dim, bool makeVertical = false)
    {
        GameObject ob;
        Vector3 rot = prefab.transform.rotation.eulerAngles;
        ob = (GameObject)Object.Instantiate(prefab, pos, Quaternion.Euler(new Vector3(rot.x, rot.y, rot.z + (makeVertical ? 90f : 0f))));
        ob.transform.parent = InitGame.mapContainer.transform;
        Vector3 br = new Vector3(dim.x, dim.y, ob.transform.position.z);
        Vector3 ul = new Vector3(dim.x + dim.width, dim.y + dim.height, ob.transform.position.z);
        
        br = ob.transform.InverseTransformPoint(br);
        ul = ob.transform.InverseTransformPoint(ul);
        if (br.x > ul.x)
        {
            float t = br.x;
            br.x = ul.x;
            ul.x = t;
        }
        
        if (br.y > ul.y)
        {
            float t = br.y;
            br.y = ul.y;
            ul.y = t;
        }

        SpriteRenderer[] sprRenderers = ob.GetComponentsInChildren<SpriteRenderer>();
        SpriteRenderer miniRugRenderer = null;
        SpriteRenderer bottomBgSpriteRenderer = ob.GetComponent<SpriteRenderer>();
        // GetComponentsInChildren includes the root's own renderer, so it is skipped. If several
        // children have renderers, the last one found wins.
        foreach(var renderer in sprRenderers)
        {
            if(renderer != bottomBgSpriteRenderer)
            {
                miniRugRenderer = renderer;
            }
        }
        Vector3 miniBr = new Vector3(dim.x, dim.y, ob.transform.position.z);
        Vector3 miniUl = new Vector3(dim.x + dim.width, dim.y + dim.height, ob.transform.position.z);
        
        miniBr = miniRugRenderer.gameObject.transform.InverseTransformPoint(miniBr);
        miniUl = miniRugRenderer.gameObject.transform.InverseTransformPoint(miniUl);
        if (miniBr.x > miniUl.x)
        {
            float t = miniBr.x;
            miniBr.x = miniUl.x;
            miniUl.x = t;
        }
        
        if (miniBr.y > miniUl.y)
        {
            float t = miniBr.y;
            miniBr.y = miniUl.y;
            miniUl.y = t;
        }
        
        float miniWidth = miniRugRenderer.sprite.bounds.max.x - miniRugRenderer.sprite.bounds.min.x;
        float miniHeight = miniRugRenderer.sprite.bounds.max.y - miniRugRenderer.sprite.bounds.min.y;
        
        ob.GetComponent<SpriteRenderer>().material.SetVector ("_CutRect", new Vector4(br.x, br.y, ul.x, ul.y));
        ob.GetComponent<SpriteRenderer>().material.SetVector ("_Size", new Vector4(spriteWidth, spriteHeight, ob.GetComponent<SpriteRenderer>().sprite.texture.width * 0.01f, ob.GetComponent<SpriteRenderer>().sprite.texture.height * 0.01f));
        
        miniRugRenderer.material.SetVector("_CutRect", new Vector4(br.x, br.y, miniUl.x, miniUl.y));
        miniRugRenderer.material.SetVector("_Size", new Vector4(miniWidth, miniHeight, miniWidth, miniHeight));
        
        UpdateBoxCollider(ob, new Vector4(br.x, br.y, ul.x, ul.y), spriteWidth, spriteHeight);

        
        // When the child carries a RoomLol component it is given this room.
        RoomLol roomLol = miniRugRenderer.gameObject.GetComponent<RoomLol>();
        if(roomLol != null)
        {
            roomLol.SetRoom(this);
        }

        Animator anim = null;
        if (miniRugRenderer != null)
        {
            anim = miniRugRenderer.gameObject.GetComponent<Animator>();
        }
        if (anim != null)
        {
            animatorList.Add(anim);
        }
        
        goList.Add(ob);
        
        return ob;
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // this adds an event element to the room
    // frontOfCrew is used to determine whether the tile should be before the crew or after it
    // if layer is -1, a new layer will be created where the tile will be placed on (this layer is
    // the outermost layer (i.e. with the highest Z when compared with the others)
    //
    protected GameObject AddSingleRoomEventElement(GameObject elementPrefab, float x, float y, bool frontOfCrew, int layer = -1, string name = "no name (AddSingleRoomEventElement)")
    {
        // With layer -1 a new layer is appended at the end of the list. For example, with 3 layers
        // existing, a tile behind the crew gets Z 2 - 0.003 = 1.997, and one in front gets -0.003
        // - 5.01 = -5.013.
        if (layer == -1)
        {
            layer = this.layerList.Count;
            if (!frontOfCrew)
            {
                this.layerList.Add(new RoomLayer(2f - 0.001f * this.layerList.Count));
            }
            else
            {
                this.layerList.Add(new RoomLayer(-0.001f * this.layerList.Count - 5.01f));
            }
        }
        // Unlike the cuttable-tile helpers, the object is not reparented or clipped; it only joins
        // its layer and, through its elements, goList.
        GameObject ob = (GameObject)Object.Instantiate(elementPrefab, new Vector3(x, y, layerList[layer].layerZ), Quaternion.identity);
        ob.name = name;
        layerList[layer].itemList.Add(ob);
        
        // The material hook runs first, then wall props are expanded, so props spawned on the
        // element are registered with this room as well.
        this.SetEventElementMaterial(ob);
        this.InstantiateWallPropsRecursively(ob);

        RoomEventElement[] l = ob.GetComponentsInChildren<RoomEventElement>();

        // Every RoomEventElement in the hierarchy gets this room, the prefab's name, fresh
        // dimensions and the event-spawned flag, and joins elementList. The control is looked up
        // on the root object, not on each element.
        foreach (RoomEventElement r in l)
        {
            if (r != null)
            {
                r.elementName = elementPrefab.name;
                r.room = this;
                r.CalculateDimensions();
                r.spawnedbyEvent = true;
                this.elementList.Add(r);
            }
            else
            {
                Debug.LogError("Room event element " + elementPrefab.name + " missing RoomEventElement component!");
            }
            this.goList.Add(r.gameObject);
            RoomControl c = ob.GetComponent<RoomControl>();
            if (c != null)
            {
                this.controlList.Add(c);
                if (r != null)
                {
                    r.interactable = true;
                }
            }
            // Each destroyable gets the next byte ID, then the map target's saved destroyables are
            // searched for this room's ID and that ID. A match restores the destroyed state, so
            // matching depends on the same objects being created in the same order.
            DestroyableObject destroyable = r.gameObject.GetComponent<DestroyableObject>();
            if (destroyable != null)
            {
                destroyableObjects.Add(destroyable);
                destroyable.SetRoom(this, GetNextDestroyableID());
                var dest = ((GameMap)parentMap).mapTarget.destroyables.Find(lol => lol.room == this.roomID && lol.id == destroyable.id);
                if (dest != null)
                {
                    destroyable.SetDestroyed();
                }
            }
        }
        return ob;
    }

    /// <summary>
    /// Spawns the prefab at Z 0. The default name is replaced by the prefab's name plus a suffix.
    /// Every RoomEventElement inside must also carry a RoomCollidableElement, because that
    /// component is used without a null check. Each one joins goList, the collidable list and the
    /// event element list.
    /// </summary>
    protected GameObject AddSingleRoomCollidableElement(GameObject elementPrefab, float x, float y, string name = "no name (AddSingleRoomCollidableElement)")
    {
        GameObject ob = (GameObject)Object.Instantiate(elementPrefab, new Vector3(x, y, 0), Quaternion.identity);
        ob.name = (name == "no name (AddSingleRoomCollidableElement)" ? elementPrefab.name + " (AddSingleRoomCollidableElement)" : name);

        RoomEventElement[] l = ob.GetComponentsInChildren<RoomEventElement>();

        foreach (RoomEventElement r in l)
        {
            SetEventElementMaterial(r.gameObject);
            RoomCollidableElement rce = r.gameObject.GetComponent<RoomCollidableElement>();
            rce.elementName = elementPrefab.name;
            rce.room = this;
            rce.spawnedbyEvent = true;
            rce.CalculateDimensions();
            goList.Add(r.gameObject);
            collidableElementList.Add(rce);
            this.eventElementList.Add(rce);
            // A control is listed only once. It gets an ID at once only if the room is already
            // instantiated; otherwise Initialize numbers it later.
            RoomControl c = r.gameObject.GetComponent<RoomControl>();
            if (c != null)
            {
                rce.interactable = true;
                if (!controlList.Contains(c))
                {
                    controlList.Add(c);
                }
                if (instantiated)
                {
                    c.SetRoom(this, nextRoomControlID++);
                }
            }

            DestroyableObject destroyable = r.gameObject.GetComponent<DestroyableObject>();
            if (destroyable != null)
            {
                destroyableObjects.Add(destroyable);
                destroyable.SetRoom(this, GetNextDestroyableID());
                var dest = ((GameMap)parentMap).mapTarget.destroyables.Find(lol => lol.room == this.roomID && lol.id == destroyable.id);
                if (dest != null)
                {
                    destroyable.SetDestroyed();
                }
            }
        }
        return ob;
    }

    /// <summary>
    /// Registers an element that already exists in the scene. If its position lies outside this
    /// room, it is handed to whichever room the map finds there. If no room contains it, its
    /// control or else its destroyable object is deactivated and null is returned. Inside this room
    /// it gets this room, dimensions and an event ID, and it joins the collidable list only. Its
    /// control, loot container and destroyable get IDs, and loot is generated immediately.
    /// </summary>
    public GameObject AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList(RoomEventElement collidable)
    {
        Vector3 pos = collidable.transform.position;
        var control = collidable.gameObject.GetComponentInChidrenEvenInactiveOne<RoomControl>();
        var destroyable = collidable.gameObject.GetComponentInChidrenEvenInactiveOne<DestroyableObject>();
        if (!IsInRoom(pos))//outside
        {
            Room room = parentMap.GetRoom(pos);
            if (room != null)
            {
                return room.AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList(collidable);
            }
            else
            {
                if (control != null)
                {
                    control.gameObject.SetActive(false);
                }
                else if (destroyable != null)
                {
                    destroyable.gameObject.SetActive(false);
                }
                return null;
            }
        }

        // Assign proper instance values
        collidable.room = this;
        collidable.CalculateDimensions();
        // The dictionary keeps the first object registered for an event ID, but SetID runs on
        // every element carrying one.
        if (!string.IsNullOrEmpty(collidable.eventID))
        {
            if (!instantiatedEventObjects.ContainsKey(collidable.eventID))
            {
                instantiatedEventObjects.Add(collidable.eventID, collidable.gameObject);
            }
            collidable.SetID(collidable.eventID);
        }

        if (collidable is RoomCollidableElement)
        {
            RoomCollidableElement element = (RoomCollidableElement)collidable;
            collidableElementList.Add(element);
        }

        if (control != null)
        {
            if (!controlList.Contains(control))
            {
                controlList.Add(control);
            }
            if (instantiated)
            {
                control.SetRoom(this, nextRoomControlID++);
            }
        }

        RoomLootContainer lc = collidable.gameObject.GetComponentInChidrenEvenInactiveOne<RoomLootContainer>();
        if (lc != null)
        {
            lc.SetRoom(this, nextLootContainerID++);
            lc.GenerateLoot(null);
        }

        if (destroyable != null)
        {
            destroyableObjects.Add(destroyable);
            destroyable.SetRoom(this, GetNextDestroyableID());
            var dest = ((GameMap)parentMap).mapTarget.destroyables.Find(lol => lol.room == this.roomID && lol.id == destroyable.id);
            if (dest != null)
            {
                destroyable.SetDestroyed();
            }
        }
        return collidable.gameObject;
    }

    /// <summary>
    /// Looks for TweenRotation components on go, or on go and all its descendants including
    /// inactive ones, and registers each with the GameMap's toggleable object handler. The map
    /// singleton must be a GameMap.
    /// </summary>
    public void AddToggleableObjectsToHandler(GameObject go, bool includeChildren = true)
    {
        TweenRotation[] comps = (includeChildren)? go.GetComponentsInChildren<TweenRotation>(true) : go.GetComponents<TweenRotation>() as TweenRotation[];
        ToggleableObjectHandler tgHandler = ((GameMap)MonoSingleton<IMap>.instance).toggleableObjects;
        for (int i = 0, count = comps.Length; i < count; i++)
        {
            tgHandler.AddObject(comps[i] as TweenRotation);
        }
    }

    /// <summary>
    /// Mirror of AddToggleableObjectsToHandler. The prop-placement code calls it before destroying
    /// a rejected prop.
    /// </summary>
    public void RemoveToggleableObjectsFromHandler(GameObject go, bool includeChildren = true)
    {
        TweenRotation[] comps = (includeChildren) ? go.GetComponentsInChildren<TweenRotation>(true) : go.GetComponents<TweenRotation>() as TweenRotation[];
        ToggleableObjectHandler tgHandler = ((GameMap)MonoSingleton<IMap>.instance).toggleableObjects;
        for (int i = 0, count = comps.Length; i < count; i++)
        {
            tgHandler.RemoveObject(comps[i] as TweenRotation);
        }
    }

    /// <summary>
    /// Covers the whole room with a grid of one tile sized by its sprite bounds. Counts are
    /// floor(size / tile) + 1, so width 10 with tiles 3 wide gives 4 columns spanning 12, and the
    /// overhang is clipped by _CutRect. Tiles start at the room's min corner and step by whole tile
    /// sizes.
    /// </summary>
    protected void FillRoomWithEdgeCut(GameObject tilePrefab, int layer = -1)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int i, j;
		float w = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		float h = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		int numCols = (int)(dimensions.width/w) + 1;
		int numRows = (int)(dimensions.height/h) + 1;
		for (j = 0; j < numRows; ++j)
		{
			for (i = 0; i < numCols; ++i)
			{
				GameObject ob = InstantiateCuttableTile(tilePrefab, new Vector3(dimensions.x + w * i, dimensions.y + h * j, layerList[layer].layerZ), w, h);
                layerList[layer].itemList.Add(ob);
            }
		}
	}

	/// <summary>
	/// Same grid as FillRoomWithEdgeCut but over rect, clipped to rect, with offsetZ added to each
	/// tile's layer Z.
	/// </summary>
	protected void FillRoomWithEdgeCutCustomRoom(GameObject tilePrefab, Rect rect, int layer = -1, float offsetZ = 0f)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int i, j;
		float w = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		float h = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		int numCols = (int)(rect.width/w) + 1;
		int numRows = (int)(rect.height/h) + 1;
		for (j = 0; j < numRows; ++j)
		{
			for (i = 0; i < numCols; ++i)
			{
				GameObject ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(rect.x + w * i, rect.y + h * j, layerList[layer].layerZ + offsetZ), w, h, rect);
                layerList[layer].itemList.Add(ob);
            }
		}
	}

    /// <summary>
    /// Grid fill whose tile size comes from parentMap.prefabDimensionsDict. The prefab must be
    /// registered there, since a missing key makes the dictionary indexer throw.
    /// </summary>
    protected void FillArea(GameObject tilePrefab, Rect area, int layer = -1)
    {
        if (layer == -1)
        {
            layer = layerList.Count;
            layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
        }
        int i, j;
        float w = this.parentMap.prefabDimensionsDict[tilePrefab].width;
        float h = this.parentMap.prefabDimensionsDict[tilePrefab].height;
        int numCols = (int)(area.width / w) + 1;
        int numRows = (int)(area.height / h) + 1;
        for (j = 0; j < numRows; ++j)
        {
            for (i = 0; i < numCols; ++i)
            {
                GameObject ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(area.x + w * i, area.y + h * j, layerList[layer].layerZ), w, h, area);
                layerList[layer].itemList.Add(ob);
            }
        }
    }

    /// <summary>
    /// Same grid as FillArea, built with the animated-child helper so each tile's Animator is
    /// registered for visibility toggling.
    /// </summary>
    protected void FillAreaWithAnimatedChild(GameObject tilePrefab, Rect area, int layer = -1)
    {
        if (layer == -1)
        {
            layer = layerList.Count;
            layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
        }
        int i, j;
        float w = this.parentMap.prefabDimensionsDict[tilePrefab].width;
        float h = this.parentMap.prefabDimensionsDict[tilePrefab].height;
        int numCols = (int)(area.width / w) + 1;
        int numRows = (int)(area.height / h) + 1;
        for (j = 0; j < numRows; ++j)
        {
            for (i = 0; i < numCols; ++i)
            {
                GameObject ob = InstantiateCuttableTileWithCustomRoomAndAnimatedChild(tilePrefab, new Vector3(area.x + w * i, area.y + h * j, layerList[layer].layerZ), w, h, area);
                layerList[layer].itemList.Add(ob);
            }
        }
    }

    /// <summary>
    /// Lays one row of clipped tiles across the room at rowY and returns the layer index so callers
    /// can add more to it. forceZ 0 means use the computed Z, so a layer cannot be forced to
    /// exactly Z 0. Columns follow the same floor(width / w) + 1 rule as the grid fills.
    /// </summary>
    protected int FillRowWithEdgeCut(GameObject tilePrefab, float rowY, bool frontOfCrew = false, int layer = -1, float forceZ = 0f)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			if (!frontOfCrew)
			{
				layerList.Add(new RoomLayer(forceZ == 0 ? 2f - 0.001f * layerList.Count : forceZ));
			}
			else
			{
				layerList.Add(new RoomLayer(forceZ == 0 ? -0.001f * layerList.Count - 5.01f : forceZ));
			}
		}
		int i;
		float w = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		float h = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		int numCols = (int)(dimensions.width/w) + 1;
		for (i = 0; i < numCols; ++i)
		{
			GameObject ob = InstantiateCuttableTile(tilePrefab, new Vector3(dimensions.x + w * i, rowY, layerList[layer].layerZ), w, h);
            layerList[layer].itemList.Add(ob);
        }
		return layer;
	}

    /// <summary>
    /// Row fill measured and clipped against customRoomRect instead of the room, with the same
    /// layer and forceZ rules.
    /// </summary>
    protected int FillRowWithEdgeCut(GameObject tilePrefab, float rowY, Rect customRoomRect, bool frontOfCrew = false, int layer = -1, float forceZ = 0f)
    {
        if (layer == -1)
        {
            layer = layerList.Count;
            if (!frontOfCrew)
            {
                layerList.Add(new RoomLayer(forceZ == 0 ? 2f - 0.001f * layerList.Count : forceZ));
            }
            else
            {
                layerList.Add(new RoomLayer(forceZ == 0 ? -0.001f * layerList.Count - 5.01f : forceZ));
            }
        }
        int i;
        float w = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.x;
        float h = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.y;
        int numCols = (int)(customRoomRect.width / w) + 1;
        for (i = 0; i < numCols; ++i)
        {
            GameObject ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(customRoomRect.x + w * i, rowY, layerList[layer].layerZ), w, h, customRoomRect);
            layerList[layer].itemList.Add(ob);
        }
        return layer;
    }

    /// <summary>
    /// Starts one minimum tile width left of the room, then repeatedly picks a random prefab and
    /// moves x right by a random fraction, up to fuzzyness, of that prefab's width before placing
    /// it. With fuzzyness 1 and tiles 0.5 wide the average step is 0.25, so tiles overlap. The
    /// do-while places at least one tile and stops once x reaches the room's right edge.
    /// </summary>
    protected int FillRowWithFuzzyEdgeCut(GameObject[] tilePrefabs, float rowY, float fuzzyness, int layer = -1)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int i, prefabId;
		float[] w = new float[tilePrefabs.Length];
		float[] h = new float[tilePrefabs.Length];
		// Starting from the shared texture width means wMin never exceeds it, even when every tile
		// is wider.
		float wMin = textureSizeInWorldUnits.x;
		
		for (i = 0; i < tilePrefabs.Length; ++i)
		{
			w[i] = tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
			h[i] = tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
			if (w[i] < wMin)
			{
				wMin = w[i];
			}
		}
		float x = dimensions.x - wMin;
		do
		{
			prefabId = Random.Range(0, tilePrefabs.Length);
			x += Random.Range(0f, fuzzyness) * w[prefabId];
			GameObject ob = InstantiateCuttableTile(tilePrefabs[prefabId], new Vector3(x, rowY, layerList[layer].layerZ), w[prefabId], h[prefabId]);
            layerList[layer].itemList.Add(ob);
        }
		while (x < dimensions.x + dimensions.width);
		return layer;
	}

	/// <summary>
	/// Like FillRowWithFuzzyEdgeCut but each tile is clipped to rect. The loop still starts and
	/// stops at the room's own left and right edges; rect only decides the clip. disableCollider
	/// assumes every tile has a BoxCollider.
	/// </summary>
	protected int FillRowWithFuzzyEdgeCutCustomRoom(GameObject[] tilePrefabs, float rowY, float fuzzyness, Rect rect, int layer = -1, bool disableCollider = false)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int i, prefabId;
		float[] w = new float[tilePrefabs.Length];
		float[] h = new float[tilePrefabs.Length];
		float wMin = textureSizeInWorldUnits.x;
		
		for (i = 0; i < tilePrefabs.Length; ++i)
		{
			w[i] = tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
			h[i] = tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
			if (w[i] < wMin)
			{
				wMin = w[i];
			}
		}
		float x = dimensions.x - wMin;
		do
		{
			prefabId = Random.Range(0, tilePrefabs.Length);
			x += Random.Range(0f, fuzzyness) * w[prefabId];
			GameObject ob = InstantiateCuttableTileWithCustomRoom(tilePrefabs[prefabId], new Vector3(x, rowY, layerList[layer].layerZ), w[prefabId], h[prefabId], rect);
			if (disableCollider)
			{
				ob.GetComponent<BoxCollider>().enabled = false;
			}
			layerList[layer].itemList.Add(ob);
		}
		while (x < dimensions.x + dimensions.width);
		return layer;
	}

	/// <summary>
	/// Places floor((room width - offsetX) / w) whole tiles with no partial tile. Even columns are
	/// placed normally with rotation reset to identity. Odd columns are placed at the right edge of
	/// their slot and rotated 180 degrees around Y, so the mirrored tile covers the same slot.
	/// </summary>
	protected int FillRowWithEdgeCutFlipEveryOther(GameObject tilePrefab, float rowY, Rect rect, float offsetX = 0f, int layer = -1)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int i;
		float w = this.parentMap.prefabDimensionsDict[tilePrefab].width;
		float h = this.parentMap.prefabDimensionsDict[tilePrefab].height;
		
		int numCols = (int)((dimensions.width - offsetX) / w);
		for (i = 0; i < numCols; ++i)
		{
			GameObject ob;
			if (i%2==0)
			{
				ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(dimensions.x + w * i + offsetX, rowY, layerList[layer].layerZ), w, h, rect);
				ob.transform.rotation = Quaternion.identity;
			}
			else
			{
				// flip
				float col1 = dimensions.x + w * (i + 1) + offsetX;
				float col0 = dimensions.x + w * i + offsetX;
				// The visible width of a slot that crosses rect's right edge. For example, with
				// the edge at 2.6, col0 at 2 and w 1, it is 0.6, and the clip rectangle starts 0.4
				// past col1.
				float actualWidth = col0 + w > rect.x + rect.width ? rect.x + rect.width - col0 : w;
				ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(col1, rowY, layerList[layer].layerZ), w, h, new Rect(col1 + (w - actualWidth), rect.y, w, rect.height));
				ob.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			}
			layerList[layer].itemList.Add(ob);
		}
		return layer;
	}

	/// <summary>
	/// Stacks floor(height / h) whole tiles up the column at colX, then tops the column with a new
	/// sprite cropped to the remaining fraction of a tile. For example, height 2.5 and h 1 give 2
	/// whole tiles and a half-height sprite at y + 2. These tiles are neither clipped nor parented
	/// nor added to goList.
	/// </summary>
	protected void FillColumnWithEdgeCut(GameObject tilePrefab, float colX, int layer = -1)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int j;
		Texture2D croppedTexture;
		Sprite newSprite;
		GameObject ob;
		float h = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		int numRows = (int)(dimensions.height/h);
		for (j = 0; j < numRows; ++j)
		{
			layerList[layer].itemList.Add((GameObject)Object.Instantiate(tilePrefab, new Vector3(colX, dimensions.y + h * j, layerList[layer].layerZ), Quaternion.identity));
		}
		Sprite sourceSprite = tilePrefab.GetComponent<SpriteRenderer>().sprite;
		croppedTexture = sourceSprite.texture;
		// Pivot (0,0) anchors the cropped sprite at its bottom-left, and after the loop j equals
		// the number of whole tiles, so the piece sits directly above the last one.
		newSprite = Sprite.Create(croppedTexture, new Rect(sourceSprite.rect.x, sourceSprite.rect.y, sourceSprite.rect.width, sourceSprite.rect.height * (dimensions.height % h)/h), new Vector2(0, 0));
		ob = (GameObject)Object.Instantiate(tilePrefab, new Vector3(colX, dimensions.y + h * j, layerList[layer].layerZ), Quaternion.identity);
		if (cutTileList == null)
		{
			cutTileList = new List<Sprite>();
		}
		cutTileList.Add(newSprite);
		ob.GetComponent<SpriteRenderer>().sprite = newSprite;
		layerList[layer].itemList.Add(ob);
	}

	/// <summary>
	/// Column fill whose odd rows are rotated 180 degrees around Z. To keep them in their slot they
	/// are moved one tile right and one extra tile up: with h 1, row 1 goes to colX + w and y + 2.
	/// The top is finished with a cropped sprite, as in FillColumnWithEdgeCut.
	/// </summary>
	protected void FillColumnWithEdgeCutFlipEveryOther(GameObject tilePrefab, float colX, int layer = -1)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int j;
		Texture2D croppedTexture;
		Sprite newSprite;
		GameObject ob;
		float h = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.y;
		float w = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.x;
		int numRows = (int)(dimensions.height/h);
		for (j = 0; j < numRows; ++j)
		{
			layerList[layer].itemList.Add((GameObject)Object.Instantiate(tilePrefab, new Vector3(colX + w * (j & 1), dimensions.y + h * (j + (j & 1)), layerList[layer].layerZ), Quaternion.Euler(0, 0, (j & 1) * 180)));
		}
		Sprite sourceSprite = tilePrefab.GetComponent<SpriteRenderer>().sprite;
		croppedTexture = sourceSprite.texture;
		newSprite = Sprite.Create(croppedTexture, new Rect(sourceSprite.rect.x, sourceSprite.rect.y, sourceSprite.rect.width, sourceSprite.rect.height * (dimensions.height % h)/h), new Vector2(0, 0));
		ob = (GameObject)Object.Instantiate(tilePrefab, new Vector3(colX, dimensions.y + h * j, layerList[layer].layerZ), Quaternion.identity);
		ob.GetComponent<SpriteRenderer>().sprite = newSprite;
		layerList[layer].itemList.Add(ob);
	}

	/// <summary>
	/// Returns at once if y1 is at or above the room's top. Otherwise it climbs from just below y1,
	/// picking a random prefab each step and advancing by a random amount scaled by fuzzyness. Each
	/// tile is clipped to rect until y reaches y2; at least one tile is placed.
	/// </summary>
	protected void FillColumnRangeWithCustomRoomFuzzyEdgeCut(GameObject[] tilePrefabs, float colX, float y1, float y2, float fuzzyness, Rect rect, int layer = -1)
	{
		if (y1 >= dimensions.y + dimensions.height)
		{
			return;
		}
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		int i, prefabId;
		float[] h = new float[tilePrefabs.Length];
		float[] w = new float[tilePrefabs.Length];
		float hMin = textureSizeInWorldUnits.x;
		
		for (i = 0; i < tilePrefabs.Length; ++i)
		{
			h[i] = tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.min.y;
			w[i] = tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefabs[i].GetComponent<SpriteRenderer>().sprite.bounds.min.x;
			if (w[i] < hMin)
			{
				hMin = w[i];
			}
		}
		float y = y1 - hMin;
		do
		{
			prefabId = Random.Range(0, tilePrefabs.Length);
			y += Random.Range(0f, fuzzyness) * w[prefabId];
			GameObject ob = InstantiateCuttableTileWithCustomRoom(tilePrefabs[prefabId], new Vector3(colX, y, layerList[layer].layerZ), w[prefabId], h[prefabId], rect);
            layerList[layer].itemList.Add(ob);
        }
		while (y < y2);
	}

	/// <summary>
	/// Stacks single tiles upward from y1 in steps of the tile's height, or its width when
	/// makeVertical turns it. For example, y1 0, y2 1 and step 0.4 give tiles at 0, 0.4 and 0.8. At
	/// least one tile is placed even when y1 is not below y2, and nothing is placed if y1 is at or
	/// above the room's top.
	/// </summary>
	protected void FillColumnRangeWithCustomRoom(GameObject tilePrefab, float colX, float y1, float y2, Rect rect, int layer = -1, bool makeVertical = false, bool flipHorizontal = false, float forceZ = 0f, string name = "no name")
	{
		if (y1 >= dimensions.y + dimensions.height)
		{
			return;
		}
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(forceZ == 0 ? 2f - 0.001f * layerList.Count : forceZ));
		}
		float h = !makeVertical ? MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].height : MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].width;
		float y = y1;
        
        do
        {
            this.AddSingleTileWithCustomRoom(tilePrefab, colX, y, rect, false, flipHorizontal, false, false, makeVertical, layer: layer, name: name);
            y += h;
        }
        while (y < y2);
    }

	/// <summary>
	/// Lays a wall side in pairs that grow outward from the middle of the side, so both ends are
	/// cut evenly. The middle excludes one wall thickness, and the pair count is floor((half -
	/// start) / wallElementLength) + 1. For example, x 0, width 10.5, wall 0.5 and element length 1
	/// give half 5 and 6 pairs. An unknown side leaves the count at 0 and places nothing.
	/// </summary>
	protected void FillRoomSideStartingCenter(GameObject tilePrefab, WallSide side, Rect rect, int layer = -1, bool frontOfCrew = false, string name = "no name")
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			if (!frontOfCrew)
			{
				layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
			}
			else
			{
				layerList.Add(new RoomLayer(-0.001f * layerList.Count - 5.01f));
			}
		}
		int i;
		float w = MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].width;
		float half = 0f;
		int loops = 0;
		switch (side)
		{
		case WallSide.ceiling:
		case WallSide.bottom:
			half = dimensions.x + (dimensions.width - wallThickness) / 2;
			loops = (int)((half - dimensions.x) / wallElementLength) + 1;
			break;
		case WallSide.left:
		case WallSide.right:
			half = dimensions.y + (dimensions.height - wallThickness) / 2;
			loops = (int)((half - dimensions.y) / wallElementLength) + 1;
			break;
		default:
			half = 0;
			break;
		}
		for (i = 0; i < loops; ++i)
		{
			switch (side)
			{
			// Ceiling tiles sit one wall thickness below the top. A roof prop spot is recorded at
			// each tile's centre on the room's top edge, slightly in front of the layer, but only
			// when the tile lies horizontally inside the room.
			case WallSide.ceiling:
				float xl = half - w * (i + 1);
				float xr = half + w * i;
				this.AddSingleTileWithCustomRoom(tilePrefab, xl, dimensions.y + dimensions.height - wallThickness, rect, frontOfCrew, false, false, false, false, layer: layer, name: name);
				this.AddSingleTileWithCustomRoom(tilePrefab, xr, dimensions.y + dimensions.height - wallThickness, rect, frontOfCrew, false, false, false, false, layer: layer, name: name);
				Vector3 roofPropSpot1 = new Vector3(xl + w / 2f, dimensions.y + dimensions.height, layerList[layer].layerZ - 0.001f);
				Vector3 roofPropSpot2 = new Vector3(xr + w / 2f, dimensions.y + dimensions.height, layerList[layer].layerZ - 0.001f);
				if (xl > dimensions.x)
				{
					AddRoofPropSpot(roofPropSpot1);
				}
				if (xr + w < dimensions.x + dimensions.width - wallThickness)
				{
					AddRoofPropSpot(roofPropSpot2);
				}
				break;
			// Floor-side tiles sit one wall thickness below the room and use the vertical-flip
			// path.
			case WallSide.bottom:
				this.AddSingleTileWithCustomRoom(tilePrefab, half - w * (i + 1), dimensions.y - wallThickness, rect, frontOfCrew, false, false, true, false, layer: layer, name: name);
				this.AddSingleTileWithCustomRoom(tilePrefab, half + w * i, dimensions.y - wallThickness, rect, frontOfCrew, false, false, true, false, layer: layer, name: name);
				break;
			// Left wall tiles are turned with makeVertical and laid along y at the room's left
			// edge.
			case WallSide.left:
				this.AddSingleTileWithCustomRoom(tilePrefab, dimensions.x, half - w * (i + 1), rect, frontOfCrew, false, false, false, true, layer: layer, name: name);
				this.AddSingleTileWithCustomRoom(tilePrefab, dimensions.x, half + w * i, rect, frontOfCrew, false, false, false, true, layer: layer, name: name);
				break;
			// Right wall tiles are also mirrored horizontally and placed two wall thicknesses in
			// from the right edge, because the flip path shifts the tile one width further right.
			case WallSide.right:
				this.AddSingleTileWithCustomRoom(tilePrefab, dimensions.x + dimensions.width - 2 * wallThickness, half - w * (i + 1), rect, frontOfCrew, true, false, false, true, layer: layer, name: name);
				this.AddSingleTileWithCustomRoom(tilePrefab, dimensions.x + dimensions.width - 2 * wallThickness, half + w * i, rect, frontOfCrew, true, false, false, true, layer: layer, name: name);
				break;
			default:
				break;
			}
		}
	}

    /// <summary>
    /// Creates the list on first use; ProcessRoofProps returns early while it is still null.
    /// </summary>
    private void AddRoofPropSpot(Vector3 spot)
    {
        if (roofPropSpots == null)
        {
            roofPropSpots = new List<Vector3>();
        }
        roofPropSpots.Add(spot);
    }

    /// <summary>
    /// Spots already taken through AddOccupiedRoofSpot, matched within 0.05 in x, are skipped.
    /// Roof props come from an outside map's zone, so rooms of other maps get none.
    /// </summary>
    public void ProcessRoofProps()
    {
        // Occupied spots are checked only at this moment, so AddOccupiedRoofSpot calls must come
        // before this one.
        if(roofPropSpots == null || !(parentMap is OutsideMap))
        {
            return;
        }
        foreach (Vector3 spot in roofPropSpots)
        {
            if (!RoofSpotOccupied(spot))
            {
                this.InstantiateRoofProp(spot);
            }
        }
    }

    /// <summary>
    /// Skips spots below y -0.5. It picks a random roof prop from the element container of the
    /// subclass that matches roomType, so roomType must agree with the object's real class or the
    /// cast throws. Other room types get no prop. The prop is instantiated without a parent and
    /// given a random material from the outside map.
    /// </summary>
    private void InstantiateRoofProp(Vector3 pos)
    {
        if(this.outsideMap == null)
        {
            outsideMap = (OutsideMap)this.parentMap;
        }
        if (pos.y < -0.5f)
        {
            return;
        }
        GameObject prop = null;
		switch (this.roomType)
		{
		case RoomType.room:
		case RoomType.corridor:
			prop = ((InsideRoom)this).elementContainer.GetRandomRoofProp();
			break;
		case RoomType.slopeRoom:
			prop = ((InsideSlopeRoom)this).elementContainer.GetRandomRoofProp();
			break;
		case RoomType.elevator:
			prop = ((InsideElevator)this).elementContainer.GetRandomRoofProp();
			break;
		}
        if (prop != null)
        {
            GameObject spawn = Object.Instantiate(prop, pos, Quaternion.identity) as GameObject;
            this.ChangeMaterialRecursively(spawn, this.outsideMap.GetRandomParameters().mapMaterial);
        }
    }
    
    /// <summary>
    /// Scatters numberOfTiles unclipped copies at random positions chosen so each tile's extent
    /// stays inside area. The size comes from the sprite bounds, or from MapPrefabManager when
    /// there is no SpriteRenderer. If the area is smaller than one tile, nothing is placed.
    /// </summary>
    protected void FillAreaWithRandomSingleTiles(GameObject tilePrefab, int numberOfTiles, Rect area, int layer = -1)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		float x, y;
        SpriteRenderer sRenderer = tilePrefab.GetComponent<SpriteRenderer>();
        float w = 0;
        float h = 0;
        if(sRenderer != null)
        {
            w = sRenderer.sprite.bounds.max.x - sRenderer.sprite.bounds.min.x;
            h = sRenderer.sprite.bounds.max.y - sRenderer.sprite.bounds.min.y;
        }
        else
        {
            w = MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].width;
            h = MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].height;
        }
		int i;
		for (i = 0; i < numberOfTiles; ++i)
		{
			if (area.width < w || area.height < h)
			{
				return;
			}
			x = Random.Range(area.x, area.x + area.width - w);
			y = Random.Range(area.y, area.y + area.height - h);
			layerList[layer].itemList.Add((GameObject)Object.Instantiate(tilePrefab, new Vector3(x, y, layerList[layer].layerZ), Quaternion.identity));
		}
	}

	/// <summary>
	/// Places one clipped tile and returns its layer index. layerOffsetZ shifts only this tile's Z.
	/// Calls with an int layer and a float last argument, such as the one in Instantiate, resolve
	/// to this overload rather than the GameObject-returning one.
	/// </summary>
	protected int AddSingleTile(GameObject tilePrefab, float x, float y, bool frontOfCrew = false, int layer = -1, string name = "no name (AddSingleTile)", float layerOffsetZ = 0f)
    {
        if (layer == -1)
		{
			layer = layerList.Count;
			if (!frontOfCrew)
			{
				layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
			}
			else
			{
				layerList.Add(new RoomLayer(-0.001f * layerList.Count - 5.01f));
			}
		}
        SpriteRenderer sRenderer = tilePrefab.GetComponent<SpriteRenderer>();
        float w = 0;
        float h = 0;
        if (sRenderer != null)
        {
            w = sRenderer.sprite.bounds.max.x - sRenderer.sprite.bounds.min.x;
            h = sRenderer.sprite.bounds.max.y - sRenderer.sprite.bounds.min.y;
        }
        else
        {
            w = MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].width;
            h = MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].width;
        }
        GameObject ob = InstantiateCuttableTile(tilePrefab, new Vector3(x, y, layerList[layer].layerZ + layerOffsetZ), w, h);
        ob.name = name;
        layerList [layer].itemList.Add (ob);
		return layer;
	}

    /// <summary>
    /// Returns the tile itself instead of the layer. background starts a new behind-crew layer near
    /// Z 899 instead of 2; for example, with 2 layers existing it is 898.998.
    /// </summary>
    protected GameObject AddSingleTile(GameObject tilePrefab, float x, float y, bool frontOfCrew, bool background, int layer = -1, string name = "no name (AddSingleTile)")
    {
        if (layer == -1)
        {
            layer = layerList.Count;
            if (!frontOfCrew)
            {
                layerList.Add(new RoomLayer(background ? 899f - 0.001f * layerList.Count : 2f - 0.001f * layerList.Count));
            }
            else
            {
                layerList.Add(new RoomLayer(-0.001f * layerList.Count - 5.01f));
            }
        }
        float w = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.x - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.x;
        float h = tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.max.y - tilePrefab.GetComponent<SpriteRenderer>().sprite.bounds.min.y;
        GameObject ob = InstantiateCuttableTile(tilePrefab, new Vector3(x, y, layerList[layer].layerZ), w, h);
        ob.name = name;
        layerList[layer].itemList.Add(ob);
        return ob;
    }

	/// <summary>
	/// Requires a PropSizeContainer; without one it logs and returns null. The element is moved
	/// right by half its size minus its pivot, so size 4 and pivot 0.5 move it 1.5. Each child is
	/// expanded with outside or inside floor props, then the optional material and tweeners are
	/// applied. x receives the prop's width so callers can step to the next element.
	/// </summary>
	protected GameObject AddBulkElement(GameObject elementPrefab, Vector3 position, ref float x, Material customMaterial = null, string objName = " bulkkielementti")
	{
		GameObject element = (GameObject)Object.Instantiate(elementPrefab, position, Quaternion.identity);
		PropSizeContainer propSizeContainer = element.GetComponent<PropSizeContainer>();
		if (propSizeContainer == null)
		{
			Debug.LogError("No PropSizeContainer on bulk element " + elementPrefab);
			return null;
		}
		Vector3 shiftedPosition = element.transform.position;
		shiftedPosition.x += propSizeContainer.propSize.x / 2f - propSizeContainer.propPivot.x;
		element.transform.position = shiftedPosition;
		element.transform.parent = InitGame.mapContainer.transform;
		goList.Add(element);
		element.name = objName;
		for (int i = 0; i < element.transform.childCount; i++)
		{
			if (roomType == RoomType.outside)
			{
				InstantiateOutsideFloorPropsRecursively(element.transform.GetChild(i).gameObject);
			}
			else
			{
				InstantiateInsideFloorPropsRecursively(element.transform.GetChild(i).gameObject);
			}
		}
		if (customMaterial != null)
		{
			ChangeMaterialRecursively(element, customMaterial);
		}
		SetupTweenersRecursively(element);
		x = ((propSizeContainer != null) ? propSizeContainer.propSize.x : 0f);
		return element;
	}
    
    /// <summary>
    /// Background bulk element clipped to the room with wall-thickness margins. With wall 0.5 and
    /// the room at x 0, width 10, the default cut spans x -0.05 to 10. inverse spans -0.45 to 9.95.
    /// Both stop 0.45 below the top and 0.05 below the bottom. Collidable elements, hatches and
    /// wall props inside are then registered, and x receives the width.
    /// </summary>
    protected GameObject AddRoomBGBulkElement(GameObject elementPrefab, Vector3 position, ref float x, string objName = " bulkkielementti", bool inverse = false, Material customMaterial = null)
    {
        GameObject obj = (GameObject)Object.Instantiate (elementPrefab, position, Quaternion.identity);
        PropSizeContainer cont = obj.GetComponent<PropSizeContainer>();
        if (cont == null)
        {
            return null;
        }
        obj.transform.parent = InitGame.mapContainer.transform;
        goList.Add(obj);
        obj.name = objName;
        Vector3 lower;
        Vector3 upper;
        if (inverse == false)
        {
            lower = new Vector3(dimensions.x - thicknessOfWalls * 0.1f, dimensions.y - thicknessOfWalls * 0.1f, 0f);
            upper = new Vector3(dimensions.x + dimensions.width - thicknessOfWalls * 0f, dimensions.y + dimensions.height - thicknessOfWalls * 0.9f, 0f);
        }
        else
        {
            lower = new Vector3(dimensions.x - thicknessOfWalls * 0.9f, dimensions.y - thicknessOfWalls * 0.1f, 0f);
            upper = new Vector3(dimensions.x + dimensions.width - thicknessOfWalls * 0.1f, dimensions.y + dimensions.height - thicknessOfWalls * 0.9f, 0f);
        }
        SetupCutRectsRecursively(obj, lower, upper);
        
        RoomEventElement[] l = obj.GetComponentsInChildren<RoomEventElement>();
        for (int i = 0; i < l.Length; ++i)
        {
            this.AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList(l[i]);
        }

        this.AddInstantiatedHatches(obj);

        for (int i = 0; i < obj.transform.childCount; ++i)
        {
            InstantiateWallPropsRecursively(obj.transform.GetChild(i).gameObject);
        }
        if (customMaterial != null)
        {
            ChangeMaterialRecursively(obj, customMaterial);
        }
        SetupTweenersRecursively(obj);
        
        x = ((cont != null) ? cont.propSize.x : 0f);
        return obj;
    }

    /// <summary>
    /// Default door panel prefab from roomPrefabs; subclasses may return their own.
    /// </summary>
    public virtual GameObject GetDoorPanelPrefab()
    {
        return this.roomPrefabs[(int)SpaceStationRoomElementType.doorButton1];
    }

	/// <summary>
	/// Default dimensions matching the default panel prefab.
	/// </summary>
	public virtual SpriteDimensions GetDoorPanelDimensions()
	{
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(SpaceStationRoomElementType.doorButton1);
	}

	/// <summary>
	/// Only nodes whose WallPropInstantiator is marked as a floor prop are expanded, and recursion
	/// stops at the first node that is not one. The prop's room is looked up by position, so it may
	/// belong to another room. The new prop is parented under go, so the loop at the end also
	/// visits it and expands nested floor props.
	/// </summary>
	private void InstantiateOutsideFloorPropsRecursively(GameObject go)
	{
		WallPropInstantiator propInstantiator = go.GetComponent<WallPropInstantiator>();
		if (propInstantiator == null || !propInstantiator.floorProp)
		{
			return;
		}
		if (propInstantiator != null)
		{
            Room roomOfTheFloorProp = this.parentMap.GetRoom(go.transform.position);
			GameObject randomProp = propInstantiator.GetRandomProp(roomOfTheFloorProp);
			if (randomProp != null)
			{
				GameObject prop = (GameObject)Object.Instantiate(randomProp, go.transform.position + new Vector3(0f, 0f, -0.001f), randomProp.transform.rotation);
				prop.transform.parent = propInstantiator.gameObject.transform;
				PropSizeContainer propSize = prop.GetComponent<PropSizeContainer>();
				// Props outside the map's x range, from mapMinX to width, are removed at once, and
				// that node's children are then skipped.
				if (prop.transform.position.x < ((GameMap)parentMap).mapMinX || prop.transform.position.x > ((GameMap)parentMap).width)
				{
					this.RemoveToggleableObjectsFromHandler(prop);
					Object.Destroy(prop);
					return;
				}
				// Unless the instantiator forces spawning, a prop is discarded when its size
				// rectangle, centred by its pivot, overlaps any room that is not outside. A prop
				// without a PropSizeContainer is always discarded.
				bool clearOfRooms = true;
				if (propSize != null)
				{
					if (!propInstantiator.forceSpawnPropEverywhere)
					{
						foreach (Room room in this.parentMap.rooms)
						{
							if (room.boundaries.OverlapsWithRect(new Rect(prop.transform.position.x - propSize.propSize.x / 2f + propSize.propPivot.x, prop.transform.position.y - propSize.propSize.y / 2f + propSize.propPivot.y, propSize.propSize.x, propSize.propSize.y)) && room.type != RoomType.outside)
							{
								clearOfRooms = false;
								break;
							}
						}
					}
					if (clearOfRooms)
					{
						this.goList.Add(prop);
						RoomEventElement[] componentsInChildren = prop.GetComponentsInChildren<RoomEventElement>();
						for (int i = 0; i < componentsInChildren.Length; i++)
						{
							this.AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList(componentsInChildren[i]);
						}
						this.AddInstantiatedHatches(prop);
					}
					else
					{
						this.RemoveToggleableObjectsFromHandler(prop);
						Object.Destroy(prop);
					}
				}
				else
				{
					this.RemoveToggleableObjectsFromHandler(prop);
					Object.Destroy(prop);
				}
			}
		}
		for (int j = 0; j < go.transform.childCount; j++)
		{
			this.InstantiateOutsideFloorPropsRecursively(go.transform.GetChild(j).gameObject);
		}
	}

	/// <summary>
	/// Inside rooms keep every floor prop with no bounds or overlap checks. The same floor-prop
	/// gate stops recursion, and new props are children of go, so they are visited too.
	/// </summary>
	private void InstantiateInsideFloorPropsRecursively(GameObject go)
	{
		WallPropInstantiator propInstantiator = go.GetComponent<WallPropInstantiator>();
		if (propInstantiator == null || !propInstantiator.floorProp)
		{
			return;
		}
		if (propInstantiator != null)
		{
			GameObject randomProp = propInstantiator.GetRandomProp(this);
			if (randomProp != null)
			{
				GameObject prop = (GameObject)Object.Instantiate(randomProp, go.transform.position + new Vector3(0f, 0f, -0.001f), randomProp.transform.rotation);
				prop.transform.parent = propInstantiator.gameObject.transform;
				PropSizeContainer propSize = prop.GetComponent<PropSizeContainer>();
				goList.Add(prop);
				RoomEventElement[] componentsInChildren = prop.GetComponentsInChildren<RoomEventElement>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					this.AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList(componentsInChildren[i]);
				}
				this.AddInstantiatedHatches(prop);
			}
		}
		for (int j = 0; j < go.transform.childCount; j++)
		{
			this.InstantiateInsideFloorPropsRecursively(go.transform.GetChild(j).gameObject);
		}
	}

    /// <summary>
    /// Visits every node of the hierarchy whether or not it has an instantiator. A spawned prop
    /// becomes a child of go before the loop runs, so its own instantiators are expanded too. Each
    /// prop joins goList, and its elements and hatches are registered.
    /// </summary>
    private void InstantiateWallPropsRecursively(GameObject go)
    {
        WallPropInstantiator wpi = go.GetComponent<WallPropInstantiator>();
        
        if(wpi != null)
        {
            GameObject randomProp = wpi.GetRandomProp (this);
            if(randomProp != null)
            {
                GameObject wpiProp = Instantiate(randomProp, go.transform.position, randomProp.transform.rotation) as GameObject;
                wpiProp.transform.parent = wpi.gameObject.transform;

                goList.Add(wpiProp);

                RoomEventElement[] l = wpiProp.GetComponentsInChildren<RoomEventElement>();
                for (int i = 0; i < l.Length; ++i)
                {
                    this.AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList(l[i]);
                }

                this.AddInstantiatedHatches(wpiProp);
            }
        }
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            InstantiateWallPropsRecursively(go.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Each hatch is registered with the room that contains its position, which may be a neighbour.
    /// Only hatches whose Initialize returns true are added, and hatches in no room are ignored.
    /// </summary>
    protected void AddInstantiatedHatches(GameObject go)
    {
        RoomHatch[] hatches = go.GetComponentsInChildren<RoomHatch>();
        for(int i = 0; i < hatches.Length; i++)
        {
            Room room = this;
            Vector3 hatchPos = hatches[i].transform.position;
            if(!room.IsInRoom(hatchPos))
            {
                room = this.parentMap.GetRoom(hatchPos);
            }
            if(room != null && hatches[i].Initialize(room))
            {
                room.hatchHandler.AddHatch(hatches[i]);
            }
        }
    }

    /// <summary>
    /// Replaces every local position in the hierarchy with the pixel-perfect camera's snapped
    /// value, parents first.
    /// </summary>
    private void CorrectForPixelPerfectRecursively(GameObject go)
    {
        go.transform.localPosition = PixelPerfectCam.instance.GetPixelPerfectPosition(go.transform.localPosition);
        for(int i = 0; i < go.transform.childCount; ++i)
        {
            CorrectForPixelPerfectRecursively(go.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Gives every sprite in the hierarchy the same world clip box, converted into each renderer's
    /// local space and sorted, plus its _Size. An exception on one renderer is logged and the walk
    /// continues with its children.
    /// </summary>
    private void SetupCutRectsRecursively(GameObject go, Vector3 lowerBounds, Vector3 upperBounds)
    {
        SpriteRenderer sprRenderer = go.GetComponent<SpriteRenderer>();
        if (sprRenderer != null)
        {
            try
            {
                float width = sprRenderer.sprite.bounds.max.x - sprRenderer.sprite.bounds.min.x;
                float height = sprRenderer.sprite.bounds.max.y - sprRenderer.sprite.bounds.min.y;
                Vector3 lower = go.transform.InverseTransformPoint(lowerBounds);
                Vector3 upper = go.transform.InverseTransformPoint(upperBounds);
                if (lower.x > upper.x)
                {
                    float temp = lower.x;
                    lower.x = upper.x;
                    upper.x = temp;
                }
                if (lower.y > upper.y)
                {
                    float temp = lower.y;
                    lower.y = upper.y;
                    upper.y = temp;
                }
                sprRenderer.material.SetVector("_CutRect", new Vector4(lower.x, lower.y, upper.x, upper.y));
                sprRenderer.material.SetVector("_Size", new Vector4(width, height, sprRenderer.sprite.texture.width * 0.01f, sprRenderer.sprite.texture.height * 0.01f));
            }
            catch
            {
                Debug.LogError(go.name + ": JOTAIN PIELES! " + go.transform.position);
            }
        }
        
        for(int i = 0; i < go.transform.childCount; ++i)
        {
            SetupCutRectsRecursively(go.transform.GetChild(i).gameObject, lowerBounds, upperBounds);
        }
    }

    /// <summary>
    /// Empty hook that subclasses override to give spawned event elements their material before
    /// props and registration.
    /// </summary>
    protected virtual void SetEventElementMaterial(GameObject obj)
    {
    
    }

    /// <summary>
    /// Destroys each renderer's current material before assigning mat. Objects tagged
    /// IgnoreChannelMixer keep theirs, though their children are still changed.
    /// </summary>
    protected void ChangeMaterialRecursively(GameObject obj, Material mat)
    {
        SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
        if(sr != null)
        {
            if(obj.tag != "IgnoreChannelMixer")
            {
                Object.Destroy(sr.material);
                sr.material = mat;
            }
        }
        for(int i = 0; i < obj.transform.childCount; ++i)
        {
            ChangeMaterialRecursively(obj.transform.GetChild(i).gameObject, mat);
        }
    }

    /// <summary>
    /// Starts each rotation tween forward, then sets its factor to 1 + sin(x) / 2, which ranges
    /// from 0.5 to 1.5. Objects at different x are then out of phase: x 0 gives 1.0 and x about
    /// 1.571 gives 1.5.
    /// </summary>
    private void SetupTweenersRecursively(GameObject obj)
    {
        TweenRotation tween = obj.GetComponent<TweenRotation>();
        if(tween != null)
        {
            tween.PlayForward();
            tween.tweenFactor = 1f + Mathf.Sin (obj.transform.position.x) / 2f;
        }
        for(int i = 0; i < obj.transform.childCount; ++i)
        {
            SetupTweenersRecursively(obj.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Places one tile clipped to rect, in four variants for no flip, horizontal, vertical or both.
    /// A flip places the tile at its far edge and rotates it 180 degrees, around Y for horizontal
    /// and X for vertical, so it covers the same slot. A layer index that is -1 or past the end
    /// starts a new layer. If MapPrefabManager has no size for the prefab, it logs and returns 0
    /// without placing a tile.
    /// </summary>
    protected int AddSingleTileWithCustomRoom(GameObject tilePrefab, float x, float y, Rect rect, bool frontOfCrew = false, bool horizontalFlip = false, bool animated = false, bool verticalFlip = false, bool makeVertical = false, int layer = -1, string name = "no name (AddSingleTile)")
    {
        if (layer == -1 || layerList.Count <= layer)
        {
            layer = layerList.Count;
            if (!frontOfCrew)
            {
                layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
            }
            else
            {
                layerList.Add(new RoomLayer(-0.001f * layerList.Count - 5.01f));
            }
        }
		float w = 0f;
		float h = 0f;
		try
		{
			w = makeVertical ? MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].height : MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].width;
			h = makeVertical ? MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].width : MonoSingletonMultiScene<MapPrefabManager>.instance.prefabDimensionsDict[tilePrefab].height;
		}
		catch
		{
			Debug.Log(tilePrefab.name + " ei löytyny dictistä");
			return 0;
		}
		GameObject ob = null;
        if (!horizontalFlip && !verticalFlip)
        {
            if (!animated)
            {
                ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(x, y, layerList[layer].layerZ), w, h, rect, makeVertical);
            }
            else
            {
                ob = InstantiateCuttableTileWithCustomRoomAndAnimatedChild(tilePrefab, new Vector3(x, y, layerList[layer].layerZ), w, h, rect, makeVertical);
            }
        }
        else if (!verticalFlip && horizontalFlip)
        {
            // move x value so the new prop is still within bounds
            float actualWidth = x + w > rect.x + rect.width ? (rect.x + rect.width - x) : w;
            // For a tile starting less than one width left of rect, actualWidth becomes the hidden
            // part, and the clip width below becomes w minus it. For example, rect.x 0, x -0.3 and
            // w 1 give 0.3 hidden and a 0.7 clip.
            actualWidth = x > rect.x - w && x < rect.x ? rect.x - x : actualWidth;
            if (!animated)
            {
                // When the tile overhangs rect's right edge, the clip start moves by the hidden
                // amount. For example, the edge at 5, x 4.6 and w 1 give actualWidth 0.4, moveX
                // 0.6 and a clip starting at 6.2.
                float moveX = x + w > rect.x + rect.width ? (w - actualWidth) : (makeVertical ? -actualWidth : 0f);
                ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(x + w, y, layerList[layer].layerZ), w, h, new Rect(x + w + moveX, rect.y, x < rect.x ? w - actualWidth : w, rect.height), makeVertical);
                ob.transform.rotation = Quaternion.Euler(ob.transform.rotation.eulerAngles.x, ob.transform.rotation.eulerAngles.y + 180, ob.transform.rotation.eulerAngles.z);
            }
            else
            {
                float moveX = x + w > rect.x + rect.width ? (w - actualWidth) : (makeVertical ? -actualWidth : 0f);
                ob = InstantiateCuttableTileWithCustomRoomAndAnimatedChild(tilePrefab, new Vector3(x + w, y, layerList[layer].layerZ), w, h, new Rect(x + w + moveX, rect.y, x < rect.x ? w - actualWidth : w, rect.height), makeVertical);
                ob.transform.rotation = Quaternion.Euler(ob.transform.rotation.eulerAngles.x, ob.transform.rotation.eulerAngles.y + 180, ob.transform.rotation.eulerAngles.z);
            }
        }
        else if (verticalFlip && !horizontalFlip)
        {
            // move y value so the new prop is still within bounds
            float actualHeight = y + h > rect.y + rect.height ? (rect.y + rect.height - y) : h;
            // Vertical counterpart: a tile starting below rect.y keeps h minus the part below as
            // its clip height.
            actualHeight = y < rect.y ? rect.y - y : actualHeight;
            if (!animated)
            {
                ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(x, y + h, layerList[layer].layerZ), w, h, new Rect(rect.x, y + h + (y + h > rect.y + rect.height ? h - actualHeight : (makeVertical ? -actualHeight : 0f)), rect.width, y < rect.y ? h - actualHeight : h), makeVertical);
                ob.transform.rotation = Quaternion.Euler(ob.transform.rotation.eulerAngles.x + 180, ob.transform.rotation.eulerAngles.y, ob.transform.rotation.eulerAngles.z);
            }
            else
            {
                ob = InstantiateCuttableTileWithCustomRoomAndAnimatedChild(tilePrefab, new Vector3(x, y + h, layerList[layer].layerZ), w, h, new Rect(rect.x, y + h + (y + h > rect.y + rect.height ? h - actualHeight : (makeVertical ? -actualHeight : 0f)), rect.width, y < rect.y ? h - actualHeight : h), makeVertical);
                ob.transform.rotation = Quaternion.Euler(ob.transform.rotation.eulerAngles.x + 180, ob.transform.rotation.eulerAngles.y, ob.transform.rotation.eulerAngles.z);
            }
        }
        else
        {
            // move x and y values so the new prop is still within bounds
            float actualWidth = x + w > rect.x + rect.width ? (rect.x + rect.width - x) : w;
            // Both axes combine the horizontal and vertical adjustments, and the tile is turned
            // 180 degrees around X and Y.
            actualWidth = x < rect.x ? rect.x - x : actualWidth;
            float actualHeight = y + h > rect.y + rect.height ? (rect.y + rect.height - y) : h;
            actualHeight = y < rect.y ? rect.y - y : actualHeight;
            if (!animated)
            {
                ob = InstantiateCuttableTileWithCustomRoom(tilePrefab, new Vector3(x + w, y + h, layerList[layer].layerZ), w, h, new Rect(x + w + (x + w > rect.x + rect.width ? w - actualWidth : (makeVertical ? -actualWidth : 0f)), y + h + (y + h > rect.y + rect.height ? h - actualHeight : (makeVertical ? -actualHeight : 0f)), x < rect.x ? w - actualWidth : w, y < rect.y ? h - actualHeight : h), makeVertical);
                ob.transform.rotation = Quaternion.Euler(ob.transform.rotation.eulerAngles.x + 180, ob.transform.rotation.eulerAngles.y + 180, ob.transform.rotation.eulerAngles.z);
            }
            else
            {
                ob = InstantiateCuttableTileWithCustomRoomAndAnimatedChild(tilePrefab, new Vector3(x + w, y + h, layerList[layer].layerZ), w, h, new Rect(x + w + (x + w > rect.x + rect.width ? w - actualWidth : (makeVertical ? -actualWidth : 0f)), y + h + (y + h > rect.y + rect.height ? h - actualHeight : (makeVertical ? -actualHeight : 0f)), x < rect.x ? w - actualWidth : w, y < rect.y ? h - actualHeight : h), makeVertical);
                ob.transform.rotation = Quaternion.Euler(ob.transform.rotation.eulerAngles.x + 180, ob.transform.rotation.eulerAngles.y + 180, ob.transform.rotation.eulerAngles.z);
            }
        }
        ob.name = name;
        layerList[layer].itemList.Add(ob);
        return layer;
    }

    /// <summary>
    /// Places one unclipped copy turned 180 degrees around Y. It only joins its layer, not goList.
    /// </summary>
    protected void AddSingleTileMirroredHorizontal(GameObject tilePrefab, float x, float y, int layer = -1)
	{
		if (layer == -1)
		{
			layer = layerList.Count;
			layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
		}
		layerList[layer].itemList.Add((GameObject)Object.Instantiate(tilePrefab, new Vector3(x, y, layerList[layer].layerZ), Quaternion.Euler(0, 180, 0)));
	}
	////////////////////////////////////////////////////////////////////////////
	protected GameObject AddQuad(Rect rect, bool frontOfCrew = false, int layer = -1)
	{
		// Builds a plain quad centred on rect and scaled to its size. The quad's MeshCollider is
		// disabled so it does not block anything. It is parented under the map container and added
		// to its layer and goList.
		if (layer == -1)
		{
			layer = layerList.Count;
			if (!frontOfCrew)
			{
				layerList.Add(new RoomLayer(2f - 0.001f * layerList.Count));
			}
			else
			{
				layerList.Add(new RoomLayer(-0.001f * layerList.Count - 5.01f));
			}
		}

		GameObject ob = GameObject.CreatePrimitive(PrimitiveType.Quad);
		MeshCollider mc = ob.GetComponent<MeshCollider>();
		mc.enabled = false;
		ob.transform.position = new Vector3(rect.x + rect.width / 2f, rect.y + rect.height / 2f, layerList[layerList.Count - 1].layerZ);
		ob.transform.localScale = new Vector3(rect.width, rect.height, 1f);

		ob.transform.parent = InitGame.mapContainer.transform;
		layerList[layer].itemList.Add(ob);

		goList.Add(ob);
		return ob;
	}

	/// <summary>
	/// Builds every queued RoomObjectDefinition inside a Utils.BeginRandom/EndRandom pair. Models
	/// missing from the map's event element table are warned about and skipped. Collidables default
	/// to the room centre at mid-floor; other elements step left of centre by elementCount tile
	/// widths. The queue is cleared at the end, so Update does not build the same definitions
	/// again.
	/// </summary>
	protected void InstantiateEventElements()
	{
		Utils.BeginRandom();
		foreach (RoomObjectDefinition def in roomObjectDefinitions)
		{
			if (!this.parentMap.roomEventElements.ContainsKey(def.model))
			{
				Debug.LogWarning("[Room] Unable to instantiate event element '" + def.model + "', prefab not found!");
			}
			else
			{
				GameObject prefab = this.parentMap.roomEventElements[def.model];
				RoomEventElement el = prefab.GetComponent<RoomEventElement>();
				if (el != null)
				{
					GameObject element = null;
					float x = 0f;
					float y = 0f;
					if (el.isCollidable)
					{
						x = dimensions.x + dimensions.width * 1f / 2f;
						y = dimensions.y + floorDimensions.height / 2f + this.parentMap.elementPrefabDimensions[def.model].height / 2f;
						// floorX and floorY default to -1 from AddEventObject; a value of 0 or
						// more in either one switches to a normalized floor position plus the
						// offsets.
						if (def.floorX >= 0f || def.floorY >= 0f)
						{
							Vector3 floorPosition = GetFloorPosition(new Vector2(def.floorX, def.floorY));
							x = floorPosition.x + def.xOffset;
							y = floorPosition.y + def.yOffset;
						}
						element = this.AddSingleRoomCollidableElement(prefab, x, y);
					}
					else
					{
						// Each earlier non-collidable element pushes the next one left. For
						// example, a room at x 0, width 10, with elements 1 wide and elementCount
						// 2 gives x 3.
						x = dimensions.x + dimensions.width * 1f / 2f - elementCount * this.parentMap.elementPrefabDimensions[def.model].width;
						y = dimensions.y + this.parentMap.prefabDimensions[(int)SpaceStationRoomElementType.floor].height;
						if (def.floorX >= 0f || def.floorY >= 0f)
						{
							Vector3 floorPosition = GetFloorPosition(new Vector2(def.floorX, def.floorY));
							x = floorPosition.x + def.xOffset;
							y = floorPosition.y + def.yOffset;
						}
						element = this.AddSingleRoomEventElement(prefab, x, y, false, -1, this.roomID.ToString());
						elementCount++;
					}
					// overrideZ 0 means keep the Z the add method chose.
					if (element != null && def.overrideZ != 0f)
					{
						Vector3 elementPosition = element.transform.position;
						elementPosition.z = def.overrideZ;
						element.transform.position = elementPosition;
					}
					if (element != null)
					{
						EnvironmentSample env = element.GetComponent<EnvironmentSample>();
						if (env != null)
						{
							env.SampleName = prefab.name;
							((GameMap)MonoSingleton<IMap>.instance).questEvent.itemHandler.OnEnvironmentSampleInstantiated(env, this);
						}
						AddInstantiatedHatches(element);
					}
					RoomLootContainer lootContainer = element.GetComponent<RoomLootContainer>();
					if (lootContainer != null)
					{
						// The seed mixes the current random state with the container's ID, so
						// containers built in the same order get the same loot.
						lootContainer.SetSeed(Random.seed + (int)this.nextLootContainerID);
						lootContainer.SetRoom(this, this.nextLootContainerID++);
						lootContainer.GenerateLoot(null);
					}
					RoomEventElement eventElement = element.GetComponent<RoomEventElement>();
					// The definition's identifier wins over the element's own eventID. The first
					// object registered under a key keeps it.
					string objectId = ((def.objectIdentifier != null) ? def.objectIdentifier : eventElement.eventID);
					if (!string.IsNullOrEmpty(objectId) && !this.instantiatedEventObjects.ContainsKey(objectId))
					{
						this.instantiatedEventObjects.Add(objectId, element);
						eventElement.SetID(objectId);
					}
				}
			}
		}
		roomObjectDefinitions.Clear();
		Utils.EndRandom();
	}

	/// <summary>
	/// Checks that the prefab maps to a loot container model and has registered dimensions, logging
	/// and returning null if not. Collidable prefabs get a random, possibly stacked floor position;
	/// others line up like event elements. The container's loot is generated, and createdByEvent
	/// marks it as generated by this room's event.
	/// </summary>
	public RoomLootContainer InstantiateLootContainer(GameObject modelPrefab, bool createdByEvent = false)
	{
		int lootContainerModel = MonoSingletonMultiScene<MapPrefabManager>.instance.GetLootContainerModel(modelPrefab.name);
		if (lootContainerModel == -1)
		{
			Debug.LogError("Model index for loot container prefab " + modelPrefab.name + " is invalid!");
			return null;
		}
		SpriteDimensions spriteDimensions = null;
		if (this.parentMap.prefabDimensionsDict.ContainsKey(modelPrefab))
		{
			spriteDimensions = this.parentMap.prefabDimensionsDict[modelPrefab];
		}
		if (spriteDimensions == null)
		{
			Debug.LogError("Could not find model dimensions for loot container prefab " + modelPrefab.name + "!");
			return null;
		}
		GameObject element;
		if ((bool)modelPrefab.GetComponent<RoomCollidableElement>())
		{
			element = this.InstantiateCollidableElement(modelPrefab, spriteDimensions);
		}
		else
		{
			element = this.InstantiateEventElement(modelPrefab, this.parentMap.prefabDimensions[(int)SpaceStationRoomElementType.floor].height, spriteDimensions);
		}
		RoomLootContainer lootContainer = element.GetComponent<RoomLootContainer>();
		if (lootContainer != null)
		{
			lootContainer.GenerateLoot(null);
			if (createdByEvent)
			{
				lootContainer.SetGeneratedByEvent(this);
			}
		}
		return lootContainer;
	}

	/// <summary>
	/// Registers the collidable elements already in a room object's hierarchy, skipping inactive
	/// ones. Each takes its GameObject's name and this room. They join only the collidable list,
	/// not the event element list.
	/// </summary>
	protected void AddPredefinedCollidableElements(GameObject roomObject)
	{
		RoomCollidableElement[] componentsInChildren = roomObject.GetComponentsInChildren<RoomCollidableElement>(false);
		foreach (RoomCollidableElement roomCollidableElement in componentsInChildren)
		{
			roomCollidableElement.elementName = roomCollidableElement.name;
			roomCollidableElement.room = this;
			collidableElementList.Add(roomCollidableElement);
		}
	}

	/// <summary>
	/// Places the element left of centre by elementCount widths, then increments the count. Room x
	/// 0, width 10 and width 2 give x 5, 3 and 1 for three calls. The dimensions come from the
	/// argument, or else the map's table by prefab name.
	/// </summary>
	protected GameObject InstantiateEventElement(GameObject prefab, float actualFloorHeight, SpriteDimensions spriteDimensions = null)
	{
		SpriteDimensions dim;
		if (spriteDimensions != null)
		{
			dim = spriteDimensions;
		}
		else
		{
			dim = this.parentMap.elementPrefabDimensions[prefab.name];
		}
		float x = dimensions.x + dimensions.width * 1f / 2f - elementCount++ * dim.width;
		float y = dimensions.y + actualFloorHeight;
		return AddSingleRoomEventElement(prefab, x, y, false, -1, this.roomID.ToString());
	}

	/// <summary>
	/// Increments elementCount even though the position is explicit, so later centred elements
	/// still step past it.
	/// </summary>
	public GameObject InstantiateEventElementAt(GameObject prefab, Vector2 position)
	{
		elementCount++;
		return AddSingleRoomEventElement(prefab, position.x, position.y, false, -1, this.roomID.ToString());
	}

	/// <summary>
	/// Picks a random x, leaving one prefab width on the left and two on the right, and a random y
	/// between 0.05 above the floor bottom and 0.1 below its top. A stackable prefab within half a
	/// width of an existing collidable is lifted onto that element's top. The highest stack found
	/// is kept as stackHeight and shows in the object's name.
	/// </summary>
	protected GameObject InstantiateCollidableElement(GameObject prefab, SpriteDimensions spriteDimensions = null)
	{
		RoomCollidableElement roomCollidableElement = prefab.GetComponent<RoomCollidableElement>();
		RoomCollidableElement stackedOn = null;
		SpriteDimensions newDimensions = ((spriteDimensions != null) ? spriteDimensions : this.parentMap.elementPrefabDimensions[prefab.name]);
		float x = Random.Range(dimensions.x + newDimensions.width, dimensions.x + dimensions.width - 2f * newDimensions.width);
		float y = Random.Range(floorDimensions.y + 0.05f, floorDimensions.y + floorDimensions.height - 0.1f);
		float stackHeight = 0f;
		float maxStackHeight = 0f;
		foreach (RoomCollidableElement collidableElement in collidableElementList)
		{
			Vector3 position = collidableElement.transform.position;
			SpriteDimensions elementDimensions = collidableElement.dimensions;
			if (roomCollidableElement.isStackable && ((x < position.x && x > position.x - elementDimensions.width / 2f) || (x > position.x && x < position.x + newDimensions.width / 2f)))
			{
				y = position.y + elementDimensions.height - collidableElement.pivotFromBottom;
				stackHeight = y - position.y + collidableElement.stackHeight;
				if (stackHeight > maxStackHeight)
				{
					maxStackHeight = stackHeight;
					stackedOn = collidableElement;
				}
			}
		}
		GameObject element = AddSingleRoomCollidableElement(prefab, x, y, prefab.name + " " + stackedOn);
		RoomCollidableElement collidable = element.GetComponent<RoomCollidableElement>();
		collidable.CalculateDimensions();
		collidable.stackHeight = maxStackHeight;
		collidable.spawnedbyEvent = true;
		RoomControl control = element.GetComponent<RoomControl>();
		if (control != null)
		{
			controlList.Add(control);
			collidable.interactable = true;
		}
		return element;
	}

	/// <summary>
	/// Places a collidable at an exact position with no stacking. The name is the prefab name plus
	/// a space, because the null element adds nothing to the string.
	/// </summary>
	public GameObject InstantiateCollidableElementAt(GameObject prefab, Vector2 position)
	{
		RoomCollidableElement roomCollidableElement = null;
		GameObject element = AddSingleRoomCollidableElement(prefab, position.x, position.y, prefab.name + " " + roomCollidableElement);
		RoomCollidableElement collidable = element.GetComponent<RoomCollidableElement>();
		collidable.CalculateDimensions();
		collidable.stackHeight = 0f;
		collidable.spawnedbyEvent = true;
		RoomControl control = element.GetComponent<RoomControl>();
		if (control != null)
		{
			collidable.interactable = true;
			if (!controlList.Contains(control))
			{
				controlList.Add(control);
			}
		}
		return element;
	}

	/// <summary>
	/// Unity's Rect.Contains uses only x and y and includes the min edges but not the max edges.
	/// </summary>
	public bool IsInRoom(Vector3 position)
	{
		return this.dimensions.Contains(position);
	}

	/// <summary>
	/// A point in the room rectangle counts if it is safely inside. In the wall bands it counts
	/// only when the neighbouring room on that half of the room, left of centre or right of it, is
	/// reachable through open doors.
	/// </summary>
	public bool IsInRoomAndNotInAWall(Vector3 position)
	{
		if (!dimensions.Contains(position))
		{
			return false;
		}
		if (IsSafelyInsideRoom(position))
		{
			return true;
		}
		if (position.x < dimensions.x + (dimensions.width / 2))//left side
		{
			Room testRoom = GetRoomAtDirection(true, false, false, 0);
			if (testRoom != null)
			{
				if (IsDoorBetweenRoomsOpen(testRoom))
				{
					return true;
				}
			}
		}
		else//right side
		{
			Room testRoom = GetRoomAtDirection(false, false, false, 0);
			if (testRoom != null)
			{
				if (IsDoorBetweenRoomsOpen(testRoom))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The wall bands run from 1.25 wall thicknesses outside each side to 0.25 inside it. With
	/// thickness 0.4 and the room at x 0, the left band is -0.5 to 0.1. Only a non-virtual door
	/// within 0.5 counts. With closed true the door must also be shut; false accepts any door.
	/// </summary>
	public bool IsUnderDoor(Vector3 position, bool closed = true)
	{
		float x = position.x;
		//Are we in a room-wall?
		if (x < dimensions.x + 0.25f * thicknessOfWalls && x > dimensions.x - 1.25f * thicknessOfWalls
			|| x > dimensions.x + dimensions.width - 1.25f * thicknessOfWalls && x < dimensions.x + dimensions.width + 0.25f * thicknessOfWalls)    // yes, we are in a room wall
		{
			// hooray, it's a door!
			Door door = GetClosestDoor(position, 0.5f);
			if (door != null && !door.isVirtual)
			{
				if (!closed || !door.open)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The position must be in the room and inside the local floor band from FloorBoundaries,
	/// extended 0.5 upward. For example, a band from 0.1 to 0.5 accepts y up to 1.0.
	/// </summary>
	public bool IsOnFloor(Vector3 position)
	{
		if (!dimensions.Contains(position))
		{
			return false;
		}
		float floorEpsilon = 0.5f;
		Rect r1 = new Rect(floorDimensions);
		float minY;
		float maxY;
		FloorBoundaries(position.x, position.y, false, out minY, out maxY);
		r1.yMin = minY;
		r1.yMax = maxY;
		r1.height += floorEpsilon;
		if (!r1.Contains(position))
		{
			return false;
		}
		return true;
	}

	public virtual bool IsOnPlatform(Vector3 position)
	{
		return false;
	}

	public virtual bool IsOnSpecialPlatform(Vector3 position)
	{
		return false;
	}

	/// <summary>
	/// One wall thickness is removed only on the right and top; the left and bottom edges
	/// themselves are excluded.
	/// </summary>
	public virtual bool IsSafelyInsideRoom(Vector3 position)
	{
		return position.x > dimensions.x && position.x < dimensions.x + dimensions.width - wallThickness && position.y > dimensions.y && position.y < dimensions.y + dimensions.height - wallThickness;
	}

	/// <summary>
	/// Adds margin times the wall thickness on the left and that plus one on the right. With x 0,
	/// width 10, thickness 0.5 and margin 1, x must lie strictly between 0.5 and 9.
	/// </summary>
	public virtual bool IsReallySafelyInsideRoom(Vector3 position, float marginAsAMultipleOfWallThickness = 1f)
	{
		return position.x > dimensions.x + marginAsAMultipleOfWallThickness * wallThickness && position.x < dimensions.x + dimensions.width - (marginAsAMultipleOfWallThickness + 1f) * wallThickness && position.y > dimensions.y && position.y < dimensions.y + dimensions.height - wallThickness;
	}

	/// <summary>
	/// Checks only whether x plus distance stays inside the room's horizontal span less the right
	/// wall; y is not considered.
	/// </summary>
	public virtual bool CanMoveFrom(Vector3 position, float distance)
	{
		return position.x + distance > dimensions.x && position.x + distance < dimensions.x + dimensions.width - wallThickness;
	}

	/// <summary>
	/// Without an event this is false. When the event's quest resets sub-events, the parent quest's
	/// completion is used instead.
	/// </summary>
	public virtual bool IsRandomEventCompleted()
	{
		if (roomEvent == null)
		{
			return false;
		}
		if (roomEvent.quest != null && roomEvent.quest.resetSubEvents)
		{
			return roomEvent.quest.parent.completed;
		}
		return roomEvent.completed;
	}

	public bool IsElevator()
	{
		return roomType == RoomType.elevator;
	}

	/// <summary>
	/// Clamps x between margin times wall thickness from the left and margin plus one from the
	/// right, and puts the point on the floor bottom at Z 0. For example, x 0, width 10, thickness
	/// 0.5 and margin 2.5 give a range of 1.25 to 8.25.
	/// </summary>
	public virtual Vector3 GetClosestSafePositionInsideRoom(Vector3 pos, float marginAsAMultipleOfWallThickness = 2.5f)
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
		return new Vector3(x, floorDimensions.y, 0f);
	}

	public Vector3 GetEntryPosition(Vector3 position)
	{
		// A margin of 5 can push a point past the room in a narrow room. For example, width 3 and
		// thickness 0.5 give a right limit equal to the room's x, which fails the strict check, so
		// it retries with 2.5.
		Vector3 closestSafePositionInsideRoom = GetClosestSafePositionInsideRoom(position, 5f);
		if (!IsSafelyInsideRoom(closestSafePositionInsideRoom))
		{
			closestSafePositionInsideRoom = GetClosestSafePositionInsideRoom(position, 2.5f);
		}
		return closestSafePositionInsideRoom;
	}

	/// <summary>
	/// The floor starts 0.100366 above the room bottom and ends level above it. For example, level
	/// 0.5 gives height 0.399634 and a top at bottom + 0.5.
	/// </summary>
	protected void SetFloorHeight(float level)
	{
		floorDimensions = new Rect(dimensions.x, dimensions.y + 0.100366f, dimensions.width, level - 0.100366f);
	}

	/// <summary>
	/// True when any door links to otherRoom. Every door also links this room, so passing this room
	/// returns true whenever it has a door.
	/// </summary>
	public bool IsNeighbourRoom(Room otherRoom)
	{
		foreach (Door door in doorList)
		{
			Room[] rooms = door.getRooms;
			if (rooms[0] == otherRoom)
			{
				return true;
			}
			if (rooms[1] == otherRoom)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Null entities cannot access the room; an entity already in it or in a door-linked room can.
	/// </summary>
	public virtual bool CanBeAccessedBy(Entity entity)
	{
		if (entity == null)
		{
			return false;
		}
		if (entity.currentRoom == this)
		{
			return true;
		}
		return IsNeighbourRoom(entity.currentRoom);
	}

	/// <summary>
	/// Moves every item of one layer to the same y, keeping x and Z. Indices past the end are
	/// ignored.
	/// </summary>
	public void SetLayerHeight(int layerID, float yCoord)
	{
		if (layerID >= layerList.Count)
		{
			return;
		}
		RoomLayer roomLayer = layerList[layerID];
		foreach (GameObject item in roomLayer.itemList)
		{
			Vector3 position = new Vector3(item.transform.position.x, yCoord, item.transform.position.z);
			item.transform.position = position;
		}
	}

	/// <summary>
	/// Items are in creation order within their layer; neither index is checked.
	/// </summary>
	public GameObject GetObjectOnLayer(int index, int layer)
	{
		return layerList[layer].itemList[index];
	}

	/// <summary>
	/// Base rooms have no vertical exits; the out centre is zero.
	/// </summary>
	public virtual RoomDirections GetVerticalDirections(out Vector3 centre)
	{
		centre = Vector3.zero;
		return RoomDirections.none;
	}

	/// <summary>
	/// Only the outer rectangle changes; floorDimensions stays as it was until SetFloorHeight runs
	/// again.
	/// </summary>
	public virtual void SetDimensions(float a, float b, float c, float d)
	{
		dimensions = new Rect(a, b, c, d);
	}

	public virtual void SetDimensions(Rect rect)
	{
		dimensions = rect;
	}

	/// <summary>
	/// Each element's box is centred on its transform and sized by its dimensions. The first
	/// overlap returns true.
	/// </summary>
	public virtual bool RectCollidesWithElement(Rect rect)
	{
		foreach (RoomEventElement element in elementList)
		{
			float x = element.transform.position.x - element.dimensions.width / 2f;
			Vector3 position = element.transform.position;
			if (rect.OverlapsWithRect(new Rect(x, position.y - element.dimensions.height / 2f, element.dimensions.width, element.dimensions.height)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first usable control in list order whose activation radius contains the point.
	/// Distance is measured in x and y only.
	/// </summary>
	public RoomControl GetControlAt(Vector3 position)
	{
		foreach (RoomControl control in controlList)
		{
			if (control.canBeUsed && Vector2.Distance(position, control.position) < control.activationRadius)
			{
				return control;
			}
		}
		return null;
	}

	/// <summary>
	/// The door box runs from twice its boundary width left of the door up to the door's x, and
	/// from its y up to its boundary height. For example, a door at (5, 1) with boundaries (0.5,
	/// 0.6) covers x 4 to 5 and y 1 to 1.6, all exclusive.
	/// </summary>
	public Door GetDoorAt(Vector3 position)
	{
		foreach (Door door in doorList)
		{
			Vector3 position2 = door.position;
			float x = position2.x;
			Vector2 boundaries = door.boundaries;
			if (position.x > x - 2f * boundaries.x)
			{
				position2 = door.position;
				if (position.x < position2.x)
				{
					Vector3 position3 = door.position;
					if (position.y > position3.y)
					{
						position3 = door.position;
						float y = position3.y;
						boundaries = door.boundaries;
						if (position.y < y + boundaries.y)
						{
							return door;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first door touching room. Passing this room returns the first door of all.
	/// </summary>
	public Door GetDoorLeadingTo(Room room)
	{
		foreach (Door door in doorList)
		{
			if (door.getRooms[0] == room || door.getRooms[1] == room)
			{
				return door;
			}
		}
		return null;
	}

	/// <summary>
	/// Doors still moving count as well as open ones, so a door partway through opening is
	/// returned.
	/// </summary>
	public Door GetOpenDoorInDirection(bool directionIsLeft)
	{
		foreach (Door door in doorList)
		{
			if (door.IsRoomToLeft(this) != directionIsLeft && (door.open || door.moving))
			{
				return door;
			}
		}
		return null;
	}

	/// <summary>
	/// A room is always open to itself. Otherwise this is true only if DoorsOpenToRoom, within its
	/// default six steps, stops exactly at room.
	/// </summary>
	public bool IsDoorBetweenRoomsOpen(Room room)
	{
		if (this == room)
		{
			return true;
		}
		return DoorsOpenToRoom(room) == room;
	}

	/// <summary>
	/// Walks room by room toward the target's side, checking the door used at each step. The first
	/// non-virtual door is returned. It gives up at the target, at a dead end, or when every door
	/// along the way is virtual.
	/// </summary>
	public Door GetClosestActualDoorBetweenRooms(Room targetRoom)
	{
		Door closestActualDoorBetweenRooms = null;
		Room room = this;
		bool directionLeft = targetRoom.boundaries.x < room.boundaries.x;
		while (room != null)
		{
			Room roomAtDirection = room.GetRoomAtDirection(directionLeft);
			closestActualDoorBetweenRooms = room.GetDoorLeadingTo(roomAtDirection);
			room = roomAtDirection;
			if (closestActualDoorBetweenRooms != null && !closestActualDoorBetweenRooms.isVirtual)
			{
				return closestActualDoorBetweenRooms;
			}
			if (room == null || room == targetRoom)
			{
				break;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks the door nearest the point, virtual ones included, and returns the room on its far
	/// side.
	/// </summary>
	public Room GetClosestConnectedRoom(Vector3 position)
	{
		float closestDistance = float.MaxValue;
		Room result = null;
		foreach (Door door in doorList)
		{
			float distance = Vector2.Distance(position, door.position);
			if (distance < closestDistance)
			{
				result = door.GetOtherRoom(this);
				closestDistance = distance;
			}
		}
		return result;
	}

	public void RegisterEntity(Entity entity)
	{
		if (!entityList.Contains(entity))
		{
			entityList.Add(entity);
		}
		// pcCount rises together with the list add, so it stays equal to playerEntityList.Count as
		// long as only these two methods change them.
		if (!entity.isNPC && !playerEntityList.Contains(entity))
		{
			playerEntityList.Add(entity);
			playerEntityCount++;
			// The hint is shown when the first character owned by the local player enters.
			// Rooms without a randomEvent skip it, and non-NPC entities must be Characters.
			if (randomEvent != null && randomEvent.hasHintText && ((Character)entity).IsOwnedByLocalPlayer() && playerEntityList.FindAll((Entity x) => ((Character)x).IsOwnedByLocalPlayer()).Count == 1)
			{
				DisplayEventHintText();
			}
		}
	}

	/// <summary>
	/// randomEvent must be set, since it is read once a player is present. The hint shows only if
	/// at least one listed character is owned by the local player.
	/// </summary>
	public void DisplayEventHintText()
	{
		if (playerEntityCount > 0 && randomEvent.hasHintText && playerEntityList.Find((Entity x) => ((Character)x).IsOwnedByLocalPlayer()) != null)
		{
			MonoSingleton<CombatPopupWindow>.instance.Display(randomEvent.hintText, 3);
		}
	}

	/// <summary>
	/// Also drops the entity's collision entity. Player bookkeeping falls by one only when the
	/// entity was listed.
	/// </summary>
	public void UnregisterEntity(Entity entity)
	{
		if (entityList.Contains(entity))
		{
			entityList.Remove(entity);
		}
		if (collisionEntityList.Contains(entity.collisionEntity))
		{
			collisionEntityList.Remove(entity.collisionEntity);
		}
		if (!entity.isNPC && playerEntityList.Contains(entity))
		{
			playerEntityList.Remove(entity);
			playerEntityCount--;
		}
	}

	/// <summary>
	/// Duplicate registrations are ignored, and unregistering an entity not present does nothing.
	/// </summary>
	public void RegisterCollisionEntity(CollisionEntity entity)
	{
		if (!collisionEntityList.Contains(entity))
		{
			collisionEntityList.Add(entity);
		}
	}

	public void UnregisterCollisionEntity(CollisionEntity entity)
	{
		if (collisionEntityList.Contains(entity))
		{
			collisionEntityList.Remove(entity);
		}
	}

	public void RegisterLoot(LootItem loot)
	{
		if (!lootDropList.Contains(loot))
		{
			lootDropList.Add(loot);
		}
	}

	public void UnregisterLoot(LootItem loot)
	{
		if (lootDropList.Contains(loot))
		{
			lootDropList.Remove(loot);
		}
	}

	/// <summary>
	/// Only credit drops join the money list, but every drop passed here is registered as loot.
	/// </summary>
	public void RegisterMoney(LootItem loot)
	{
		if (loot.credits && !moneyDropList.Contains(loot))
		{
			moneyDropList.Add(loot);
		}
		RegisterLoot(loot);
	}

	/// <summary>
	/// Mirrors RegisterMoney, so removing money also removes it from lootDrops.
	/// </summary>
	public void UnregisterMoney(LootItem loot)
	{
		if (loot.credits && moneyDropList.Contains(loot))
		{
			moneyDropList.Remove(loot);
		}
		UnregisterLoot(loot);
	}

	/// <summary>
	/// On a client the server is told whenever the value differs from the last one sent, whatever
	/// the local state. Locally, a real change toggles every animator, calls OnRoomVisibilityChange
	/// on each entity, updates the map and raises OnVisibilityChange.
	/// </summary>
	public void SetVisible(bool visible)
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && visible != multiplayerClientVisibility)
		{
			multiplayerClientVisibility = visible;
			if (visible)
			{
				ClientSend.WorldSync.RoomVisible(this);
			}
			else
			{
				ClientSend.WorldSync.RoomInvisible(this);
			}
		}
		if (visible != isVisible)
		{
			isVisible = visible;
			foreach (Animator anim in animatorList)
			{
				anim.enabled = visible;
			}

			foreach (Entity c in entityList)
				c.OnRoomVisibilityChange(this, visible);
			
			MonoSingleton<IMap>.instance.SetRoomVisibility(this, visible);

			if (OnVisibilityChange != null)
			{
				OnVisibilityChange(this, roomVisible);
			}
		}
	}

	/// <summary>
	/// Virtual doors are skipped. A door must be strictly closer than maxDistance to be returned.
	/// </summary>
	public Door GetClosestDoor(Vector3 pos, float maxDistance = 5000f)
	{
		Door result = null;
		float closestDistance = maxDistance;
		foreach (Door door in doorList)
		{
			if (!door.isVirtual)
			{
				float distance = Vector2.Distance(door.position, pos);
				if (distance < closestDistance)
				{
					result = door;
					closestDistance = distance;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// For ordinary rooms it returns the first linked room whose x is left or right of this one.
	/// Elevators also need the platform within 0.15 of that room's floor, measured at the shaft's
	/// left x, unless height is ignored. In exact mode the door's y must be within 0.5 of
	/// exactRoomHeight. For example, platform 1.2 and floor 1.1 qualify.
	/// </summary>
	public Room GetRoomAtDirection(bool directionLeft, bool ignoreElevatorHeight = false, bool exactElevatorRooms = false, float exactRoomHeight = 0)
	{
		if (roomType != RoomType.elevator)
		{
			foreach (Door door in doorList)
			{
				if (directionLeft && door.getRooms[0].roomID != roomID && door.getRooms[0].dimensions.x < dimensions.x)
				{
					return door.getRooms[0];
				}
				if (directionLeft && door.getRooms[1].roomID != roomID && door.getRooms[1].dimensions.x < dimensions.x)
				{
					return door.getRooms[1];
				}
				if (!directionLeft && door.getRooms[0].roomID != roomID && door.getRooms[0].dimensions.x > dimensions.x)
				{
					return door.getRooms[0];
				}
				if (!directionLeft && door.getRooms[1].roomID != roomID && door.getRooms[1].dimensions.x > dimensions.x)
				{
					return door.getRooms[1];
				}
			}
		}
		else
		{
			// The cast means any room typed as an elevator must really be an ElevatorShaft.
			ElevatorShaft shaft = (ElevatorShaft)this;
			Room nextRoom = this;
			foreach (Door door in doors)
			{
				nextRoom = null;
				if (directionLeft)
				{
					if (door.getRooms[0].roomID != roomID && door.getRooms[0].dimensions.x < dimensions.x)
					{
						nextRoom = door.getRooms[0];
					}
					if (door.getRooms[1].roomID != roomID && door.getRooms[1].dimensions.x < dimensions.x)
					{
						nextRoom = door.getRooms[1];
					}
				}
				else
				{
					if (door.getRooms[0].roomID != roomID && door.getRooms[0].dimensions.x > dimensions.x)
					{
						nextRoom = door.getRooms[0];
					}
					if (door.getRooms[1].roomID != roomID && door.getRooms[1].dimensions.x > dimensions.x)
					{
						nextRoom = door.getRooms[1];
					}
				}
				if (nextRoom != null)
				{
					if (shaft.fullSizePlatform)
					{
						if (shaft.elevatorPlatform.height < nextRoom.FloorHeight(shaft.boundaries.x, 0f, false) + 0.15f && shaft.elevatorPlatform.height > nextRoom.FloorHeight(shaft.boundaries.x, 0f, false) - 0.15f || (ignoreElevatorHeight && !exactElevatorRooms))
						{
							return nextRoom;
						}
					}
					if (ignoreElevatorHeight && exactElevatorRooms)
					{
						if (door.position.y >= exactRoomHeight - 0.5f && door.position.y <= exactRoomHeight + 0.5f)
						{
							return nextRoom;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// randomEvent must exist. The first entity registered under an ID keeps it, and only that
	/// entity gets the ID.
	/// </summary>
	public void AddEntityWithName(Entity entity, string id)
	{
		if (!randomEvent.namedEntities.ContainsKey(id))
		{
			randomEvent.namedEntities.Add(id, entity);
            entity.eventID = id;
		}
	}

	public void RemoveEntityWithName(string id)
	{
		if (randomEvent.namedEntities.ContainsKey(id))
		{
			randomEvent.namedEntities.Remove(id);
		}
	}

    /// <summary>
    /// Same first-wins rule as AddEntityWithName, for environmental effects.
    /// </summary>
    public void AddEnvironmentalEffectWithName(EnvironmentalEffect effect, string id)
    {
        if (!randomEvent.namedEnvironmentals.ContainsKey(id))
        {
            randomEvent.namedEnvironmentals.Add(id, effect);
            effect.eventID = id;
        }
    }

    public void RemoveEnvironmentalEffectWithName(string id)
    {
        if (randomEvent.namedEnvironmentals.ContainsKey(id))
        {
            randomEvent.namedEnvironmentals.Remove(id);
        }
    }

	/// <summary>
	/// Does nothing without an event or a known ID. Otherwise the ID is moved to newEntity, and the
	/// host sends the change to clients.
	/// </summary>
	public void TransferEntityEventID(string id, Entity newEntity)
	{
		if (randomEvent == null || string.IsNullOrEmpty(id) || !randomEvent.namedEntities.ContainsKey(id))
		{
			return;
		}
		randomEvent.namedEntities[id] = newEntity;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.EntitySync.TransferEntityEventID(this, (GameEntity)newEntity, id);
		}
	}

	/// <summary>
	/// Matches from this room come first. With includeNearbyRooms, rooms one door away are added,
	/// and only through open doors unless ignoreClosedDoors is false. Entities are not
	/// deduplicated.
	/// </summary>
	public List<Entity> GetEntities(System.Predicate<Entity> match, bool includeNearbyRooms = false, bool ignoreClosedDoors = true)
	{
		List<Entity> matches = entityList.FindAll(match);
		if (includeNearbyRooms)
		{
			foreach (Door door in doorList)
			{
				if (ignoreClosedDoors && !door.open)
				{
					continue;
				}
				Room otherRoom = door.GetOtherRoom(this);
				foreach (Entity entity in otherRoom.entityList)
				{
					if (match(entity))
					{
						matches.Add(entity);
					}
				}
			}
		}
		return matches;
	}

	/// <summary>
	/// Widens the camera rectangle with Utils.ScaleRect using factors 3 and 1, then tests overlap
	/// with the room. Only a change from the last result moves the counter, by exactly one, so
	/// repeated calls with the camera still inside add nothing.
	/// </summary>
	public void UpdateVisibility(Rect cameraRect)
	{
		prevVisibility = roomVisible;
		Rect r = Utils.ScaleRect(cameraRect, 3f, 1f);
		Haxx.instance.OnMyCoolEvent(r);
		roomVisible = r.Overlaps(dimensions);
		if (prevVisibility != roomVisible)
		{
			if (roomVisible)
			{
				visibilityCounter++;
			}
			else
			{
				visibilityCounter--;
			}
		}
	}

	/// <summary>
	/// The only place that sets the danger levels and distance, and it also marks them as assigned.
	/// </summary>
	public void SetDangerLevel(float level, float eventLevel, int distanceFromStart)
	{
		roomDangerLevel = level;
		roomOriginalDangerLevel = level;
		roomDangerLevelAssigned = true;
		roomEventDangerLevel = eventLevel;
		roomDistanceFromStart = distanceFromStart;
	}

	public void ResetDangerLevel()
	{
		roomDangerLevel = roomOriginalDangerLevel;
	}

	/// <summary>
	/// Steps toward toRoom's side at most maxRooms times, stopping at the target, at a blocked door
	/// or where no neighbour exists, and returns the last room reached. For example, with A to B to
	/// C and the B to C door blocked, asking from A for C returns B. A null target returns this
	/// room.
	/// </summary>
	public Room DoorsOpenToRoom(Room toRoom, int maxRooms = 6)
	{
		if (toRoom == null)
		{
			return this;
		}
		Room lastRoom = this;
		Room nextRoom = null;
		Door door = null;
		bool directionLeft = dimensions.x > toRoom.boundaries.x;
		int loops = 0;
		do
		{
			if (lastRoom.roomID == toRoom.roomID)
			{
				break;
			}
			// Leaving an elevator, the exact height is the target's floor at its near edge, so the
			// shaft picks the door at that floor. Other rooms pass their bottom y, which
			// GetRoomAtDirection does not use for them.
			float floorHeight = lastRoom.IsElevator() ? toRoom.FloorHeight(directionLeft ? (toRoom.boundaries.x + toRoom.boundaries.width) : toRoom.boundaries.x, lastRoom.boundaries.y, false) : lastRoom.boundaries.y;
			nextRoom = lastRoom.GetRoomAtDirection(directionLeft, true, true, floorHeight);
			door = lastRoom.GetDoorLeadingTo(nextRoom);
			if ((door != null && door.blocked) || nextRoom == null)
			{
				break;
			}
			lastRoom = nextRoom;
			loops++;
		}
		while (loops < maxRooms);
		return lastRoom;
	}

	/// <summary>
	/// Lists the rooms from this one toward toRoom, including both ends when the target is reached
	/// within maxRooms steps. At a dead end it returns the partial chain. For example, A to B to C
	/// gives A, B, C.
	/// </summary>
	public List<Room> GetRoomChain(Room toRoom, int maxRooms = 6)
	{
		Room lastRoom = this;
		List<Room> roomChain = new List<Room>();
		if (lastRoom == null)
		{
			return roomChain;
		}
		bool directionLeft = dimensions.x > toRoom.boundaries.x;
		int loops = 0;
		do
		{
			if (lastRoom == null)
			{
				return roomChain;
			}
			if (lastRoom.roomID == toRoom.roomID)
			{
				roomChain.Add(lastRoom);
				break;
			}
			if (directionLeft)
			{
				roomChain.Add(lastRoom);
				lastRoom = lastRoom.GetRoomAtDirection(true);
			}
			else
			{
				roomChain.Add(lastRoom);
				lastRoom = lastRoom.GetRoomAtDirection(false);
			}
			loops++;
		}
		while (loops < maxRooms);
		return roomChain;
	}

	/// <summary>
	/// Returns the first closed door. In an elevator only doors within 0.1 of the platform's height
	/// count.
	/// </summary>
	public Door GetClosedDoor()
	{
		if (roomType != RoomType.elevator)
		{
			foreach (Door door in doors)
			{
				if (!door.open)
				{
					return door;
				}
			}
		}
		else
		{
			ElevatorShaft shaft = (ElevatorShaft)this;
			{
				foreach (Door door in doors)
				{
					if (shaft.elevatorPlatform.height < door.position.y + 0.1f && shaft.elevatorPlatform.height > door.position.y - 0.1f && !door.open)
					{
						return door;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Changes everything keyed on roomType, including isOutsideRoom, IsElevator, neighbour lookup
	/// and the casts in InstantiateRoofProp.
	/// </summary>
	public void ForceRoomType(RoomType type)
	{
		roomType = type;
	}

	public virtual void InstantiateEntranceElements(Room outsideRoom)
	{
	}

	/// <summary>
	/// Height of y above the local floor bottom, clamped to the floor's depth unless told not to. A
	/// band from 0.1 to 0.5 and y 0.7 give 0.4 clamped.
	/// </summary>
	public float CalculateFloorOffset(float x, float y, bool isOnPlatform, bool performClamping = true)
	{
		float minY;
		float maxY;
		FloorBoundaries(x, y, isOnPlatform, out minY, out maxY);
		if (performClamping)
		{
			return Mathf.Clamp(y - minY, 0f, maxY - minY);
		}
		return y - minY;
	}

	/// <summary>
	/// A random offset between 20% and 80% of the local floor depth; depth 0.4 gives 0.08 to 0.32.
	/// </summary>
	public float CalculateRandomFloorOffset(Vector3 position)
	{
		float minY;
		float maxY;
		FloorBoundaries(position.x, position.y, false, out minY, out maxY);
		return UnityEngine.Random.Range(0.2f, 0.8f) * (maxY - minY);
	}

	/// <summary>
	/// Maps a floor offset to Z: offset 0 gives -4.01 and an offset equal to the depth gives -1.01,
	/// in a straight line. For example, offset 0.2 of 0.4 gives -2.51. Zero or negative depth
	/// returns -1.01.
	/// </summary>
	public virtual float CalculateZFromFloorOffset(float x, float floorOffset, bool forcePlatformHax = false)
	{
		float floorDepth = (floor != null)? floor.GetMaxYforX(x, true) - floor.GetMinYforX(x, true) : floorDimensions.height;
		if (floorDepth > 0)
		{
			return -1.01f - 3f * (1f - floorOffset / floorDepth);
		}
		return -1.01f;
	}

	public virtual void ForceInstantiateDoorElements(Door door)
	{
	}

	/// <summary>
	/// Proc runs over the result of Clone(entityList) rather than the live list. With
	/// includeNearbyRooms, rooms through virtual or unblocked doors are included, or through every
	/// door when ignoreClosedDoors is false. Neighbours use their own defaults, so only one door is
	/// crossed. Blocked, not open, decides here, unlike GetEntities.
	/// </summary>
	public void ForEachEntity(System.Action<Entity> Proc, bool includeNearbyRooms = false, bool ignoreClosedDoors = true)
	{
		List<Entity> entitiesCopy = Extensions.Extensions.Clone(entityList);
		foreach (Entity entity in entitiesCopy)
		{
			Proc(entity);
		}
		if (!includeNearbyRooms)
		{
			return;
		}
		foreach (Door door in doorList)
		{
			if (!ignoreClosedDoors || door.isVirtual || !door.blocked)
			{
				door.GetOtherRoom(this).ForEachEntity(Proc);
			}
		}
	}

	/// <summary>
	/// Same walk as ForEachEntity, over collision entities.
	/// </summary>
	public void ForEachCollisionEntity(System.Action<CollisionEntity> Proc, bool includeNearbyRooms = false, bool ignoreClosedDoors = true)
	{
		List<CollisionEntity> entitiesCopy = Extensions.Extensions.Clone(collisionEntityList);
		foreach (CollisionEntity collisionEntity in entitiesCopy)
		{
			Proc(collisionEntity);
		}
		if (!includeNearbyRooms)
		{
			return;
		}
		foreach (Door door in doorList)
		{
			if (!ignoreClosedDoors || door.isVirtual || !door.blocked)
			{
				door.GetOtherRoom(this).ForEachCollisionEntity(Proc);
			}
		}
	}

	/// <summary>
	/// Same walk as ForEachEntity, over destroyable objects.
	/// </summary>
	public void ForEachDestroyableObject(System.Action<DestroyableObject> Proc, bool includeNearbyRooms = false, bool ignoreClosedDoors = true)
	{
		List<DestroyableObject> objectsCopy = Extensions.Extensions.Clone(destroyableObjects);
		foreach (DestroyableObject destroyable in objectsCopy)
		{
			Proc(destroyable);
		}
		if (!includeNearbyRooms)
		{
			return;
		}
		foreach (Door door in doorList)
		{
			if (!ignoreClosedDoors || door.isVirtual || !door.blocked)
			{
				door.GetOtherRoom(this).ForEachDestroyableObject(Proc);
			}
		}
	}

	/// <summary>
	/// Same walk as ForEachEntity, over traps.
	/// </summary>
	public void ForEachTrap(System.Action<Trap> Proc, bool includeNearbyRooms = false, bool ignoreClosedDoors = true)
	{
		List<Trap> trapsCopy = Extensions.Extensions.Clone(trapList);
		foreach (Trap trap in trapsCopy)
		{
			Proc(trap);
		}
		if (!includeNearbyRooms)
		{
			return;
		}
		foreach (Door door in doorList)
		{
			if (!ignoreClosedDoors || door.isVirtual || !door.blocked)
			{
				door.GetOtherRoom(this).ForEachTrap(Proc);
			}
		}
	}

	/// <summary>
	/// Tests the live list and returns false at the first failure. Neighbours through open doors,
	/// or every door when ignoreClosedDoors is false, are then checked one level deep.
	/// </summary>
	public bool IsTrueForEachEntity(System.Func<Entity, bool> Proc, bool includeNearbyRooms = false, bool ignoreClosedDoors = true)
	{
		foreach (Entity entity in entityList)
		{
			if (!Proc(entity))
			{
				return false;
			}
		}
		if (!includeNearbyRooms)
		{
			return true;
		}
		foreach (Door door in doorList)
		{
			if ((!ignoreClosedDoors || door.open) && !door.GetOtherRoom(this).IsTrueForEachEntity(Proc))
			{
				return false;
			}
		}
		return true;
	}

	public void AddBulkhead(RoomBulkhead bulkhead)
	{
		if (!bulkheadList.Contains(bulkhead))
		{
			bulkheadList.Add(bulkhead);
		}
	}

	public void RemoveBulkhead(RoomBulkhead bulkhead)
	{
		if (bulkheadList.Contains(bulkhead))
		{
			bulkheadList.Remove(bulkhead);
		}
	}

	/// <summary>
	/// Bulkheads that do not block sight, or that both points lie wholly on one side of, are
	/// skipped. The first remaining one decides, using its losTester when both it and an entity
	/// exist. For example, a bulkhead at 5 with width 1 and points at 3 and 7 blocks.
	/// </summary>
	public bool IsBulkheadBlockingLineOfSight(Vector3 pos1, Vector3 pos2, Entity entity = null)
	{
		if (bulkheadList.Count == 0)
		{
			return false;
		}
		foreach (RoomBulkhead bulkhead in bulkheadList)
		{
			if (!bulkhead.blockSight)
			{
				continue;
			}
			if (pos1.x < bulkhead.position.x - bulkhead.width && pos2.x < bulkhead.position.x - bulkhead.width)
			{
				continue;
			}
			if (pos1.x > bulkhead.position.x + bulkhead.width && pos2.x > bulkhead.position.x + bulkhead.width)
			{
				continue;
			}
			if (bulkhead.losTester != null && entity != null)
			{
				return bulkhead.losTester(entity);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// A path-blocking bulkhead counts when the points' x range touches its span, edges included. A
	/// bulkhead at 5 with width 1 is touched by points at 3 and 4, since 4 &gt;= 4.
	/// </summary>
	public bool IsBulkheadBlockingPath(Vector3 pos1, Vector3 pos2)
	{
		if (bulkheadList.Count == 0)
		{
			return false;
		}
		foreach (RoomBulkhead bulkhead in bulkheadList)
		{
			if (bulkhead.blockPath && (pos1.x >= bulkhead.position.x - bulkhead.width || pos2.x >= bulkhead.position.x - bulkhead.width) && (pos1.x <= bulkhead.position.x + bulkhead.width || pos2.x <= bulkhead.position.x + bulkhead.width))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the same span test as IsBulkheadBlockingPath but returns the matching bulkhead nearest
	/// from in x. On a tie the earlier one is kept.
	/// </summary>
	public RoomBulkhead GetBulkheadBlockingPath(Vector3 from, Vector3 to)
	{
		if (bulkheadList.Count == 0)
		{
			return null;
		}
		RoomBulkhead roomBulkhead = null;
		foreach (RoomBulkhead bulkhead in bulkheadList)
		{
			if (bulkhead.blockPath && ((from.x >= bulkhead.position.x - bulkhead.width || to.x >= bulkhead.position.x - bulkhead.width) && (from.x <= bulkhead.position.x + bulkhead.width || to.x <= bulkhead.position.x + bulkhead.width)) && (roomBulkhead == null || !(Mathf.Abs(bulkhead.position.x - from.x) >= Mathf.Abs(roomBulkhead.position.x - from.x))))
			{
				roomBulkhead = bulkhead;
			}
		}
		return roomBulkhead;
	}

	/// <summary>
	/// Strict bounds, so a point exactly on a bulkhead's edge is outside it.
	/// </summary>
	public RoomBulkhead IsInsideBulkhead(Vector3 position)
	{
		if (bulkheadList.Count == 0)
		{
			return null;
		}
		foreach (RoomBulkhead bulkhead in bulkheadList)
		{
			if (bulkhead.blockPath && position.x > bulkhead.position.x - bulkhead.width && position.x < bulkhead.position.x + bulkhead.width)
			{
				return bulkhead;
			}
		}
		return null;
	}

	/// <summary>
	/// False when there is no neighbour on that side; otherwise whether doors are open all the way
	/// to it.
	/// </summary>
	public bool IsDoorOpenAtDirection(bool directionLeft)
	{
		Room roomAtDirection = GetRoomAtDirection(directionLeft);
		if (roomAtDirection != null)
		{
			return IsDoorBetweenRoomsOpen(roomAtDirection);
		}
		return false;
	}

	/// <summary>
	/// Maps normalized coordinates to a floor point. x spans the room less one wall, and y spans
	/// the local floor band above a 0.03 margin, with Z from the floor offset. For example, x 0,
	/// width 10.5, wall 0.5, band 0.1 to 0.5 and (0.5, 0.5) give x 5, y 0.315 and Z -2.3975.
	/// </summary>
	public Vector3 GetFloorPosition(Vector2 normalizedPos)
	{
		float x = dimensions.x + normalizedPos.x * (dimensions.width - thicknessOfWalls);
		float y = floorBoundaries.y + 0.03f + normalizedPos.y * (floorBoundaries.height - 0.03f);
		float minY;
		float maxY;
		FloorBoundaries(x, y, false, out minY, out maxY);
		y = minY + 0.03f + normalizedPos.y * (maxY - minY - 0.03f);
		float z = CalculateZFromFloorOffset(x, y - minY);
		return new Vector3(x, y, z);
	}

    /// <summary>
    /// Picks a point from the cached Poisson list, refilling it when empty. Slope rooms, or a list
    /// still empty after refilling, fall back to a uniform random floor position. Every path calls
    /// Utils.EndRandom to match the BeginRandom at the top.
    /// </summary>
    private Vector2 GetPoissonDiscPoint()
    {
        Utils.BeginRandom();
        if(roomType != RoomType.slopeRoom) // poisson disc not supported yet for slope rooms
        {
            if (PoissonDiscPoints == null || PoissonDiscPoints.Count == 0)
            {
                RepopulatePoissonDiskPoints();
            }

            if (PoissonDiscPoints.Count > 0)
            {
                Vector2 poissonDisk = PoissonDiscPoints.GetRandom(true);
                Utils.EndRandom();
                return poissonDisk;
            }
            else
            {
                Debug.Log("Poisson-disk list was empty after repopulating, returning a normal randomized floor position");
            }
        }
   
        Vector2 result = new Vector2(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f));
        Utils.EndRandom();
        return GetFloorPosition(result);
    }

    /// <summary>
    /// Samples the rectangle between the floor positions at normalized (0,0) and (1,1), with a
    /// cellSize of 0.4.
    /// </summary>
    private void RepopulatePoissonDiskPoints()
    {
        Vector3 leftBottom = GetFloorPosition(new Vector2(0.0f, 0.0f));
        Vector3 rightTop = GetFloorPosition(new Vector2(1.0f, 1.0f));
        float cellSize = 0.4f;
        PoissonDiscPoints = AwesomeNamespace.UniformPoissonDiskSampler.SampleRectangle(leftBottom, rightTop, cellSize);
    }

    /// <summary>
    /// With Poisson sampling, up to 100 points are drawn and the first inside the central x band is
    /// returned. The band is narrowed by reducePositionXAreaByPrc, so floor width 10 and 0.2 keep 8
    /// units starting 1 in. Otherwise, or after 100 misses, a uniform point is used within the same
    /// share of the room.
    /// </summary>
    public Vector3 GetRandomPositionOnFloor(bool usePoissonDiskSampling = false, float reducePositionXAreaByPrc = 0.0f)
	{
        if(usePoissonDiskSampling)
        {
            //use a smaller rect inside the current rect
            float width = floorDimensions.width * (1f - reducePositionXAreaByPrc);
            float left = floorDimensions.x + (floorDimensions.width - width) * 0.5f;
            float right = left + width;
            
            for(int i = 0; i < 100; ++i)
            {
                Vector2 poissonDiscPoint = GetPoissonDiscPoint();
                if(poissonDiscPoint.x >= left && poissonDiscPoint.x <= right)
                {
                    return poissonDiscPoint;
                }
            }
            Debug.Log("Fallback: no suitable poissonDiscPoint found for EnvironmentSample");
        }
		// fallback - normal randomized position
        return GetFloorPosition(new Vector2(UnityEngine.Random.Range(0.0f + reducePositionXAreaByPrc * 0.5f, 1.0f - reducePositionXAreaByPrc * 0.5f), UnityEngine.Random.Range(0.0f, 1.0f)));
	}

	/// <summary>
	/// Normalized position over the room less one wall thickness on the right and top, with Z 0.
	/// </summary>
	public Vector3 GetPosition(Vector2 normalizedPos)
	{
		return new Vector3(dimensions.x + normalizedPos.x * (dimensions.width - thicknessOfWalls), dimensions.y + normalizedPos.y * (dimensions.height - thicknessOfWalls), 0);
	}

	/// <summary>
	/// Inverse of GetPosition, so GetNormalizedPosition(GetPosition(p)) returns p.
	/// </summary>
	public Vector2 GetNormalizedPosition(Vector3 actualPos)
	{
		return new Vector2((actualPos.x - dimensions.x) / (dimensions.width - wallThickness), (actualPos.y - dimensions.y) / (dimensions.height - wallThickness));
	}

	/// <summary>
	/// Uses the floor rectangle with the 0.03 margin, so it reverses GetFloorPosition's y exactly
	/// only when no Floor component reshapes the band.
	/// </summary>
	public Vector2 GetNormalizedFloorPosition(Vector3 actualPos)
	{
		return new Vector2((actualPos.x - dimensions.x) / (dimensions.width - wallThickness), (actualPos.y - floorDimensions.y - 0.03f) / (floorDimensions.height - 0.03f));
	}

	/// <summary>
	/// Only queues the definition; it is built on the first Update after the room is instantiated.
	/// The -1 floor defaults mean default placement, and the returned definition can be withdrawn
	/// with RemoveEventObjectBeforeInstantiation.
	/// </summary>
	public RoomObjectDefinition AddEventObject(string model, string objectIdentifier = null, float floorX = -1f, float floorY = -1f, float xOffset = 0f, float yOffset = 0f, float overrideZ = 0f)
	{
		RoomObjectDefinition roomObjectDefinition = new RoomObjectDefinition(model, objectIdentifier, floorX, floorY, xOffset, yOffset, overrideZ);
		this.roomObjectDefinitions.Add(roomObjectDefinition);
		return roomObjectDefinition;
	}

	public void RemoveEventObjectBeforeInstantiation(RoomObjectDefinition definition)
	{
		if (this.roomObjectDefinitions.Contains(definition))
		{
			this.roomObjectDefinitions.Remove(definition);
		}
	}

	/// <summary>
	/// Removes the object from the element lists and the identifier table. Collidables also trigger
	/// an immediate nav-grid rebuild. The GameObject itself is not destroyed here.
	/// </summary>
	public void RemoveEventObject(string objectIdentifier)
	{
		GameObject eventObject = this.FindEventObjectByID(objectIdentifier);
		if (eventObject == null)
		{
			return;
		}
		RoomEventElement eventElement = eventObject.GetComponent<RoomEventElement>();
		if (this.eventElementList.Contains(eventElement))
		{
			this.eventElementList.Remove(eventElement);
		}
		if (eventElement.isCollidable && this.collidableElementList.Contains((RoomCollidableElement)eventElement))
		{
			this.collidableElementList.Remove((RoomCollidableElement)eventElement);
			this.GenerateNavGrid();
		}
		this.instantiatedEventObjects.Remove(objectIdentifier);
	}

	/// <summary>
	/// Returns null for an empty or unknown identifier.
	/// </summary>
	public GameObject FindEventObjectByID(string objectIdentifier)
	{
		GameObject result = null;
		if (!string.IsNullOrEmpty(objectIdentifier) && this.instantiatedEventObjects.ContainsKey(objectIdentifier))
		{
			result = this.instantiatedEventObjects[objectIdentifier];
		}
		return result;
	}

	/// <summary>
	/// From an event, every living event entity that is not a critter or ship dude is registered,
	/// NPC or not. Otherwise only living NPCs in the room qualify. Both loops cast entities to
	/// GameEntity.
	/// </summary>
	public void RegisterThreatEntities(bool aggroImmediately = false, bool registerFromEvent = false)
	{
		if (registerFromEvent)
		{
			foreach (GameEntity entity in randomEvent.entities)
			{
				if (!entity.dead && !entity.isCritter && !entity.IsType(GameEntityType.shipDude))
				{
					RegisterThreatEntity(entity, aggroImmediately);
				}
			}
			return;
		}
		foreach (GameEntity roomEntity in entityList)
		{
			if (!roomEntity.dead && !roomEntity.isCritter && !roomEntity.IsType(GameEntityType.shipDude) && roomEntity.isNPC)
			{
				RegisterThreatEntity(roomEntity, aggroImmediately);
			}
		}
	}

	/// <summary>
	/// Dead, passive and threat-exempt entities are ignored. An entity not owned by a player
	/// becomes a threat to every living crew member except itself and its owner. Loot hoarders stop
	/// there. For other entities, each eligible pair in the room registers threat both ways unless
	/// friendly, and optionally takes aggro at once.
	/// </summary>
	public void RegisterThreatEntity(Entity entity, bool aggroImmediately = false)
	{
		GameEntity gameEntity = (GameEntity)entity;
		if (entity == null || entity.dead || entity.attacksOnlyWhenProvoked || entity.dontRegisterAsThreat)
		{
			return;
		}
		if (!gameEntity.IsPlayerOrOwnedByPlayer())
		{
			foreach (Character crewMember in MonoSingleton<LandingPartyHandler>.instance.crew)
			{
				if (!crewMember.dead && crewMember != entity && gameEntity.owner != crewMember)
				{
					crewMember.RegisterThreatEntity(entity, aggroImmediately);
				}
			}
		}
		if (((GameEntity)entity).IsType(GameEntityType.lootHoarder))
		{
			return;
		}
		foreach (GameEntity other in entityList)
		{
			// Pairs where both sides belong to the player are skipped, as are the entity's owner,
			// critters, ship dudes and the dead.
			if (!other.dead
				&& other != entity
				&& !other.isCritter
				&& !other.IsType(GameEntityType.shipDude)
				&& gameEntity.owner != other
				&& (!gameEntity.IsPlayerOrOwnedByPlayer() || !other.IsPlayerOrOwnedByPlayer()))
			{
				if (!other.IsSupposedToBeFriendly(entity) && !entity.dontRegisterAsThreat)
				{
					other.threat.AddEntity(entity);
				}
				if (!gameEntity.IsSupposedToBeFriendly(other))
				{
					entity.threat.AddEntity(other);
				}
				if (aggroImmediately)
				{
					entity.threat.AggroUs(other);
				}
			}
		}
	}

	/// <summary>
	/// Linear search by the byte ID from GetNextDestroyableID; the first match wins.
	/// </summary>
	public DestroyableObject GetDestroyableObject(byte id)
	{
		foreach(DestroyableObject destroyable in this.destroyableObjects)
		{
			if (destroyable.id == id)
			{
				return destroyable;
			}
		}
		return null;
	}

	/// <summary>
	/// Linear search by the IDs Initialize and the add methods hand out.
	/// </summary>
	public RoomControl GetRoomControl(byte id)
	{
		foreach (RoomControl rc in this.controlList)
		{
			if (rc.id == id)
			{
				return rc;
			}
		}
		return null;
	}
	/////////////////////////////////////////////////////////////////////////////
	public void AddTrap(Trap trap)
	{
		if (!trapList.Contains(trap))
		{
			trapList.Add(trap);
		}
	}
	/////////////////////////////////////////////////////////////////////////////
	public void RemoveTrap(Trap trap)
	{
		if (trapList.Contains(trap))
		{
			trapList.Remove(trap);
		}
	}
	/////////////////////////////////////////////////////////////////////////////
	/**
	 * Zone behavior overrides
	 */
	public void SetEventTableTemplate(EventTableTemplate template)
	{
		roomEventTableTemplate = template;
	}
	public void SetEventTable(EventTable table)
	{
		roomEventTable = table;
	}
	/////////////////////////////////////////////////////////////////////////////
	public void SetCritterType(string type)
	{
		critterType = type;
	}

	/// <summary>
	/// Spawns up to critterCount critters of the room's type at the event's level, or level 1
	/// without an event. Any null model is skipped, so fewer may appear.
	/// </summary>
	public void InstantiateRandomCritters(int critterCount)
	{
		if (string.IsNullOrEmpty(critterType))
		{
			return;
		}
		for (int i = 0; i < critterCount; ++i)
		{
			GameObject g = EntityModelManager.instance.GetRandomModel(critterType, randomEvent != null ? randomEvent.eventLevel : 1);
			if (g == null)
			{
				continue;
			}
			Enemy.Spawn(g, null, this);
		}
	}


	/// <summary>
	/// Collects hoverables near pos from entities in this room and every door-linked room, loot,
	/// usable controls, live destroyables and unblown automatic doors. Friendly entities need pos
	/// inside their collider, and friendly drones and turrets are left out. Hostiles also count
	/// within radius, and loot within half of it. All others need pos inside the collider. Every
	/// hover collider must be a BoxCollider.
	/// </summary>
	public List<IHoverable> GetIHoverablesAroundPosition(Vector3 pos, float radius = 0f, bool preferHostile = true)
	{
		List<Tuple<IHoverable, float>> hoverablesByDistance = new List<Tuple<IHoverable, float>>();
		List<IHoverable> hoverablesAroundPosition = new List<IHoverable>();
		ForEachEntity(delegate(Entity ent)
		{
			if (ent.dead)
			{
				return;
			}
			if (ent is GameEntity)
			{
				GameEntity gameEntity = ent as GameEntity;
				if ((gameEntity.IsType(GameEntityType.drone) || gameEntity.IsType(GameEntityType.turret)) && gameEntity.IsFriendlyTowardsPlayer())
				{
					return;
				}
			}
			BoxCollider boxCollider = ent.hoverCollider as BoxCollider;
			float distance = Vector2.Distance(boxCollider.bounds.center, pos);
			if (ent.IsFriendlyTowardsPlayer())
			{
				if (boxCollider.bounds.Contains(new Vector3(pos.x, pos.y, boxCollider.bounds.center.z)) && !hoverablesAroundPosition.Contains(ent))
				{
					hoverablesAroundPosition.Add(ent);
					hoverablesByDistance.Add(new Tuple<IHoverable, float>(ent, distance));
				}
			}
			else if (distance <= radius || boxCollider.bounds.Contains(new Vector3(pos.x, pos.y, boxCollider.bounds.center.z)))
			{
				if (!hoverablesAroundPosition.Contains(ent))
				{
					hoverablesAroundPosition.Add(ent);
					hoverablesByDistance.Add(new Tuple<IHoverable, float>(ent, distance));
				}
			}
		}, true, false);
		foreach (LootItem lootDrop in lootDropList)
		{
			BoxCollider boxCollider = lootDrop.hoverCollider as BoxCollider;
			float distance = Vector2.Distance(boxCollider.bounds.center, pos);
			if ((!(distance <= radius * 0.5f) && !boxCollider.bounds.Contains(new Vector3(pos.x, pos.y, boxCollider.bounds.center.z))) || hoverablesAroundPosition.Contains(lootDrop))
			{
				continue;
			}
			hoverablesAroundPosition.Add(lootDrop);
			hoverablesByDistance.Add(new Tuple<IHoverable, float>(lootDrop, distance));
		}
		foreach (RoomControl control in controlList)
		{
			if (!control.canBeUsedByLocalPlayer)
			{
				continue;
			}
			BoxCollider boxCollider = control.hoverCollider as BoxCollider;
			float distance = Vector2.Distance(boxCollider.bounds.center, pos);
			if (boxCollider.bounds.Contains(new Vector3(pos.x, pos.y, boxCollider.bounds.center.z)) && !hoverablesAroundPosition.Contains(control))
			{
				hoverablesAroundPosition.Add(control);
				hoverablesByDistance.Add(new Tuple<IHoverable, float>(control, distance));
			}
		}
		foreach (DestroyableObject destroyable in destroyableObjects)
		{
			if (destroyable.destroyed)
			{
				continue;
			}
			BoxCollider boxCollider = destroyable.hoverCollider as BoxCollider;
			float distance = Vector2.Distance(boxCollider.bounds.center, pos);
			if (boxCollider.bounds.Contains(new Vector3(pos.x, pos.y, boxCollider.bounds.center.z)) && !hoverablesAroundPosition.Contains(destroyable))
			{
				hoverablesAroundPosition.Add(destroyable);
				hoverablesByDistance.Add(new Tuple<IHoverable, float>(destroyable, distance));
			}
		}
		foreach (Door door in doors)
		{
			DoorOpenAutomatic automatic = door.automatic;
			if (automatic == null || automatic.blownUp)
			{
				continue;
			}
			BoxCollider boxCollider = automatic.hoverCollider as BoxCollider;
			float distance = Vector2.Distance(boxCollider.bounds.center, pos);
			if (boxCollider.bounds.Contains(new Vector3(pos.x, pos.y, boxCollider.bounds.center.z)) && !hoverablesAroundPosition.Contains(automatic))
			{
				hoverablesAroundPosition.Add(automatic);
				hoverablesByDistance.Add(new Tuple<IHoverable, float>(automatic, distance));
			}
		}
		// Hostile-first sorts by hoverPriority from high to low, then by hoverObjectType, then by
		// distance. Otherwise only distance counts, nearest first.
		if (preferHostile)
		{
			hoverablesByDistance.Sort(delegate(Tuple<IHoverable, float> x, Tuple<IHoverable, float> y)
			{
				int order = y.Item1.hoverPriority.CompareTo(x.Item1.hoverPriority);
				if (order == 0)
				{
					order = x.Item1.hoverObjectType.CompareTo(y.Item1.hoverObjectType);
				}
				if (order == 0)
				{
					order = x.Item2.CompareTo(y.Item2);
				}
				return order;
			});
		}
		else
		{
			hoverablesByDistance.Sort((Tuple<IHoverable, float> x, Tuple<IHoverable, float> y) => x.Item2.CompareTo(y.Item2));
		}
		hoverablesAroundPosition.Clear();
		foreach (Tuple<IHoverable, float> entry in hoverablesByDistance)
		{
			hoverablesAroundPosition.Add(entry.Item1);
		}
		return hoverablesAroundPosition;
	}

	/// <summary>
	/// Finds entities whose trigger BoxColliders, on the entity or its children, contain pos. The
	/// collider's own Z is used so pos's Z does not matter. Each entity is listed once.
	/// </summary>
	public List<Entity> GetEntitiesAtPosition(Vector3 pos, float radius = 0f)
	{
		List<Entity> found = new List<Entity>();
		foreach (Entity entity in entities)
		{
			BoxCollider[] componentsInChildren = entity.gameObject.GetComponentsInChildren<BoxCollider>();
			foreach (BoxCollider boxCollider in componentsInChildren)
			{
				if (boxCollider.isTrigger)
				{
					Bounds bounds = boxCollider.bounds;
					if (bounds.Contains(new Vector3(pos.x, pos.y, boxCollider.bounds.center.z)) && !found.Contains(entity))
					{
						found.Add(entity);
					}
				}
			}
		}
		return found;
	}

	/// <summary>
	/// True if any entity under pos is not friendly toward the player.
	/// </summary>
	public bool HasHostileEntityAtPosition(Vector3 pos)
	{
		List<Entity> entitiesAtPosition = GetEntitiesAtPosition(pos);
		foreach (Entity entity in entitiesAtPosition)
		{
			if (!entity.IsFriendlyTowardsPlayer())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Queued description of an event object. floorX and floorY are normalized floor coordinates,
	/// with negative values meaning default placement. xOffset and yOffset are added to the floor
	/// point, and overrideZ 0 keeps the Z chosen at placement.
	/// </summary>
	public class RoomObjectDefinition
	{
		public string model;

		public string objectIdentifier;

		public float floorX;

		public float floorY;

		public float xOffset;

		public float yOffset;

		public float overrideZ;

		public RoomObjectDefinition(string model, string objectIdentifier, float floorX, float floorY, float xOffset, float yOffset, float overrideZ)
		{
			this.model = model;
			this.objectIdentifier = objectIdentifier;
			this.floorX = floorX;
			this.floorY = floorY;
			this.xOffset = xOffset;
			this.yOffset = yOffset;
			this.overrideZ = overrideZ;
		}
	}
	
	/// <summary>
	/// Default door height values for base rooms; subclasses may override.
	/// </summary>
	public virtual float GetDoorPositionY()
	{
		return 0.173f;
	}

	public virtual float GetDoorHeight()
	{
		return 0.54f;
	}

	/// <summary>
	/// Virtual so subclasses can change how spots are recorded. The list is created lazily, and
	/// duplicates are allowed.
	/// </summary>
	public virtual void AddOccupiedRoofSpot(Vector3 spot)
	{
		if (occupiedRoofSpots == null)
		{
			occupiedRoofSpots = new List<Vector3>();
		}
		occupiedRoofSpots.Add(spot);
	}

	/// <summary>
	/// Only x is compared, and only strictly within 0.05. For example, an occupied spot at 2.00
	/// blocks 1.96 but not 2.05.
	/// </summary>
	protected bool RoofSpotOccupied(Vector3 spot)
	{
		if (occupiedRoofSpots != null)
		{
			foreach (Vector3 occupiedRoofSpot in occupiedRoofSpots)
			{
				if (spot.x < occupiedRoofSpot.x + 0.05f && spot.x > occupiedRoofSpot.x - 0.05f)
				{
					return true;
				}
			}
		}
		return false;
	}

    // this is a bit hacky solution to tell the room to re-make its navgrid, for example, if a new prop has been added to it
	public bool navgridIsDirty;
    /// <summary>
    /// Rooms with a Floor component get a FloorNavGrid; others get a RoomNavGrid built with 0.05.
    /// Clearing the dirty flag stops Update from rebuilding again.
    /// </summary>
    public void GenerateNavGrid()
    {
        if(floor != null)
        {
            roomNavGrid = new FloorNavGrid(this);
        }
        else
        {
            roomNavGrid = new RoomNavGrid(this, 0.05f); 
        }
		navgridIsDirty = false;
    }

	/// <summary>
	/// Asks PathFinding for a path from the room's left edge to its right edge less one wall. Each
	/// end's y is half the local floor depth there. navGrid must already be generated.
	/// </summary>
	public bool IsNavGridWalkable()
	{
		List<Vector2> path = new List<Vector2>();
		float minY;
		float maxY;
		float x = dimensions.x;
		FloorBoundaries(x, dimensions.y, false, out minY, out maxY);
		Vector2 startPos = new Vector2(x, 0.5f * (maxY - minY));
		x = dimensions.x + dimensions.width - wallThickness;
		FloorBoundaries(x, dimensions.y, false, out minY, out maxY);
		Vector2 endPos = new Vector2(x, 0.5f * (maxY - minY));
		if (Singleton<PathFinding>.instance.GeneratePath(this.navGrid, startPos, endPos, path, null, true))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// If no path crosses the room, up to 21 passes each deactivate one random collidable near
	/// path[0], the first point left by the failed search. The radius grows from 0.3 to 0.5 by 0.01
	/// per pass, and the grid is rebuilt after each. If that fails, up to 11 passes remove every
	/// collidable within 0.5, ignoring priorities.
	/// </summary>
	public void ValidateNavGrid()
	{
		List<Vector2> path = new List<Vector2>();
		float minY;
		float maxY;
		float x = dimensions.x;
		FloorBoundaries(x, dimensions.y, false, out minY, out maxY);
		Vector2 startPos = new Vector2(x, 0.5f * (maxY - minY));
		x = dimensions.x + dimensions.width - wallThickness;
		FloorBoundaries(x, dimensions.y, false, out minY, out maxY);
		Vector2 endPos = new Vector2(x, 0.5f * (maxY - minY));
		if (Singleton<PathFinding>.instance.GeneratePath(this.navGrid, startPos, endPos, path, null, true))
		{
			return;
		}
		// cleanup: remove props blocking the path
		Debug.LogWarning("Floor in " + this + " is blocked by props! Cleaning up the blocking objects...");

		int retries = 20;
		bool success = false;
		do
		{
			Vector3 pos = new Vector3(path[0].x, path[0].y);
			// With retries counting down from 20 to 0, the radius runs from 0.3 to 0.5.
			List<RoomCollidableElement> nearest = GetNearestCollidablesForRemoval(pos, 0.3f + (20 - retries) * 0.01f);
			RoomCollidableElement removable = nearest.GetRandom(false);
			if (removable != null)
			{
				removable.RemoveReferences();
				removable.gameObject.SetActive(false);
				Debug.Log("Removed prop " + removable.name + " because it was blocking the path");
			}

			GenerateNavGrid();
			path.Clear();
			if (Singleton<PathFinding>.instance.GeneratePath(this.navGrid, startPos, endPos, path, null, true))
			{
				success = true;
				break;
			}
		} while (retries-- > 0);

		if (!success)
		{
			Debug.LogError("Nav grid validation has failed in " + this.name + "! Removing blocking props using BRUTE FORCE (tm)");

			retries = 10;
			success = false;
			do
			{
				Vector3 pos = new Vector3(path[0].x, path[0].y);
				List<RoomCollidableElement> nearest = GetNearestCollidablesForRemoval(pos, 0.5f, false);
				nearest.ForEach(delegate (RoomCollidableElement lollidable) {
					if (lollidable != null)
					{
						lollidable.RemoveReferences();
						lollidable.gameObject.SetActive(false);
						Debug.Log("Removed prop " + lollidable.name + " because it was blocking the path");
					}
				});

				GenerateNavGrid();
				path.Clear();
				if (Singleton<PathFinding>.instance.GeneratePath(this.navGrid, startPos, endPos, path, null, true))
				{
					success = true;
					break;
				}
			} while (retries-- > 0);
		}


		if (!success)
		{
			Debug.LogError("Even BRUTE FORCE (tm) has failed in " + this.name + "! Now is a good time to start panicking!");
		}
	}

	/// <summary>
	/// Clamps y into the local floor band, then checks for a path to the room's left edge. The
	/// final argument is false here, unlike the edge-to-edge checks.
	/// </summary>
	public bool IsPathAvailableFromPosition(Vector3 position)
	{
		List<Vector2> path = new List<Vector2>();
		float minY;
		float maxY;
		FloorBoundaries(position.x, position.y, false, out minY, out maxY);
		// clamp y in case position is below or above possible floor heights
		position.y = Mathf.Clamp(position.y, minY, maxY);

		float x = dimensions.x;
		FloorBoundaries(x, dimensions.y, false, out minY, out maxY);
		Vector2 leftPos = new Vector2(x, 0.5f * (maxY - minY));
		if (!Singleton<PathFinding>.instance.GeneratePath(this.navGrid, position, leftPos, path, null, false))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Gathers collidables whose area is closer than maxDistance. With prioritize, it prefers ones
	/// neither event-spawned nor interactable, then ones not event-spawned, and only then
	/// everything found, with a warning.
	/// </summary>
	private List<RoomCollidableElement> GetNearestCollidablesForRemoval(Vector3 position, float maxDistance, bool prioritize = true)
	{
		List<RoomCollidableElement> nearby = new List<RoomCollidableElement>();
		foreach (RoomCollidableElement collidableElement in collidableElementList)
		{
			if (Utils.DistancePointToRectangle(position, collidableElement.collidableArea, false) < maxDistance)
			{
				nearby.Add(collidableElement);
			}
		}
		if (prioritize)
		{
			// first, remove elements not added by events, and...
			List<RoomCollidableElement> nonEventElements = nearby.FindAll((RoomCollidableElement x) => !x.spawnedbyEvent && !x.interactable);
			if (nonEventElements.Count > 0)
			{
				return nonEventElements;
			}
			List<RoomCollidableElement> nonEventElements2 = nearby.FindAll((RoomCollidableElement x) => !x.spawnedbyEvent);
			if(nonEventElements2.Count > 0)
			{
				return nonEventElements2;
			}
			if (nearby.Count > 0)
			{
				Debug.LogWarning("Unable to find non-event elements for removal, removed element may be spawned by an event!");
			}
		}
		return nearby;
	}
	
	/// <summary>
	/// Cyborg bunker variants and mines put the door floor at 0.125; every other inside type uses
	/// 0.163.
	/// </summary>
	public virtual float GetDoorFloorPositionY()
	{
		return roomInsideRoomType == InsideRoomType.cyborgBunkerBlue || roomInsideRoomType == InsideRoomType.cyborgBunkerGreen || roomInsideRoomType == InsideRoomType.cyborgBunkerRed || roomInsideRoomType == InsideRoomType.mine || roomInsideRoomType == InsideRoomType.cyborgBunker ? 0.125f : 0.163f;
	}

	/// <summary>
	/// Outside rooms choose by the map's zone type, defaulting to desert. Rooms that are none of
	/// the four inside classes use shipDeep for CTF and main-ship rooms and cyborgBunker3
	/// otherwise. Inside rooms choose by insideRoomType, defaulting to cyborgBunker1.
	/// </summary>
	public AmbienceSound GetAmbienceSoundType()
	{
		if (this is OutsideRoom)
		{
			switch (((GameMap)parentMap).mapTarget.mapType)
			{
			case MapType.forestZone:
				return AmbienceSound.forest;
			case MapType.mushroomForest:
				return AmbienceSound.mushroomForest;
			case MapType.palmDesertZone:
				return AmbienceSound.desert;
			case MapType.ruinedCity:
				return AmbienceSound.ruinedCity;
			case MapType.snowZone:
				return AmbienceSound.snow;
			case MapType.trychForest:
				return AmbienceSound.succulentForest;
			case MapType.tutorialForest:
				return AmbienceSound.forest;
			default:
				return AmbienceSound.desert;
			}
		}
        if( (this is InsideElevator || this is InsideRoom || this is InsideSlopeRoom || this is InsideCorridor) == false)
        {
            if(this is CTFRoom)//is ctf redorblue room
            {
                return AmbienceSound.shipDeep;
            }
            if(this is MainShipRoom || this is MainShipElevator)
            {
                return AmbienceSound.shipDeep;
            }
	        return AmbienceSound.cyborgBunker3;
        }

        switch (insideRoomType)
        {
        case InsideRoomType.cyborgBunker:
                return AmbienceSound.cyborgBunker1;
        case InsideRoomType.cyborgBunkerLegacy:
                return AmbienceSound.cyborgBunker1;
        case InsideRoomType.cyborgBunkerGreen:
                return AmbienceSound.cyborgBunker2;
        case InsideRoomType.cyborgBunkerRed:
                return AmbienceSound.cyborgBunker3;
        case InsideRoomType.desertCave:
            return AmbienceSound.desert;
        case InsideRoomType.gloriousBunker:
        case InsideRoomType.gloriousCave:
        case InsideRoomType.gloriousBunkerGreen:
        case InsideRoomType.gloriousBunkerPurple:
            return AmbienceSound.gloriousBunker;
        case InsideRoomType.imperiumSafeHouse:
                return AmbienceSound.cyborgBunker3;
            case InsideRoomType.pacifierBunker:
                return AmbienceSound.cyborgBunker1;
            case InsideRoomType.mine:
                return AmbienceSound.mine;
            case InsideRoomType.snowCave:
            return AmbienceSound.snow;
        case InsideRoomType.forestCave:
            return AmbienceSound.forest;
        case InsideRoomType.templeBunkerCool:
        case InsideRoomType.templeBunkerWarm:
            return AmbienceSound.primordialTemple;
        default:
            return AmbienceSound.cyborgBunker1;
        }
    }

	/// <summary>
	/// Enabling with no arrow creates one pointing at the room. Its condition keeps it shown only
	/// while neither bottom corner of the room is in the camera's viewport. Any other call while an
	/// arrow exists, enabling again included, marks it for deletion and clears the reference.
	/// </summary>
	public void SetWaypoint(bool enabled)
	{
		if (enabled && waypointArrow == null)
		{
			waypointArrow = PointyArrowSystem.instance.PointAt(base.gameObject, null, PointyArrow.RotationModes.FromScreenCenter, 0.5f * dimensions.width, 0.25f);
			waypointArrow.visibilityCondition = delegate
			{
				Vector3 a = Camera.main.WorldToViewportPoint(new Vector3(boundaries.x, boundaries.y));
				Vector3 a2 = Camera.main.WorldToViewportPoint(new Vector3(boundaries.x + boundaries.width, boundaries.y));
				return !((a.x >= 0f && a.x <= 1f && a.y >= 0f && a.y <= 1f) || (a2.x >= 0f && a2.x <= 1f && a2.y >= 0f && a2.y <= 1f));
			};
		}
		else if (waypointArrow != null)
		{
			waypointArrow.DeleteMe = true;
			waypointArrow = null;
		}
	}

	/// <summary>
	/// Outside rooms qualify when the current outside map's zone type matches the group's. Inside
	/// rooms qualify when their inside type is among the group's types.
	/// </summary>
	public bool CanSpawnEnemyGroup(string enemyGroup)
	{
		OutsideZoneType type = OutsideZoneType.numTypes;
		InsideRoomType[] types = null;
		Utils.GetRoomTypeForEnemyGroup(enemyGroup, out type, out types);
		if (roomType == RoomType.outside)
		{
			return ((OutsideMap)MonoSingleton<IMap>.instance).zoneType == type;
		}
		return types.Contains(insideRoomType);
	}
}
