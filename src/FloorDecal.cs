using System;
using UnityEngine;

public class FloorDecal : MonoBehaviour
{
	public SpriteRenderer spriteRenderer;

	private DecalSprite tag;

	/// <summary>
	/// Takes a pooled decal, sets it to the room's decal z, and clips it to the room floor through
	/// _CutRect in the sprite's local space.
	/// </summary>
	public static void CreateDecal(DecalSprite type, Vector3 position, Room room, float scale = 1f)
	{
		FloorDecal pooledDecal = DecalPooler.instance.GetPooledDecal(type);
		pooledDecal.tag = type;
		position.z = room.decalZ;
		pooledDecal.gameObject.transform.position = position;
		pooledDecal.transform.parent = null;
		// On full-size elevators the decal is a child of the platform, so it moves with it.
		if (room.type == RoomType.elevator && ((ElevatorShaft)room).fullSizePlatform)
		{
			pooledDecal.transform.parent = ((ElevatorShaft)room).platformGO.transform;
		}
		pooledDecal.gameObject.SetActive(true);
		TweenScale component = pooledDecal.gameObject.GetComponent<TweenScale>();
		component.from = Vector3.zero;
		component.to = Vector3.one * 0.4f * scale;
		pooledDecal.ResetStates();
		bool flag = room.IsDoorOpenAtDirection(true);
		bool flag2 = room.IsDoorOpenAtDirection(false);
		// Elevators never extend the clip rect sideways. Other rooms extend it 2 units through
		// each open side door.
		if (room.type == RoomType.elevator)
		{
			flag = false;
			flag2 = false;
		}
		Rect floorBoundaries = new Rect(flag ? (room.boundaries.x - 2f) : room.boundaries.x, room.floorBoundaries.y + 0.03f, (flag ? 2f : 0f) + (flag2 ? 2f : 0f) + room.boundaries.width - room.thicknessOfWalls, room.floorBoundaries.height - 0.03f + room.decalExtraFloorHeight);
		if (room.type == RoomType.elevator)
		{
			// Moves the clip rect up to the platform's current floor height.
			floorBoundaries.y += ((ElevatorShaft)room).FloorHeight(position.x, position.y, false) - room.boundaries.y - 0.100366f;
		}
		Vector3 vector = new Vector3(floorBoundaries.x, floorBoundaries.y, 0f);
		Vector3 vector2 = new Vector3(floorBoundaries.x + floorBoundaries.width, floorBoundaries.y + floorBoundaries.height, 0f);
		vector = pooledDecal.gameObject.transform.InverseTransformPoint(vector);
		vector2 = pooledDecal.gameObject.transform.InverseTransformPoint(vector2);
		// Rotation or a negative scale can swap the corners. Sorting restores the min/max order
		// the shader rect expects.
		if (vector.x > vector2.x)
		{
			float x = vector.x;
			vector.x = vector2.x;
			vector2.x = x;
		}
		if (vector.y > vector2.y)
		{
			float y = vector.y;
			vector.y = vector2.y;
			vector2.y = y;
		}
		pooledDecal.spriteRenderer.material.SetVector("_CutRect", new Vector4(vector.x, vector.y, vector2.x, vector2.y));

		pooledDecal.spriteRenderer.material.SetVector("_FloorBounds", new Vector4(room.floorBoundaries.y, room.floorBoundaries.yMax, room.floorBoundaries.y, room.floorBoundaries.yMax));
	}

	private void ResetStates()
	{
		if (tag == DecalSprite.bloodDecal)
		{
			base.gameObject.transform.localScale = Vector3.zero;
			// Random.Range with ints excludes the maximum, so the tilt is a whole number of
			// degrees from -15 to 14.
			base.gameObject.transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(-15, 15));
			TweenScale component = base.gameObject.GetComponent<TweenScale>();
			if (component != null)
			{
				component.ResetToBeginning();
				component.PlayForward();
			}
		}
	}
}
