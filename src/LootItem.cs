/*
 * Represents one dropped item lying in the world: it owns the InventoryItem and its sprite, tracks
 * which Room holds it, and pins it to the floor once it stops moving. Awake sorts the child box
 * colliders, CreateItem fills in the item and sprite, and SetSpawnRoom registers the object with
 * its room and the collision system. While unsettled, each Update re-checks room membership, snaps
 * strays onto the nearest floor and settles the item once it rests on a floor collider. Settling
 * freezes physics and starts a coroutine that later adds the item tag and quality beam, through
 * which a click teleports the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LootItem : MonoBehaviour, IHoverable
{
    public SpriteRenderer spriteRenderer;
    public LineRenderer lineRenderer;

    /// <summary>
    /// Swapped onto the SpriteRenderer by CreateItem when the item is credits.
    /// </summary>
    public Material creditsMaterial;
    public GameObject sparkleEffect;

    public CollisionEntity collisionEntity;

    /// <summary>
    /// Seconds an item may sit still without touching a floor collider before Update forces it onto
    /// the floor; Start copies it into r_ForceToFloorTime, which is the value that counts down.
    /// </summary>
    public float ForceToFloorTime = 3.0f;
    /// <summary>
    /// A spinning item settles right away in Start, is exempt from the forced drop, and on its
    /// first Update shifts its parent object by its local offset.
    /// </summary>
    public bool isSpinningThing = false;
    /// <summary>
    /// Update switches this object off while the current room is dark and back on when it is not.
    /// </summary>
    public ParticleSystem nirppu;

    // Constants
    private const float beamTime = 0.25f;

    // Item stuff
    private InventoryItem inventoryItem;
    /// <summary>
    /// Set to null by Update once the item leaves the room's safe boundaries, which then makes
    /// IsItemInSafePosition fail and sends the item to PlaceOnFloor.
    /// </summary>
    private Room currentRoom;

    // Instantiated effects
    private GameObject sparkleInstance;
    /// <summary>
    /// Created by InstantiateParent and destroyed by DestroyObjects.
    /// </summary>
    private GameObject parentObject;

    private bool hasSpinOffsetBeenSet = false;

    // Stuff for animating beam upwards
    private bool instantiatingBeam = false;
    /// <summary>
    /// Beam animation state: Time.time when the beam began and the full height it grows to, read by
    /// ProcessBeam and OnPlatformMove.
    /// </summary>
    private float beamInstantiateStarted;
    private float beamHeight;

    // Links to other item related stuff
    private ItemTag itemTag;

    private bool stationary = false;
    private bool hasTouchedFloorCollider = false;
    private bool wasGeneratedByEvent = false;
    /// <summary>
    /// Set from outside; IsReadyToBePickedUp requires it along with an item tag.
    /// </summary>
    private bool isReadyToBeCollected = false;
    private bool hasSettled = false;
    private float r_ForceToFloorTime;
    /// <summary>
    /// Set only when the item settles on an elevator platform; OnDestroy and DestroyObjects both
    /// unsubscribe and null it, so whichever runs second skips the cleanup.
    /// </summary>
    private Platform elevatorPlatform;
    private Vector3 itemPosition;
    private bool isCredits = false;

    // Colliders
    BoxCollider actualCollider;
    private BoxCollider triggerCollider;

    public Outline outline;

    public InventoryItem item { get { return inventoryItem; } }
    public bool isStationary { get { return stationary; } }
    public bool touchedFloor { get { return hasTouchedFloorCollider; } }
    public bool generatedByEvent { get { return wasGeneratedByEvent; } }
    public bool readyToBeCollected { get { return isReadyToBeCollected; } set { isReadyToBeCollected = value; } }
    public Room room { get { return currentRoom; } }
    public bool credits { get { return isCredits; } }

    /// <summary>
    /// Hooks floor contact reporting, then splits the child box colliders by isTrigger; if several
    /// of one kind exist, the last one enumerated is kept.
    /// </summary>
    void Awake()
    {
        if (collisionEntity != null)
        {
            collisionEntity.OnTouchFloorCollider += OnFloorCollision;
        }

        BoxCollider[] colliders = GetComponentsInChildren<BoxCollider>();

        foreach (BoxCollider col in colliders)
        {
            if (col.isTrigger)
            {
                triggerCollider = col;
            }
            else
            {
                actualCollider = col;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // The countdown starts from the inspector value, so ForceToFloorTime itself stays
        // untouched.
        r_ForceToFloorTime = ForceToFloorTime;

        transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);

        InputHandler.instance.OnMouseClick += OnClickItem;

        if (isSpinningThing)
        {
            // OnItemSettle reads currentRoom, so a spinning item needs SetSpawnRoom to have run
            // before Start.
            OnItemSettle();
        }
    }

    void OnDestroy()
    {
        if (InputHandler.instance != null)
        {
            InputHandler.instance.OnMouseClick -= OnClickItem;
        }

        if(elevatorPlatform != null)
        {
            elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
            elevatorPlatform.OnMove -= OnPlatformMove;
            elevatorPlatform = null;
        }
    }

    /// <summary>
    /// Besides storing the room, gives the collision entity a random floor offset between 10% and
    /// 90% of the floor width at the item's position and tells ColliderHandler that the entity
    /// entered this room from none. Example: a floor from x 2 to x 12 has width 10, so the offset
    /// lands between 1 and 9.
    /// </summary>
    public void SetSpawnRoom(Room room)
    {
        currentRoom = room;

        if (collisionEntity != null)
        {
            float minX, maxX;
            Vector3 itemPos = transform.position;
            room.FloorBoundaries(itemPos.x, itemPos.y, false, out minX, out maxX);
            collisionEntity.floorOffset = UnityEngine.Random.Range(0.1f, 0.9f) * (maxX - minX);

            ColliderHandler.instance.OnEntityRoomChange(collisionEntity, null, room);
            collisionEntity.ForceUpdate();
        }

        if (isCredits)
        {
            // Credits are registered as money and also as loot below.
            currentRoom.RegisterMoney(this);
        }

        currentRoom.RegisterLoot(this);
    }

    /// <summary>
    /// Grows the beam end point from the item upwards with a quadratic ease: at 0.125 seconds
    /// progress is 0.5, so the beam shows 0.25 of beamHeight. After beamTime the full height is set
    /// and the animation stops.
    /// </summary>
    void ProcessBeam()
    {
        itemPosition = transform.position;

        Vector3 beamStart = itemPosition;

        float timeSinceStart = Time.time - beamInstantiateStarted;

        // finish the beam animation if enough time has passed
        if (timeSinceStart > beamTime)
        {
            lineRenderer.SetPosition(1, new Vector3(beamStart.x, beamStart.y + beamHeight, beamStart.z));
            instantiatingBeam = false;
        }
        else
        {
            float progress = timeSinceStart / beamTime;
            lineRenderer.SetPosition(1, new Vector3(beamStart.x, beamStart.y + beamHeight * progress * progress, beamStart.z));
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Runs once: the parent is moved back by the item's local position so the item keeps its
        // world position.
        if (isSpinningThing && !hasSpinOffsetBeenSet)
        {
            hasSpinOffsetBeenSet = true;
            if (parentObject != null)
            {
                parentObject.transform.position -= transform.localPosition;
            }
        }

        if (currentRoom != null)
        {
            if(nirppu.gameObject.activeInHierarchy && currentRoom.IsDark)
            {
                nirppu.gameObject.SetActive(false);
            }
            if (!nirppu.gameObject.activeInHierarchy && !currentRoom.IsDark)
            {
                nirppu.gameObject.SetActive(true);
            }
        }

        // A settled item only advances its beam animation; all the room and physics checks below
        // are for items still in motion.
        if (hasSettled) {
            if (instantiatingBeam) {
                ProcessBeam();
            }
            return;
        }

        Room prevRoom = currentRoom;
        Vector3 position = transform.position;

        // Check if our current room is null or if our position no longer is inside a room
        if (currentRoom != null) {
            // Only the raw safe boundaries are checked here; once currentRoom is null,
            // IsItemInSafePosition returns false and PlaceOnFloor settles the item in the nearest
            // room within the same frame.
            if (!currentRoom.safeBoundaries.Contains(position)) {
                currentRoom = null;
            }
        }
        // If our item has been placed outside the defined areas of its room, move the item
        if (!IsItemInSafePosition()) {
            PlaceOnFloor();
        }

        // Check if the item has stopped moving
        Vector3 vel = rigidbody.velocity;
        // Stationary is never cleared again in this class; both velocity axes must be below 0.1.
        if (Mathf.Abs(vel.x) < 0.1f && Mathf.Abs(vel.y) < 0.1f) {
            stationary = true;
        }
        // Try to force it down after some time of inactivity
        if (hasSettled == false && stationary && hasTouchedFloorCollider == false && !isSpinningThing) {
            r_ForceToFloorTime -= Time.deltaTime;

            if (r_ForceToFloorTime <= 0.0f) {
                PlaceOnFloor();
            }
        }

        // Item might have changed rooms, update our room registering
        if (prevRoom != currentRoom) {
            if (isCredits) {
                if (prevRoom != null) {
                    prevRoom.UnregisterMoney(this);
                }
                if (currentRoom != null) {
                    currentRoom.RegisterMoney(this);
                }
            }

            if (prevRoom != null) {
                prevRoom.UnregisterLoot(this);
            }
            if (currentRoom != null)
            {
                currentRoom.RegisterLoot(this);
            }
            ColliderHandler.instance.OnEntityRoomChange(collisionEntity, prevRoom, currentRoom);
        }

        // Fix the item to the floor
        if (hasSettled == false && stationary == true && hasTouchedFloorCollider == true)
        {
            if (currentRoom != null)
            {
                OnItemSettle();
            }
        }
    }

    /// <summary>
    /// Freezes the physics body, drops the solid collider and the floor collider, and fixes depth.
    /// The z value comes from the room's floor offset of the item's height above the floor, which
    /// uses the floor object's lowest y at that x when the room has one. On a full-size elevator
    /// platform the item is first moved to the closest platform position and then attached to the
    /// platform once.
    /// </summary>
    void OnItemSettle() {
        Vector3 position = transform.position;

        rigidbody.isKinematic = true;
        hasSettled = true;
        stationary = true;
        if (actualCollider != null)
        {
            actualCollider.enabled = false;
        }
        collisionEntity.RemoveFloorCollider();

        itemPosition = transform.position;
        ElevatorShaft shaft = currentRoom as ElevatorShaft;
        if (shaft != null && shaft.fullSizePlatform)
        {
            position = shaft.GetClosestPlatformPosition(position);
        }

        float height = currentRoom.FloorHeight(position.x, position.y, false);

        if (currentRoom.floor == null) {
            position.z = currentRoom.CalculateZFromFloorOffset(position.x, position.y - height, false);
        } else {
            position.z = currentRoom.CalculateZFromFloorOffset(position.x, position.y - currentRoom.floor.GetMinYforX(position.x, true), false);
        }
        transform.position = position;

        if(shaft != null && shaft.IsOnPlatform(transform.position) && elevatorPlatform == null)
        {
            elevatorPlatform = shaft.elevatorPlatform;
            elevatorPlatform.AddStaticObjectToPlatform(gameObject);
            elevatorPlatform.OnMove += OnPlatformMove;
        }

        // The tag and beam wait for the room to be seen.
        StartCoroutine(AddItemTagSometimeInTheFutureWhenThePlayerCanSeeThisItem());
    }

    IEnumerator AddItemTagSometimeInTheFutureWhenThePlayerCanSeeThisItem()
    {
        // Keeps waiting while the room's random event is unfinished, the room is unvisited and the
        // room is not outside; any one of these ending lets the item through.
        while (currentRoom.IsRandomEventCompleted() == false && (currentRoom.visited == false && currentRoom.type != RoomType.outside))
        {
            yield return null;
        }

        // The item may have been destroyed while waiting, so no tag is added for it.
        if(isDestroyed)
        {
            yield break;
        }

        ItemTagHandler.instance.AddNewItemTag(this);

        if (lineRenderer != null)
        {
            Vector3 start = transform.position;

            // The colour table holds 0 to 255 channel values, so dividing by 255 gives the 0 to 1
            // range used by the material.
            Color temp = ItemQualityColors.Colors[(int)item.actualQuality] / 255.0f;
            lineRenderer.material.SetColor("_TintColor", temp);

            lineRenderer.SetPosition(0, start);
            lineRenderer.SetPosition(1, start);
            instantiatingBeam = true;
            beamInstantiateStarted = Time.time;
            beamHeight = 0.175f;
            if (item.actualQuality > ItemQuality.common)
            {
                // Above common, the height grows exponentially with quality; for example, an enum
                // value of 3 adds 0.8 × (e^0.2 − 1) ≈ 0.177, giving about 0.352.
                beamHeight += 0.8f * (Mathf.Exp(0.1f * ((int)item.actualQuality - 1)) - 1);
            }
        }
    }

    /// <summary>
    /// For outside rooms the safe rectangle is enlarged by the wall thickness; since the Rect keeps
    /// its origin, it grows only towards xMax and yMax.
    /// </summary>
    private bool IsItemInSafePosition()
    {
        if (currentRoom == null)
        {
            return false;
        }

        if (currentRoom != null)
        {
            Rect safety = currentRoom.safeBoundaries;
            if (currentRoom as OutsideRoom)
            {
                safety.width += room.thicknessOfWalls;
                safety.height += room.thicknessOfWalls;
            }
            if (safety.Contains(transform.position) || IsItemOverOpenDoor())
            {
                return true;
            }
        }

        return false;
    }

    private bool IsItemOverOpenDoor()
    {
        if (currentRoom == null)
        {
            return false;
        }

        foreach (Door door in currentRoom.doors)
        {
            if (door.open)
            {
                Rect doorRect = door.ActualDoorwayRect;
                if (doorRect.Contains(transform.position))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Moves the item to the nearest room by distance, clamping its normalized floor position into
    /// 0 to 1 so it lands on the floor; for example, (1.3, -0.2) becomes (1, 0). It always ends by
    /// settling the item.
    /// </summary>
    void PlaceOnFloor()
    {
        Room prevRoom = currentRoom;
        currentRoom = MonoSingleton<IMap>.instance.GetClosestRoomByDistance(transform.position);
        Vector2 normalized = currentRoom.GetNormalizedFloorPosition(transform.position);

        normalized.x = Mathf.Clamp01(normalized.x);
        normalized.y = Mathf.Clamp01(normalized.y);

        Vector3 position = currentRoom.GetFloorPosition(normalized);

        transform.position = position;
        OnItemSettle();
    }

    /// <summary>
    /// Rolls a random item from the model with the given level and quality table, then sets it up
    /// through the overload below.
    /// </summary>
    public void CreateItem(string model, int itemLevel, QualityTable quality)
    {
        inventoryItem = InventoryManager.instance.CreateRandomFromModel(model, itemLevel, quality, true, true, true, true);
        CreateItem(inventoryItem);

        isCredits = inventoryItem.type == InventoryItem.Type.misc && ((InventoryMiscItem)inventoryItem).stats.miscType == MiscItemType.credits;
    }

    public void CreateItem(InventoryItem item)
    {
        // A null item leaves the current item, sprite and flags unchanged.
        if (item == null)
        {
            return;
        }

        inventoryItem = item;
        Sprite displaySprite = null;
        GameObject holdObj = null;

        switch (inventoryItem.type)
        {
            case InventoryItem.Type.weapon:
                // Weapons borrow the sprite of their held model, while the other types use their
                // icon.
                holdObj = WeaponModelManager.instance.GetModel(((InventoryWeaponItem)inventoryItem).model);
                if (holdObj != null)
                {
                    displaySprite = holdObj.GetComponent<SpriteRenderer>().sprite;
                }
                break;
            case InventoryItem.Type.misc:
                if (IconManager.instance != null)
                {
                    displaySprite = IconManager.instance.GetSprite(item.icon);
                }

                // Credits get their own material and no beam line.
                if (((InventoryMiscItem)inventoryItem).stats.miscType == MiscItemType.credits)
                {
                    GetComponent<SpriteRenderer>().material = creditsMaterial;
                    if (lineRenderer != null)
                    {
                        lineRenderer.enabled = false;
                    }
                }
                else if(((InventoryMiscItem)inventoryItem).stats.miscType == MiscItemType.abyssGem)
                {
                    // Dropping an abyss gem marks it on the game map, and the host also syncs that
                    // to the world.
                    GameMap map = MonoSingleton<IMap>.instance as GameMap;
                    if(map != null)
                    {
                        map.hasGemBeenDropped = true;
                        if (NetworkManager.instance.isHost)
                        {
                            HostSend.WorldSync.SetGemOnGround();
                        }
                    }
                }
                break;
            case InventoryItem.Type.tool:
                if (IconManager.instance != null)
                {
                    displaySprite = IconManager.instance.GetSprite(item.icon);
                }
                break;
            case InventoryItem.Type.helmet:
                if (IconManager.instance != null)
                {
                    displaySprite = IconManager.instance.GetSprite(item.icon);
                }
                break;
            case InventoryItem.Type.armour:
                if (IconManager.instance != null)
                {
                    displaySprite = IconManager.instance.GetSprite(item.icon);
                }
                break;
        }

        if (displaySprite != null)
        {
            spriteRenderer.sprite = displaySprite;
            // Configure collider to a reasonable size
            if (triggerCollider != null)
            {
                triggerCollider.center = displaySprite.bounds.center;
                Vector3 newSize = triggerCollider.size;
                newSize.x = spriteRenderer.bounds.size.x + 0.075f;
                newSize.y = spriteRenderer.bounds.size.y + 0.075f;
                triggerCollider.size = newSize;
            }
        }

        isCredits = inventoryItem.type == InventoryItem.Type.misc && ((InventoryMiscItem)inventoryItem).stats.miscType == MiscItemType.credits;
    }

    /// <summary>
    /// Only a true report sets the flag; false never clears it.
    /// </summary>
    public void OnFloorCollision(bool collision) {
        if (collision == true) {
            hasTouchedFloorCollider = true;
        }
    }

    /// <summary>
    /// Unregisters the item as both money and loot; without a current room, the room at the item's
    /// position is looked up instead.
    /// </summary>
    public void DestroyObjects() {
        if (elevatorPlatform != null) {
            elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
            elevatorPlatform.OnMove -= OnPlatformMove;
            elevatorPlatform = null;
        }
        if (collisionEntity != null) {
            collisionEntity.DestroyObjects();
        }
        if (currentRoom != null) {
            currentRoom.UnregisterMoney(this);
            currentRoom.UnregisterLoot(this);
        } else {
            Room room = MonoSingleton<IMap>.instance.GetRoom(transform.position);
            if (room != null) {
                room.UnregisterMoney(this);
                room.UnregisterLoot(this);
            }
        }
        if (parentObject != null) {
            Destroy(parentObject);
        }
    }

    /// <summary>
    /// The parent is placed at z -1 with the item at its origin; the first Update of a spinning
    /// item then offsets the parent.
    /// </summary>
    public void InstantiateParent(Vector3 position) {
        parentObject = new GameObject("Parent object for a loot container that spins around");
        parentObject.transform.position = new Vector3(position.x, position.y, -1);
        transform.parent = parentObject.transform;
        transform.localPosition = Vector3.zero;
    }

    void SetRendererTint(Color col) {
        if (spriteRenderer != null) {
            spriteRenderer.material.SetColor("_AdditiveColor", col);
        }
    }

    /// <summary>
    /// Marks the item as already resting on the floor with physics frozen, so the next Update
    /// settles it as soon as it has a room.
    /// </summary>
    public void SetGeneratedByEvent() {
        wasGeneratedByEvent = true;
        stationary = true;
        hasTouchedFloorCollider = true;
        rigidbody.isKinematic = true;
    }

    /// <summary>
    /// Redraws the whole beam from the item's moved position at its final height.
    /// </summary>
    private void OnPlatformMove(Vector3 offset)
    {
        itemPosition = transform.position;

        if (lineRenderer != null)
        {
            lineRenderer.SetPosition(0, itemPosition);
            lineRenderer.SetPosition(1, new Vector3(itemPosition.x, itemPosition.y + beamHeight, itemPosition.z));
        }
    }

    public HoveredObjectType hoverObjectType
    {
        get { return HoveredObjectType.lootItem; }
    }

    public Collider hoverCollider
    {
        get { return triggerCollider; }
    }

    public int hoverPriority { get { return 0; } }

    void OnMouseEnter() {
    }

    void OnMouseExit() {
    }

    /// <summary>
    /// Ignores the frame in which the left button is released, and acts only when CombatUI reports
    /// this item as hovered and it can be picked up; a tag already being destroyed is not
    /// teleported again.
    /// </summary>
    void OnClickItem() {
        if (Input.GetMouseButtonUp(0)) {
            return;
        }

        if (CombatUI.instance.hoveredLoot == this) {
            if (IsReadyToBePickedUp()) {
                if (!itemTag.toBeDestroyed) {
                    itemTag.TeleportItemToShipInventory();
                }
                OnMouseExit();
            }
        }
    }

    public bool IsReadyToBePickedUp()
    {
        return itemTag != null && readyToBeCollected && !isDestroyed;
    }

    public void SetItemTag(ItemTag tag)
    {
        itemTag = tag;
    }

    public bool destroyed { get { return isDestroyed; } }
    bool isDestroyed = false;
    /// <summary>
    /// Sets isDestroyed first so the tag coroutine and pickup checks stop, clears the quest item's
    /// link, plays the teleport effect and sound, and hides the tag at once while deleting its
    /// object after the same 0.2 second delay as the item.
    /// </summary>
    public void CreateEffectAndDestroyItem() {
        isDestroyed = true;

        InventoryQuestMiscItem questItem = inventoryItem as InventoryQuestMiscItem;
        if (questItem != null) {
            questItem.SetLootItem(null);
        }

        Vector3 pos = transform.position;
        Instantiate(EffectContainer.instance.itemTeleportPrefab, pos, Quaternion.identity);
        AudioHandler.instance.PlaySoundFromPosition(pos, CombatSound.itemTransport);

        LootHandler.instance.lootableItems.Remove(this);
        if (itemTag != null) {
            ItemTagHandler.instance.RemoveTag(itemTag);
            Destroy(itemTag.goInstance, 0.2f);
            itemTag.label.alpha = 0;
            itemTag.line.enabled = false;
        }

        DestroyObjects();
        Destroy(gameObject, 0.2f);
    }
}
