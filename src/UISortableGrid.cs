/*
 * Extends the NGUI grid to order crew-member rows: first by owner, then optionally by current
 * on-screen height, then by each crew member's order value. GetIndexAtVertical maps a vertical
 * position to a child index.
 */
using System;
using UnityEngine;

public class UISortableGrid : UIGrid
{
	public int GetIndexAtVertical(Vector3 pos)
	{
		int index = 0;
		// Returns the first child whose y lies below pos.y, or childCount when none does, which
		// assumes children are ordered top to bottom. With children at y 10, 0 and -10, a pos.y of
		// 5 gives 1.
		for (int i = base.transform.childCount; index < i; index++)
		{
			Transform child = base.transform.GetChild(index);
			if (child.position.y < pos.y)
			{
				break;
			}
		}
		return index;
	}

	protected override void Start()
	{
		base.Start();
		// Installs the custom comparison after the base grid has started.
		this.onCustomSort = new Comparison<Transform>(this.CompareFunc);
	}

	public int CompareFunc(Transform i1, Transform i2)
	{
		UICharacterGridListItem item1 = i1.GetComponent<UICharacterGridListItem>();
		UICharacterGridListItem item2 = i2.GetComponent<UICharacterGridListItem>();
		// Rows without a UICharacterGridListItem compare as equal.
		if (item1 == null || item2 == null)
		{
			return 0;
		}
		CrewMember crewMember = item1.crewMember;
		CrewMember crewMember2 = item2.crewMember;
		int ownerId1;
		// Unowned and local crew map to -1, so they sort before remote players, who are ordered by
		// ascending id.
		if (crewMember.owner == null || crewMember.owner.local)
		{
			ownerId1 = -1;
		}
		else
		{
			ownerId1 = crewMember.owner.id;
		}
		int ownerId2;
		if (crewMember2.owner == null || crewMember2.owner.local)
		{
			ownerId2 = -1;
		}
		else
		{
			ownerId2 = crewMember2.owner.id;
		}
		if (ownerId1 < ownerId2)
		{
			return -1;
		}
		if (ownerId1 > ownerId2)
		{
			return 1;
		}
		if (this.sortByPosition && MonoSingleton<MetaGameHandler>.instance.metaGameReady)
		{
			// Negated so a higher y sorts first. This step only applies when sortByPosition is set
			// and the meta game is ready.
			int positionOrder = -1 * i1.position.y.CompareTo(i2.position.y);
			if (positionOrder != 0)
			{
				return positionOrder;
			}
		}
		return crewMember.order.CompareTo(crewMember2.order);
	}

	public bool sortByPosition;
}
