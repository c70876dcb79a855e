/*
 * Procedurally builds a map of rooms, runs its events and saves its state for later visits.
 * GenerateMap is the coroutine that drives it: a grid of tile nodes is filled recursively from
 * cell (0, 0), each node's template rooms become instantiated Room objects linked by doors, and
 * stacked elevator shafts are merged. A breadth-first walk from the start room then gives each
 * room a distance and danger level, which later orders event, quest and first-encounter placement.
 * UnityEngine.Random is seeded from the map seed, and its seed is saved and restored around
 * several frame yields so that other code running in those frames does not shift the map's
 * sequence. SaveMapState writes doors, loot, minimap and quest progress back to the map target,
 * and the next generation reads them to restore locks, visited rooms, loot and quest variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

/// <summary>
/// Start must run before the first Update, because it sets the seed, mapTarget and the prefab sizes
/// that GenerateMap reads; generation itself begins on the first Update.
/// </summary>
public class GameMap : IMap
{
	public GameMap()
	{
	}

	public float height
	{
		get
		{
			return this.mapHeight;
		}
	}

	public float width
	{
		get
		{
			return this.mapWidth;
		}
	}

	public Vector2 mapSize
	{
		get
		{
			return this.pMapSize;
		}
	}

	public float mapMinX
	{
		get
		{
			return this.pMapMinX;
		}
	}

	public float decalZ
	{
		get
		{
			return this.floorDecalZ;
		}
	}

	public float decalExtraFloorHeight
	{
		get
		{
			return this.floorDecalExtraFloorHeight;
		}
	}

	public RandomEvent questEvent
	{
		get
		{
			return this.mapQuestEvent;
		}
	}

	/// <summary>
	/// True only when the map target names a boss type that is not invalid and whose enum value is
	/// below 10.
	/// </summary>
	public bool hasBoss
	{
		get
		{
			return this.mapTarget.bossType != BossType.invalid && (int)this.mapTarget.bossType < 10;
		}
	}

	public bool hasGemBeenDropped { get; set; }

	public bool lootHoarderSpawned
	{
		get
		{
			return this.hasLootHoarderBeenSpawned;
		}
	}

	public ToggleableObjectHandler toggleableObjects
	{
		get
		{
			return this.toggleableObjectHandler;
		}
	}

	public bool postGenerating
	{
		get
		{
			return this.isPostGenerating;
		}
	}

	/// <summary>
	/// Sizes the grid in whole tiles of tileSize * pixelUnits world units, and the division
	/// truncates: a width of 100 with a product of 8 gives 12.5, so 12 columns, and the leftover 4
	/// units get no cell. Generation starts at cell (0, 0) with an orientation drawn from the
	/// seeded UnityEngine.Random and fills every cell the recursion can reach.
	/// </summary>
	private void BuildTileMap()
	{
		this.tileMapNodes = new List<YetAnotherMapNode>();
		this.nodesCreated = new YetAnotherMapNode[(int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)), (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits))];
		this.AddTileMapNodeRecursively(0, 0, UnityEngine.Random.Range(0, 2) == 1);
	}

	/// <summary>
	/// Builds the six constraints a template must satisfy before it is placed at (x, y). Each slot
	/// looks at the cell where the neighbour on that side would start and reads that neighbour
	/// template's opening on the side facing back; for example, slot 0 of a horizontal node reads
	/// cell (x + 2, y) and that node's slot 3. A placed neighbour with an opening gives connection,
	/// one without an opening gives noConnection, an empty cell gives dontCare, and a neighbour
	/// position outside the grid gives noConnection.
	/// </summary>
	private TileMapNodeCondition[] GetTileConditions(int x, int y, bool horizontal)
	{
		TileMapNodeCondition[] conditions = new TileMapNodeCondition[6];
		// Because nodes are placed one at a time, which slots come out as dontCare depends on the
		// order in which cells were visited. The template chosen now then constrains the
		// neighbours placed after it.
		if (horizontal)
		{
			if (x - 1 >= 0 && y - 1 >= 0)
			{
				if (this.nodesCreated[x - 1, y] != null)
				{
					if (this.nodesCreated[x - 1, y].node.connections[4] != null)
					{
						conditions[1] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[1] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[1] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[1] = TileMapNodeCondition.noConnection;
			}
			if (x - 1 >= 0 && y + 1 < (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)))
			{
				if (this.nodesCreated[x, y + 1] != null)
				{
					if (this.nodesCreated[x, y + 1].node.connections[4] != null)
					{
						conditions[3] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[3] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[3] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[3] = TileMapNodeCondition.noConnection;
			}
			if (x + 1 < (int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)) && y + 2 < (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)))
			{
				if (this.nodesCreated[x + 1, y + 1] != null)
				{
					if (this.nodesCreated[x + 1, y + 1].node.connections[1] != null)
					{
						conditions[2] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[2] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[2] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[2] = TileMapNodeCondition.noConnection;
			}
			if (x + 2 < (int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)) && y + 1 < (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)))
			{
				if (this.nodesCreated[x + 2, y] != null)
				{
					if (this.nodesCreated[x + 2, y].node.connections[3] != null)
					{
						conditions[0] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[0] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[0] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[0] = TileMapNodeCondition.noConnection;
			}
			if (x + 2 < (int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)) && y - 1 >= 0)
			{
				if (this.nodesCreated[x + 1, y - 1] != null)
				{
					if (this.nodesCreated[x + 1, y - 1].node.connections[3] != null)
					{
						conditions[4] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[4] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[4] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[4] = TileMapNodeCondition.noConnection;
			}
			if (y - 2 >= 0)
			{
				if (this.nodesCreated[x, y - 1] != null)
				{
					if (this.nodesCreated[x, y - 1].node.connections[0] != null)
					{
						conditions[5] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[5] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[5] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[5] = TileMapNodeCondition.noConnection;
			}
		}
		else
		{
			// A vertical node uses the same lookups over its own neighbour layout; for example,
			// slot 0 reads cell (x, y + 2) and that node's slot 5.
			if (x - 2 >= 0)
			{
				if (this.nodesCreated[x - 1, y] != null)
				{
					if (this.nodesCreated[x - 1, y].node.connections[0] != null)
					{
						conditions[3] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[3] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[3] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[3] = TileMapNodeCondition.noConnection;
			}
			if (x - 1 >= 0 && y + 2 < (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)))
			{
				if (this.nodesCreated[x - 1, y + 1] != null)
				{
					if (this.nodesCreated[x - 1, y + 1].node.connections[5] != null)
					{
						conditions[2] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[2] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[2] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[2] = TileMapNodeCondition.noConnection;
			}
			if (x + 1 < (int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)) && y + 2 < (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)))
			{
				if (this.nodesCreated[x, y + 2] != null)
				{
					if (this.nodesCreated[x, y + 2].node.connections[5] != null)
					{
						conditions[0] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[0] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[0] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[0] = TileMapNodeCondition.noConnection;
			}
			if (x + 2 < (int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)) && y + 1 < (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)))
			{
				if (this.nodesCreated[x + 1, y + 1] != null)
				{
					if (this.nodesCreated[x + 1, y + 1].node.connections[1] != null)
					{
						conditions[4] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[4] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[4] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[4] = TileMapNodeCondition.noConnection;
			}
			if (x + 1 < (int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits)) && y - 1 >= 0)
			{
				if (this.nodesCreated[x + 1, y] != null)
				{
					if (this.nodesCreated[x + 1, y].node.connections[2] != null)
					{
						conditions[5] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[5] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[5] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[5] = TileMapNodeCondition.noConnection;
			}
			if (x - 1 >= 0 && y - 1 >= 0)
			{
				if (this.nodesCreated[x, y - 1] != null)
				{
					if (this.nodesCreated[x, y - 1].node.connections[2] != null)
					{
						conditions[1] = TileMapNodeCondition.connection;
					}
					else
					{
						conditions[1] = TileMapNodeCondition.noConnection;
					}
				}
				else
				{
					conditions[1] = TileMapNodeCondition.dontCare;
				}
			}
			else
			{
				conditions[1] = TileMapNodeCondition.noConnection;
			}
		}
		return conditions;
	}

	/// <summary>
	/// Places one node at (x, y), recurses into its six neighbours and returns the node that the
	/// caller's connection slot should point to. A horizontal node covers (x, y) and (x + 1, y),
	/// and a vertical node covers (x, y) and (x, y + 1). Out-of-grid positions return null. If
	/// either covered cell is already taken, the node already there is returned, so neighbours that
	/// meet from two sides end up referencing the same object.
	/// </summary>
	private YetAnotherMapNode AddTileMapNodeRecursively(int x, int y, bool horizontal)
	{
		// Uses the same truncated grid size as the array allocated in BuildTileMap; the bounds
		// checks below depend on the two agreeing.
		int gridWidth = (int)(this.mapWidth / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits));
		int gridHeight = (int)(this.mapHeight / (MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits));
		TileMapNodeCondition[] conditions = new TileMapNodeCondition[6];
		YetAnotherMapNode yetAnotherMapNode = null;
		if (horizontal)
		{
			// A horizontal node occupies (x, y) and (x + 1, y), so x may go up to gridWidth - 2 at most.
			if (x < 0 || x > gridWidth - 2 || y < 0 || y > gridHeight - 1)
			{
				return null;
			}
			// If either covered cell is occupied, the branch ends. The occupant is returned so the
			// caller links to it rather than placing an overlapping node.
			if (this.nodesCreated[x, y] != null)
			{
				return this.nodesCreated[x, y];
			}
			if (this.nodesCreated[x + 1, y] != null)
			{
				return this.nodesCreated[x + 1, y];
			}
			// Constraints are read before this node is stored, so they only see cells filled by
			// earlier calls.
			conditions = this.GetTileConditions(x, y, horizontal);
			// The first argument to GetRandomNode is true only in the vertical branch below.
			// Together with the six conditions, it selects the template.
			yetAnotherMapNode = new YetAnotherMapNode(MapNodeLoader.instance.GetRandomNode(false, conditions));
			if (yetAnotherMapNode == null)
			{
				Debug.Log(string.Concat(new object[]
				{
					"Horizontal newNode == null -> Conditions: BottomLeft:",
					conditions[5],
					" BottomRight: ",
					conditions[4],
					" Left: ",
					conditions[1],
					" Right: ",
					conditions[0],
					" TopLeft: ",
					conditions[3],
					" TopRight: ",
					conditions[2]
				}));
			}
			// The offset is the world position of the node's first cell: grid cell times tileSize
			// times pixelUnits. For example, cell (3, 2) with tileSize 4 and pixelUnits 2 gives
			// (24, 16).
			yetAnotherMapNode.SetNodeOffset((float)x * (float)MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits, (float)y * (float)MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits);
			this.tileMapNodes.Add(yetAnotherMapNode);
			// Both cells are marked before recursing. Otherwise the neighbour calls would see them
			// as empty and either place overlapping nodes or recurse back here without end.
			this.nodesCreated[x, y] = yetAnotherMapNode;
			this.nodesCreated[x + 1, y] = yetAnotherMapNode;
			// Neighbour positions for a horizontal node: slot 1 at (x - 1, y - 1), slot 3 at (x -
			// 1, y + 1), slot 2 at (x + 1, y + 1), slot 0 at (x + 2, y), slot 4 at (x + 1, y - 1)
			// and slot 5 at (x, y - 2). The call order fixes the order of random draws, and so the
			// layout produced for a given seed.
			yetAnotherMapNode.connections[1] = this.AddTileMapNodeRecursively(x - 1, y - 1, false);
			yetAnotherMapNode.connections[3] = this.AddTileMapNodeRecursively(x - 1, y + 1, true);
			yetAnotherMapNode.connections[2] = this.AddTileMapNodeRecursively(x + 1, y + 1, false);
			yetAnotherMapNode.connections[0] = this.AddTileMapNodeRecursively(x + 2, y, false);
			yetAnotherMapNode.connections[4] = this.AddTileMapNodeRecursively(x + 1, y - 1, true);
			yetAnotherMapNode.connections[5] = this.AddTileMapNodeRecursively(x, y - 2, false);
		}
		else
		{
			// A vertical node occupies (x, y) and (x, y + 1), so y may go up to gridHeight - 2 at most.
			if (x < 0 || x > gridWidth - 1 || y < 0 || y > gridHeight - 2)
			{
				return null;
			}
			if (this.nodesCreated[x, y] != null)
			{
				return this.nodesCreated[x, y];
			}
			if (this.nodesCreated[x, y + 1] != null)
			{
				return this.nodesCreated[x, y + 1];
			}
			conditions = this.GetTileConditions(x, y, horizontal);
			yetAnotherMapNode = new YetAnotherMapNode(MapNodeLoader.instance.GetRandomNode(true, conditions));
			if (yetAnotherMapNode == null)
			{
				Debug.Log(string.Concat(new object[]
				{
					"Vertical newNode == null -> Conditions: Bottom:",
					conditions[1],
					" LeftLower: ",
					conditions[3],
					" LeftUpper: ",
					conditions[2],
					" RightLower: ",
					conditions[5],
					" RightUpper: ",
					conditions[4],
					" Top: ",
					conditions[0]
				}));
			}
			yetAnotherMapNode.SetNodeOffset((float)x * (float)MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits, (float)y * (float)MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits);
			this.tileMapNodes.Add(yetAnotherMapNode);
			this.nodesCreated[x, y] = yetAnotherMapNode;
			this.nodesCreated[x, y + 1] = yetAnotherMapNode;
			// Neighbour positions for a vertical node: slot 3 at (x - 2, y), slot 2 at (x - 1, y +
			// 1), slot 0 at (x, y + 2), slot 4 at (x + 1, y + 1), slot 5 at (x + 1, y - 1) and
			// slot 1 at (x - 1, y - 1).
			yetAnotherMapNode.connections[3] = this.AddTileMapNodeRecursively(x - 2, y, true);
			yetAnotherMapNode.connections[2] = this.AddTileMapNodeRecursively(x - 1, y + 1, false);
			yetAnotherMapNode.connections[0] = this.AddTileMapNodeRecursively(x, y + 2, true);
			yetAnotherMapNode.connections[4] = this.AddTileMapNodeRecursively(x + 1, y + 1, true);
			yetAnotherMapNode.connections[5] = this.AddTileMapNodeRecursively(x + 1, y - 1, false);
			yetAnotherMapNode.connections[1] = this.AddTileMapNodeRecursively(x - 1, y - 1, true);
		}
		return yetAnotherMapNode;
	}

	/// <summary>
	/// Turns every placed node's template rooms into instantiated Room objects, each at its
	/// template coordinates plus the node offset, then adds doors in a second pass once every Room
	/// exists. The two dictionaries are keyed first by node and map a Room to its template and
	/// back; MergeElevators and FindNextActualRoomVertically rely on them later.
	/// </summary>
	protected virtual void ConvertMapNodesToActualRooms()
	{
		this.roomLinkTileMapRoom = new Dictionary<YetAnotherMapNode, Dictionary<Room, TileMapRoom>>();
		this.tileMapRoomLinkRoom = new Dictionary<YetAnotherMapNode, Dictionary<TileMapRoom, Room>>();
		// Sprite.Create allocates a sprite that OnDestroy releases. Its bounds give the atlas size
		// in world units, which is handed to every room.
		this.atlasSprite = Sprite.Create(this.atlas, new Rect(0f, 0f, (float)this.atlas.width, (float)this.atlas.height), Vector2.zero);
		this.atlasSizeInWorlUnits = new Vector2(this.atlasSprite.bounds.max.x - this.atlasSprite.bounds.min.x, this.atlasSprite.bounds.max.y - this.atlasSprite.bounds.min.y);
		foreach (YetAnotherMapNode yetAnotherMapNode in this.tileMapNodes)
		{
			this.roomLinkTileMapRoom[yetAnotherMapNode] = new Dictionary<Room, TileMapRoom>();
			this.tileMapRoomLinkRoom[yetAnotherMapNode] = new Dictionary<TileMapRoom, Room>();
			if (yetAnotherMapNode.node != null)
			{
				foreach (TileMapRoom tileMapRoom in yetAnotherMapNode.node.rooms)
				{
					GameObject roomObject;
					// Prefab slots used: roomPrefabs[0] for rooms, [2] for corridors and [3] for
					// elevator shafts. Any other template type gets a bare GameObject.
					switch (tileMapRoom.type)
					{
					case TileMapRoomType.room:
						roomObject = (GameObject)UnityEngine.Object.Instantiate(this.roomPrefabs[0], new Vector3(tileMapRoom.x + yetAnotherMapNode.offsetX, tileMapRoom.y + yetAnotherMapNode.offsetY, 0f), Quaternion.identity);
						roomObject.name = "room (room) " + roomObject.GetComponent<SpaceStationRoom>().roomID;
						break;
					case TileMapRoomType.corridor:
						roomObject = (GameObject)UnityEngine.Object.Instantiate(this.roomPrefabs[2], new Vector3(tileMapRoom.x + yetAnotherMapNode.offsetX, tileMapRoom.y + yetAnotherMapNode.offsetY, 0f), Quaternion.identity);
						roomObject.name = "room (corridor) " + roomObject.GetComponent<SpaceStationCorridor>().roomID;
						break;
					case TileMapRoomType.elevator:
						roomObject = (GameObject)UnityEngine.Object.Instantiate(this.roomPrefabs[3], new Vector3(tileMapRoom.x + yetAnotherMapNode.offsetX, tileMapRoom.y + yetAnotherMapNode.offsetY, 0f), Quaternion.identity);
						roomObject.name = "room (elevator) " + roomObject.GetComponent<SpaceStationElevatorShaft>().roomID;
						break;
					default:
						roomObject = new GameObject();
						break;
					}
					// Rooms are parented to the shared map container when it exists and otherwise
					// stay at the scene root.
					if (InitGame.mapContainer != null)
					{
						roomObject.transform.parent = InitGame.mapContainer.transform;
					}
					Room newRoom = roomObject.GetComponent<Room>();
					newRoom.SetParentMap(this);
					Rect rect = new Rect(tileMapRoom.rect.x + yetAnotherMapNode.offsetX, tileMapRoom.rect.y + yetAnotherMapNode.offsetY, tileMapRoom.rect.width, tileMapRoom.rect.height);
					newRoom.SetDimensions(rect);
					newRoom.Generate();
					newRoom.SetTextureSizeInWorldUnits(this.atlasSizeInWorlUnits);
					// Outside the meta game, a room whose saved state on the MapManager's map is
					// set starts as visited. This later decides whether GenerateMap adds it to the
					// minimap.
					if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
					{
						if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(newRoom.roomID))
						{
							newRoom.visited = true;
						}
					}
					newRoom.SetParentMapNode(yetAnotherMapNode);
					this.roomList.Add(newRoom);
					this.roomCount++;
					this.roomLinkTileMapRoom[yetAnotherMapNode].Add(newRoom, tileMapRoom);
					this.tileMapRoomLinkRoom[yetAnotherMapNode].Add(tileMapRoom, newRoom);
				}
			}
		}
		// Doors need both of their rooms as Room objects, and those exist only after the first
		// pass has finished.
		using (List<Room>.Enumerator roomEnumerator = this.roomList.GetEnumerator())
		{
			while (roomEnumerator.MoveNext())
			{
				Room room = roomEnumerator.Current;
				TileMapRoom tileRoom = this.roomLinkTileMapRoom[room.parentNode][room];
				// Each room builds its own Door object for every template door it lists,
				// positioned by the node offset and joining the Rooms mapped from the door's two
				// template rooms.
				foreach (TileMapDoor tileMapDoor in tileRoom.doors)
				{
					Room firstRoom = this.tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[0]];
					Room secondRoom = this.tileMapRoomLinkRoom[room.parentNode][tileMapDoor.rooms[1]];
					Door door = new Door(tileMapDoor.pos + new Vector2(room.parentNode.offsetX, room.parentNode.offsetY), firstRoom, secondRoom, false);
					room.doors.Add(door);
				}
				// Edge doors cross into a neighbouring node. Horizontal nodes handle only slots 1
				// and 0 here, and vertical nodes handle slots 3, 2, 5 and 4; the remaining slots
				// are the ones MergeElevators examines. The neighbour room is the neighbour
				// template's opening on the facing slot, so slot 1 pairs with the neighbour's slot
				// 4 and slot 0 with slot 3.
				if (!room.parentNode.node.vertical && room.parentNode.connections[1] != null && tileRoom.connection == 1)
				{
					Room ownRoom = room;
					Room neighbourRoom = this.tileMapRoomLinkRoom[room.parentNode.connections[1]][room.parentNode.connections[1].node.connections[4]];
					// Left-side edge doors sit at the room's bottom-left corner and right-side
					// ones at its bottom-right corner (x + width).
					Door edgeDoor = new Door(new Vector2(ownRoom.boundaries.x, ownRoom.boundaries.y), ownRoom, neighbourRoom, false);
					room.doors.Add(edgeDoor);
				}
				if (!room.parentNode.node.vertical && room.parentNode.connections[0] != null && tileRoom.connection == 0)
				{
					Room ownRoom = room;
					Room neighbourRoom = this.tileMapRoomLinkRoom[room.parentNode.connections[0]][room.parentNode.connections[0].node.connections[3]];
					Door edgeDoor = new Door(new Vector2(ownRoom.boundaries.x + ownRoom.boundaries.width, ownRoom.boundaries.y), ownRoom, neighbourRoom, false);
					room.doors.Add(edgeDoor);
				}
				if (room.parentNode.node.vertical && room.parentNode.connections[3] != null && tileRoom.connection == 3)
				{
					Room ownRoom = room;
					Room neighbourRoom = this.tileMapRoomLinkRoom[room.parentNode.connections[3]][room.parentNode.connections[3].node.connections[0]];
					Door edgeDoor = new Door(new Vector2(ownRoom.boundaries.x, ownRoom.boundaries.y), ownRoom, neighbourRoom, false);
					room.doors.Add(edgeDoor);
				}
				if (room.parentNode.node.vertical && room.parentNode.connections[2] != null && tileRoom.connection == 2)
				{
					Room ownRoom = room;
					Room neighbourRoom = this.tileMapRoomLinkRoom[room.parentNode.connections[2]][room.parentNode.connections[2].node.connections[5]];
					Door edgeDoor = new Door(new Vector2(ownRoom.boundaries.x, ownRoom.boundaries.y), ownRoom, neighbourRoom, false);
					room.doors.Add(edgeDoor);
				}
				if (room.parentNode.node.vertical && room.parentNode.connections[5] != null && tileRoom.connection == 5)
				{
					Room ownRoom = room;
					Room neighbourRoom = this.tileMapRoomLinkRoom[room.parentNode.connections[5]][room.parentNode.connections[5].node.connections[2]];
					Door edgeDoor = new Door(new Vector2(ownRoom.boundaries.x + ownRoom.boundaries.width, ownRoom.boundaries.y), ownRoom, neighbourRoom, false);
					room.doors.Add(edgeDoor);
				}
				if (room.parentNode.node.vertical && room.parentNode.connections[4] != null && tileRoom.connection == 4)
				{
					Room ownRoom = room;
					Room neighbourRoom = this.tileMapRoomLinkRoom[room.parentNode.connections[4]][room.parentNode.connections[4].node.connections[1]];
					Door edgeDoor = new Door(new Vector2(ownRoom.boundaries.x + ownRoom.boundaries.width, ownRoom.boundaries.y), ownRoom, neighbourRoom, false);
					room.doors.Add(edgeDoor);
				}
			}
		}
	}

	/// <summary>
	/// Subscribed to RandomEvent.OnComplete in Start. Adds the event's room to the minimap once, by
	/// ID, then sets its room state to true. Does nothing while mapTarget is null.
	/// </summary>
	private void SetMinimapRoomState(RandomEvent e)
	{
		if (this.mapTarget == null)
		{
			return;
		}
		if (!this.mapTarget.HasRoomBeenAddedToMiniMap(e.eventRoom.roomID))
		{
			this.mapTarget.AddRoomToMiniMap(e.eventRoom.roomID, e.eventRoom.boundaries, e.eventRoom.isOutsideRoom);
		}
		this.mapTarget.SetRoomState((int)e.eventRoom.roomID, true);
	}

	/// <summary>
	/// Joins elevator shafts from vertically stacked nodes into one tall shaft. In every branch,
	/// the shaft of the node with the smaller grid y keeps its x and y and gains the other's
	/// height, and the other shaft is flagged toBeDestroyed. The loser's doors are moved to the
	/// survivor, and every door that referred to the loser is repointed. Rooms are only flagged
	/// inside the loop, because removing them from roomList during the foreach would break the
	/// enumerator.
	/// </summary>
	private void MergeElevators()
	{
		foreach (Room room in this.roomList)
		{
			if (!room.toBeDestroyed)
			{
				if (room.GetType() == typeof(SpaceStationElevatorShaft))
				{
					YetAnotherMapNode parentNode = room.parentNode;
					TileMapRoom tileMapRoom = this.roomLinkTileMapRoom[parentNode][room];
					// Shafts whose template connection is 7 are never merged.
					if (tileMapRoom.connection != 7)
					{
						if (!parentNode.node.vertical && parentNode.connections[5] != null)
						{
							// A shaft matches when its template connection is this slot, or when
							// the same template room is the node's opening on both slot 5 and slot
							// 3.
							if (tileMapRoom.connection == 5 || (parentNode.node.connections[5] == tileMapRoom && parentNode.node.connections[3] == tileMapRoom))
							{
								YetAnotherMapNode neighbourNode = parentNode.connections[5];
								TileMapRoom neighbourTileRoom = neighbourNode.node.connections[0];
								Room neighbourRoom = this.tileMapRoomLinkRoom[neighbourNode][neighbourTileRoom];
								// The neighbour shaft may already have been flagged by an earlier
								// merge. FindNextActualRoomVertically follows the stack further in
								// the same direction past flagged shafts.
								neighbourRoom = this.FindNextActualRoomVertically(neighbourRoom, 1);
								if (!(neighbourRoom == null) && !neighbourRoom.toBeDestroyed)
								{
									// Only the lower shaft's height changes. For example, a 6-unit
									// shaft absorbing a 4-unit one becomes 10 tall with the same x
									// and y.
									neighbourRoom.SetDimensions(new Rect(neighbourRoom.boundaries.x, neighbourRoom.boundaries.y, neighbourRoom.boundaries.width, neighbourRoom.boundaries.height + room.boundaries.height));
									room.toBeDestroyed = true;
									// For each door of the doomed shaft, every door of the room on
									// the other side is repointed from the doomed shaft to the
									// survivor. The continue leaves after the first side that is
									// not the doomed shaft.
									foreach (Door belongTo in room.doors)
									{
										if (belongTo.getRooms[0] != room)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[0].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(room, neighbourRoom);
												}
												continue;
											}
										}
										if (belongTo.getRooms[1] != room)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[1].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(room, neighbourRoom);
												}
												continue;
											}
										}
									}
									// The doomed shaft's doors are then appended to the survivor
									// and repointed, so connections that went through either shaft
									// now end on the survivor.
									neighbourRoom.doors.AddRange(room.doors);
									foreach (Door door in neighbourRoom.doors)
									{
										door.ReplaceRooms(room, neighbourRoom);
									}
									// continue moves on to the next room, so once a slot matches,
									// later slots are not tried for this shaft, whether or not a
									// live neighbour was found.
									continue;
								}
								else
								{
									continue;
								}
							}
						}
						if (!parentNode.node.vertical && parentNode.connections[4] != null)
						{
							if (tileMapRoom.connection == 4 || (parentNode.node.connections[4] == tileMapRoom && parentNode.node.connections[2] == tileMapRoom))
							{
								YetAnotherMapNode neighbourNode = parentNode.connections[4];
								TileMapRoom neighbourTileRoom = neighbourNode.node.connections[3];
								Room neighbourRoom = this.tileMapRoomLinkRoom[neighbourNode][neighbourTileRoom];
								neighbourRoom = this.FindNextActualRoomVertically(neighbourRoom, 5);
								if (!(neighbourRoom == null) && !neighbourRoom.toBeDestroyed)
								{
									neighbourRoom.SetDimensions(new Rect(neighbourRoom.boundaries.x, neighbourRoom.boundaries.y, neighbourRoom.boundaries.width, neighbourRoom.boundaries.height + room.boundaries.height));
									room.toBeDestroyed = true;
									foreach (Door belongTo in room.doors)
									{
										if (belongTo.getRooms[0] != room)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[0].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(room, neighbourRoom);
												}
												continue;
											}
										}
										if (belongTo.getRooms[1] != room)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[1].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(room, neighbourRoom);
												}
												continue;
											}
										}
									}
									neighbourRoom.doors.AddRange(room.doors);
									foreach (Door door in neighbourRoom.doors)
									{
										door.ReplaceRooms(room, neighbourRoom);
									}
									continue;
								}
								else
								{
									continue;
								}
							}
						}
						if (!parentNode.node.vertical && parentNode.connections[3] != null)
						{
							if (tileMapRoom.connection == 3 || (parentNode.node.connections[3] == tileMapRoom && parentNode.node.connections[5] == tileMapRoom))
							{
								YetAnotherMapNode neighbourNode = parentNode.connections[3];
								TileMapRoom neighbourTileRoom = neighbourNode.node.connections[4];
								Room neighbourRoom = this.tileMapRoomLinkRoom[neighbourNode][neighbourTileRoom];
								neighbourRoom = this.FindNextActualRoomVertically(neighbourRoom, 2);
								if (!(neighbourRoom == null) && !neighbourRoom.toBeDestroyed)
								{
									// For an upper neighbour the roles swap: this shaft is the
									// lower one, keeps its position and absorbs the neighbour's
									// height.
									room.SetDimensions(new Rect(room.boundaries.x, room.boundaries.y, room.boundaries.width, room.boundaries.height + neighbourRoom.boundaries.height));
									neighbourRoom.toBeDestroyed = true;
									foreach (Door belongTo in neighbourRoom.doors)
									{
										if (belongTo.getRooms[0] != neighbourRoom)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[0].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(neighbourRoom, room);
												}
												continue;
											}
										}
										if (belongTo.getRooms[1] != neighbourRoom)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[1].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(neighbourRoom, room);
												}
												continue;
											}
										}
									}
									room.doors.AddRange(neighbourRoom.doors);
									foreach (Door door in room.doors)
									{
										door.ReplaceRooms(neighbourRoom, room);
									}
									continue;
								}
								else
								{
									continue;
								}
							}
						}
						if (!parentNode.node.vertical && parentNode.connections[2] != null)
						{
							if (tileMapRoom.connection == 2 || (parentNode.node.connections[2] == tileMapRoom && parentNode.node.connections[4] == tileMapRoom))
							{
								YetAnotherMapNode neighbourNode = parentNode.connections[2];
								TileMapRoom neighbourTileRoom = neighbourNode.node.connections[1];
								Room neighbourRoom = this.tileMapRoomLinkRoom[neighbourNode][neighbourTileRoom];
								neighbourRoom = this.FindNextActualRoomVertically(neighbourRoom, 0);
								if (!(neighbourRoom == null) && !neighbourRoom.toBeDestroyed)
								{
									room.SetDimensions(new Rect(room.boundaries.x, room.boundaries.y, room.boundaries.width, room.boundaries.height + neighbourRoom.boundaries.height));
									neighbourRoom.toBeDestroyed = true;
									foreach (Door belongTo in neighbourRoom.doors)
									{
										if (belongTo.getRooms[0] != neighbourRoom)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[0].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(neighbourRoom, room);
												}
												continue;
											}
										}
										if (belongTo.getRooms[1] != neighbourRoom)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[1].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(neighbourRoom, room);
												}
												continue;
											}
										}
									}
									room.doors.AddRange(neighbourRoom.doors);
									foreach (Door door in room.doors)
									{
										door.ReplaceRooms(neighbourRoom, room);
									}
									continue;
								}
								else
								{
									continue;
								}
							}
						}
						if (parentNode.node.vertical && parentNode.connections[0] != null)
						{
							if (tileMapRoom.connection == 0 || (parentNode.node.connections[0] == tileMapRoom && parentNode.node.connections[1] == tileMapRoom))
							{
								YetAnotherMapNode neighbourNode = parentNode.connections[0];
								TileMapRoom neighbourTileRoom = neighbourNode.node.connections[5];
								Room neighbourRoom = this.tileMapRoomLinkRoom[neighbourNode][neighbourTileRoom];
								neighbourRoom = this.FindNextActualRoomVertically(neighbourRoom, 3);
								if (!(neighbourRoom == null) && !neighbourRoom.toBeDestroyed)
								{
									room.SetDimensions(new Rect(room.boundaries.x, room.boundaries.y, room.boundaries.width, room.boundaries.height + neighbourRoom.boundaries.height));
									neighbourRoom.toBeDestroyed = true;
									foreach (Door belongTo in neighbourRoom.doors)
									{
										if (belongTo.getRooms[0] != neighbourRoom)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[0].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(neighbourRoom, room);
												}
												continue;
											}
										}
										if (belongTo.getRooms[1] != neighbourRoom)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[1].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(neighbourRoom, room);
												}
												continue;
											}
										}
									}
									room.doors.AddRange(neighbourRoom.doors);
									foreach (Door door in room.doors)
									{
										door.ReplaceRooms(neighbourRoom, room);
									}
									continue;
								}
								else
								{
									continue;
								}
							}
						}
						if (parentNode.node.vertical && parentNode.connections[1] != null)
						{
							if (tileMapRoom.connection == 1 || (parentNode.node.connections[1] == tileMapRoom && parentNode.node.connections[0] == tileMapRoom))
							{
								YetAnotherMapNode neighbourNode = parentNode.connections[1];
								TileMapRoom neighbourTileRoom = neighbourNode.node.connections[2];
								Room neighbourRoom = this.tileMapRoomLinkRoom[neighbourNode][neighbourTileRoom];
								neighbourRoom = this.FindNextActualRoomVertically(neighbourRoom, 4);
								if (neighbourRoom != null && !neighbourRoom.toBeDestroyed)
								{
									neighbourRoom.SetDimensions(new Rect(neighbourRoom.boundaries.x, neighbourRoom.boundaries.y, neighbourRoom.boundaries.width, neighbourRoom.boundaries.height + room.boundaries.height));
									room.toBeDestroyed = true;
									foreach (Door belongTo in room.doors)
									{
										if (belongTo.getRooms[0] != room)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[0].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(room, neighbourRoom);
												}
												continue;
											}
										}
										if (belongTo.getRooms[1] != room)
										{
											using (List<Door>.Enumerator doorEnumerator = belongTo.getRooms[1].doors.GetEnumerator())
											{
												while (doorEnumerator.MoveNext())
												{
													Door door = doorEnumerator.Current;
													door.ReplaceRooms(room, neighbourRoom);
												}
												continue;
											}
										}
									}
									neighbourRoom.doors.AddRange(room.doors);
									foreach (Door door in neighbourRoom.doors)
									{
										door.ReplaceRooms(room, neighbourRoom);
									}
								}
							}
						}
					}
				}
			}
		}
		// DestroyImmediate removes the flagged shafts' objects in this frame, before RemoveAll
		// drops them from roomList.
		foreach (Room room in this.roomList)
		{
			if (room.toBeDestroyed)
			{
				UnityEngine.Object.DestroyImmediate(room.transform.gameObject);
			}
		}
		this.roomList.RemoveAll((Room x) => x.toBeDestroyed);
	}

	/// <summary>
	/// Returns fromRoom when it is not flagged. For a flagged room, it steps to the neighbouring
	/// node in the given direction, takes that node's template opening on the facing slot and
	/// recurses with the matching direction; for example, direction 5 from a horizontal node reads
	/// the neighbour's slot 0 and continues with direction 1. Returns null when there is no
	/// neighbouring node. Returns the flagged fromRoom itself when the neighbour has no facing
	/// opening, which callers reject through their toBeDestroyed check. Other direction and
	/// orientation pairs return fromRoom unchanged.
	/// </summary>
	private Room FindNextActualRoomVertically(Room fromRoom, int direction)
	{
		Room result = fromRoom;
		if (fromRoom.toBeDestroyed)
		{
			if (!fromRoom.parentNode.node.vertical)
			{
				if (direction == 5)
				{
					if (fromRoom.parentNode.connections[5] != null)
					{
						if (fromRoom.parentNode.connections[5].node.connections[0] == null)
						{
							return fromRoom;
						}
						result = this.FindNextActualRoomVertically(this.tileMapRoomLinkRoom[fromRoom.parentNode.connections[5]][fromRoom.parentNode.connections[5].node.connections[0]], 1);
					}
					else
					{
						result = null;
					}
				}
				else if (direction == 4)
				{
					if (fromRoom.parentNode.connections[4] != null)
					{
						if (fromRoom.parentNode.connections[4].node.connections[3] == null)
						{
							return fromRoom;
						}
						result = this.FindNextActualRoomVertically(this.tileMapRoomLinkRoom[fromRoom.parentNode.connections[4]][fromRoom.parentNode.connections[4].node.connections[3]], 5);
					}
					else
					{
						result = null;
					}
				}
				else if (direction == 3)
				{
					if (fromRoom.parentNode.connections[3] != null)
					{
						if (fromRoom.parentNode.connections[3].node.connections[4] == null)
						{
							return fromRoom;
						}
						result = this.FindNextActualRoomVertically(this.tileMapRoomLinkRoom[fromRoom.parentNode.connections[3]][fromRoom.parentNode.connections[3].node.connections[4]], 2);
					}
					else
					{
						result = null;
					}
				}
				else if (direction == 2)
				{
					if (fromRoom.parentNode.connections[2] != null)
					{
						if (fromRoom.parentNode.connections[2].node.connections[1] == null)
						{
							return fromRoom;
						}
						result = this.FindNextActualRoomVertically(this.tileMapRoomLinkRoom[fromRoom.parentNode.connections[2]][fromRoom.parentNode.connections[2].node.connections[1]], 0);
					}
					else
					{
						result = null;
					}
				}
			}
			else if (direction == 1)
			{
				if (fromRoom.parentNode.connections[1] != null)
				{
					if (fromRoom.parentNode.connections[1].node.connections[2] == null)
					{
						return fromRoom;
					}
					result = this.FindNextActualRoomVertically(this.tileMapRoomLinkRoom[fromRoom.parentNode.connections[1]][fromRoom.parentNode.connections[1].node.connections[2]], 4);
				}
				else
				{
					result = null;
				}
			}
			else if (direction == 0)
			{
				if (fromRoom.parentNode.connections[0] != null)
				{
					if (fromRoom.parentNode.connections[0].node.connections[5] == null)
					{
						return fromRoom;
					}
					result = this.FindNextActualRoomVertically(this.tileMapRoomLinkRoom[fromRoom.parentNode.connections[0]][fromRoom.parentNode.connections[0].node.connections[5]], 3);
				}
				else
				{
					result = null;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Runs only in combat mode and only above initial danger level 6. Each room that passes
	/// CanRoomBeLocked becomes a secret room when Utils.FlipCoin(0.28f) succeeds, drawing from the
	/// generator seeded for this map.
	/// </summary>
	public void CreateLockedDoors()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode)
		{
			return;
		}
		foreach (Room room in this.rooms)
		{
			if (this.mapTarget.mapGenerationInitialDangerLevel > 6 && this.CanRoomBeLocked(room))
			{
				Door door = room.doors[0];
				// Is null when MapManager's map has no saved record for this door ID.
				MapTargetDoor savedDoor = Singleton<MapManager>.instance.map.GetDoor(door.id);
				if (Utils.FlipCoin(0.28f))
				{
					room.SetSecretRoom();
					// Both sides of the door are locked when mapTarget.mapGenerated is false.
					// Otherwise they are locked only when a saved record for the door exists and
					// says locked.
					if (!this.mapTarget.mapGenerated || (savedDoor != null && savedDoor.locked))
					{
						Door doorLeadingTo = door.GetOtherRoom(room).GetDoorLeadingTo(room);
						door.SetShouldBeLocked(true);
						doorLeadingTo.SetShouldBeLocked(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// A room qualifies only when it has exactly one door and is not the start room, and when
	/// neither it nor the room beyond that door is an outside room or an elevator.
	/// </summary>
	private bool CanRoomBeLocked(Room room)
	{
		if (room.doors.Count != 1)
		{
			return false;
		}
		if (room == this.startRoom)
		{
			return false;
		}
		Door door = room.doors[0];
		Room otherRoom = door.GetOtherRoom(room);
		return room.type != RoomType.outside && otherRoom.type != RoomType.outside && !room.IsElevator() && !otherRoom.IsElevator();
	}

	/// <summary>
	/// Coroutine started from GenerateMap; it does nothing outside combat mode. The map quest is
	/// generated first so its sub-events are already in their rooms when the per-room pass runs.
	/// Rooms are then processed in distance order, and the coroutine yields a frame after every
	/// third room.
	/// </summary>
	public virtual IEnumerator GenerateEvents()
	{
		bool thisIsCombatScene = MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;
		if (!thisIsCombatScene)
		{
			yield break;
		}
		// Begin/EndRandom bracket the quest's random draws; their effect on the generator is
		// defined in Utils.
		Utils.BeginRandom();
		this.GenerateMapQuest();
		Utils.EndRandom();
		int x = 0;
		foreach (Room r in this.roomsSortedByDistanceFromStart)
		{
			Utils.AddRandomVariance();
			this.GenerateEvent(r);
			x++;
			if (x % 3 == 0)
			{
				// The seed is saved before each yield and restored after it, so anything else
				// drawing from UnityEngine.Random during that frame cannot shift the map's
				// sequence. Because x is incremented first, yields come after rooms 3, 6, 9 and so
				// on.
				int tempSeed = UnityEngine.Random.seed;
				yield return null;
				UnityEngine.Random.seed = tempSeed;
			}
		}
		int tempSeed2 = UnityEngine.Random.seed;
		yield return null;
		UnityEngine.Random.seed = tempSeed2;
		// Rooms whose event reports generated as false get another GenerateEvent call here.
		foreach (Room r in this.roomsSortedByDistanceFromStart)
		{
			if (!r.randomEvent.generated)
			{
				Utils.AddRandomVariance();
				this.GenerateEvent(r);
			}
		}
		yield break;
	}

	/// <summary>
	/// With a ship event set, every room gets the ship's event. Otherwise the room's event table is
	/// built, boss rooms are reset, and an event is created only when none exists, so a sub-event
	/// placed earlier by GenerateQuestEvents is kept.
	/// </summary>
	private void GenerateEvent(Room r)
	{
		if (MonoSingletonMultiScene<GameManager>.instance.shipEventSet)
		{
			this.GenerateShipEventQuest(r);
		}
		else
		{
			EventTable.CreateForRoom(r);
			// When the target spawns bosses, the boss room's saved state is cleared and all of its
			// doors are set not to be locked, so a saved state does not carry over to it.
			if (r.hasBoss && this.mapTarget.spawnsBoss)
			{
				this.mapTarget.SetRoomState((int)r.roomID, false);
				this.mapTarget.ResetRoomState(r.roomID);
				r.doors.ForEach(delegate(Door d)
				{
					d.SetShouldBeLocked(false);
				});
			}
			if (r.randomEvent == null)
			{
				RandomEvent randomEventForRoom = this.eventGenerator.CreateEvent(r);
				r.SetEvent(randomEventForRoom);
			}
			// The event starts completed when the map target's saved state for the room is set and
			// TutorialManager.ShouldRoomBeComplete also returns true.
			if (this.mapTarget != null && this.mapTarget.GetRoomState(r.roomID) && TutorialManager.instance.ShouldRoomBeComplete(r))
			{
				r.randomEvent.SetCompleted();
			}
			Utils.BeginRandom();
			r.randomEvent.Generate();
			// The NetDebug step runs only when this map is an OutsideMap.
			if (Singleton<NetDebug>.instance != null && this is OutsideMap)
			{
				Singleton<NetDebug>.instance.MapLoadEventStep(r);
			}
			Utils.EndRandom();
			// An event that is itself a quest hands its sub-events to its target rooms now. A
			// target room that comes later in the loop keeps its sub-event, because GenerateEvent
			// only creates an event for a room that has none.
			if (r.randomEvent.quest != null && r.randomEvent.questEventRooms != null)
			{
				this.GenerateQuestEvents(r.randomEvent);
			}
		}
	}

	/// <summary>
	/// Looks up the ship event's default event and falls back to EventData.empty when it is not
	/// found. A oncePerMap event goes to the first room that asks, and later rooms get
	/// EventData.empty, tracked through uniqueEventsGenerated. The event level is the map target's
	/// initial danger level.
	/// </summary>
	private void GenerateShipEventQuest(Room r)
	{
		EventData eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(MonoSingletonMultiScene<GameManager>.instance.shipEvent.defaultEvent) ?? EventData.empty;
		if (eventData.oncePerMap)
		{
			if (this.HasUniqueEventBeenGenerated(eventData))
			{
				eventData = EventData.empty;
			}
			else
			{
				this.AddGeneratedUniqueEvent(eventData);
			}
		}
		RandomEvent randomEvent = RandomEvent.CreateFromEventData(eventData, r, this.mapTarget.mapGenerationInitialDangerLevel);
		r.SetEvent(randomEvent);
		Utils.BeginRandom();
		randomEvent.Generate();
		Utils.EndRandom();
	}

	/// <summary>
	/// Builds the map's quest event, anchored at startRoom, from the target's quest data; it needs
	/// SetStartRoom to have run. Nothing happens when there is no quest or the quest is already
	/// completed. Variables saved by SaveMapState are written back before Generate so that progress
	/// carries over. The result is kept in mapQuestEvent, which Update, MapClaimed and SaveMapState
	/// use.
	/// </summary>
	private void GenerateMapQuest()
	{
		if (this.mapTarget.quest == null || this.mapTarget.quest.completed)
		{
			return;
		}
		RandomEvent randomEventWithoutRoomAssigned = this.eventGenerator.CreateEventFromTemplate(this.startRoom, this.mapTarget.quest.data);
		if (this.mapTarget.quest.variables != null)
		{
			foreach (KeyValuePair<string, int> keyValuePair in this.mapTarget.quest.variables)
			{
				randomEventWithoutRoomAssigned.quest.SetVariable(keyValuePair.Key, keyValuePair.Value, 0, true);
			}
		}
		randomEventWithoutRoomAssigned.Generate();
		if (randomEventWithoutRoomAssigned.quest != null && randomEventWithoutRoomAssigned.questEventRooms != null)
		{
			this.GenerateQuestEvents(randomEventWithoutRoomAssigned);
		}
		this.mapQuestEvent = randomEventWithoutRoomAssigned;
		this.mapQuestEvent.MarkAsMapQuest();
	}

	/// <summary>
	/// Runs only in combat mode. Each target room gets a new sub-event from its EventData and is
	/// linked back to the parent's quest. The sub-event uses the crew level when the data sets
	/// matchLevel and the parent event's level otherwise.
	/// </summary>
	private void GenerateQuestEvents(RandomEvent randomEvent)
	{
		bool thisIsCombatScene = MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;
		if (!thisIsCombatScene)
		{
			return;
		}
		foreach (KeyValuePair<Room, EventData> keyValuePair in randomEvent.questEventRooms)
		{
			Room key = keyValuePair.Key;
			EventData value = keyValuePair.Value;
			RandomEvent subEvent = RandomEvent.CreateFromEventData(value, key, value.matchLevel ? Singleton<CrewManager>.instance.GetCrewLevel() : randomEvent.eventLevel);
			key.SetEvent(subEvent);
			subEvent.SetParentQuest(randomEvent.quest);
		}
	}

	/// <summary>
	/// The order of steps matters. The tile map must exist before rooms, rooms before merging, and
	/// merging before the start room and danger map, because merging destroys rooms and rewires the
	/// doors that the breadth-first walk follows. Events need the distance order from
	/// CreateDangerMap, and PostGenerateMap needs instantiated rooms. In combat mode all eight
	/// LoadingScreen.AddItem calls run, matching the 8 set in ProgressiveGenerateMap; in the meta
	/// game the three inside the later scene check are skipped, leaving the 5 set there.
	/// </summary>
	public override IEnumerator GenerateMap(int mapSeed)
	{
		int tempSeed = 0;
		if (LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		this.seed = mapSeed;
		// Seeding here ties the layout to mapSeed.
		UnityEngine.Random.seed = this.seed;
		// The pixel size is the mean of two prefab dimensions, at indices 49 and 4, measured by
		// SetupPrefabDimensions in Start, which therefore must have run first.
		MapNodeLoader.instance.SetPixelSizeInWorldUnits((this.prefabDimensions[49].height + this.prefabDimensions[4].width) / 2f);
		MapNodeLoader.instance.SetDebugTrace(base.name, 0);
		MapNodeLoader.instance.LoadNodes(this.mapNodeTextures[0]);
		if (LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		// Each yield gives control back for a frame between heavy steps.
		yield return null;
		this.BuildTileMap();
		if (LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		yield return null;
		this.ConvertMapNodesToActualRooms();
		yield return null;
		this.MergeElevators();
		// In the meta game, SetStartRoom and CreateDangerMap are skipped, so rooms there get no
		// distance or danger level.
		if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			this.SetStartRoom();
			this.CreateDangerMap();
		}
		this.CreateLockedDoors();
		// One special enemy is allowed per five rooms, rounded down: 23 rooms give 4.
		this.SetSpecialEnemyMaxCoun(this.rooms.Count / 5);
		yield return base.StartCoroutine(this.GenerateEvents());
		if (LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		tempSeed = UnityEngine.Random.seed;
		yield return null;
		UnityEngine.Random.seed = tempSeed;
		this.PreInstantiate();
		if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			if (this.roomList.Count > 0)
			{
				foreach (Room room2 in this.roomList)
				{
					// Hints are generated for every room before any room is instantiated.
					room2.randomEvent.GenerateHint();
				}
				// The first room in roomList is instantiated on its own first. The loop then makes
				// passes over all rooms, starting a coroutine for each room not yet instantiated,
				// and repeats until one pass counts every room as instantiated.
				yield return base.StartCoroutine(this.roomList[0].Instantiate(this.roomList[0]));
				int numRoomsInstantiated;
				do
				{
					numRoomsInstantiated = 0;
					foreach (Room room in this.roomList)
					{
						if (room.instantiated)
						{
							numRoomsInstantiated++;
						}
						else
						{
							yield return base.StartCoroutine(room.Instantiate(room));
						}
					}
				}
				while (numRoomsInstantiated < this.roomList.Count);
			}
			if (LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}
			tempSeed = UnityEngine.Random.seed;
			yield return null;
			UnityEngine.Random.seed = tempSeed;
			// When the map is not revealed, only visited rooms go onto the minimap; when it is
			// revealed, every saved minimap room is queued.
			if (this.mapTarget == null || !this.mapTarget.mapRevealed)
			{
				foreach (Room room3 in this.roomList)
				{
					if (room3.visited)
					{
						Singleton<MapManager>.instance.map.AddRoomToMiniMap(room3.roomID, room3.boundaries, room3.isOutsideRoom);
					}
				}
			}
			else
			{
				foreach (MiniMapRoom miniMapRoom in this.mapTarget.miniMapRooms)
				{
					this.mapTarget.roomsToInstantiateOnMiniMap.Add(miniMapRoom);
				}
			}
			if (LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}
			tempSeed = UnityEngine.Random.seed;
			yield return null;
			UnityEngine.Random.seed = tempSeed;
			// Saved minimap doors are queued only while the queue is empty, so they are not queued
			// twice.
			if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map.miniMapDoors.Count > 0 && Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Count == 0)
			{
				foreach (MiniMapDoor miniMapDoor in Singleton<MapManager>.instance.map.miniMapDoors)
				{
					Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap.Add(miniMapDoor);
				}
			}
			foreach (Room room4 in this.roomList)
			{
				// roomTable is filled only now, after merging has removed the destroyed shafts, so
				// it holds only the final rooms.
				this.roomTable.Add((int)room4.roomID, room4);
			}
			if (LoadingScreen.instance != null)
			{
				LoadingScreen.instance.AddItem();
			}
			tempSeed = UnityEngine.Random.seed;
			yield return null;
			UnityEngine.Random.seed = tempSeed;
		}
		this.PostGenerateMap();
		// mapRevealed is set after the minimap code above, so this generation has already used the
		// old value.
		if (this.mapTarget != null && TechTree.host.neutRadDetect.achieved)
		{
			this.mapTarget.mapRevealed = true;
		}
		if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			MonoSingleton<TeleportFailureHandler>.instance.HandleFailure();
		}
		if (LoadingScreen.instance != null)
		{
			LoadingScreen.instance.AddItem();
		}
		// OnMapLoadComplete decides by network role whether FinishedStartup runs now.
		this.OnMapLoadComplete();
		yield break;
	}

	public virtual void ProcessRoofs()
	{
		foreach (Room room in this.rooms)
		{
			room.ProcessRoofProps();
		}
	}

	/// <summary>
	/// Outside the meta game, creates the toggleable-object handler over the map boundaries. Update
	/// processes it once the game is ready.
	/// </summary>
	protected void PreInstantiate()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame)
		{
			return;
		}
		this.toggleableObjectHandler = new ToggleableObjectHandler(this.GetMapBoundaries());
	}

	/// <summary>
	/// Runs only in combat mode. The network position compressor gets one range, from the smaller
	/// of the first two boundary components to the larger of the last two, so that range serves
	/// every coordinate. Roofs, event post-generation and room initialization come before loot and
	/// nav grids. Artifacts and the reward chest are each bracketed by Begin/EndRandom.
	/// </summary>
	public override void PostGenerateMap()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode)
		{
			return;
		}
		Vector4 mapBoundaries = this.GetMapBoundaries();
		NetCompression.Position = new NetCompression.FloatToUshortCompressor(Mathf.Min(mapBoundaries.x, mapBoundaries.y), Mathf.Max(mapBoundaries.z, mapBoundaries.w));
		this.ProcessRoofs();
		this.PostGenerateEvents();
		foreach (Room room in this.roomList)
		{
			room.Initialize();
		}
		this.InstantiateLoot();
		Singleton<MapManager>.instance.map.SetMapGenerated();
		this.GenerateNavGrids();
		Utils.BeginRandom();
		// Only planet targets with artifacts still owed get guaranteed artifacts. The cast to
		// PlanetTarget relies on targetType being planet.
		if (this.mapTarget.targetType == MapTargetType.planet && ((PlanetTarget)this.mapTarget).artifactsToBeGenerated > 0)
		{
			this.GenerateGuaranteedArtifacts();
		}
		Utils.EndRandom();
		Utils.BeginRandom();
		if (this.mapTarget.rewardChestSpawned)
		{
			MonoSingleton<QuestRewardHandler>.instance.SpawnRewardChestDuringMapGeneration(this.mapTarget.rewardChest);
		}
		Utils.EndRandom();
	}

	/// <summary>
	/// Re-checks each room's event after instantiation. Outside the main ship, an event whose data
	/// no longer meets its requirements for the room is cleaned up, the room's danger is reset, and
	/// a new event is generated and logged. Every room is post-generated before any room registers
	/// with nearby rooms, so registration sees final events. The map quest is post-generated last.
	/// </summary>
	protected void PostGenerateEvents()
	{
		this.isPostGenerating = true;
		foreach (Room room in this.roomsSortedByDistanceFromStart)
		{
			if (!room.randomEvent.eventData.MeetsRequirementsFor(room) && this.mapTarget.mapType != MapType.mainShip)
			{
				EventData eventData = room.randomEvent.eventData;
				room.randomEvent.Cleanup();
				room.ResetDangerLevel();
				room.SetEvent(null);
				this.GenerateEvent(room);
				Debug.LogWarning(string.Concat(new object[]
				{
					"Room ",
					room.roomID,
					" did not meet the requirements for event '",
					eventData.name,
					"', generated a new event '",
					room.randomEvent.eventData.name,
					"'"
				}));
			}
			Utils.BeginRandom();
			room.randomEvent.PostGenerate();
			Utils.EndRandom();
		}
		foreach (Room room2 in this.rooms)
		{
			room2.randomEvent.RegisterWithNearbyRooms();
		}
		Utils.BeginRandom();
		if (this.mapQuestEvent != null)
		{
			this.mapQuestEvent.PostGenerate();
		}
		Utils.EndRandom();
	}

	/// <summary>
	/// Gives one guaranteed item per artifact owed to a different randomly chosen hostile entity,
	/// drawing from the "guaranteed_alien_items" loot table at the initial danger level. Each
	/// chosen entity leaves the pool, so with 3 artifacts owed and 2 hostile entities only 2 items
	/// are placed.
	/// </summary>
	protected void GenerateGuaranteedArtifacts()
	{
		List<GameEntity> hostileEntities = new List<GameEntity>();
		foreach (Room room in this.roomList)
		{
			foreach (Entity entity in room.randomEvent.entities)
			{
				GameEntity gameEntity = entity as GameEntity;
				if (entity != null && !entity.IsFriendlyTowardsPlayer())
				{
					hostileEntities.Add(gameEntity);
				}
			}
		}
		for (int i = 0; i < this.mapTarget.artifactsToBeGenerated; i++)
		{
			if (hostileEntities.Count <= 0)
			{
				break;
			}
			GameEntity random = hostileEntities.GetRandom(false);
			if (random != null)
			{
				hostileEntities.Remove(random);
				// The nested level array is built with a single entry holding the initial danger
				// level.
				int[][] lootLevels = new int[1][];
				int[] playerLevels = new int[1];
				playerLevels[0] = this.mapTarget.mapGenerationInitialDangerLevel;
				lootLevels[0] = playerLevels;
				List<DroppedLootContainer>[] randomLoot = MonoSingletonMultiScene<LootTableHandler>.instance.GetRandomLoot("guaranteed_alien_items", lootLevels, 0, -1, null);
				if (randomLoot != null && randomLoot[0].Count != 0)
				{
					// Only the first entry of the first result list is turned into an item.
					InventoryItem item = Singleton<InventoryManager>.instance.CreateRandomFromModel(randomLoot[0][0].template.lootName, this.mapTarget.mapGenerationInitialDangerLevel, randomLoot[0][0].template.quality, true, true, true, true);
					random.AddAdditionalLootItem(item);
				}
			}
		}
	}

	/// <summary>
	/// In the ship builder, startup finishes at once. A host also marks its local player as having
	/// loaded the map, and a client sends MapLoadReady. A single-player game outside the ship
	/// builder finishes startup here. The host and client paths do not call FinishedStartup in this
	/// method.
	/// </summary>
	protected void OnMapLoadComplete()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
		{
			this.FinishedStartup();
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer.SetState(NetPlayer.State.loadedMap, true);
		}
		else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			ClientSend.GameState.MapLoadReady();
		}
		else if (!MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
		{
			this.FinishedStartup();
		}
	}

	/// <summary>
	/// Counts the rooms, decides the Claimed flag, logs the number of non-critter enemies and the
	/// XP they give at level 28, and resets the InitGame looting tallies to zero for this map.
	/// Player ships are always treated as claimed; every other target uses MapClaimed.
	/// </summary>
	public void FinishedStartup()
	{
		foreach (Room room in this.roomList)
		{
			this.totalRoomCount++;
			if (!room.secretRoom)
			{
				this.nonSecretRoomCount++;
			}
		}
		if (this.mapTarget != null && this.mapTarget.targetType != MapTargetType.playerShip)
		{
			this.Claimed = this.MapClaimed();
		}
		else
		{
			this.Claimed = true;
		}
		int enemyCount = 0;
		float totalXP = 0f;
		foreach (Room room2 in this.rooms)
		{
			foreach (GameEntity gameEntity in room2.entities)
			{
				if (gameEntity is Enemy && !gameEntity.isCritter)
				{
					enemyCount++;
					totalXP += gameEntity.actualStatics.baseStats.XPGainedByKilling(28);
				}
			}
		}
		// All nine quality keys are set explicitly, so each one exists with a count of 0.
		if (InitGame.itemsLooted == null)
		{
			InitGame.itemsLooted = new Dictionary<ItemQuality, int>();
		}
		InitGame.itemsLooted[ItemQuality.artifact] = 0;
		InitGame.itemsLooted[ItemQuality.common] = 0;
		InitGame.itemsLooted[ItemQuality.epic] = 0;
		InitGame.itemsLooted[ItemQuality.exceptional] = 0;
		InitGame.itemsLooted[ItemQuality.legendary] = 0;
		InitGame.itemsLooted[ItemQuality.poor] = 0;
		InitGame.itemsLooted[ItemQuality.rare] = 0;
		InitGame.itemsLooted[ItemQuality.ultimate] = 0;
		InitGame.itemsLooted[ItemQuality.uncommon] = 0;
		InitGame.totalFuelLooted = 0f;
		InitGame.totalMatterFromDisintegration = 0f;
		InitGame.totalMatterLooted = 0f;
		InitGame.totalRPCost = 0f;
		InitGame.totalRPLooted = 0f;
		InitGame.totalCreditsLooted = 0f;
		Debug.Log("Finished startup.");
		Debug.Log("Enemy count: " + enemyCount + " Total XP Available for lvl 28: " + totalXP);
		this.hasFinishedStartup = true;
	}

	public bool everyoneForceKilled
	{
		get
		{
			return this.mapEveryoneForceKilled;
		}
	}

	/// <summary>
	/// Waits until the landing party has a leader, because the damage calls need the leader as
	/// source and weapon. Every entity unfriendly to the player loses invincibility, has its health
	/// set to -1 and takes 2,000,000 physical damage. Destroyables take the same damage, and every
	/// loot container is used as if by the leader. After three seconds, everyoneForceKilled becomes
	/// true.
	/// </summary>
	private IEnumerator KillEveryoneSometimeInTheFuture()
	{
		this.forceKillingEveryone = true;
		while (MonoSingleton<LandingPartyHandler>.instance == null || MonoSingleton<LandingPartyHandler>.instance.leader == null)
		{
			yield return null;
		}
		foreach (Room room in this.rooms)
		{
			foreach (GameEntity gameEntity in room.entities)
			{
				if (!gameEntity.IsFriendlyTowardsPlayer())
				{
					gameEntity.SetInvincible(false);
					gameEntity.actualStatics.health = -1f;
					gameEntity.OnDamage(MonoSingleton<LandingPartyHandler>.instance.leader, MonoSingleton<LandingPartyHandler>.instance.leader.mainWeapon, 2000000f, DamageType.physical, false, true, null);
				}
			}
			foreach (DestroyableObject destroyableObject in room.destroyables)
			{
				destroyableObject.OnDamage(MonoSingleton<LandingPartyHandler>.instance.leader, MonoSingleton<LandingPartyHandler>.instance.leader.mainWeapon, 2000000f, DamageType.physical);
			}
			foreach (RoomLootContainer roomLootContainer in room.lootContainers)
			{
				RoomControlEventArgs args = new RoomControlEventArgs(MonoSingleton<LandingPartyHandler>.instance.leader);
				roomLootContainer.OnUseRoomControl(args);
			}
		}
		yield return new WaitForSeconds(3f);
		this.mapEveryoneForceKilled = true;
		yield break;
	}

	/// <summary>
	/// Subscribed to RandomEvent.OnComplete in Start. Claims the target the first time MapClaimed
	/// becomes true, unless the target or this map is already claimed or the player is in a
	/// tutorial zone or the tutorial galaxy. Setting Claimed stops later completions from claiming
	/// again.
	/// </summary>
	public void OnMapCleared(RandomEvent e)
	{
		if (!this.mapTarget.claimed && !this.Claimed && this.MapClaimed() && this.mapTarget.targetType != MapTargetType.tutorialZone && !MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
		{
			this.Claimed = true;
			this.mapTarget.ClaimThis();
		}
	}

	/// <summary>
	/// Stops every character, in all parties in multiplayer or in the single party otherwise.
	/// Control tasks and the target marker are cleared, walking is turned off while passing the
	/// current walkingLeft value, and any thruster is held at the character's current position.
	/// </summary>
	public void StopLandingPartyMovement()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			foreach (KeyValuePair<NetPlayer, LandingParty> keyValuePair in MonoSingleton<LandingPartyHandler>.instance.parties)
			{
				foreach (Character character in keyValuePair.Value.members)
				{
					character.RemoveAllControlTasks();
					character.SetTargetMarker(null);
					character.ToggleWalkState(false, character.walkingLeft);
					if (character.thruster != null)
					{
						character.thruster.SetTargetPosition(character.transform.position);
					}
				}
			}
		}
		else
		{
			foreach (Character character2 in MonoSingleton<LandingPartyHandler>.instance.party.members)
			{
				character2.RemoveAllControlTasks();
				character2.SetTargetMarker(null);
				character2.ToggleWalkState(false, character2.walkingLeft);
				if (character2.thruster != null)
				{
					character2.thruster.SetTargetPosition(character2.transform.position);
				}
			}
		}
	}

	/// <summary>
	/// Returns null when the room is null, when modelName is not in roomEventElements, or when
	/// MapPrefabManager has no model index for it. Collidable prefabs go through
	/// InstantiateCollidableElementAt and others through InstantiateEventElementAt, at a normalized
	/// floor position that defaults to (0.5, 0.5).
	/// </summary>
	public GameObject SpawnProp(Room room, string modelName, Vector2? floorNormalizedPosition = default(Vector2?))
	{
		if (room == null)
		{
			return null;
		}
		if (!this.roomEventElements.ContainsKey(modelName))
		{
			return null;
		}
		GameObject prefab = this.roomEventElements[modelName];
		int roomEventElementModel = MonoSingletonMultiScene<MapPrefabManager>.instance.GetRoomEventElementModel(modelName);
		if (roomEventElementModel == -1)
		{
			Debug.LogError("Could not spawn prop " + modelName + " because its model index is invalid!");
			return null;
		}
		GameObject result;
		if (prefab.GetComponent<RoomCollidableElement>())
		{
			result = room.InstantiateCollidableElementAt(prefab, room.GetFloorPosition((floorNormalizedPosition == null) ? new Vector2(0.5f, 0.5f) : floorNormalizedPosition.Value));
		}
		else
		{
			result = room.InstantiateEventElementAt(prefab, room.GetFloorPosition((floorNormalizedPosition == null) ? new Vector2(0.5f, 0.5f) : floorNormalizedPosition.Value));
		}
		return result;
	}

	/// <summary>
	/// Makes the same checks as SpawnProp, but against the loot-container model index, and always
	/// places the object at floor position (0.5, 0.5). When the object carries a RoomLootContainer,
	/// it gets the room's next container ID before its loot is generated from lootTableName; an
	/// object without one is still returned.
	/// </summary>
	public GameObject SpawnLootContainer(Room room, string modelName, string lootTableName)
	{
		if (room == null)
		{
			return null;
		}
		if (!this.roomEventElements.ContainsKey(modelName))
		{
			return null;
		}
		GameObject prefab = this.roomEventElements[modelName];
		int lootContainerModel = MonoSingletonMultiScene<MapPrefabManager>.instance.GetLootContainerModel(modelName);
		if (lootContainerModel == -1)
		{
			Debug.LogError("Could not spawn loot container " + modelName + " because its model index is invalid!");
			return null;
		}
		GameObject containerObject;
		if (prefab.GetComponent<RoomCollidableElement>())
		{
			containerObject = room.InstantiateCollidableElementAt(prefab, room.GetFloorPosition(new Vector2(0.5f, 0.5f)));
		}
		else
		{
			containerObject = room.InstantiateEventElementAt(prefab, room.GetFloorPosition(new Vector2(0.5f, 0.5f)));
		}
		RoomLootContainer lootContainer = containerObject.GetComponent<RoomLootContainer>();
		if (lootContainer != null)
		{
			lootContainer.SetRoom(room, room.GetNextLootContainerID());
			lootContainer.GenerateLoot(lootTableName);
		}
		return containerObject;
	}

	/// <summary>
	/// Elevator and slope rooms get a nav grid but skip validation.
	/// </summary>
	protected void GenerateNavGrids()
	{
		foreach (Room room in this.roomList)
		{
			room.GenerateNavGrid();
			if (room.type != RoomType.elevator && room.type != RoomType.slopeRoom)
			{
				room.ValidateNavGrid();
			}
		}
	}

	/// <summary>
	/// Recreates loot saved by SaveMapState at its saved x and y, with z = -1 and rotation about
	/// the y axis, using the spinning prefab when flagged. Credit items are registered with the
	/// room that contains them. The saved list is then cleared so the same items are not created
	/// again; SaveMapState rebuilds it.
	/// </summary>
	protected void InstantiateLoot()
	{
		if (this.mapTarget != null)
		{
			foreach (MapTargetLoot mapTargetLoot in this.mapTarget.loot)
			{
				Vector3 position = new Vector3(mapTargetLoot.position.x, mapTargetLoot.position.y, -1f);
				Quaternion rotation = Quaternion.Euler(0f, mapTargetLoot.rotation, 0f);
				GameObject lootObject = (GameObject)UnityEngine.Object.Instantiate((!mapTargetLoot.spinning) ? WeaponModelManager.instance.weaponLootPrefab : WeaponModelManager.instance.spinningLootPrefab, position, rotation);
				LootItem lootItem = lootObject.GetComponent<LootItem>();
				lootItem.CreateItem(mapTargetLoot.item);
				MonoSingletonMultiScene<LootHandler>.instance.lootableItems.Add(lootItem);
				if (mapTargetLoot.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)mapTargetLoot.item).stats.miscType == MiscItemType.credits)
				{
					Room room = this.GetRoom(mapTargetLoot.position);
					if (room != null)
					{
						room.RegisterMoney(lootItem);
					}
				}
				if (lootItem.isSpinningThing)
				{
					lootItem.InstantiateParent(mapTargetLoot.position);
				}
			}
			this.mapTarget.RemoveAllLoot();
		}
	}

	/// <summary>
	/// Grows rooms outward from a door position using roomGenerator instead of tile templates, and
	/// returns roomCount after the branch. Positions outside 0 to mapWidth or 0 to mapHeight end
	/// the branch. The room type depends on roomCount: odd counts create type 1, and even counts
	/// roll 0 to 99, creating type 0 on 41 or more and otherwise a type 2 elevator shaft with side
	/// branches. For example, roomCount 4 with a roll of 40 gives the shaft.
	/// </summary>
	private int GenerateBranchRecursively(float doorX, float doorY, Room fromRoom, bool directionRight)
	{
		int result;
		if (doorY > this.mapHeight || doorX > this.mapWidth || doorX < 0f || doorY < 0f)
		{
			result = this.roomCount;
		}
		else
		{
			int roll = UnityEngine.Random.Range(0, 100);
			if (this.roomCount % 2 == 0)
			{
				if (roll > 40)
				{
					Room room = this.roomGenerator.CreateRoom(0, doorX, doorY);
					if (room != null)
					{
						this.roomList.Add(room);
						this.LinkRooms(new Vector3(doorX, doorY, 0f), fromRoom, room);
						this.roomCount++;
						float nextDoorX;
						if (directionRight)
						{
							// roomOffset nudges the next door just past the new room's edge in the
							// branch direction.
							nextDoorX = room.boundaries.x + room.boundaries.width + this.roomOffset;
						}
						else
						{
							nextDoorX = room.boundaries.x - this.roomOffset;
						}
						float nextDoorY = room.boundaries.y;
						// Each new room branches both right and left from the same door point.
						this.GenerateBranchRecursively(nextDoorX, nextDoorY, room, true);
						this.GenerateBranchRecursively(nextDoorX, nextDoorY, room, false);
					}
				}
				else
				{
					Room room2 = this.roomGenerator.CreateRoom(2, doorX, doorY);
					if (room2 != null)
					{
						this.roomList.Add(room2);
						this.LinkRooms(new Vector3(doorX, doorY, 0f), fromRoom, room2);
						this.roomCount++;
						// Random.Range with ints excludes its upper bound, so 3 to 9 branches are
						// wanted. The loop breaks only once branchCount exceeds that, and each
						// step can add two branches.
						int maxBranches = UnityEngine.Random.Range(3, 10);
						// Side branches start below the top of the shaft by the car height plus
						// 0.2 and step down by 0.5 while staying above the shaft's bottom plus
						// 0.5. For example, a shaft at y 0 with height 10 and car height 2 tries y
						// 7.8, 7.3 and so on down to 0.8.
						float branchY = room2.boundaries.y + room2.boundaries.height - ((ElevatorShaft)room2).elevatorCarHeight - 0.2f;
						Room room3 = room2;
						int branchCount = 0;
						while (branchY > room3.boundaries.y + 0.5f)
						{
							float nextDoorX = room3.boundaries.x + room3.boundaries.width + this.roomOffset;
							// A branch counts only when the call added rooms to roomList.
							int count = this.roomList.Count;
							this.GenerateBranchRecursively(nextDoorX, branchY, room3, true);
							if (count != this.roomList.Count)
							{
								branchCount++;
							}
							nextDoorX = room3.boundaries.x - this.roomOffset;
							count = this.roomList.Count;
							this.GenerateBranchRecursively(nextDoorX, branchY, room3, false);
							if (count != this.roomList.Count)
							{
								branchCount++;
							}
							if (branchCount > maxBranches)
							{
								break;
							}
							branchY -= 0.5f;
						}
					}
				}
			}
			else
			{
				Room room4 = this.roomGenerator.CreateRoom(1, doorX, doorY);
				if (room4 != null)
				{
					this.roomList.Add(room4);
					this.LinkRooms(new Vector3(doorX, doorY, 0f), fromRoom, room4);
					this.roomCount++;
					float nextDoorX;
					if (directionRight)
					{
						nextDoorX = room4.boundaries.x + room4.boundaries.width + this.roomOffset;
					}
					else
					{
						nextDoorX = room4.boundaries.x - this.roomOffset;
					}
					float nextDoorY = room4.boundaries.y;
					this.GenerateBranchRecursively(nextDoorX, nextDoorY, room4, true);
					this.GenerateBranchRecursively(nextDoorX, nextDoorY, room4, false);
				}
			}
			result = this.roomCount;
		}
		return result;
	}

	/// <summary>
	/// Both rooms share a single Door object. Nothing happens if either room is null.
	/// </summary>
	private void LinkRooms(Vector3 position, Room room1, Room room2)
	{
		if (room1 != null && room2 != null)
		{
			Door door = new Door(position, room1, room2, false);
			room1.doors.Add(door);
			room2.doors.Add(door);
		}
	}

	/// <summary>
	/// Measures each room element prefab's sprite bounds into prefabDimensions and
	/// prefabDimensionsDict. The size comes from the prefab's SpriteRenderer or, failing that, from
	/// a RoomEventElement's size-defining renderer; prefabs with neither keep (0, 0) and are not
	/// added to the dictionary. Indices 13 to 20 store the x extent as height and the y extent as
	/// width, indices 21 and 25 stay at (0, 0), and every other index stores them the usual way.
	/// </summary>
	private void SetupPrefabDimensions()
	{
		for (int i = 0; i < this.roomElementPrefabs.Length; i++)
		{
			this.prefabDimensions[i] = new SpriteDimensions(0f, 0f);
			if (this.roomElementPrefabs[i] == null)
			{
				Debug.Log(string.Concat(new object[]
				{
					"öö ",
					this.roomElementPrefabs[i - 1].gameObject.name,
					" ",
					base.gameObject.name
				}));
			}
			SpriteRenderer spriteRenderer = this.roomElementPrefabs[i].GetComponent<SpriteRenderer>();
			if (spriteRenderer == null)
			{
				RoomEventElement eventElement = this.roomElementPrefabs[i].GetComponent<RoomEventElement>();
				if (eventElement != null)
				{
					spriteRenderer = eventElement.sizeDefiningObject;
				}
			}
			if (!(spriteRenderer == null))
			{
				switch (i)
				{
				case 13:
				case 14:
				case 15:
				case 16:
				case 17:
				case 18:
				case 19:
				case 20:
					this.prefabDimensions[i].height = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
					this.prefabDimensions[i].width = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;
					this.prefabDimensionsDict.Add(this.roomElementPrefabs[i], this.prefabDimensions[i]);
					break;
				default:
					this.prefabDimensions[i].width = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
					this.prefabDimensions[i].height = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;
					this.prefabDimensionsDict.Add(this.roomElementPrefabs[i], this.prefabDimensions[i]);
					break;
				case 21:
				case 25:
					break;
				}
			}
		}
	}

	/// <summary>
	/// Applies three rules in order. A boss room with a non-empty event decides alone, by whether
	/// that event is completed. Otherwise, a map quest counts only when both its quest's parent and
	/// the event are completed. Otherwise, every non-secret room's event must be completed.
	/// </summary>
	public bool MapClaimed()
	{
		if (this.bossRoom != null && this.bossRoom.randomEvent.eventData != EventData.empty)
		{
			return this.bossRoom.randomEvent.completed;
		}
		if (this.mapQuestEvent != null)
		{
			if (this.mapQuestEvent.quest != null && !this.mapQuestEvent.quest.parent.completed)
			{
				return false;
			}
			if (!this.mapQuestEvent.completed)
			{
				return false;
			}
		}
		else
		{
			foreach (Room room in this.rooms)
			{
				if (!room.IsRandomEventCompleted() && !room.secretRoom)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Writes this visit's state into the MapManager's map so the next generation can restore it,
	/// and returns at once without a MapManager or map. The saved elevators, doors, destroyables
	/// and loot containers are cleared and rebuilt from scratch, so they replace whatever an
	/// earlier save stored.
	/// </summary>
	public virtual void SaveMapState()
	{
		if (Singleton<MapManager>.instance == null || Singleton<MapManager>.instance.map == null)
		{
			return;
		}
		bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
		// On a client, mapTarget is swapped for the galaxy's copy with the same ID, so everything
		// below is written there. If the local target no longer spawns its boss, the boss is
		// deactivated on that copy first.
		if (this.mapTarget != null && isClient)
		{
			MapTarget mapTarget = Singleton<MapManager>.instance.galaxy.FindTarget(this.mapTarget.ID);
			if (mapTarget != null)
			{
				if (!this.mapTarget.spawnsBoss)
				{
					mapTarget.DeactivateBoss();
				}
				this.mapTarget = mapTarget;
			}
		}
		Singleton<MapManager>.instance.map.RemoveAllElevators();
		Singleton<MapManager>.instance.map.RemoveAllDoors();
		Singleton<MapManager>.instance.map.destroyables.Clear();
		Singleton<MapManager>.instance.map.lootContainers.Clear();
		// The saved current room is the leader's room when its event is completed, and otherwise
		// the last completed room the party visited. Neither is written when there is no leader.
		Character leader = MonoSingleton<LandingPartyHandler>.instance.leader;
		if (leader != null)
		{
			if (leader.currentRoom != null && leader.currentRoom.IsRandomEventCompleted())
			{
				Singleton<MapManager>.instance.map.SetCurrentRoom(leader.currentRoom.roomID);
			}
			if (leader.currentRoom != null && !leader.currentRoom.IsRandomEventCompleted() && MonoSingleton<LandingPartyHandler>.instance.lastVisitedCompletedRoom != null)
			{
				Singleton<MapManager>.instance.map.SetCurrentRoom(MonoSingleton<LandingPartyHandler>.instance.lastVisitedCompletedRoom.roomID);
			}
		}
		if (this.mapTarget != null && this.mapTarget.rewardChestSpawned && isClient && Singleton<MapManager>.instance.galaxy.mapTargetList.ContainsKey(this.mapTarget.ID))
		{
			Singleton<MapManager>.instance.galaxy.mapTargetList[this.mapTarget.ID].SetRewardChest(this.mapTarget.rewardChest);
		}
		// When the map is not revealed, the minimap is rebuilt from rooms that are both visited
		// and completed; a revealed map keeps its minimap.
		if (this.mapTarget != null && !this.mapTarget.mapRevealed)
		{
			Singleton<MapManager>.instance.map.miniMapRooms.Clear();
			Singleton<MapManager>.instance.map.idToMinimapRoom.Clear();
			foreach (Room room in this.roomList)
			{
				if (room.visited && room.IsRandomEventCompleted())
				{
					if (!Singleton<MapManager>.instance.map.HasRoomBeenAddedToMiniMap(room.roomID))
					{
						Singleton<MapManager>.instance.map.AddRoomToMiniMap(room.roomID, room.boundaries, room.isOutsideRoom);
					}
					Singleton<MapManager>.instance.map.SetRoomState((int)room.roomID, true);
				}
			}
		}
		foreach (Room room2 in this.roomList)
		{
			if (room2.IsElevator())
			{
				ElevatorShaft elevatorShaft = (ElevatorShaft)room2;
				// Only elevators whose platform level is not 0 are saved, together with the
				// platform height.
				if (elevatorShaft.elevatorPlatform.level != 0)
				{
					Singleton<MapManager>.instance.map.AddElevator(room2.roomID, elevatorShaft.elevatorPlatform.height);
				}
			}
			foreach (Door door in room2.doors)
			{
				// A door is saved when it is locked, blown up, or open between two completed
				// rooms. The lookup by ID skips doors already recorded.
				if (door.locked || door.blownUp || (door.open && door.getRooms[0].IsRandomEventCompleted() && door.getRooms[1].IsRandomEventCompleted()))
				{
					MapTargetDoor savedDoor = Singleton<MapManager>.instance.map.GetDoor(door.id);
					if (savedDoor == null)
					{
						Singleton<MapManager>.instance.map.AddDoor(door.id, door.open, door.locked, door.blownUp);
					}
				}
			}
			foreach (DestroyableObject destroyableObject in room2.destroyables)
			{
				if (destroyableObject.createdDuringMapLoad && destroyableObject.destroyed)
				{
					Singleton<MapManager>.instance.map.AddDestroyable(room2.roomID, destroyableObject.id);
				}
			}
			foreach (RoomLootContainer roomLootContainer in room2.lootContainers)
			{
				if (roomLootContainer.opened && !roomLootContainer.isAsyncContainer)
				{
					Singleton<MapManager>.instance.map.lootContainers.Add(new MapLootContainer(roomLootContainer));
				}
			}
		}
		foreach (LootItem lootItem in MonoSingletonMultiScene<LootHandler>.instance.lootableItems)
		{
			// Dropped loot is saved only in completed rooms and leaves out quest items and abyss
			// gems. InstantiateLoot recreates it on the next generation.
			if (lootItem.room != null && lootItem.room.IsRandomEventCompleted() && !(lootItem.item is InventoryQuestMiscItem) && !(lootItem.item is InventoryAbyssGemMiscItem))
			{
				Singleton<MapManager>.instance.map.AddLoot(lootItem.item, lootItem.transform.position, lootItem.transform.rotation.eulerAngles, lootItem.isSpinningThing);
			}
		}
		if (this.MapClaimed())
		{
			if (this.mapTarget.mapType != MapType.mainShip)
			{
				AudioHandler.instance.happynessEncountered = true;
			}
			this.mapTarget.ClaimThis();
		}
		// Quest progress is saved as the completed flag in every case. For an unfinished quest it
		// also stores the collectible counts as bytes in collectible order, plus only the
		// variables flagged save, which GenerateMapQuest restores.
		if (this.mapQuestEvent != null && this.mapTarget.quest != null)
		{
			this.mapTarget.quest.SetCompleted(this.mapQuestEvent.completed);
			if (!this.mapQuestEvent.completed)
			{
				if (this.mapQuestEvent.itemHandler != null && this.mapQuestEvent.itemHandler.collectibles.Count != 0)
				{
					byte[] collectedCounts = new byte[this.mapQuestEvent.itemHandler.collectibles.Count];
					byte index = 0;
					foreach (QuestCollectible questCollectible in this.mapQuestEvent.itemHandler.collectibles)
					{
						collectedCounts[index++] = questCollectible.collected;
					}
					this.mapTarget.quest.SetCollectedItemCounts(collectedCounts);
				}
				this.mapTarget.quest.variables.Clear();
				if (this.mapQuestEvent.quest.variables.Count != 0)
				{
					foreach (KeyValuePair<string, EventQuest.QuestVar> keyValuePair in this.mapQuestEvent.quest.variables)
					{
						if (keyValuePair.Value.save)
						{
							this.mapTarget.quest.variables.Add(keyValuePair.Key, keyValuePair.Value.value);
						}
					}
				}
			}
		}
		this.mapTarget.SetRewardChest(Singleton<MapManager>.instance.map.rewardChest);
		this.mapTarget.SetAsVisited();
	}

	/// <summary>
	/// Sets up the generators and prefab sizes before the first Update starts generation. The seed
	/// defaults to the current tick count truncated to int. Outside combat it is taken from the
	/// inspected galaxy target; otherwise it comes from the MapManager's map, which also becomes
	/// mapTarget. Both RandomEvent.OnComplete handlers added here are removed in OnDestroy.
	/// </summary>
	public override void Start()
	{
		base.Start();
		this.pMapSize = new Vector2(this.mapWidth, this.mapHeight);
		this.eventGenerator = new EventGenerator();
		this.roomGenerator = new RoomGenerator();
		this.prefabDimensions = new SpriteDimensions[this.roomElementPrefabs.Length];
		this.SetupPrefabDimensions();
		this.roomGenerator.SetParentMap(this);
		this.seed = (int)DateTime.Now.Ticks;
		MapTarget value = null;
		if (GalaxyMap.instance != null && GalaxyMap.instance.inspected != null && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode)
		{
			this.seed = GalaxyMap.instance.inspected.seed;
		}
		else if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null)
		{
			value = Singleton<MapManager>.instance.map;
			this.seed = value.seed;
			this.mapTarget = value;
		}
		this.uniqueEventsGenerated = new List<int>();
		RandomEvent.OnComplete += this.SetMinimapRoomState;
		RandomEvent.OnComplete += this.OnMapCleared;
		Singleton<PathFinding>.CreateInstance();
	}

	/// <summary>
	/// Unsubscribing from the static RandomEvent.OnComplete stops it from calling into this
	/// destroyed map. The sprite made by Sprite.Create is freed here as well.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		RandomEvent.OnComplete -= this.SetMinimapRoomState;
		RandomEvent.OnComplete -= this.OnMapCleared;
		Singleton<PathFinding>.DestroyInstance();
		UnityEngine.Object.Destroy(this.atlasSprite);
		this.atlasSprite = null;
	}

	public bool finishedStartup
	{
		get
		{
			return this.hasFinishedStartup;
		}
	}

	/// <summary>
	/// Sets the loading bar to 8 items in combat mode and 5 otherwise. In combat it parses loot
	/// tables for the initial danger level, or for the target's dangerLevel when the initial level
	/// is 0. Then it starts GenerateMap with the seed chosen in Start.
	/// </summary>
	private void ProgressiveGenerateMap()
	{
		if (LoadingScreen.instance != null)
		{
			LoadingScreen.instance.SetMaxItems((MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode) ? 5 : 8);
		}
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
			MonoSingletonMultiScene<LootTableHandler>.instance.ParseLootTables((this.mapTarget.mapGenerationInitialDangerLevel != 0) ? this.mapTarget.mapGenerationInitialDangerLevel : this.mapTarget.dangerLevel);
		}
		base.StartCoroutine(this.GenerateMap(this.seed));
	}

	/// <summary>
	/// The first Update starts generation exactly once, and flagi is false only until then. Later
	/// frames run the base Update and, once InitGame reports the game ready, process the map quest
	/// and the toggleable objects.
	/// </summary>
	protected override void Update()
	{
		if (!this.flagi)
		{
			this.flagi = true;
			this.ProgressiveGenerateMap();
		}
		else
		{
			base.Update();
			if (MonoSingleton<InitGame>.instance == null || !MonoSingleton<InitGame>.instance.gameReady)
			{
				return;
			}
			if (this.mapQuestEvent != null)
			{
				this.mapQuestEvent.Process();
			}
			if (this.toggleableObjectHandler != null)
			{
				this.toggleableObjectHandler.Process();
			}
		}
	}

	/// <summary>
	/// Needs startRoom, which SetStartRoom sets just before in GenerateMap. The breadth-first walk
	/// sets each room's distance, then a copy of roomList is sorted by it. The quicksort is not
	/// stable, so rooms at equal distance keep no guaranteed relative order.
	/// </summary>
	protected virtual void CreateDangerMap()
	{
		this.SetDangerLevels(this.startRoom);
		this.roomsSortedByDistanceFromStart = new List<Room>();
		foreach (Room room in this.roomList)
		{
			this.roomsSortedByDistanceFromStart.Add(room);
		}
		GameMap.QuicksortByDistance(this.roomsSortedByDistanceFromStart, 0, this.roomsSortedByDistanceFromStart.Count - 1);
	}

	/// <summary>
	/// Indices past the end of the table wrap over its last five entries. The table has 33 entries,
	/// so tailStart is 28: index 33 gives entry 28, index 34 gives entry 29, and index 38 gives
	/// entry 28 again.
	/// </summary>
	public int GetDangerBaseData(int index)
	{
		int tailLength = 5;
		if (index < this.dangerBaseData.Length)
		{
			return this.dangerBaseData[index];
		}
		int tailStart = this.dangerBaseData.Length - tailLength;
		int wrappedIndex = tailStart + (index - tailStart) % tailLength;
		return this.dangerBaseData[wrappedIndex];
	}

	/// <summary>
	/// Returns a room's danger for ring distance counter. With eventDanger set, it is the raw table
	/// value. Otherwise the table value is scaled by actualASSLevel and party size, then adjusted
	/// for map type, initial danger level and playthrough. Worked example with actualASSLevel 5, a
	/// party of 4, counter 2 and initial level 4: base 25, fade term 0.1097, party term -0.0046,
	/// factor 1 + 2 * 0.1051 = 1.21, giving 30.26. Then 30.26 * 0.74 = 22.39, which lies inside
	/// [10, 44]; a later playthrough multiplies that by 1.5 to give 33.6.
	/// </summary>
	public float DangerFunction(int counter, bool eventDanger)
	{
		float danger = 0f;
		if (!eventDanger)
		{
			int totalLandingPartySize = MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetTotalLandingPartySize();
			float assLevel = (float)Singleton<SettingsManager>.instance.actualASSLevel;
			float distanceStep = (float)counter + 1f;
			// This term fades linearly from 0.12 at counter 0 to 0 at counter 34 and stays at 0
			// after that. distanceStep is counter + 1, so at counter 0 the term is 0.12 * 34/35, about
			// 0.1166.
			float fadeTerm = 0.12f * Mathf.Max(0f, (35f - distanceStep) / 35f);
			// The party term scales -0.08 by how far the ring is toward 35 and by party size: a
			// party of 2 gives the full 6/6, and a party of 8 gives 0. At actualASSLevel 3, both
			// terms are multiplied by zero and the table value passes through unchanged.
			float partyTerm = -0.08f * Mathf.Min(1f, distanceStep / 35f) * (6f - ((float)totalLandingPartySize - 2f)) / 6f;
			danger = (float)this.GetDangerBaseData(counter) * ((assLevel - 3f) * (partyTerm + fadeTerm) + 1f);
			// Main ship rooms below 10 get, half of the time, an extra 15 to 34, since the int
			// upper bound is exclusive. Every such call draws from the seeded generator.
			if (this is MainShipMap && danger < 10f && UnityEngine.Random.Range(0, 100) < 50)
			{
				danger += (float)UnityEngine.Random.Range(15, 35);
			}
			if (!(this is MainShipMap) && danger > 0f && this.mapTarget.mapGenerationInitialDangerLevel < 8)
			{
				// Below initial danger 8, the value is scaled by 0.5 + 0.06 * level. The result is
				// then clamped to between 10 and 20 + 6 * level. At level 4 with danger 40, this
				// gives 40 * 0.74 = 29.6, then clamped to the range [10, 44]. This step only
				// applies when danger > 0, so rooms at base 0 stay at 0.
				danger *= 0.5f + (float)this.mapTarget.mapGenerationInitialDangerLevel * 0.06f;
				danger = Mathf.Clamp(danger, 10f, (float)(20 + 6 * this.mapTarget.mapGenerationInitialDangerLevel));
			}
			if (MonoSingletonMultiScene<GameManager>.instance.playthrough > 1 && danger > 0f)
			{
				danger *= 1.5f;
			}
			// On the main ship, with general_III achieved and a ship event set, danger drops by a
			// quarter.
			if (this is MainShipMap && TechTree.host.general_III.achieved && MonoSingletonMultiScene<GameManager>.instance.shipEventSet)
			{
				danger *= 0.75f;
			}
			// The highest values are tracked as a side effect, so any call, not only those whose
			// result is stored, can raise them.
			if (danger > this.highestDangerLevel)
			{
				this.highestDangerLevel = danger;
			}
		}
		else
		{
			danger = (float)this.GetDangerBaseData(counter);
			if (danger > this.highestEventDangerLevel)
			{
				this.highestEventDangerLevel = danger;
			}
		}
		return danger;
	}

	protected string GetFirstEncounterEventTableName(Room room)
	{
		return string.Empty;
	}

	/// <summary>
	/// Needs roomsSortedByDistanceFromStart. It first counts the distinct encounter groups of rooms
	/// whose type has had no encounter before, checked with ID 0. Then, once per counted group, it
	/// picks the nearest room that is not already overridden, whose group has had no encounter on
	/// this map target and is not yet used in this run, and that is at least that group's required
	/// distance from the start. The chosen room gets the group's first-encounter event table and is
	/// marked overridden. The loop body runs at least once even when no group was counted.
	/// </summary>
	protected void SetupFirstEncounters()
	{
		int newGroupCount = 0;
		EnemyEncounterGroup enemyEncounterGroup = EnemyEncounterGroup.invalid;
		List<EnemyEncounterGroup> seenGroups = new List<EnemyEncounterGroup>();
		foreach (Room room in this.roomList)
		{
			if (!MonoSingletonMultiScene<FirstEncounterHandler>.instance.RoomTypeHasHadEncounterBefore(room, ref enemyEncounterGroup, 0) && enemyEncounterGroup != EnemyEncounterGroup.invalid && !seenGroups.Contains(enemyEncounterGroup))
			{
				seenGroups.Add(enemyEncounterGroup);
			}
		}
		newGroupCount = seenGroups.Count;
		seenGroups.Clear();
		for (;;)
		{
			Room chosenRoom = null;
			for (int i = 0; i < this.roomsSortedByDistanceFromStart.Count; i++)
			{
				Room candidate = this.roomsSortedByDistanceFromStart[i];
				if (!candidate.overrideEventAssigned)
				{
					if (!MonoSingletonMultiScene<FirstEncounterHandler>.instance.RoomTypeHasHadEncounterBefore(candidate, ref enemyEncounterGroup, (ushort)this.mapTarget.ID) && !seenGroups.Contains(enemyEncounterGroup) && candidate.distanceFromStartRoom >= MonoSingletonMultiScene<FirstEncounterHandler>.instance.GetEncounterGroupDistanceFromStartRoom(enemyEncounterGroup))
					{
						seenGroups.Add(enemyEncounterGroup);
						chosenRoom = candidate;
						break;
					}
					chosenRoom = null;
				}
			}
			if (chosenRoom != null)
			{
				chosenRoom.SetEventTableTemplate(MonoSingletonMultiScene<EventTableHandler>.instance.GetTable(MonoSingletonMultiScene<FirstEncounterHandler>.instance.GetEncounterEventTableName(enemyEncounterGroup)));
				chosenRoom.overrideEventAssigned = true;
			}
			newGroupCount--;
			if (newGroupCount <= 0)
			{
				break;
			}
		}
	}

	/// <summary>
	/// A boss requirement (room type numTypes) returns the boss room directly while that room has
	/// no event. Otherwise, candidates exclude secret, elevator, slope, quest and start rooms,
	/// ignored rooms, and rooms whose non-empty event was assigned by override. A candidate must
	/// match the enemy group when one is given, and otherwise the room type (notSet accepts any)
	/// and the bunker types; it must also pass every room condition. If nothing is found and
	/// strictMatch is false, a second pass also accepts rooms nearer the start than questRoom.
	/// </summary>
	public Room FindRoomForQuestEvent(EventQuest.Requirement requirement, Room questRoom, List<Room> ignoreRooms = null, List<EventCondition> roomRequirements = null, bool strictMatch = false, string enemyGroup = null)
	{
		if (requirement.roomType == RoomType.numTypes && this.hasBoss && this.bossRoom != null && this.bossRoom.randomEvent == null)
		{
			return this.bossRoom;
		}
		Room room = null;
		bool allowNearerRooms = false;
		RoomType roomType = requirement.roomType;
		InsideRoomType[] bunkerTypes = requirement.bunkerTypes.ToArray();
		bool searchAgain;
		do
		{
			searchAgain = false;
			foreach (Room candidate in this.roomsSortedByDistanceFromStart)
			{
				if (!candidate.secretRoom && !candidate.IsElevator() && candidate.type != RoomType.slopeRoom && !(candidate == questRoom) && !(candidate == this.startRoom) && (ignoreRooms == null || !ignoreRooms.Contains(candidate)) && (candidate.randomEvent == null || !(candidate.randomEvent.eventData != EventData.empty) || !candidate.overrideEventAssigned))
				{
					if (!string.IsNullOrEmpty(enemyGroup))
					{
						if (!candidate.CanSpawnEnemyGroup(enemyGroup))
						{
							continue;
						}
					}
					else
					{
						if (candidate.type != requirement.roomType && roomType != RoomType.notSet)
						{
							continue;
						}
						if (candidate.type != RoomType.outside && bunkerTypes.Length != 0 && !bunkerTypes.Contains(InsideRoomType.any, -1) && !bunkerTypes.Contains(candidate.insideRoomType, -1))
						{
							continue;
						}
					}
					if (roomRequirements != null)
					{
						bool meetsRequirements = true;
						foreach (EventCondition eventCondition in roomRequirements)
						{
							if (!eventCondition.TestRoom(candidate))
							{
								meetsRequirements = false;
								break;
							}
						}
						if (!meetsRequirements)
						{
							continue;
						}
					}
					// Among acceptable rooms, the one whose distance beyond questRoom is closest
					// to preferredDistance wins, and on a tie the one earlier in distance order is
					// kept. With preferred distance 3 and questRoom at 2, a room at 5 beats rooms
					// at 4 and 6, and between 4 and 6 the room at 4 is kept.
					if (candidate.distanceFromStartRoom >= questRoom.distanceFromStartRoom || allowNearerRooms)
					{
						if (room == null)
						{
							room = candidate;
						}
						else if (Mathf.Abs(requirement.preferredDistance - (candidate.distanceFromStartRoom - questRoom.distanceFromStartRoom)) < Mathf.Abs(requirement.preferredDistance - (room.distanceFromStartRoom - questRoom.distanceFromStartRoom)))
						{
							room = candidate;
						}
					}
				}
			}
			if (room == null && !strictMatch && !allowNearerRooms)
			{
				allowNearerRooms = true;
				searchAgain = true;
			}
		}
		while (searchAgain);
		return room;
	}

	/// <summary>
	/// A boss type (numTypes) returns the boss room while it has no event, and null otherwise. Any
	/// other type runs a breadth-first walk over doors from startRoom and returns the first room,
	/// ring by ring, that passes every filter; the startRoom parameter itself is never returned,
	/// and the map's own start room is always skipped. Skipped rooms are still expanded, so the
	/// filters never block the walk. minDistance and maxDistance apply only when above 0; for
	/// example, minDistance 2 rejects rings 0 and 1. Returns null once the rings run out or reach
	/// 1000.
	/// </summary>
	public Room GetClosestRoomOfType(Room startRoom, RoomType roomType, bool IgnoreRoomsWithEvent = false, List<Room> ignoreRooms = null, int minDistance = -1, int maxDistance = -1, List<EventCondition> roomRequirements = null)
	{
		if (roomType == RoomType.numTypes)
		{
			Room result = null;
			if (this.hasBoss)
			{
				result = this.roomList.Find((Room r) => r.hasBoss);
			}
			if (result != null && result.randomEvent != null)
			{
				result = null;
			}
			return result;
		}
		int distance = 0;
		List<Room> visited = new List<Room>();
		List<Room> currentRing = new List<Room>();
		List<Room> nextRing = new List<Room>();
		currentRing.Add(startRoom);
		do
		{
			foreach (Room room in currentRing)
			{
				bool skip = false;
				if (ignoreRooms != null)
				{
					foreach (Room ignoredRoom in ignoreRooms)
					{
						if (room == ignoredRoom)
						{
							skip = true;
							break;
						}
					}
				}
				if (room == this.startRoom)
				{
					skip = true;
				}
				if (IgnoreRoomsWithEvent && room.randomEvent != null && room.randomEvent.eventData != EventData.empty && room.overrideEventAssigned)
				{
					skip = true;
				}
				if (minDistance > 0 && distance < minDistance)
				{
					skip = true;
				}
				if (maxDistance > 0 && distance > maxDistance)
				{
					skip = true;
				}
				// Rooms whose type is notSet pass for any requested type.
				if (room.type != roomType && room.type != RoomType.notSet)
				{
					skip = true;
				}
				if (roomRequirements != null && !skip)
				{
					foreach (EventCondition eventCondition in roomRequirements)
					{
						if (!eventCondition.TestRoom(room))
						{
							skip = true;
							break;
						}
					}
				}
				if (room != startRoom && !skip)
				{
					return room;
				}
				visited.Add(room);
				foreach (Door door in room.doors)
				{
					Room firstRoom = door.getRooms[0];
					Room secondRoom = door.getRooms[1];
					if (firstRoom != room && !nextRing.Contains(firstRoom) && !visited.Contains(firstRoom))
					{
						nextRing.Add(firstRoom);
					}
					if (secondRoom != room && !nextRing.Contains(secondRoom) && !visited.Contains(secondRoom))
					{
						nextRing.Add(secondRoom);
					}
				}
			}
			currentRing.Clear();
			foreach (Room nextRoom in nextRing)
			{
				currentRing.Add(nextRoom);
			}
			nextRing.Clear();
			distance++;
		}
		while (currentRing.Count > 0 && distance < 1000);
		return null;
	}

	/// <summary>
	/// Looks beside the room for an elevator that already has a danger level, trying the call with
	/// false as its first argument before the one with true. When such an elevator is found, it is
	/// queried with the same first argument at this room's floor height and its answer is returned;
	/// otherwise the result is null.
	/// </summary>
	private Room HandleElevatorSideRooms(Room room)
	{
		Room neighbour = null;
		bool elevatorOnLeft = false;
		Room result = null;
		neighbour = room.GetRoomAtDirection(false, true, false, 0f);
		if (neighbour == null || neighbour.type != RoomType.elevator || !neighbour.dangerLevelAssigned)
		{
			neighbour = room.GetRoomAtDirection(true, true, false, 0f);
			elevatorOnLeft = true;
		}
		if (neighbour != null && neighbour.type == RoomType.elevator && neighbour.dangerLevelAssigned)
		{
			if (elevatorOnLeft)
			{
				result = neighbour.GetRoomAtDirection(true, true, true, room.FloorHeight(room.boundaries.x, room.boundaries.y, false));
			}
			else
			{
				result = neighbour.GetRoomAtDirection(false, true, true, room.FloorHeight(room.boundaries.x, room.boundaries.y, false));
			}
		}
		return result;
	}

	/// <summary>
	/// This is a breadth-first walk from the start room over doors. distance counts the rings, and each
	/// room's danger level comes from its ring distance. Rooms reached twice in one ring may be
	/// queued twice, but dangerLevelAssigned stops them being set twice. The cap of 100000 rings
	/// guards the loop.
	/// </summary>
	private void SetDangerLevels(Room startRoom)
	{
		int distance = 0;
		List<Room> currentRing = new List<Room>();
		List<Room> nextRing = new List<Room>();
		currentRing.Add(startRoom);
		do
		{
			foreach (Room room in currentRing)
			{
				if (!room.dangerLevelAssigned)
				{
					room.SetDangerLevel(this.DangerFunction(distance, false), this.DangerFunction(distance, true), distance);
					if (this.mapHighestRoomDistance < distance)
					{
						this.mapHighestRoomDistance = distance;
					}
				}
				// A side room reached through an elevator gets the danger of a ring 18 closer to
				// the start, but never below ring 1: at distance 25 it uses ring 7, and at
				// distance 10 it uses ring 1. It keeps its own distance if one was already
				// assigned, and it is set even when it already had a danger level.
				Room sideRoom = this.HandleElevatorSideRooms(room);
				if (sideRoom != null)
				{
					sideRoom.SetDangerLevel(this.DangerFunction(Mathf.Max(1, distance - 18), false), this.DangerFunction(Mathf.Max(1, distance - 18), true), (!sideRoom.dangerLevelAssigned) ? distance : sideRoom.distanceFromStartRoom);
					if (this.mapHighestRoomDistance < distance)
					{
						this.mapHighestRoomDistance = distance;
					}
				}
				// Each of these calls is a fresh DangerFunction evaluation. On MainShipMap it
				// draws from the generator again, so it can differ from the value stored above.
				if (this.DangerFunction(distance, false) > this.highestDangerLevel)
				{
					this.highestDangerLevel = this.DangerFunction(distance, false);
				}
				if (this.DangerFunction(distance, true) > this.highestEventDangerLevel)
				{
					this.highestEventDangerLevel = this.DangerFunction(distance, true);
				}
				foreach (Door door in room.doors)
				{
					if (door.getRooms[0].roomID != room.roomID && !door.getRooms[0].dangerLevelAssigned)
					{
						nextRing.Add(door.getRooms[0]);
					}
					if (door.getRooms[1].roomID != room.roomID && !door.getRooms[1].dangerLevelAssigned)
					{
						nextRing.Add(door.getRooms[1]);
					}
				}
			}
			currentRing.Clear();
			foreach (Room nextRoom in nextRing)
			{
				currentRing.Add(nextRoom);
			}
			nextRing.Clear();
			distance++;
		}
		while (currentRing.Count > 0 && distance < 100000);
	}

	public int highestRoomDistance
	{
		get
		{
			return this.mapHighestRoomDistance;
		}
	}

	/// <summary>
	/// Considers outside rooms only and keeps the first one found on ties. Returns null when the
	/// map has no outside room.
	/// </summary>
	protected Room GetMostDangerousRoom()
	{
		Room result = null;
		foreach (Room room in this.roomList)
		{
			if (room.type == RoomType.outside)
			{
				if (result == null)
				{
					result = room;
				}
				else if (room.dangerLevel > result.dangerLevel)
				{
					result = room;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Collects rooms with exactly one door, ordered by top edge (y + height) from highest to
	/// lowest. List.Sort is not stable, so rooms with equal tops keep no guaranteed order.
	/// </summary>
	protected virtual void GenerateCeilingSortedList()
	{
		this.ceilingSortedSingleDoorRooms = new List<Room>();
		using (List<Room>.Enumerator roomEnumerator = this.rooms.GetEnumerator())
		{
			while (roomEnumerator.MoveNext())
			{
				Room r = roomEnumerator.Current;
				if (r.doors.Count == 1)
				{
					this.ceilingSortedSingleDoorRooms.Add(r);
				}
			}
		}
		this.ceilingSortedSingleDoorRooms.Sort(delegate(Room room1, Room room2)
		{
			if (room1.boundaries.y + room1.boundaries.height < room2.boundaries.y + room2.boundaries.height)
			{
				return 1;
			}
			if (room1.boundaries.y + room1.boundaries.height > room2.boundaries.y + room2.boundaries.height)
			{
				return -1;
			}
			return 0;
		});
	}

	/// <summary>
	/// Applies the same ordering, by y + h, to the template rooms of the first tile node only.
	/// </summary>
	protected virtual void GenerateCeilingSortedPseudoRoomList()
	{
		this.ceilingSortedPseudoRooms = new List<TileMapRoom>();
		using (List<TileMapRoom>.Enumerator roomEnumerator = this.tileMapNodes[0].node.rooms.GetEnumerator())
		{
			while (roomEnumerator.MoveNext())
			{
				TileMapRoom tr = roomEnumerator.Current;
				if (tr.doors.Count == 1)
				{
					this.ceilingSortedPseudoRooms.Add(tr);
				}
			}
		}
		this.ceilingSortedPseudoRooms.Sort(delegate(TileMapRoom room1, TileMapRoom room2)
		{
			if ((float)room1.y + room1.h < (float)room2.y + room2.h)
			{
				return 1;
			}
			if ((float)room1.y + room1.h > (float)room2.y + room2.h)
			{
				return -1;
			}
			return 0;
		});
	}

	/// <summary>
	/// Needs GenerateCeilingSortedList and walks its rooms from the highest top down. The door side
	/// is found by comparing the door's x with the room's centre, and the opposite side is probed
	/// at the room's bottom y, in steps of pixelUnits, out to the map edge. The first room with no
	/// other room along that line is returned, and null if none qualifies. For example, a room
	/// spanning x 0 to 10 with its door at x 3 has its door on the left, so x is probed from 10
	/// toward mapWidth.
	/// </summary>
	protected Room FindValidEntranceRoom()
	{
		bool blocked = false;
		Room result = null;
		bool doorOnLeft = false;
		using (List<Room>.Enumerator roomEnumerator = this.ceilingSortedSingleDoorRooms.GetEnumerator())
		{
			while (roomEnumerator.MoveNext())
			{
				Room room = roomEnumerator.Current;
				blocked = false;
				doorOnLeft = (room.doors[0].position.x < room.boundaries.x + room.boundaries.width / 2f);
				if (doorOnLeft)
				{
					float probeX = room.boundaries.x + room.boundaries.width;
					do
					{
						probeX += MapNodeLoader.pixelUnits;
						if (this.GetRoom(new Vector3(probeX, room.boundaries.y, 0f)) != null)
						{
							blocked = true;
							break;
						}
					}
					while (probeX < this.mapWidth);
					if (!blocked)
					{
						result = room;
						break;
					}
				}
				else
				{
					float probeX = room.boundaries.x;
					do
					{
						probeX -= MapNodeLoader.pixelUnits;
						if (this.GetRoom(new Vector3(probeX, room.boundaries.y, 0f)) != null)
						{
							blocked = true;
							break;
						}
					}
					while (probeX > 0f);
					if (!blocked)
					{
						result = room;
						break;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Runs the same search as FindValidEntranceRoom, then adds an outside room of outsideZoneWidth
	/// by outsideZoneHeight (15 by 6 by default) on the open side, at the entrance's bottom y,
	/// joined by a door at the shared edge. Unlike LinkRooms, each of the two rooms gets its own
	/// Door object, with the room order swapped. Logs an error and adds nothing when no room
	/// qualifies.
	/// </summary>
	protected void CreateOutsideRoom()
	{
		bool blocked = false;
		Room entranceRoom = null;
		bool doorOnLeft = false;
		bool openOnLeft = false;
		foreach (Room candidate in this.ceilingSortedSingleDoorRooms)
		{
			blocked = false;
			doorOnLeft = (candidate.doors[0].position.x < candidate.boundaries.x + candidate.boundaries.width / 2f);
			if (doorOnLeft)
			{
				float probeX = candidate.boundaries.x + candidate.boundaries.width;
				do
				{
					probeX += MapNodeLoader.pixelUnits;
					if (this.GetRoom(new Vector3(probeX, candidate.boundaries.y, 0f)) != null)
					{
						blocked = true;
						break;
					}
				}
				while (probeX < this.mapWidth);
				if (!blocked)
				{
					entranceRoom = candidate;
					openOnLeft = false;
					break;
				}
			}
			else
			{
				float probeX = candidate.boundaries.x;
				do
				{
					probeX -= MapNodeLoader.pixelUnits;
					if (this.GetRoom(new Vector3(probeX, candidate.boundaries.y, 0f)) != null)
					{
						blocked = true;
						break;
					}
				}
				while (probeX > 0f);
				if (!blocked)
				{
					entranceRoom = candidate;
					openOnLeft = true;
					break;
				}
			}
		}
		if (entranceRoom != null)
		{
			if (openOnLeft)
			{
				Room outsideZone = this.AddOutsideRoom(new Rect(entranceRoom.boundaries.x - this.outsideZoneWidth, entranceRoom.boundaries.y, this.outsideZoneWidth, this.outsideZoneHeight));
				entranceRoom.doors.Add(new Door(new Vector3(entranceRoom.boundaries.x, entranceRoom.boundaries.y, 0f), outsideZone, entranceRoom, false));
				outsideZone.doors.Add(new Door(new Vector3(entranceRoom.boundaries.x, entranceRoom.boundaries.y, 0f), entranceRoom, outsideZone, false));
			}
			else
			{
				Room outsideZone = this.AddOutsideRoom(new Rect(entranceRoom.boundaries.x + entranceRoom.boundaries.width, entranceRoom.boundaries.y, this.outsideZoneWidth, this.outsideZoneHeight));
				entranceRoom.doors.Add(new Door(new Vector3(entranceRoom.boundaries.x + entranceRoom.boundaries.width, entranceRoom.boundaries.y, 0f), outsideZone, entranceRoom, false));
				outsideZone.doors.Add(new Door(new Vector3(entranceRoom.boundaries.x + entranceRoom.boundaries.width, entranceRoom.boundaries.y, 0f), entranceRoom, outsideZone, false));
			}
		}
		else
		{
			Debug.LogError("No valid entrance room!");
		}
	}

	/// <summary>
	/// Instantiates roomPrefabs[4], forces its type to outside and restores visited from saved
	/// state, as ConvertMapNodesToActualRooms does. Records the room as outsideRoom, so the last
	/// one added wins. Needs atlasSprite, which ConvertMapNodesToActualRooms creates.
	/// </summary>
	protected Room AddOutsideRoom(Rect rect)
	{
		GameObject roomObject = (GameObject)UnityEngine.Object.Instantiate(this.roomPrefabs[4], new Vector3(rect.x, rect.y, 0f), Quaternion.identity);
		roomObject.name = "outside room " + roomObject.GetComponent<OutsideZone>().roomID;
		if (InitGame.mapContainer != null)
		{
			roomObject.transform.parent = InitGame.mapContainer.transform;
		}
		Room room = roomObject.GetComponent<Room>();
		room.SetParentMap(this);
		Rect rect2 = new Rect(rect.x, rect.y, rect.width, rect.height);
		room.SetDimensions(rect2);
		room.Generate();
		room.SetTextureSizeInWorldUnits(new Vector2(this.atlasSprite.bounds.max.x - this.atlasSprite.bounds.min.x, this.atlasSprite.bounds.max.y - this.atlasSprite.bounds.min.y));
		room.ForceRoomType(RoomType.outside);
		if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.GetRoomState(room.roomID))
			{
				room.visited = true;
			}
		}
		this.outsideRoom = room;
		this.roomList.Add(room);
		this.roomCount++;
		return room;
	}

	/// <summary>
	/// Works only for rooms with exactly one door; otherwise it logs an error and returns 0. It
	/// uses the true direction when a neighbour exists there and the false direction otherwise,
	/// then sums room widths along that row until no further room is found: widths 4, 6 and 5 give
	/// 15.
	/// </summary>
	protected float GetMapWidthAtRoom(Room room)
	{
		float width = 0f;
		if (room.doors.Count != 1)
		{
			Debug.LogError("Room isn't an edge room!");
			return 0f;
		}
		bool towardsLeft = false;
		if (room.GetRoomAtDirection(true, false, false, 0f) != null)
		{
			towardsLeft = true;
		}
		Room rowRoom = room;
		do
		{
			width += rowRoom.boundaries.width;
			rowRoom = rowRoom.GetRoomAtDirection(towardsLeft, false, false, 0f);
		}
		while (rowRoom != null);
		return width;
	}

	/// <summary>
	/// Records the identifier only for unique or oncePerMap events, and only once each.
	/// HasUniqueEventBeenGenerated checks the same list.
	/// </summary>
	public void AddGeneratedUniqueEvent(EventData data)
	{
		if (data.unique || data.oncePerMap)
		{
			if (!this.uniqueEventsGenerated.Contains(data.identifier))
			{
				this.uniqueEventsGenerated.Add(data.identifier);
			}
		}
	}

	public bool HasUniqueEventBeenGenerated(EventData data)
	{
		return this.uniqueEventsGenerated.Contains(data.identifier);
	}

	/// <summary>
	/// Returns a template for each chosen room. Returns null when there is no quest, or when a
	/// requirement wanting exactly one room finds none; requirements wanting several rooms just get
	/// fewer. For map quests, requirements tied to an enemy group are filtered: if the map quest's
	/// own group has sub-events, only that group's requirements are used, and otherwise only
	/// "generic" ones, which then search with the map quest's group. Each requirement wants a
	/// random count from minRooms to maxRooms inclusive, and chosen rooms are passed as ignored, so
	/// no room is picked twice.
	/// </summary>
	public Dictionary<Room, EventData> FindEmptyRoomsForQuestEvents(Room currentRoom, EventData questEvent)
	{
		EventQuest quest = questEvent.quest;
		if (quest == null)
		{
			return null;
		}
		Dictionary<Room, EventData> eventRooms = new Dictionary<Room, EventData>();
		List<Room> chosenRooms = new List<Room>();
		// When quest.mapQuest is set, this reads mapTarget.quest, which must then exist.
		bool ownGroupHasSubEvents = quest.mapQuest && quest.HasSubEventsForEnemyGroup(this.mapTarget.quest.enemyGroup);
		string enemyGroup = null;
		foreach (EventQuest.Requirement requirement in quest.requirements)
		{
			if (!string.IsNullOrEmpty(requirement.enemyGroup) && quest.mapQuest)
			{
				if (!ownGroupHasSubEvents && requirement.enemyGroup != "generic")
				{
					continue;
				}
				if (ownGroupHasSubEvents && requirement.enemyGroup != this.mapTarget.quest.enemyGroup)
				{
					continue;
				}
				if (requirement.enemyGroup == "generic")
				{
					enemyGroup = this.mapTarget.quest.enemyGroup;
				}
			}
			int wantedRooms = UnityEngine.Random.Range(requirement.minRooms, requirement.maxRooms + 1);
			for (int i = 0; i < wantedRooms; i++)
			{
				Room room = this.FindRoomForQuestEvent(requirement, currentRoom, chosenRooms, requirement.template.requirements, false, enemyGroup);
				if (room != null)
				{
					// A chosen boss room has its saved state cleared, as in GenerateEvent.
					if (room.hasBoss && this.mapTarget.spawnsBoss)
					{
						this.mapTarget.SetRoomState((int)room.roomID, false);
						this.mapTarget.ResetRoomState(room.roomID);
					}
					eventRooms.Add(room, requirement.template);
					chosenRooms.Add(room);
				}
				else if (wantedRooms == 1)
				{
					return null;
				}
			}
		}
		return eventRooms;
	}

	/// <summary>
	/// Scans the event entities of non-secret rooms. Each entry in modelGroups counts as a model
	/// group when EntityModelManager knows it as one, and otherwise as an exact model name, so an
	/// entity matching two entries is added twice. By default, entities carrying quest items and
	/// entities with the stealth ability are left out.
	/// </summary>
	public List<GameEntity> FindEntitiesMatchingTypes(List<string> modelGroups, bool ignoreEnemieDroppingQuestitems = true, bool ignoreCloakedEnemies = true)
	{
		List<GameEntity> matches = new List<GameEntity>();
		foreach (Room room in this.roomList)
		{
			if (!room.secretRoom)
			{
				foreach (GameEntity gameEntity in room.randomEvent.entities)
				{
					if (!ignoreEnemieDroppingQuestitems || !gameEntity.hasQuestItems)
					{
						if (!ignoreCloakedEnemies || gameEntity.GetToolUsage<EnemyAbility_Stealth>() == null)
						{
							if (gameEntity.model != null)
							{
								foreach (string modelGroup in modelGroups)
								{
									if (EntityModelManager.instance.IsModelGroup(modelGroup))
									{
										if (gameEntity.model.modelGroups.StringArrayContains(modelGroup))
										{
											matches.Add(gameEntity);
										}
									}
									else if (gameEntity.model.name == modelGroup)
									{
										matches.Add(gameEntity);
									}
								}
							}
						}
					}
				}
			}
		}
		return matches;
	}

	/// <summary>
	/// Outside maps supply their zone and bunker type, and other maps keep numTypes and any. A room
	/// qualifies when it is not the start room, not secret, and its event is not completed. In
	/// addition, it must either be outside, with the enemy group's zone set and equal to the map's
	/// zone, or be inside and pass both Contains checks on the group's bunker list: not containing
	/// any, and containing the map's bunker type.
	/// </summary>
	public List<Room> GetPotentialSpawnRoomsForEnemyType(string modelGroup)
	{
		OutsideZoneType mapZone = OutsideZoneType.numTypes;
		InsideRoomType mapBunker = InsideRoomType.any;
		if (this is OutsideMap)
		{
			OutsideMap outsideMap = this as OutsideMap;
			mapZone = outsideMap.zoneType;
			mapBunker = outsideMap.bunkerType;
		}
		OutsideZoneType enemyZone;
		InsideRoomType[] enemyBunkers;
		Utils.GetRoomTypeForEnemyGroup(modelGroup, out enemyZone, out enemyBunkers);
		return this.roomList.FindAll((Room r) => r != this.startRoom && !r.secretRoom && !r.randomEvent.completed && ((r.type == RoomType.outside && enemyZone != OutsideZoneType.numTypes && enemyZone == mapZone) || (r.type != RoomType.outside && !enemyBunkers.Contains(InsideRoomType.any, -1) && enemyBunkers.Contains(mapBunker, -1))));
	}

	public void SetLootHoarderSpawned()
	{
		this.hasLootHoarderBeenSpawned = true;
	}

	/// <summary>
	/// In-place quicksort on distanceFromStartRoom over indices a to b inclusive. Recursion ends
	/// when a range has fewer than two elements. An already sorted list gives the deepest
	/// recursion, one level per room.
	/// </summary>
	protected static void QuicksortByDistance(List<Room> rooms, int a, int b)
	{
		int pivotIndex = 0;
		if (a < b)
		{
			pivotIndex = GameMap.PartitionQuicksortList(rooms, a, b);
			GameMap.QuicksortByDistance(rooms, a, pivotIndex - 1);
			GameMap.QuicksortByDistance(rooms, pivotIndex + 1, b);
		}
	}

	/// <summary>
	/// Moves every element whose distance is at most the pivot's (the last element, at b) to the
	/// left part, then swaps the pivot in after them and returns its final index. For distances [3,
	/// 1, 2], the 3 stays, the 1 is swapped to index 0 giving [1, 3, 2], then the pivot swaps into
	/// index 1 giving [1, 2, 3], and 1 is returned.
	/// </summary>
	protected static int PartitionQuicksortList(List<Room> rooms, int a, int b)
	{
		int distanceFromStartRoom = rooms[b].distanceFromStartRoom;
		int storeIndex = a - 1;
		for (int i = a; i < b; i++)
		{
			if (rooms[i].distanceFromStartRoom <= distanceFromStartRoom)
			{
				storeIndex++;
				GameMap.SwapRoomsInList(rooms, storeIndex, i);
			}
		}
		GameMap.SwapRoomsInList(rooms, storeIndex + 1, b);
		return storeIndex + 1;
	}

	protected static void SwapRoomsInList(List<Room> rooms, int a, int b)
	{
		Room value = rooms[a];
		rooms[a] = rooms[b];
		rooms[b] = value;
	}

	protected Vector2 pMapSize;

	protected float pMapMinX;

	protected Room outsideRoom;

	/// <summary>
	/// Map extent in world units. The tile grid fits whole tiles of tileSize * pixelUnits within
	/// it.
	/// </summary>
	protected float mapHeight = 100f;

	protected float mapWidth = 100f;

	protected float outsideZoneWidth = 15f;

	protected float outsideZoneHeight = 6f;

	protected float floorDecalZ = 0.0001f;

	protected float floorDecalExtraFloorHeight;

	/// <summary>
	/// The gap GenerateBranchRecursively adds past a room's edge when placing the next door.
	/// </summary>
	protected float roomOffset = 0.0001f;

	/// <summary>
	/// Incremented on every roomList addition in this class. Its parity picks room types in
	/// GenerateBranchRecursively.
	/// </summary>
	protected int roomCount;

	public GameObject[] roomPrefabs;

	public GameObject[] corridorPrefabs;

	public GameObject[] elevatorPrefabs;

	public Texture2D atlas;

	protected Sprite atlasSprite;

	protected Vector2 atlasSizeInWorlUnits;

	/// <summary>
	/// GenerateMap loads only the first texture.
	/// </summary>
	public Texture2D[] mapNodeTextures;

	public MapTarget mapTarget;

	protected List<YetAnotherMapNode> tileMapNodes;

	/// <summary>
	/// Each node is stored in both cells it covers, so a lookup of either cell finds it.
	/// </summary>
	private YetAnotherMapNode[,] nodesCreated;

	/// <summary>
	/// Filled by ConvertMapNodesToActualRooms. Merged-away shafts stay in these maps, and
	/// FindNextActualRoomVertically relies on that when it follows a stack.
	/// </summary>
	protected Dictionary<YetAnotherMapNode, Dictionary<Room, TileMapRoom>> roomLinkTileMapRoom;

	protected Dictionary<YetAnotherMapNode, Dictionary<TileMapRoom, Room>> tileMapRoomLinkRoom;

	/// <summary>
	/// Identifiers of unique or oncePerMap events already handed out on this map.
	/// </summary>
	private List<int> uniqueEventsGenerated;

	protected RandomEvent mapQuestEvent;

	protected Room bossRoom;

	private bool hasLootHoarderBeenSpawned;

	protected ToggleableObjectHandler toggleableObjectHandler;

	/// <summary>
	/// Filled by CreateDangerMap. It orders event generation, first encounters and the quest room
	/// search.
	/// </summary>
	public List<Room> roomsSortedByDistanceFromStart;

	private bool isPostGenerating;

	/// <summary>
	/// Set by FinishedStartup and OnMapCleared. It stops OnMapCleared from claiming the target
	/// twice.
	/// </summary>
	public bool Claimed;

	protected bool forceKillingEveryone;

	protected bool mapEveryoneForceKilled;

	protected bool hasFinishedStartup;

	private bool flagi;

	/// <summary>
	/// Indexed by ring distance from the start room through GetDangerBaseData, which wraps past the
	/// end over the last five entries.
	/// </summary>
	protected readonly int[] dangerBaseData = new int[]
	{
		0,
		17,
		25,
		17,
		0,
		23,
		35,
		23,
		0,
		29,
		35,
		42,
		32,
		0,
		24,
		35,
		45,
		55,
		0,
		25,
		36,
		50,
		65,
		0,
		25,
		35,
		50,
		70,
		0,
		30,
		40,
		60,
		80
	};

	/// <summary>
	/// Raised by DangerFunction as a side effect. Non-event and event values are tracked
	/// separately.
	/// </summary>
	protected float highestDangerLevel;

	protected float highestEventDangerLevel;

	/// <summary>
	/// The largest ring distance that SetDangerLevels assigned, read through highestRoomDistance.
	/// </summary>
	protected int mapHighestRoomDistance;

	/// <summary>
	/// Filled by GenerateCeilingSortedList and read by FindValidEntranceRoom and CreateOutsideRoom.
	/// </summary>
	protected List<Room> ceilingSortedSingleDoorRooms;

	protected List<TileMapRoom> ceilingSortedPseudoRooms;
}
