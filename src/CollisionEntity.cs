/*
 * Keeps a GameObject's colliders together, spawns a separate floor collider and moves it under the
 * object each frame, and tracks contact state. Awake caches the box colliders, and Start collects
 * all colliders and creates the floor collider. LateUpdate sets the rigidbody's kinematic flag
 * from the parent Entity's state, moves the floor collider to the current room's floor height, and
 * passes collider changes to ColliderHandler so that entities in the room ignore them.
 * OnCollisionStay and LateUpdate share a per-frame flag that keeps contact state only while
 * contacts continue.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class CollisionEntity : MonoBehaviour {

    /// <summary>
    /// Floor collider prefab to spawn under this Entity
    /// </summary>
    public GameObject floorColliderPrefab;

    /// <summary>
    /// List of auto-added colliders
    /// </summary>
    private List<Collider> colliderList;

    /* Cached colliders */
    private Collider floorCollider;
    /// <summary>
    /// Filled in Awake only when parentEntity is already set; when there are several box colliders,
    /// the last trigger and the last non-trigger found are kept.
    /// </summary>
    private BoxCollider mainCollider, triggerCollider;

    private Room currentRoom;
    private Entity parentEntity;
    
    private bool hasBeenPositioned;
    /// <summary>
    /// Set by AddCollider and cleared once LateUpdate has passed the change to ColliderHandler,
    /// which it does only when a current room is set.
    /// </summary>
    private bool collidersChanged;
    /// <summary>
    /// Set by the floorOffset setter and by ForceUpdate; it makes the next LateUpdate skip the
    /// static early exit and the movement thresholds, and is then cleared.
    /// </summary>
    private bool forceUpdate;
    private float floorColliderOffset = .5f;

    /* Floor collision detection */
    public delegate void OnTouchFloorColliderCB(bool collision);
    public event OnTouchFloorColliderCB OnTouchFloorCollider;

    private bool inContactWithCollider;
    private Collider currentlyContactedCollider;

    private Transform myTransform;
    private Transform floorColliderTransform;

    /// <summary>
    /// isStarted is set only after a floor collider has been created, so without a prefab Start
    /// runs again on each ForceUpdate; isDestroyed blocks Start after DestroyObjects.
    /// </summary>
    private bool isStarted = false;
    private bool isDestroyed = false;

    /// <summary>
    /// Watch our detection status here, as the collision function itself it not called when touching something 
    /// </summary>
    private bool collisionHappenedDuringLastFrame;

    public List<Collider> colliders {
        get { return colliderList; }
    }

    public Collider floorColliderComponent {
        get { return floorCollider; }
    }

    public BoxCollider entityCollider {
        get { return mainCollider; }
    }

    public BoxCollider entityTriggerCollider
    {
        get { return triggerCollider; }
    }

    public Room room {
        get { return currentRoom; }
    }

    public Entity entity {
        get { return parentEntity; }
        set { parentEntity = value; }
    }

    public float floorOffset {
        get { return floorColliderOffset; }
        set { floorColliderOffset = value; forceUpdate = true; }
    }

    public bool contactingCollider {
        get { return inContactWithCollider; }
    }

    public Collider contactedCollider {
        get { return currentlyContactedCollider; }
    }

    void Awake() {
        colliderList = new List<Collider>();
        myTransform = transform;

        if(parentEntity != null) {
            BoxCollider[] boxCollider = GetComponents<BoxCollider>();
            foreach(var col in boxCollider) {
                if(col.isTrigger) {
                    triggerCollider = col;
                } else {
                    mainCollider = col;
                }
            }

            if (mainCollider == null)
            {
                Debug.LogError("Entity " + parentEntity + " has no main collider!");
            }
        }

        if(rigidbody != null) {
            rigidbody.isKinematic = false;
        }
    }

    void Start() {
        if (isStarted || isDestroyed) {
            return;
        }

        // Auto-Add all existing colliders (and add them to the ignore lists)
        // Shouldn't be super necessery, as we have addcollider calls
        // But let's just be safe...
        Collider[] cols = gameObject.GetComponents<Collider>();
        foreach(var col in cols) {
            // AddCollider skips duplicates, so repeated Start calls do not grow the list.
            AddCollider(col);
        }

        if(floorColliderPrefab == null) {
            return;
        }

        // Add floor collider under us
        GameObject obj = (GameObject)Instantiate(floorColliderPrefab, myTransform.position - new Vector3(0, 1, 0), Quaternion.identity);
        floorCollider = obj.collider;

        floorColliderTransform = floorCollider.transform;

        if(parentEntity != null && obj != null && parentEntity.stats != null) {
            obj.name = "Floor Collider (" + parentEntity.name + ")";
        }

        if(parentEntity != null && parentEntity.currentRoom != null) {
            Vector3 floorOffset = myTransform.position;
            // Replaces only y with the room's floor height at this x and y, then raises the
            // collider by floorColliderOffset.
            floorOffset.y = parentEntity.currentRoom.FloorHeight(floorOffset.x, floorOffset.y, parentEntity.onPlatform);
            floorCollider.transform.position = new Vector3(floorOffset.x, floorOffset.y + floorColliderOffset, floorOffset.z);
        }

        // Registering it sets collidersChanged, so the next LateUpdate makes nearby entities
        // ignore the floor collider as well.
        AddCollider(floorCollider);
        isStarted = true;
    }

    public void ForceKinematicEntityOnFloor() {
        if (parentEntity != null && rigidbody != null) {
            rigidbody.isKinematic = parentEntity.disabled || parentEntity.shouldBeKinematic;
        }

        // Only kinematic bodies continue; for them the floor touch is raised here from the room's
        // floor boundaries rather than from a collision callback.
        if(rigidbody == null || !rigidbody.isKinematic) {
            return;
        }

        var position = myTransform.position;
        // Looks the room up from the map by position only when none has been set yet.
        currentRoom = currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(position);

        if (currentRoom != null)
        {
            float lowerBoundary = 0f;
            float upperBoundary = 0f;
            currentRoom.FloorBoundaries(position.x, position.y, false, out lowerBoundary, out upperBoundary);

            // This entity is 'in' this room, it is allowed to trigger the floor collision checks
            if (position.y >= lowerBoundary && position.y <= upperBoundary && OnTouchFloorCollider != null)
            {
                OnTouchFloorCollider(true);
            }
        }
    }

    void LateUpdate() {
        // See if we should update this
		if(!collisionHappenedDuringLastFrame) {
			// Contact state survives only if OnCollisionStay reported a contact since the previous
			// LateUpdate.
			inContactWithCollider = false;
			currentlyContactedCollider = null;
		}
		
		collisionHappenedDuringLastFrame = false;
		
        // Don't update static entities (just in case)
        if (parentEntity != null && !forceUpdate) {
            // Static entities are made kinematic and skip all floor updates unless forceUpdate is
            // set.
            if (parentEntity.disabled || parentEntity.shouldBeKinematic || (parentEntity.dead && ((GameEntity)parentEntity).dissolved)) {
                if (parentEntity.rigidbody != null && !parentEntity.rigidbody.isKinematic) {
                    parentEntity.rigidbody.isKinematic = true;
                }

                return;
            }
        }
        
        // Reset rigidbody before updating
        if (parentEntity != null && parentEntity.rigidbody != null && parentEntity.rigidbody.isKinematic && !parentEntity.dead && !parentEntity.shouldBeKinematic) {
            // Turns physics back on for a living entity that no longer has to be kinematic.
            parentEntity.rigidbody.isKinematic = false;
        }

        // Handle collider changes
        if(collidersChanged && currentRoom != null) {
            // Makes entities registered with the room ignore this entity's colliders, and the
            // reverse.
            MonoSingleton<ColliderHandler>.instance.CollidersChanged(this);
            collidersChanged = false;
        }

        // Get positions
        Vector3 myPosition = myTransform.position;
        // Without a floor collider the floor position defaults to this object's position, so the x
        // drift below is zero.
        Vector3 floorPosition = floorCollider != null ? floorColliderTransform.position : myPosition;
        Vector3 velocity = rigidbody != null ? rigidbody.velocity : Vector3.zero;

        // Update floor if neccessary
        if(currentRoom != null) {
            // Moves the floor only on motion or drift: x speed above 0.1, y speed above 0.01, or a
            // horizontal gap of more than 0.01 to the floor collider; standing still at the same x
            // skips it.
            if (Mathf.Abs(velocity.x) > 0.1f || Mathf.Abs (velocity.y) > 0.01f || Mathf.Abs (myPosition.x - floorPosition.x) > 0.01f || forceUpdate) {
                // Update floor
                if(floorCollider != null && (parentEntity == null || !parentEntity.shouldBeKinematic || forceUpdate) ) {
                    bool onPlatform = parentEntity != null && parentEntity.onPlatform;
                    float floorHeight = currentRoom.FloorHeight(myPosition.x, myPosition.y, onPlatform);
                    
                    // HACK: Special handling for onPlatform using shafts
                    if(currentRoom.IsElevator()) {
                        ElevatorShaft shaft = (ElevatorShaft)currentRoom;
                        if(!shaft.fullSizePlatform && parentEntity != null && parentEntity.specialPlatform == null) {
                            if ( !MonoSingletonMultiScene<NetworkManager>.instance.isClient || !onPlatform) {
                                // In a shaft without a full-size platform, this uses the height of
                                // the shaft floor that GetFloor picks for this y, except on a
                                // client while on a platform.
                                floorHeight = shaft.GetFloorHeight(shaft.GetFloor(myPosition.y, true));
                            }
                        }
                    }

                    // Keeps the floor collider directly under the object in x and z, offset above
                    // the floor height.
                    floorPosition = new Vector3(myPosition.x, floorHeight + floorColliderOffset, myPosition.z);
                    floorColliderTransform.position = floorPosition;

                    // Snaps a walking entity up when it has sunk more than 0.005 below the floor
                    // collider, e.g. with the floor collider at 1.5, y 1.49 becomes 1.5.
                    if(parentEntity != null && parentEntity.walking && currentRoom.floor != null && myPosition.y < floorPosition.y - 0.005f) {
                        myPosition.y = floorPosition.y;
                        myTransform.position = myPosition;
                    }
                }
            }
        }

        // The first pass and any forced pass set the kinematic flag from the parent Entity's
        // state; dead entities are left as they are.
        if(!hasBeenPositioned || forceUpdate) {
            if (rigidbody != null && parentEntity != null && !parentEntity.dead) {
                rigidbody.isKinematic = (parentEntity.disabled || parentEntity.shouldBeKinematic);
            }

            hasBeenPositioned = true;
        }

        // Reached on every path except the static early exit, which is skipped whenever
        // forceUpdate is set, so a forced update always clears the flag.
        forceUpdate = false;
    }

    public void AddCollider(Collider collider) {
        if(colliderList.Contains(collider)) {
            return;
        }
        
        colliderList.Add(collider);
        // The change is applied in the next LateUpdate; RemoveCollider does not set this flag.
        collidersChanged = true;
    }

	public void RemoveCollider(Collider collider) {
		if(colliderList.Contains(collider)) {
			colliderList.Remove(collider);
		}
	}

	public void RemoveFloorCollider() {
		if(floorCollider == null) {
			return;
		}

		if(colliderList.Contains(floorCollider)) {
			colliderList.Remove(floorCollider);
		}

		// Destroys the spawned floor object; after this, LateUpdate uses this object's own
		// position as the floor position.
		Destroy(floorCollider.gameObject);
		floorCollider = null;
	}

    public void IgnoreEntity(CollisionEntity entity)
    {
        if (this == entity)
        {
            return;
        }

        foreach (Collider col in colliderList)
        {
            foreach (Collider col2 in entity.colliders)
            {
                // Disabled or inactive colliders are skipped, so they are not ignored unless this
                // is called again after they become active.
                if (col.enabled && col2.enabled && col.gameObject.activeSelf && col2.gameObject.activeSelf)
                {
                    Physics.IgnoreCollision(col, col2);
                }
            }
        }
    }

    public void SetCurrentRoom(Room newRoom) {
        currentRoom = newRoom;
    }

    public void DestroyObjects() {
        // Makes any later Start call, including one from ForceUpdate, return at once.
        isDestroyed = true;
		RemoveFloorCollider ();

        if (currentRoom != null)
        {
            currentRoom.UnregisterCollisionEntity(this);
        }
    }

    public void ForceUpdate() {
        if(!isStarted) {
            // Start runs first so that the colliders and the floor collider exist before the
            // forced LateUpdate runs synchronously.
            Start();
        }

        forceUpdate = true;
        LateUpdate ();
    }

    void OnCollisionEnter(Collision collision) {
        // Only contacts with this entity's own floor collider raise the event.
        if(OnTouchFloorCollider != null && collision.collider == floorCollider) {
            OnTouchFloorCollider(true);
        }
    }

    void OnCollisionExit(Collision collision) {
        if(OnTouchFloorCollider != null && collision.collider == floorCollider) {
            OnTouchFloorCollider(false);
        }
    }

    void OnCollisionStay(Collision collision) {
        // Any collider counts here; the flag keeps these values through the next LateUpdate.
        inContactWithCollider = true;
        currentlyContactedCollider = collision.collider;
		
		collisionHappenedDuringLastFrame = true;
    }

    public void IgnoreEntitiesInRoom(Room room, bool includeNearbyRooms) {
        if (room != null) {
            room.ForEachEntity(delegate (Entity e)
                               {
                                   // Skips the parent entity so that it does not ignore its own
                                   // colliders.
                                   if (e != parentEntity)
                                   {
                                       IgnoreEntity(e.collisionEntity);
                                   }
                               }, includeNearbyRooms, false);
        }
    }
}
