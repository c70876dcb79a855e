/*
 * Splits a room's floor into tiles where true marks a tile blocked by a static collidable prop,
 * and converts between world points and tiles for pathfinding. The grid is built from the room's
 * collidableElements at construction, and Create rebuilds it from scratch.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomNavGrid : INavGrid
{

	private Room parentRoom;

	private Rect gridRect;

	private int gridWidth;
	private int gridHeight;

	private float navTileWidth;
	private float navTileHeight;

	private bool[,] navGrid;
	
	public RoomNavGrid(Room room, float nodeSize)
	{
		parentRoom = room;

		// The bottom 0.025 of the floor is left out of the grid.
		gridRect = new Rect(room.floorBoundaries.x, room.floorBoundaries.y + 0.025f, room.floorBoundaries.width, room.floorBoundaries.height - 0.025f);

		// One extra tile makes tiles a bit smaller than nodeSize: width 2 and nodeSize 0.5 give 5
		// tiles of 0.4.
		gridWidth = (int)(gridRect.width / nodeSize) + 1;
		gridHeight = (int)(gridRect.height / nodeSize) + 1;

		navTileWidth = gridRect.width / gridWidth;
		navTileHeight = gridRect.height / gridHeight;
		Create();
	}

	public Rect GridRect
	{
		get { return gridRect; }
	}

	public bool[,] grid
	{
		get { return navGrid; }
	}

	public int width
	{
		get { return gridWidth; }
	}

	public int height
	{
		get { return gridHeight; }
	}

	public float tileWidth
	{
		get { return navTileWidth; }
	}
	public float tileHeight
	{
		get { return navTileHeight; }
	}

	/// <summary>
	/// Debug lists of one rect per tile, x outer and y inner, with matching colors: translucent red
	/// for blocked, green for free.
	/// </summary>
	public List<Rect> ThingsThatGoBumpInTheNight
	{
		get
		{
			var rList = new List<Rect>();
			for (int x = 0; x < gridWidth; x++)
			{
				for (int y = 0; y < gridHeight; y++)
				{
					rList.Add(GridToWorld2(x, y));
				}
			}

			return rList;
		}
	}

	public List<Color> ThingsThatGoBumpInTheNightColor
	{
		get
		{
			var rList = new List<Color>();
			for (int x = 0; x < gridWidth; x++)
			{
				for (int y = 0; y < gridHeight; y++)
				{
					rList.Add(navGrid[x, y] ? new Color(1.0f, 0, 0, 0.2f) : new Color(0, 1.0f, 0, 0.2f));
				}
			}

			return rList;
		}
	}


	public void Create()
	{
		navGrid = new bool[gridWidth, gridHeight];

		foreach (RoomCollidableElement c in parentRoom.collidableElements)
		{
			AddStaticElementToGrid(c);
		}
	}



	public GridNode WorldToGrid(Vector2 pos)
	{
		GridNode node;

		// Truncates then clamps: 0.9 past the left edge with 0.4 tiles gives tile 2, and -1 gives
		// -2, clamped to 0.
		node.x = (int)(((pos.x) - gridRect.x) / navTileWidth);
		node.y = (int)(((pos.y) - gridRect.y) / navTileHeight);

		node.x = Mathf.Max(node.x, 0);
		node.y = Mathf.Max(node.y, 0);

		node.x = Mathf.Min(node.x, gridWidth - 1);
		node.y = Mathf.Min(node.y, gridHeight - 1);

		return node;
	}

	private int[] WorldToGrid(Rect r)
	{
		var node = new int[4];

		// Gives min x, min y, max x and max y tile indices, clamped to the grid.
		node[0] = (int)(((r.x) - gridRect.x) / navTileWidth);
		node[1] = (int)(((r.y) - gridRect.y) / navTileHeight);

		node[2] = (int)(((r.x + r.width) - gridRect.x) / navTileWidth);
		node[3] = (int)(((r.y + r.height) - gridRect.y) / navTileHeight);

		node[0] = Mathf.Max(node[0], 0);
		node[1] = Mathf.Max(node[1], 0);

		node[2] = Mathf.Min(node[2], gridWidth - 1);
		node[3] = Mathf.Min(node[3], gridHeight - 1);

		return node;
	}

	public bool IsInTile(Vector2 pos, GridNode node)
	{
		GridNode n = WorldToGrid(pos);
		return (node.x == n.x && node.y == n.y);
	}

	public bool IsAllowed(GridNode node)
	{
		if (node.x < 0 || node.x >= gridWidth)
		{
			return false;
		}
		if (node.y < 0 || node.y >= gridHeight)
		{
			return false;
		}

		return !grid[node.x, node.y];
	}

	public Vector2 GridToWorld(GridNode node)
	{
		// The tile center: tile 2 with 0.4 tiles lies 1.0 from the grid's left edge.
		return new Vector2(gridRect.x + (node.x + 0.5f) * navTileWidth, gridRect.y + (node.y + 0.5f) * navTileHeight);
	}

	private Rect GridToWorld2(int x, int y)
	{
		var r = new Rect(gridRect.x + (x + 0.5f) * navTileWidth, gridRect.y + (y + 0.5f) * navTileHeight, 0.9f*navTileWidth, 0.9f*navTileHeight);
		return r;
	}

	private void AddStaticElementToGrid(RoomCollidableElement coll)
	{
		if (coll == null)
		{
			return;
		}
		// Stacked props and elements without a size collider never block tiles.
		if (coll.stackHeight > 0 || !coll.collidable)
		{
			return;
		}
		var r = WorldToGrid(coll.collidableArea);
		// x runs to r[2] inclusive and y to r[3] inclusive, so the whole rect is
		// marked.
		for (int x = r[0]; x <= r[2]; x++)
		{
			for (int y = r[1]; y <= r[3]; y++)
			{
				navGrid[x, y] = true;
			}
		}
	}
}
