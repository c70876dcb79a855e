using System;
using UnityEngine;

public class UISortableGrid : UIGrid
{
	/// <summary>
	/// Scans children in sibling order and returns the index of the first one lower than pos.
	/// Returns childCount if none is lower.
	/// </summary>
	public int GetIndexAtVertical(Vector3 pos)
	{
		int num = 0;
		for (int i = base.transform.childCount; num < i; num++)
		{
			Transform child = base.transform.GetChild(num);
			if (child.position.y < pos.y)
			{
				break;
			}
		}
		return num;
	}

	protected override void Start()
	{
		base.Start();
		this.onCustomSort = new Comparison<Transform>(this.CompareFunc);
	}

	/// <summary>
	/// Local or unowned crew sort first as -1, then remote owners by ascending id. Within one
	/// owner, higher on screen comes first when sortByPosition is set and the meta game is ready;
	/// otherwise order decides.
	/// </summary>
	public int CompareFunc(Transform i1, Transform i2)
	{
		UICharacterGridListItem component = i1.GetComponent<UICharacterGridListItem>();
		UICharacterGridListItem component2 = i2.GetComponent<UICharacterGridListItem>();
		// Items without a UICharacterGridListItem compare as equal.
		if (component == null || component2 == null)
		{
			return 0;
		}
		CrewMember crewMember = component.crewMember;
		CrewMember crewMember2 = component2.crewMember;
		int num;
		if (crewMember.owner == null || crewMember.owner.local)
		{
			num = -1;
		}
		else
		{
			num = crewMember.owner.id;
		}
		int num2 = num;
		int num3;
		if (crewMember2.owner == null || crewMember2.owner.local)
		{
			num3 = -1;
		}
		else
		{
			num3 = crewMember2.owner.id;
		}
		int num4 = num3;
		if (num2 < num4)
		{
			return -1;
		}
		if (num2 > num4)
		{
			return 1;
		}
		if (this.sortByPosition && MonoSingleton<MetaGameHandler>.instance.metaGameReady)
		{
			int num5 = -1 * i1.position.y.CompareTo(i2.position.y);
			if (num5 != 0)
			{
				return num5;
			}
		}
		return crewMember.order.CompareTo(crewMember2.order);
	}

	public bool sortByPosition;
}
