/*
 * Keeps a derived footprint for a room prop: a world-space collider rectangle, the distance from
 * its pivot to its sprite bottom, its height above the room floor and a z depth for sorting.
 * Setting room or stackHeight recomputes all of these from the current transform, and the z write
 * moves the object.
 */
using UnityEngine;

public class RoomCollidableElement : RoomEventElement
{
	public bool isStackable = true;


	public BoxCollider sizeDefiningCollider;
	public SpriteRenderer sizeDefiningSprite;

	public override bool isCollidable
	{
		get { return true; }
	}

	public bool collidable
	{
		get { return isActuallyCollidable; }
	}

	public Rect collidableArea
	{
		get { return colliderRect; }
	}

	public float pivotFromBottom
	{
		get { return elementPivotFromBottom; }
	}

	public override Room room
	{
		get { return parentRoom; }

		set
		{
			parentRoom = value;
			CalculateMyDimensions();
		}
	}

	public float floorOffset
	{
		get { return elementFloorOffset; }
	}

	public float stackHeight
	{
		get { return elementStackHeight; }
		
		set
		{
			elementStackHeight = value;
			CalculateMyDimensions();
		}
	}

	
	private bool isActuallyCollidable;
	private Rect colliderRect;
	private float elementPivotFromBottom;
	protected float elementFloorOffset;
	private float elementStackHeight;


	/// <summary>
	/// Reads the transform as it is at call time, so a prop moved later keeps its old rect until
	/// room or stackHeight is set again; isActuallyCollidable turns on only when
	/// sizeDefiningCollider is set.
	/// </summary>
	private void CalculateMyDimensions()
	{
		if (sizeDefiningCollider != null)
		{
			var col = sizeDefiningCollider;
			Transform tr = transform;

			float width = col.size.x*Mathf.Abs(tr.localScale.x);
			float height = col.size.y*Mathf.Abs(tr.localScale.y);

			// Left edge: position plus scaled collider center minus half width, e.g. x 2, center
			// 0.5, scale -2, size 1 gives width 2 and x 0.
			float x = tr.position.x + col.center.x*tr.localScale.x - width/2.0f;
			float y = tr.position.y + col.center.y*tr.localScale.y - height/2.0f;

			colliderRect = new Rect(x, y, width, height);
			isActuallyCollidable = true;
		}


		if (sizeDefiningSprite != null)
		{
			// Bounds center y 3, extents 1 and position y 2.5 give 1 - 0.5 = 0.5, the pivot's
			// height above the sprite bottom.
			elementPivotFromBottom = sizeDefiningSprite.bounds.extents.y - (sizeDefiningSprite.bounds.center.y - transform.position.y);
		}

		Vector3 pos = transform.position;

		if (parentRoom != null)
		{
			elementFloorOffset = pos.y - parentRoom.FloorHeight(pos.x, pos.y) - stackHeight;
			// Each unit of stackHeight lowers z by 0.01 below an unstacked prop at the same floor
			// offset.
			pos.z = parentRoom.CalculateZFromFloorOffset(transform.position.x, elementFloorOffset) - (0.01f * stackHeight);
		}
		else
		{
			pos.z = -1.01f;
		}

		transform.position = pos;
	}


	protected override void Awake()
	{
		base.Awake();

		Collider[] allColliders = gameObject.GetComponents<Collider>();

		// All triggers
		foreach (var c in allColliders)
		{
			c.isTrigger = true;
		}
	}


	private void PlayPropSound(CombatSound sound)
	{
		// Plays only for a real sound while there is no InitGame instance or it reports the game
		// initialized; the enum value indexes soundAssets.
		if (sound != CombatSound.none && (MonoSingleton<InitGame>.instance == null || MonoSingleton<InitGame>.instance.gameInitialized))
		{
			AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSoundContainer.instance.soundAssets[(int) sound]);
		}
	}
}
