/*
 * Defines the data built by the node loader: a colour-to-type table, connection slot indices,
 * nodes holding rooms and border connections, rooms with pixel and world-unit rectangles, and
 * doors. Pixel coordinates are local to a node's tile, and every setter converts them with the
 * loader's current pixel scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TileMapRoomColor
{
	public TileMapRoomType type;

	public Color32 color;
}

public class MapNodeColors : MonoSingleton<MapNodeColors>
{
	public TileMapRoomColor[] colors;
}

/// <summary>
/// Vertical and horizontal slot names share indices 0 to 5; numConnections sizes the connection
/// arrays, and invalidConnection marks a room on no border slot.
/// </summary>
public class TileMapConnectionType
{
	public const int vertTop = 0;

	public const int vertBottom = 1;

	public const int vertLeftUpper = 2;

	public const int vertLeftLower = 3;

	public const int vertRightUpper = 4;

	public const int vertRightLower = 5;

	public const int numConnections = 6;

	public const int invalidConnection = 7;

	public const int horizRight = 0;

	public const int horizLeft = 1;

	public const int horizTopRight = 2;

	public const int horizTopLeft = 3;

	public const int horizBottomRight = 4;

	public const int horizBottomLeft = 5;
}

public class TileMapNode
{
	private string nodeTextureID;

	private List<TileMapRoom> roomList;

	public TileMapRoom[] connections;

	private Vector2 _size;

	private bool isVertical;

	public string textureID => nodeTextureID;

	public List<TileMapRoom> rooms => roomList;

	public int roomCount { get; set; }

	public int corridorCount { get; set; }

	public int elevatorCount { get; set; }

	public int connectionCount { get; set; }

	public int sheetX { get; set; }

	public int sheetY { get; set; }

	public Vector2 size => _size;

	public bool vertical => isVertical;

	/// <summary>
	/// Requires MapNodeLoader.instance to exist. Size is in world units, for example tileSize 20 at
	/// 0.1 units per pixel gives 2 by 4 for a vertical node.
	/// </summary>
	public TileMapNode(bool _vertical, string textureID)
	{
		nodeTextureID = textureID;
		roomList = new List<TileMapRoom>();
		connections = new TileMapRoom[TileMapConnectionType.numConnections];
		for (int i = 0; i < TileMapConnectionType.numConnections; i++)
		{
			connections[i] = null;
		}
		roomCount = 0;
		corridorCount = 0;
		elevatorCount = 0;
		connectionCount = 0;
		isVertical = _vertical;
		float tileLength = (float)MapNodeLoader.instance.tileSize * MapNodeLoader.pixelUnits;
		if (_vertical)
		{
			_size = new Vector2(tileLength, 2f * tileLength);
		}
		else
		{
			_size = new Vector2(2f * tileLength, tileLength);
		}
	}

	/// <summary>
	/// Reflects each room across the tile's vertical centre line: x becomes width - x - w, so with
	/// width 20 a room at x 2 and w 5 moves to 13. Doors are not moved, so this runs before
	/// FindDoors.
	/// </summary>
	public void Mirror()
	{
		int nodeWidth = (!isVertical) ? (2 * MapNodeLoader.instance.tileSize) : MapNodeLoader.instance.tileSize;
		foreach (TileMapRoom room in roomList)
		{
			room.x = nodeWidth - room.x - room.w;
		}
	}
}

public class TileMapRoom
{
	public int id;

	/// <summary>
	/// Shared counter that gives each newly created room the next id.
	/// </summary>
	private static int lastID;

	private TileMapRoomType roomType;

	private int _x;

	private int _y;

	private int _w;

	private int _h;

	private Rect _rect;

	private List<TileMapDoor> doorList;

	private int connectionType = TileMapConnectionType.invalidConnection;

	private bool isStairRoom;

	public TileMapRoomType type => roomType;

	/// <summary>
	/// Each coordinate setter also updates the matching field of the world-unit rectangle at the
	/// current pixel scale.
	/// </summary>
	public int x
	{
		get
		{
			return _x;
		}
		set
		{
			_x = value;
			_rect.x = MapNodeLoader.pixelUnits * (float)value;
		}
	}

	public int y
	{
		get
		{
			return _y;
		}
		set
		{
			_y = value;
			_rect.y = MapNodeLoader.pixelUnits * (float)value;
		}
	}

	public int w
	{
		get
		{
			return _w;
		}
		set
		{
			_w = value;
			_rect.width = MapNodeLoader.pixelUnits * (float)value;
		}
	}

	public int h
	{
		get
		{
			return _h;
		}
		set
		{
			_h = value;
			_rect.height = MapNodeLoader.pixelUnits * (float)value;
		}
	}

	public Rect rect => _rect;

	public List<TileMapDoor> doors => doorList;

	public int connection
	{
		get
		{
			return connectionType;
		}
		set
		{
			connectionType = value;
		}
	}

	public bool hasStairs
	{
		get
		{
			return isStairRoom;
		}
		set
		{
			isStairRoom = value;
		}
	}

	/// <summary>
	/// A room starts as one pixel at its corner; the loader later sets w and h.
	/// </summary>
	private TileMapRoom(TileMapRoomType _type, int roomX, int roomY)
	{
		roomType = _type;
		_x = roomX;
		_y = roomY;
		_w = 1;
		_h = 1;
		id = lastID++;
		_rect = new Rect(MapNodeLoader.pixelUnits * (float)_x, MapNodeLoader.pixelUnits * (float)_y, MapNodeLoader.pixelUnits * (float)_w, MapNodeLoader.pixelUnits * (float)_h);
		doorList = new List<TileMapDoor>();
	}

	/// <summary>
	/// Copies geometry and type into a fresh, empty door list, so a mirror's doors are kept apart
	/// from the original's.
	/// </summary>
	internal TileMapRoom(TileMapRoom other)
	{
		roomType = other.type;
		_x = other.x;
		_y = other.y;
		_w = other.w;
		_h = other.h;
		_rect = new Rect(other.rect);
		doorList = new List<TileMapDoor>();
	}

	public static TileMapRoom CreateRoom(int x, int y, TileMapRoomType type)
	{
		return new TileMapRoom(type, x, y);
	}

	public static TileMapRoom CreateCorridor(int x, int y)
	{
		return new TileMapRoom(TileMapRoomType.corridor, x, y);
	}

	public static TileMapRoom CreateElevator(int x, int y)
	{
		return new TileMapRoom(TileMapRoomType.elevator, x, y);
	}
}

public class TileMapDoor : IComparable
{
	private int _x;

	private int _y;

	private Vector2 _pos;

	public TileMapRoom[] rooms;

	public bool debugCubeCreated;

	public int x
	{
		get
		{
			return _x;
		}
		set
		{
			_x = value;
			_pos.x = MapNodeLoader.pixelUnits * (float)_x;
		}
	}

	public int y
	{
		get
		{
			return _y;
		}
		set
		{
			_y = value;
			_pos.y = MapNodeLoader.pixelUnits * (float)_y;
		}
	}

	/// <summary>
	/// Door position in world units, kept in sync by the x and y setters.
	/// </summary>
	public Vector2 pos => _pos;

	public TileMapDoor(TileMapRoom r1, TileMapRoom r2, int doorX, int doorY)
	{
		x = doorX;
		y = doorY;
		rooms = new TileMapRoom[2];
		rooms[0] = r1;
		rooms[1] = r2;
	}

	/// <summary>
	/// Orders doors by y only, lowest first; doors at equal height compare equal whatever their x.
	/// </summary>
	public int CompareTo(object obj)
	{
		TileMapDoor otherDoor = obj as TileMapDoor;
		if (otherDoor.y < y)
		{
			return 1;
		}
		if (otherDoor.y > y)
		{
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Compares against the room's centre using integer halving; a room at x 0 with w 9 has centre
	/// 4, so a door at x 9 counts as being to its right and returns true.
	/// </summary>
	public bool IsRoomToLeft(TileMapRoom room)
	{
		if (x > room.x + room.w / 2)
		{
			return true;
		}
		return false;
	}
}
