/*
 * After generation, moves each entity matched by the identifier to a spot in the event room. The
 * spot starts as a relative floor position. It is replaced by an event object's position when an
 * object with the given ID exists, and then shifted by the offsets. With freezing on, z is
 * overwritten and SetPosition is used; otherwise the transform is set directly.
 */
using UnityEngine;

public class Action_MoveEntityToPosition : EventAction
{
    private string enemyIdentifier;
    private string objectIdentifier;
    private float floorPositionX;
    private float floorPositionY;
    private float offsetX;
    private float offsetY;
    private bool freezePosition;
    private float freezePositionZ;

    public Action_MoveEntityToPosition(string identifier, string objectId, float FloorPositionX = 0.5f, float FloorPositionY = 0.5f, float xOffset = 0f, float yOffset = 0f, bool freeze = false, float freezeZ = 0f)
    {
        enemyIdentifier = identifier;
        objectIdentifier = objectId;
        freezePosition = freeze;
        freezePositionZ = freezeZ;

        floorPositionX = FloorPositionX;
        floorPositionY = FloorPositionY;
        offsetX = xOffset;
        offsetY = yOffset;
    }

    public override void PostGenerate()
    {
        if (!happened)
            return;

        ForEachTarget(enemyIdentifier, delegate (Entity e)
        {
            // The cast requires each matched entity to be a GameEntity.
            GameEntity gameEntity = (GameEntity)e;

            Room room = randomEvent.eventRoom;

            // The floor point is computed first as the fallback. With the defaults it is
            // GetFloorPosition of (0.5, 0.5).
            Vector3 position = room.GetFloorPosition(new Vector2(floorPositionX, floorPositionY));

            GameObject eventObject = room.FindEventObjectByID(objectIdentifier);
            if (eventObject != null)
            {
                position = eventObject.transform.position;
            }

            // Offsets apply to either base point. For example, an object at x 4 with offsetX -1
            // gives x 3. z is untouched here.
            position.x += offsetX;
            position.y += offsetY;

            if (freezePosition)
            {
                position.z = freezePositionZ;
                gameEntity.SetPosition(position, true);
            }
            else
            {
                // Without freezing, z comes from the floor point or the object, and only the
                // transform is moved.
                gameEntity.transform.position = position;
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_MoveEntityToPosition(enemyIdentifier, objectIdentifier, floorPositionX, floorPositionY, offsetX, offsetY, freezePosition, freezePositionZ);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
