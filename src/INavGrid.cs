using UnityEngine;

/// <summary>
/// Contract for a boolean walkability grid with tile sizes, mapping world positions to GridNode
/// cells and back and checking cells.
/// </summary>
public interface INavGrid
{
	bool[,] grid { get; }

	int width { get; }

	int height { get; }

	float tileWidth { get; }

	float tileHeight { get; }

	GridNode WorldToGrid(Vector2 pos);

	Vector2 GridToWorld(GridNode node);

	bool IsInTile(Vector2 pos, GridNode node);

	bool IsAllowed(GridNode node);
}
