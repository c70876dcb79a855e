/*
 * Wormhole target whose display name is built from its class, which defaults to 1. Generation only
 * sets the type and name, and SetClass rebuilds the name for a new class.
 */
using UnityEngine;

public class WormholeTarget : MapTarget
{
	public WormholeTarget(int icon, int x, int y) : base(icon, x, y)
	{
	}

	public int rank
	{
		get
		{
			return this.wormholeClass;
		}
	}

	public bool stable
	{
		get
		{
			return this.isStable;
		}
	}

	/// <summary>
	/// Skips base generation, so seed, danger level and map type keep their current values.
	/// </summary>
	public override void GenerateValues(Vector2 shipStartPos, MapTargetType type, bool tutorialGalaxy = false)
	{
		this.mapTargetType = type;
		this.mapTargetName = string.Format(Language.GetTranslationByOriginal("Class {0} Wormhole"), this.wormholeClass);
	}

	public void SetClass(int classi)
	{
		this.wormholeClass = classi;
		this.mapTargetName = string.Format(Language.GetTranslationByOriginal("Class {0} Wormhole"), this.wormholeClass);
	}

	public void Stabilize()
	{
		this.isStable = true;
	}

	private bool isStable;

	private int wormholeClass = 1;
}
