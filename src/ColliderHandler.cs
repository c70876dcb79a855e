using UnityEngine;

public class ColliderHandler : MonoSingleton<ColliderHandler> {

	public void OnEntityRoomChange(CollisionEntity entity, Room previousRoom, Room newRoom)
    {
        // A move within the same room is skipped, so registration isn't repeated.
        if (entity == null || previousRoom == newRoom)
        {
            return;
        }

        // Unregister the entity from its previous room
        if (previousRoom != null)
        {
            previousRoom.UnregisterCollisionEntity(entity);
        }

        // Register it to the new one
        if (newRoom != null)
        {
            entity.SetCurrentRoom(newRoom);

            // Ignore all nearby colliders, as per usual
            IgnoreAllCollidersInNearbyRooms(entity, newRoom);

            // Register the collider to the new room
            newRoom.RegisterCollisionEntity(entity);
        }
    }

	public void CollidersChanged(CollisionEntity entity) {
		if (entity.room == null) {
			// Without a room there is nothing to ignore against. The pass runs once a room change
			// sets one.
			Debug.LogWarning("If you see this message, some entity somewhere has fucked up colliders. This is not supposed to happen, but obviously it has.");
			return;
		}

		IgnoreAllCollidersInNearbyRooms(entity, entity.room);
	}

	/// <summary>
	/// Pairs are ignored only while both colliders are enabled and active, so this pass is rerun
	/// whenever the entity's collider list grows.
	/// </summary>
	void IgnoreAllCollidersInNearbyRooms(CollisionEntity entity, Room room) {
		// Make sure we ignore all other colliders in all the visible rooms
		// Otherwise the user might get sucked somewhere random when he goes into a new room
		// And collides with something.
		room.ForEachCollisionEntity(delegate(CollisionEntity coll) {
			if (coll != entity && coll != null) {
				entity.IgnoreEntity(coll);
				coll.IgnoreEntity(entity);
			}
		}, true, false);
	}
}
