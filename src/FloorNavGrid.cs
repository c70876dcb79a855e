using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Godly navigation steering grid class
/// </summary>
public class FloorNavGrid : INavGrid
{
    Room parentRoom;

    /// <summary>
    /// Nav rect
    /// </summary>
    Rect gridRect;

    /// <summary>
    /// Grid width
    /// </summary>
    int gridWidth;

    /// <summary>
    /// Grid height
    /// </summary>
    int gridHeight;

    /// <summary>
    /// Width of every tile in nav
    /// </summary>
    float navTileWidth;

    /// <summary>
    /// Height of every tile in nav
    /// </summary>
    float navTileHeight;

    /// <summary>
    /// The grid
    /// </summary>
    bool[,] navGrid;

	/// <summary>
	/// Constructor
	/// </summary>
    public FloorNavGrid( Room room )
    {
        parentRoom = room;
        
        // The grid starts 0.025 above the floor boundary. Its height is floor.top, which is used
        // as a height measured from that origin.
        gridRect = new Rect(
            room.floorBoundaries.x,
            room.floorBoundaries.y + 0.025f,
            room.floorBoundaries.width,
            room.floor.top
            );

        // Cell count is the span over resolution, truncated, plus one, so the far edge gets a
        // cell. With a width of 3.0 and a resolution of 0.25 this gives 13 columns.
        gridWidth = (int)(gridRect.width / parentRoom.floor.resolution) + 1;

        gridHeight = (int)(gridRect.height / parentRoom.floor.resolution) + 1;

        navTileWidth = parentRoom.floor.resolution;

        navTileHeight = parentRoom.floor.resolution;

        Create();
    }

	/// <summary>
	/// Returns the grid rect
	/// </summary>
	public Rect GridRect
	{
		get { return gridRect; }
	}
	
	/// <summary>
	/// Returns the grid
	/// </summary>
	public bool[,] grid
	{
		get { return navGrid; }
	}

	/// <summary>
	/// Returns the width
	/// </summary>
	public int width
	{
		get { return gridWidth; }
	}
	
	/// <summary>
	/// Returns the height
	/// </summary>
	public int height
	{
		get { return gridHeight; }
	}
	
	/// <summary>
	/// Returns the tile width
	/// </summary>
	public float tileWidth
	{
		get { return navTileWidth; }
	}
	
	/// <summary>
	/// Returns the tile height
	/// </summary>
	public float tileHeight
	{
		get { return navTileHeight; }
	}

    /// <summary>
    /// Gets additional debugging data
    /// </summary>
    public List<Rect> ThingsThatGoBumpInTheNight
    {
        get
        {
            List<Rect> goBump = new List<Rect>();
            for (int x = 0; x < gridWidth; x++)
            {
                for (int y = 0; y < gridHeight; y++)
                {
                    goBump.Add(GridToWorld2(x, y));
                }
            }

            return goBump;
        }
    }

    /// <summary>
    /// Gets additional debugging data
    /// </summary>
    public List<Color> ThingsThatGoBumpInTheNightColor
    {
        get
        {
            List<Color> goBump = new List<Color>();
            for (int x = 0; x < gridWidth; x++)
            {
                for (int y = 0; y < gridHeight; y++)
                {
                    // The colour order matches ThingsThatGoBumpInTheNight: x outer, y inner.
                    // Blocked cells are red and free cells green.
                    goBump.Add( (navGrid[x, y]) ? new Color(1, 0, 0, 0.2f) : new Color(0, 1, 0, 0.2f));
                }
            }

            return goBump;
        }
    }

    /// <summary>
    /// Creates the grid itself
    /// </summary>
    public void Create()
    {
        navGrid = new bool[gridWidth, gridHeight];

        // node.x starts at zero from the default struct, and node.y is reset on each column.
        for (GridNode node = new GridNode();node.x < gridWidth;node.x++)
        {
            for (node.y = 0; node.y < gridHeight; node.y++)
            {
                Vector3 wpos = (Vector3)GridToWorld(node);

                // A cell is blocked when its centre lies outside the floor's Y band at that X.
                // true in navGrid means blocked, not walkable.
                if (wpos.y > parentRoom.floor.GetMaxYforX(wpos.x) ||
                    wpos.y < parentRoom.floor.GetMinYforX(wpos.x))
                {
                    navGrid[node.x, node.y] = true;
                }
            }
        }

        // Static colliders are stamped over the shape-based blocking. They only ever add blocked
        // cells and never clear any.
        foreach(RoomCollidableElement coll in parentRoom.collidableElements)
        {
            AddStaticElementToGrid(coll);
        }
    }

    /// <summary>
    /// Converts world position to grid position
    /// </summary>
    public GridNode WorldToGrid(Vector2 pos)
    {
        GridNode tempPos;

        // Positions outside the grid clamp to the nearest edge cell. Callers never get an index
        // that is out of range.
        tempPos.x = (int)((pos.x - gridRect.x) / navTileWidth);
        tempPos.y = (int)((pos.y - gridRect.y) / navTileHeight);

        tempPos.x = Mathf.Max(tempPos.x, 0);
        tempPos.y = Mathf.Max(tempPos.y, 0);

        tempPos.x = Mathf.Min(tempPos.x, gridWidth - 1);
        tempPos.y = Mathf.Min(tempPos.y, gridHeight - 1);

        return tempPos;
    }

    /// <summary>
    /// Converts a world reactangle to a grid rect
    /// </summary>
    int[] WorldToGrid(Rect r)
    {
        int[] minMax = new int[4];

        // The indices are truncated, then clamped into the grid. A rect wholly outside the grid
        // still lands on the edge row or column, so it can block edge cells.
        minMax[0] = (int)((r.x - gridRect.x) / navTileWidth);
        minMax[1] = (int)((r.y - gridRect.y) / navTileHeight);
        minMax[2] = (int)(((r.x + r.width) - gridRect.x) / navTileWidth);
        minMax[3] = (int)(((r.y + r.height) - gridRect.y) / navTileHeight);

        minMax[0] = Mathf.Max(minMax[0], 0);
        minMax[1] = Mathf.Max(minMax[1], 0);
        minMax[2] = Mathf.Min(minMax[2], gridWidth - 1);
        minMax[3] = Mathf.Min(minMax[3], gridHeight - 1);

        return minMax;
    }

    /// <summary>
    /// Returns true if the world position resides on the given grid position
    /// </summary>
    public bool IsInTile(Vector2 pos, GridNode node)
    {
        GridNode temp = WorldToGrid(pos);

        if (node.x == temp.x && node.y == temp.y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true if the grid is allowed
    /// </summary>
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

        // Out-of-range nodes return false before the array is read, so this never throws.
        return !grid[node.x, node.y];
    }

    /// <summary>
    /// Returns the world position at the center of the given grid position
    /// </summary>
    public Vector2 GridToWorld(GridNode node)
    {
        return new Vector2((gridRect.x + (node.x + 0.5f) * navTileWidth),
                           (gridRect.y + (node.y + 0.5f) * navTileHeight));
    }

    /// <summary>
    /// Returns a rectangle on given grid that matched the world space size of a tile
    /// </summary>
    Rect GridToWorld2(int x, int y)
    {
        // The rect's origin is the cell centre, not its corner, and it is sized at 90 percent of a
        // tile. This leaves gaps between cells when drawn.
        Rect rect = new Rect((gridRect.x + (x + 0.5f) * navTileWidth),
                             (gridRect.y + (y + 0.5f) * navTileHeight),
                             0.9f * navTileWidth,
                             0.9f * navTileHeight);
        
        return rect;
    }

    /// <summary>
    /// Adds a room collider element to the grid
    /// </summary>
    void AddStaticElementToGrid(RoomCollidableElement coll)
    {
        // Stacked elements (stackHeight above zero) and non-collidable ones leave the grid
        // unchanged.
        if (coll.stackHeight > 0 || coll.collidable == false)
        {
            return;
        }

        int[] minMax = WorldToGrid(coll.collidableArea);
        
        // Both the X range and the Y range include their max index. A rect whose edges fall in
        // the same column still blocks that column.
        for(int x=minMax[0];x<=minMax[2];x++)
        {
            for (int y = minMax[1]; y <= minMax[3]; y++)
            {
                navGrid[x, y] = true;
            }
        }
    }
}
