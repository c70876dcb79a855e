/*
 * Base for room elements holding an id, a name and a parent room. RemoveReferences undoes the
 * element's registration in the parent room, taking it out of each room collection that matches a
 * component on its object and out of the room's toggleable handler.
 */
using UnityEngine;

public class RoomEventElement : RoomDimensionalElement 
{
	public string eventID = string.Empty;

	protected string elementID;
	protected string elemName;
	protected Room parentRoom;

	private bool isSpawnedByEvent;
	private bool isInteractable;



	public virtual bool isCollidable
	{
		get { return false; }
	}

	public string id
	{
		get { return elementID; }
	}

	public string elementName
	{
		get { return elemName; }
		set  { elemName = value; }
	}

	public virtual Room room
	{
		get { return parentRoom; }
		set { parentRoom = value; }
	}

	public bool spawnedbyEvent
	{
		get { return isSpawnedByEvent; }
		set { isSpawnedByEvent = value; }
	}

	public bool interactable
	{
		get { return isInteractable; }
		set { isInteractable = value; }
	}


	public void SetID(string id)
	{
		elementID = id;
	}


    public void RemoveReferences()
    {
        // Without a parent room there is nothing to unregister.
        if (parentRoom == null)
        {
            return;
        }

        var r = parentRoom;

        if (isCollidable)
        {
            // RoomCollidableElement returns true from isCollidable, so the cast holds for it.
            r.collidableElements.Remove((RoomCollidableElement)this);
        }

        var c = GetComponent<RoomControl>();
        if (c != null)
        {
            r.controls.Remove(c);
        }

        var d = GetComponent<RoomLootContainer>();
        if (d != null)
        {
            r.lootContainers.Remove(d);
        }

        var dest = GetComponent<DestroyableObject>();
        if (dest != null)
        {
            r.destroyables.Remove(dest);
        }

        var h = gameObject.GetComponent<RoomHatch>();
        if (h != null)
        {
            // The handler renumbers the remaining hatches' ids after removal.
            r.hatches.RemoveHatch(h);
        }

        r.RemoveToggleableObjectsFromHandler(gameObject, true);
    }
}
