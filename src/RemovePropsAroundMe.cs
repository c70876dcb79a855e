/*
 * Disables room props that overlap this object's sprite bounds and lie behind it in z, then flags
 * the room's nav grid for a rebuild. A removal pass runs once in the first frame the map reports
 * finished startup. It can also run when the optional timer runs out, or when RemoveNow is set,
 * for example from the inspector. In debug mode the object's z is recalculated every frame from
 * its height above the room floor. The static GetBounds combines a GameObject's sprite bounds with
 * those of its children. RemoveProps and DebugMode use it for the overlap test.
 */
using UnityEngine;

public class RemovePropsAroundMe : MonoBehaviour
{
	public bool IncludeChildren = true;
	public bool RemoveNow;
    public bool DebugMode;
    public bool UseTimer;
    public float TimeBeforeRemove = 2;
    /// <summary>
    /// A countdown copy, so the inspector's TimeBeforeRemove value is left unchanged.
    /// </summary>
    private float r_TimeBeforeRemove;
    /// <summary>
    /// Makes the startup-triggered removal happen only once.
    /// </summary>
    private bool Started = false;

	private void Start ()
	{
        r_TimeBeforeRemove = TimeBeforeRemove;
	}

	private void Update ()
	{
        if (UseTimer)
        {
            // With TimeBeforeRemove 2, removal runs in the first frame after more than 2 seconds
            // have passed. Clearing UseTimer stops the countdown, so it fires once.
            r_TimeBeforeRemove -= Time.deltaTime;

            if (r_TimeBeforeRemove < 0)
            {
                RemoveNow = true;
                UseTimer = false;
            }
        }

        if (((GameMap)MonoSingleton<IMap>.instance).finishedStartup && !Started)
        {
            RemoveNow = true;
            Started = true;
        }

		if (RemoveNow)
		{
			// revert debug
			RemoveNow = false;

            RemoveProps();
		}

        if (DebugMode)
        {
            Room room = MonoSingleton<IMap>.instance.GetRoom(transform.position);
            AutoAdjustDrawOrder(room, transform);
        }
	}

    private void RemoveProps()
    {
        Room room = MonoSingleton<IMap>.instance.GetRoom(transform.position);

        // Hatches may also remove room controls that carry loot containers (see below).
        bool isHatch = GetComponent<RoomHatch>() != null;

        if (room == null)
        {
            Debug.LogWarning("Unable to remove props around '" + name +  "' because it is not in a room!");
            return;
        }

        Bounds boundsFreezeMyProps = GetBounds(gameObject, IncludeChildren);

        // Walks the list backwards, so indices not yet visited stay valid if an element leaves the
        // list during the loop.
        for (int i = room.collidableElements.Count - 1; i >= 0; i--)
        {
            RoomCollidableElement collider = room.collidableElements[i];

            bool isRoomControl = collider.GetComponentInChildren<RoomControl>() != null;
            bool isRoomLoot = collider.GetComponentInChildren<RoomLootContainer>() != null;

            // Never removes this object, its own children, environment samples or elements spawned
            // by an event.
            if (collider.gameObject == gameObject 
                || collider.GetComponent<EnvironmentSample>() != null 
                || collider.transform.IsChildOf(transform)
                || collider.spawnedbyEvent)
            {
                continue;
            }

            // Room controls are kept unless this object is a hatch and the control also has a
            // RoomLootContainer. A hatch meeting a control with loot goes on to the overlap test,
            // while a non-hatch meeting any control skips it.
            if (isRoomControl && 
                (!isHatch || !isRoomLoot) )
            {
                continue;
            }

            Bounds boundsOtherGuy = GetBounds(collider.gameObject, IncludeChildren);
            
            Color col = new Color(0, 0, 1, 0.2f);

			// Moves the other bounds' center onto this object's z, so the 3D Intersects test in
			// effect compares only x and y.
			Bounds targetOnSameZ = new Bounds(new Vector3(boundsOtherGuy.center.x, boundsOtherGuy.center.y, boundsFreezeMyProps.center.z), boundsOtherGuy.size);

			if (targetOnSameZ.Intersects(boundsFreezeMyProps))
			{
				// Only elements with a strictly smaller z than this object are disabled.
				// Overlapping elements at equal or greater z stay.
				if (collider.gameObject.transform.position.z < gameObject.transform.position.z)
				{
                    collider.RemoveReferences();

					collider.gameObject.SetActive(false);
					room.navgridIsDirty = true;
				}
			}                
        }
    }

	/// <summary>
	/// Sets z from the height above the floor's lowest y at this x, capped at the floor's height
	/// there. For example, y 5 over a floor spanning 3 to 4 gives offset 2, capped to 1. Without a
	/// room the position is written back unchanged.
	/// </summary>
	private void AutoAdjustDrawOrder(Room room, Transform transform)
	{
        Vector3 position = transform.position;

		if (room != null)
		{
			float offset;

			float minY, maxY;
			room.FloorBoundaries(position.x, position.y, false, out minY, out maxY);

			if (room.floor != null)
			{
				float minYfloorFriendly = room.floor.GetMinYforX(position.x, true);
				float maxYfloorFriendly = room.floor.GetMaxYforX(position.x, true);

				// Mathf.Min caps only the upper end, so a position below the floor gives a
				// negative offset.
				offset = position.y - room.floor.GetMinYforX(position.x, true);

				offset = Mathf.Min(offset, (maxYfloorFriendly - minYfloorFriendly));
			}
			else
			{
				offset = position.y - minY;
                offset = Mathf.Min(offset, (maxY - minY));
			}
			
			position.z = room.CalculateZFromFloorOffset(position.x, offset, false);
		}

		transform.position = position;
	}

	/// <summary>
	/// Combines the SpriteRenderer bounds, the size-defining sprite and the bounds of every
	/// descendant. The encapsulated flag makes the first bounds found replace the default, instead
	/// of stretching them to include the origin. When nothing is found, zero-size bounds at the
	/// origin are returned.
	/// </summary>
	public static Bounds GetBounds(GameObject go, bool recursive = true)
	{
		Bounds result; result = new Bounds();

		bool encapsulated = false;

		var bigBoiSrite = go.GetComponent<SpriteRenderer>();

		if (bigBoiSrite != null)
		{
			result = bigBoiSrite.bounds;
			encapsulated = true;
		}
		
		RoomCollidableElement element = go.GetComponent<RoomCollidableElement>();

		if (element != null && element.sizeDefiningSprite != null)
		{
			if (encapsulated)
			{
				result.Encapsulate(element.sizeDefiningSprite.bounds);
			}
			else
			{
				result = element.sizeDefiningSprite.bounds;
			}

			encapsulated = true;
		}

		if (recursive)
		{
			foreach (Transform child in go.transform)
			{
				// The recursive call uses the default of true, so the whole subtree is covered.
				// Children that contribute zero extents are skipped.
				Bounds bounds = GetBounds(child.gameObject);

				if (bounds.extents == Vector3.zero)
				{
					continue;
				} 

				if (encapsulated)
				{
					result.Encapsulate(bounds);
				}
				else
				{
					result = bounds;
				}
				
				encapsulated = true;
			}
		}

		return result;
	}
}
