/*
 * Holds per-boss settings in a serialized array indexed by the BossType value, exposed through a
 * singleton. Lookups outside 0 to numTypes-1 return null. ParseBossType turns a name into a
 * BossType and falls back to invalid when parsing fails.
 */
using UnityEngine;
using System;

[System.Serializable]
public class BossDataContainer
{
	public BossType type;
	public bool unique;

	public OutsideFeatureType mapFeatureType;
	public bool lastRoom;

	public RoomType roomRequirement = RoomType.notSet;
	public InsideRoomType backgroundRequirement = InsideRoomType.any;
	public MapType biomeRequirement = MapType.any;
	public float overrideRoomWidth = -1;
	public float overrideRoomHeight = -1;

	public string eventName;
	public string questName;
	public string bossName;

	public AbyssGemMiscItem.Type droppedGemType = AbyssGemMiscItem.Type.invalid;
}

public class BossData : MonoSingleton<BossData>
{
	public BossDataContainer[] data;

	public BossDataContainer this[BossType type]
	{
		// Only the enum range is checked, so data must hold at least numTypes entries or the array
		// index throws.
		get { if ((int)type < 0 || (int)type >= (int)BossType.numTypes) return null; return data[(int)type]; }
	}

	public BossDataContainer Get(BossType type) { return this[type]; }

	public static BossType ParseBossType(string text)
	{
		try
		{
			// Enum.Parse throws on null, empty or unknown names, and all of these become invalid.
			// Numeric strings are also accepted by Enum.Parse.
			return (BossType)Enum.Parse(typeof(BossType), text);
		}
		catch
		{
			return BossType.invalid;
		}
	}
}
