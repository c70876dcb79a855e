/*
 * Places a pooled floor decal in a room and gives its material a clipping rectangle, so the sprite
 * shows only over the room's floor, plus the floor's vertical bounds. On a full-size elevator the
 * decal is parented to the platform so it rides along. Blood decals restart their grow tween from
 * zero with a random tilt.
 */
using System;
using UnityEngine;

public class FloorDecal : MonoBehaviour
{
	public SpriteRenderer spriteRenderer;

	private DecalSprite tag;

	public static void CreateDecal(DecalSprite type, Vector3 position, Room room, float scale = 1f)
	{
		FloorDecal pooledDecal = DecalPooler.instance.GetPooledDecal(type);
		pooledDecal.tag = type;
		position.z = room.decalZ;
		pooledDecal.gameObject.transform.position = position;
		// Pooled decals are reused, so any earlier parent is cleared first.
		pooledDecal.transform.parent = null;
		if (room.type == RoomType.elevator && ((ElevatorShaft)room).fullSizePlatform)
		{
			pooledDecal.transform.parent = ((ElevatorShaft)room).platformGO.transform;
		}
		pooledDecal.gameObject.SetActive(true);
		TweenScale scaleTween = pooledDecal.gameObject.GetComponent<TweenScale>();
		scaleTween.from = Vector3.zero;
		scaleTween.to = Vector3.one * 0.4f * scale;
		pooledDecal.ResetStates();
		bool leftDoorOpen = room.IsDoorOpenAtDirection(true);
		bool rightDoorOpen = room.IsDoorOpenAtDirection(false);
		// In an elevator both sides count as closed, so decals never reach through a doorway.
		if (room.type == RoomType.elevator)
		{
			leftDoorOpen = false;
			rightDoorOpen = false;
		}
		// Each open door widens the floor by 2 on its side, and the bottom is raised 0.03.
		// Example: room x 0, width 10, wall 0.5, both doors open: x -2, width 13.5.
		Rect floorBoundaries = new Rect(leftDoorOpen ? (room.boundaries.x - 2f) : room.boundaries.x, room.floorBoundaries.y + 0.03f, (leftDoorOpen ? 2f : 0f) + (rightDoorOpen ? 2f : 0f) + room.boundaries.width - room.thicknessOfWalls, room.floorBoundaries.height - 0.03f + room.decalExtraFloorHeight);
		if (room.type == RoomType.elevator)
		{
			// Moves the rectangle up by the platform floor's height above the room base, so the
			// clipping follows the platform.
			floorBoundaries.y += ((ElevatorShaft)room).FloorHeight(position.x, position.y, false) - room.boundaries.y - 0.100366f;
		}
		Vector3 cutMin = new Vector3(floorBoundaries.x, floorBoundaries.y, 0f);
		Vector3 cutMax = new Vector3(floorBoundaries.x + floorBoundaries.width, floorBoundaries.y + floorBoundaries.height, 0f);
		// The corners go into the decal's local space for the shader and are re-ordered
		// afterwards, since that conversion can flip them.
		cutMin = pooledDecal.gameObject.transform.InverseTransformPoint(cutMin);
		cutMax = pooledDecal.gameObject.transform.InverseTransformPoint(cutMax);
		if (cutMin.x > cutMax.x)
		{
			float x = cutMin.x;
			cutMin.x = cutMax.x;
			cutMax.x = x;
		}
		if (cutMin.y > cutMax.y)
		{
			float y = cutMin.y;
			cutMin.y = cutMax.y;
			cutMax.y = y;
		}
		pooledDecal.spriteRenderer.material.SetVector("_CutRect", new Vector4(cutMin.x, cutMin.y, cutMax.x, cutMax.y));

		pooledDecal.spriteRenderer.material.SetVector("_FloorBounds", new Vector4(room.floorBoundaries.y, room.floorBoundaries.yMax, room.floorBoundaries.y, room.floorBoundaries.yMax));
	}

	private void ResetStates()
	{
		// Only blood decals start at zero scale with an integer tilt from -15 to 14 degrees and
		// replay their grow tween.
		if (tag == DecalSprite.bloodDecal)
		{
			base.gameObject.transform.localScale = Vector3.zero;
			base.gameObject.transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(-15, 15));
			TweenScale scaleTween = base.gameObject.GetComponent<TweenScale>();
			if (scaleTween != null)
			{
				scaleTween.ResetToBeginning();
				scaleTween.PlayForward();
			}
		}
	}
}
