/*
 * Removes a prop whose sprite overlaps the inside of the map. A prop is destroyed if its bounds
 * overlap any room that is not outside. A prop overlapping an outside room is destroyed only when
 * it lies within the entrance margin of a neighbouring interior room. Before destroying, it
 * unregisters the object from the rooms' handlers and lists. ValidateObject also renames the
 * object with a running counter.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class RemoveElementInsideRoom : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    /// <summary>
    /// Static counter shared by every instance and never reset.
    /// </summary>
    static int ID = 0;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ValidateObject(GameMap map)
    {
        // Each call names the object with the counter, then increments it.
        this.gameObject.name = (ID++).ToString();
        // Unity's Destroy only takes effect at the end of the frame, so the loop keeps checking
        // the remaining rooms after a match.
        foreach (var room in map.rooms)
        {
            if (room.type != RoomType.outside)
            {
                // The renderer's world bounds become a Rect with width and height taken as max
                // minus min.
                if (room.boundaries.OverlapsWithRect(new Rect(spriteRenderer.bounds.min.x, spriteRenderer.bounds.min.y, spriteRenderer.bounds.max.x - spriteRenderer.bounds.min.x, spriteRenderer.bounds.max.y - spriteRenderer.bounds.min.y)))
                {
                    room.RemoveToggleableObjectsFromHandler(this.gameObject);
                    RemoveReferencesToObject();
                    MonoBehaviour.Destroy(this.gameObject);
                }
            }
            if (room.type == RoomType.outside)
            {
                if (room.boundaries.OverlapsWithRect(new Rect(spriteRenderer.bounds.min.x, spriteRenderer.bounds.min.y, spriteRenderer.bounds.max.x - spriteRenderer.bounds.min.x, spriteRenderer.bounds.max.y - spriteRenderer.bounds.min.y)))
                {
                    var leftRoom = room.GetRoomAtDirection(true);
                    var rightRoom = room.GetRoomAtDirection(false);
                    if (leftRoom != null && leftRoom.type != RoomType.outside)
                    {
                        // For a left neighbour at x 10 with width 20 and entrance width 3, objects
                        // positioned left of x 33 are removed.
                        if (transform.position.x < leftRoom.boundaries.x + leftRoom.boundaries.width + leftRoom.entranceWidth)
                        {
                            room.RemoveToggleableObjectsFromHandler(this.gameObject);
                            RemoveReferencesToObject();
                            MonoBehaviour.Destroy(this.gameObject);
                        }
                    }
                    if (rightRoom != null && rightRoom.type != RoomType.outside)
                    {
                        // For the right neighbour, the limit is its left edge minus its wall
                        // thickness and entrance width.
                        if (transform.position.x > rightRoom.boundaries.x - rightRoom.thicknessOfWalls - rightRoom.entranceWidth)
                        {
                            room.RemoveToggleableObjectsFromHandler(this.gameObject);
                            RemoveReferencesToObject();
                            MonoBehaviour.Destroy(this.gameObject);
                        }
                    }
                }
            }
        }
    }

    //Newly added since this class is applied a lot to props, the props aren't registered
    //with the rooms. Remove references to it so it doesn't turn up disabled on preview generation.
    private void RemoveReferencesToObject()
    {
        // The RoomEventElement's own room may differ from the room whose overlap triggered the
        // removal; without an element or room, nothing here is unregistered.
        var roomElement = gameObject.GetComponent<RoomEventElement>();
        if (roomElement == null || roomElement.room == null)
            return;

        var room = roomElement.room;

        if (roomElement.isCollidable)
        {
            room.collidableElements.Remove(roomElement as RoomCollidableElement);
        }

        var control = gameObject.GetComponent<RoomControl>();
        if (control != null)
        {
            room.controls.Remove(control);
        }

        var container = gameObject.GetComponent<RoomLootContainer>();
        if (container != null)
        {
            room.lootContainers.Remove(container);
        }

        var destroyable = gameObject.GetComponent<DestroyableObject>();
        if (destroyable != null)
        {
            room.destroyables.Remove(destroyable);
        }

        var hatch = gameObject.GetComponent<RoomHatch>();
        if (hatch != null)
        {
            room.hatches.RemoveHatch(hatch);
        }

        room.RemoveToggleableObjectsFromHandler(roomElement.gameObject);
    }
}
