/*
 * Drives a sliding door that tweens up by openHeight to open and back down to close, keeping the
 * shadows of both adjoining rooms and any OnDoorStateChange listeners informed as movement starts
 * and stops. SetDoor must supply the Door data before Update, SetupDoorState or any open, close or
 * blow-up call, since every one of them reads it. Start sets the tween endpoints and registers
 * OnDoorMovementStop as the tween's finish callback, which is what clears isMoving after a normal
 * open or close. In map view or while a ship event is set, Update opens the door when a qualifying
 * entity is near it, and closes it again only if it opened itself. BlowUp forces the door open at
 * the raised position with its tween disabled.
 */
using UnityEngine;                                        



public class DoorOpenAutomatic : MonoBehaviour, IHoverable {

    /// <summary>
    /// Target state, set as soon as movement starts, so it already reads true while the door is
    /// still rising.
    /// </summary>
    private bool isOpen = false;
    public float openHeight = 0.5f;

    /// <summary>
    /// True from OpenDoor or CloseDoor until the tween's finish callback, and false again straight
    /// away after BlowUp.
    /// </summary>
    private bool isMoving = false;
    private bool isLocked = false;
    public UIPlayTween tweenPlayer;           
    public TweenPosition posTweener;

    /// <summary>
    /// Closed position captured in Start; FindEntityNearDoor measures entity distance from its x
    /// and y.
    /// </summary>
    private Vector3 doorActualPosition;

    public SpriteRenderer spriteRenderer;

    public FMODAsset openSound = null;
    public FMODAsset closeSound  = null;
    private SpaceStationDoorLights doorLightsComp = null;
    private Door door;

    public GameObject explosionPrefab;
    public GameObject destroyedDoor;

    public delegate void OnDoorStateChangeCB(Door door, bool open, bool movementStarted);
    public event OnDoorStateChangeCB OnDoorStateChange;

    private bool isBlownUp = false;

    /// <summary>
    /// Set only by Update's auto-open and cleared by CloseDoor, so Update never closes a door that
    /// something else opened.
    /// </summary>
    private bool wasOpenedAutomatically = false;

    public SpaceStationDoorLights doorLight
    {
        get { return doorLightsComp; }
    }

    public Door doorData {
        get { return door; }
    }

    public bool open {
        get { return isOpen; }
    }

    /// <summary>
    /// A door counts as blocked while closed and during movement in either direction, so a door
    /// that is still opening (isOpen and isMoving both true) is blocked.
    /// </summary>
    public bool isBlocked {
        get { return !isOpen || isMoving; }
    }

    public bool moving {
        get { return isMoving; }
    }

    public bool locked {
        get { return isLocked; }
    }

    public bool blownUp {
        get { return isBlownUp; }
    }

    public HoveredObjectType  hoverObjectType
    {
        get { return HoveredObjectType.door; }
    }

    /// <summary>
    /// Returns the trigger BoxCollider with the largest size magnitude; if none is a trigger, the
    /// first BoxCollider; null when there are none.
    /// </summary>
    public Collider hoverCollider
    {
        get
        {
            var colliders = GetComponents<BoxCollider>();
            BoxCollider biggestCollider = null;
            foreach(var boxCollider in colliders)
            {
                if(!boxCollider.isTrigger)
                    continue;
                // Only a strictly larger size replaces the current pick, so among equal sizes the
                // first found wins.
                if(biggestCollider == null || (biggestCollider != null && boxCollider.size.magnitude > biggestCollider.size.magnitude))
                    biggestCollider = boxCollider;
            }
            if(biggestCollider != null)
                return biggestCollider;
            if(colliders.Length > 0)
                return colliders[0];
            return null;
        }
    }

    public int hoverPriority
    {
        get { return 2; }
    }
    private bool isInstantiatedAndSetup = false;

    /// <summary>
    /// The open position is the start position raised by openHeight, e.g. y 2.0 with openHeight 0.5
    /// tweens between 2.0 and 2.5.
    /// </summary>
    void Start() {
        posTweener.from = transform.position;
        posTweener.to = transform.position + new Vector3(0.0f, openHeight, 0.0f);
        tweenPlayer.tweenTarget = gameObject;
        doorActualPosition = transform.position;
        doorActualPosition.z = -1.01f;        
        doorLightsComp = GetComponent<SpaceStationDoorLights>();
        posTweener.AddOnFinished(OnDoorMovementStop);                
    }

    /// <summary>
    /// Runs once; mirrors the map's stored door state onto this door. A blown-up door is blown up
    /// with no explosion effect; an open one is opened through the Door data.
    /// </summary>
    public void SetupDoorState()
    {
        if(isInstantiatedAndSetup)
            return;

        var mapDoor = Singleton<MapManager>.instance.map.GetDoor(door.id);
        if(mapDoor != null)
        {
            if(mapDoor.blownUp)
            {
                BlowUp(false, false);
            }
            else if(mapDoor.open)
            {
                door.SetDoorOpen();
            }
        }

        // Set even when the map has no record for this door, so later calls do nothing.
        isInstantiatedAndSetup = true;
    }

    void Update() {        

        //DOOR DETECT!
        if(MonoSingletonMultiScene<GameManager>.instance != null && 
            (MonoSingletonMultiScene<GameManager>.instance.mapViewMode || MonoSingletonMultiScene<GameManager>.instance.shipEventSet))
        {
            var entity = FindEntityNearDoor();
            if(entity != null)
            {
                // Starts an auto-open only from a closed, idle door; a door in motion is left to
                // finish.
                if(!isOpen && !isMoving) {
                    wasOpenedAutomatically = true;
                    OpenDoor();
                }
            } else if(isOpen && !isMoving && wasOpenedAutomatically) {
                CloseDoor();
            }
        }
        //DOOR DETECT END

        if(spriteRenderer == null && gameObject.renderer == null)
            return;

        if(spriteRenderer != null && !spriteRenderer.isVisible)
            return;

        if(gameObject.renderer != null && !gameObject.renderer.isVisible)
            return;

        
        // isOpen ^ isMoving is true when fully open and idle or while closing, and false while
        // opening or when closed; the light is pushed only when this value changes.
        if(doorLightsComp != null && ((isOpen ^ isMoving) != previousState)) {
            doorLightsComp.SetGreenLightActive((isOpen ^ isMoving));
        }
        previousState = (isOpen ^ isMoving);
    }

    /// <summary>
    /// Starts true, so a closed idle door's first visible Update (value false) switches its light
    /// to red.
    /// </summary>
    bool previousState = true;

    /// <summary>
    /// Returns the first entity from either room within 0.8 horizontally and 0.5 vertically of the
    /// closed position. Outside map view it skips ship dudes, entities not friendly to the player,
    /// and, while closed, the player and player-owned entities.
    /// </summary>
    private Entity FindEntityNearDoor()
    {
        var roomA = door.getRooms[0];
        var roomB = door.getRooms[1];
        foreach (Entity e in roomA.entities)
        {
            // The cast assumes every room entity is a GameEntity; any other type throws
            // InvalidCastException.
            GameEntity entity = (GameEntity)e;
            if (!MonoSingletonMultiScene<GameManager>.instance.mapViewMode && (entity.IsType(GameEntityType.shipDude) || !entity.IsFriendlyTowardsPlayer() || (!isOpen && entity.IsPlayerOrOwnedByPlayer())))
                continue;

            if (Mathf.Abs(entity.transform.position.x - doorActualPosition.x) < 0.8f)
            {
                if (Mathf.Abs(entity.transform.position.y - doorActualPosition.y) < 0.5f)
                {
                        // If the other room is an elevator shaft with a full-size platform, the
                        // entity counts only when the platform is at this entity's floor.
                        if (!roomB.IsElevator() || ((ElevatorShaft)roomB).IsPlatformAtFloor(roomA) || !((ElevatorShaft)roomB).fullSizePlatform) {
                            return entity;
                        }
                }
            }
        }
        // Same test for the second room, with the roles of the two rooms swapped.
        foreach (Entity e in roomB.entities)
        {
            GameEntity entity = (GameEntity)e;
            if (!MonoSingletonMultiScene<GameManager>.instance.mapViewMode && (entity.IsType(GameEntityType.shipDude) || !entity.IsFriendlyTowardsPlayer() || (!isOpen && entity.IsPlayerOrOwnedByPlayer())))
                continue;

            if (Mathf.Abs(entity.transform.position.x - doorActualPosition.x) < 0.8f)
            {
                if (Mathf.Abs(entity.transform.position.y - doorActualPosition.y) < 0.5f)
                {
                        if (!roomA.IsElevator() || ((ElevatorShaft)roomA).IsPlatformAtFloor(roomB) || !((ElevatorShaft)roomA).fullSizePlatform) {
                            return entity;
                        }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Tween finish callback for both directions. Shadows already learned of an opening in
    /// OpenDoor, so only a finished close is reported to them here; listeners then get
    /// movementStarted false.
    /// </summary>
    void OnDoorMovementStop() {
        RoomShadow visRoomA = door.getRooms[0].shadow;
        RoomShadow visRoomB = door.getRooms[1].shadow;            
        if (isOpen) {            
            isMoving = false;        
        } else {
            if(visRoomA != null)
            {
                visRoomA.SetDoorState(door, this, false, false);
                
            }
            if(visRoomB != null)
            {                
                visRoomB.SetDoorState(door, this, false, false);
            }


            isMoving = false;
        }
        if(OnDoorStateChange!=null)
            OnDoorStateChange(door, isOpen, isMoving);        
        
               
    }
    public void SetDoor(Door doorContainer) {
        door = doorContainer;            
    }

    /// <summary>
    /// Returns early once isOpen is set, so repeated calls while rising, or on a blown-up door, do
    /// nothing. Shadows hear of the opening before the tween starts.
    /// </summary>
    public void OpenDoor(bool playSound = true) {                        

        if(isOpen)
            return;

        if (door.getRooms[0].shadow != null){                                          
            door.getRooms[0].shadow.SetDoorState(door, this, true, false);
        }
        if (door.getRooms[1].shadow != null) {                                          
            door.getRooms[1].shadow.SetDoorState(door, this, true, false);
        }
        
        
        isMoving = true;
        isOpen = true;

        // Plays the tween forward, towards the raised position.
        tweenPlayer.Play(true);
        if(playSound)
        {
            if(openSound == null)
                AudioHandler.instance.DoorOpenSound(gameObject);
            else
                AudioHandler.instance.PlaySoundFromGO(gameObject, openSound);
        }
        
        if(OnDoorStateChange!=null)
           OnDoorStateChange(door, true, isMoving);                         
    }

    /// <summary>
    /// Mirror of OpenDoor: listeners hear first, then shadows are told the door is closing; the
    /// final closed state reaches the shadows in OnDoorMovementStop.
    /// </summary>
    public void CloseDoor() {

        if(!isOpen)
            return;

        isMoving = true;
        isOpen = false;
        wasOpenedAutomatically = false;
        tweenPlayer.Play(false);
        if(closeSound == null)
            AudioHandler.instance.DoorCloseSound(gameObject);
        else
            AudioHandler.instance.PlaySoundFromGO(gameObject, closeSound);
        if(OnDoorStateChange!=null)
           OnDoorStateChange(door, false, isMoving);                        

        if (door.getRooms[0].shadow != null)
        {                        
            door.getRooms[0].shadow.SetDoorClosing(door);
        }
        if (door.getRooms[1].shadow != null)
        {                        
            door.getRooms[1].shadow.SetDoorClosing(door);
        }
    }

    /// <summary>
    /// Only stores the flag; BlowUp clears it.
    /// </summary>
    public void SetLocked(bool locked) {
        isLocked = locked;        
    }

    /// <summary>
    /// Ignored on an open or already blown-up door. The tween is disabled and the door snapped
    /// open, so OnDoorMovementStop never runs; listeners instead get a start and a stop event in a
    /// row.
    /// </summary>
    public void BlowUp(bool explodeFromLeft, bool instantiateEffect = true) {                

        if(isOpen || isBlownUp)
            return;

        isMoving = false;
        isOpen = true;
        isLocked = false;
        isBlownUp = true;

        if (door.getRooms[0].shadow != null) {
            door.getRooms[0].shadow.SetDoorState(door, this, true, true);
        }
        if (door.getRooms[1].shadow != null) {
            door.getRooms[1].shadow.SetDoorState(door, this, true, true);
        }

        transform.position = posTweener.to;
        posTweener.enabled = false;
        if(OnDoorStateChange!=null)
        {
           OnDoorStateChange(door, true, true);
           OnDoorStateChange(door, true, false);
        }

        if (doorLight != null)
        {
            doorLight.SetGreenLightActive(true);
        }

        if(explosionPrefab != null) {
            // Explosion point is the door position moved left by half its boundary width and up by
            // the first room's door height offset.
            Vector3 pos = door.position;             
            pos.x -= door.boundaries.x/2;
            pos.y += door.getRooms[0].GetDoorPositionY();            

            if(instantiateEffect) {
                // Rotated 180 degrees about Y unless exploding from the left; the effect object is
                // destroyed after 5 seconds.
                GameObject explosion = Instantiate(explosionPrefab, pos, Quaternion.Euler(0,explodeFromLeft ? 0 : 180 ,0));
                Destroy(explosion, 5.0f);
                AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.grenadeExplosion);
            }
            if(destroyedDoor!=null)
            {
                // Shifts the destroyed-door object by minus the tween offset, e.g. down 0.5 when
                // openHeight is 0.5, offsetting the door's snap upward.
                pos = destroyedDoor.transform.position;
                pos -= posTweener.to - posTweener.from;
                destroyedDoor.transform.position = pos;
                destroyedDoor.SetActive(true);
            }
        } else {
            // Without an explosion prefab the state change above still applies, but the
            // destroyed-door object is not shown.
            Debug.LogError("Door between rooms " + door.getRooms[0] + " and " + door.getRooms[1] + " was blown up, but the explosion prefab is missing!");
        }
    }

    void OnMouseEnter() {
    }

    void OnMouseExit() {
    }
}
