/*
 * Holds one loot item placed on a map: the item, its 2D position, its rotation and whether it
 * spins. Every value is set in the constructor and exposed read-only.
 */
using UnityEngine;

public class MapTargetLoot
{
	private InventoryItem lootItem;
	private Vector2 lootPosition;
	private float lootRotation;
	private bool isSpinning;


	public MapTargetLoot (InventoryItem item, Vector2 pos, float rot, bool spinning)
	{
		lootItem = item;
		lootPosition = pos;
		lootRotation = rot;
		isSpinning = spinning;
	}

	public InventoryItem item {
		get {
			return lootItem;
		}
	}

	public Vector2 position {
		get {
			return lootPosition;
		}
	}

	public float rotation {
		get {
			return lootRotation;
		}
	}

	public bool spinning {
		get {
			return isSpinning;
		}
	}
}
