/*
 * Keeps a room's hatches in a list whose index is each hatch's byte id, and answers queries by
 * type, name, id and free count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RoomHatchHandler
{
	private List<RoomHatch> hatchList;
	
	
	public RoomHatchHandler(Room room)
	{
		hatchList = new List<RoomHatch>();
	}

	public void AddHatch(RoomHatch hatch)
	{
		int id = hatchList.Count;
		hatchList.Add(hatch);
		hatch.SetID((byte) id);
	}

	/// <summary>
	/// Ids stay contiguous: removing id 1 of three makes the old id 2 become 1.
	/// </summary>
	public void RemoveHatch(RoomHatch hatch)
	{
		if (!hatchList.Contains(hatch))
		{
			return;
		}
		hatchList.Remove(hatch);
		for (int i = 0; i < hatchList.Count; i++)
		{
			hatchList[i].SetID((byte) i);
		}
	}

	public List<RoomHatch> GetHatches(RoomHatch.Type type, Predicate<RoomHatch> condition = null)
	{
		if (type == RoomHatch.Type.any)
		{
			if (condition != null)
			{
				return hatchList.FindAll(condition);
			}
			// Returns the internal list itself; the other paths return new lists from FindAll.
			return hatchList;
		}

        if (condition != null)
        {
            return hatchList.FindAll(x => x.hatchType == type && condition(x));
        }
        

		return hatchList.FindAll(x => x.hatchType == type);
	}

	public RoomHatch GetHatchByName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		return hatchList.Find(h => h.eventName == name);
	}

	public RoomHatch GetHatchByID(byte id)
	{
		if (id >= hatchList.Count)
		{
			return null;
		}
		return hatchList[id];
	}

	public int GetUnoccupiedHatchCount(RoomHatch.Type type)
	{
		return hatchList.FindAll(x => x.hatchType == type && !x.IsOccupied() && !x.destroyed).Count;
	}

	/// <summary>
	/// Counts unoccupied hatches of the type, destroyed ones included, with any matching all, and
	/// returns once minCount is reached; an empty list gives false.
	/// </summary>
	public bool HasEnoughHatchesOfType(RoomHatch.Type type, int minCount = 1)
	{
		int count = 0;
		
		foreach (var h in hatchList)
		{
			if (!h.IsOccupied())
			{
				if (type == RoomHatch.Type.any || h.hatchType == type)
				{
					count += 1;
				}
			}

			if (count >= minCount)
			{
				return true;
			}
		}

		return false;
	}
}
