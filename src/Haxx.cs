/*
 * Debug helper whose Update hotkeys only run in the editor while the static Enabled flag is on.
 * The hotkeys toggle global gameplay flags, damage or re-arm the landing party, shake the camera,
 * and spawn loot at the cursor. A single shared component is reached through the lazy instance
 * property, which finds one in the scene or builds it from a Resources prefab and caches it in
 * myInstance. The loot paths in Update and both SpawnLootAtMousePos overloads end the same way: a
 * list of rolled items is handed to the room loot container's sequencing coroutine at the cursor's
 * world position, tied to the nearest room. State kept between frames is the L-key overlay, whose
 * bounds arrive through OnMyCoolEvent, and the Control-held hover pair.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class Haxx : MonoBehaviour
{
    /// <summary>
    /// Master switch checked right after the editor check; while false, Update handles no hotkey.
    /// It is static, so every Haxx reads the same value.
    /// </summary>
    public static bool Enabled = false;

    public static bool LoadEmptyScene;

    public bool LimitDebugDrawToLandingParty = true;

    /// <summary>
    /// Overlay shown while L is held. Update builds it only when the field reads null and destroys
    /// it once L is released, so holding L does not stack copies.
    /// </summary>
    public GameObject DebugRect;

    /// <summary>
    /// Bounds the overlay is built from; assigned only through OnMyCoolEvent.
    /// </summary>
    private Rect debugBoundsRect;

    /// <summary>
    /// Entity that was hovered on the previous Control-held frame; compared with currentHoverTarget
    /// to detect a change of target.
    /// </summary>
    private GameEntity previousHoverTarget;

    private GameEntity currentHoverTarget;

    public bool DrawRoomBounds;

    public bool DrawRoomSafeBounds;

    public bool DrawRoomFloorBounds;

    public bool AlternateRoomBoundsColors;

    public bool DrawDoorBounds;

    public bool DrawRoomFloorLimitedBounds;

    [Range(0, 0.5f)]
    public float RoomLimitedXWidth = 0.1f;

    public bool DrawNavGrid;

    public bool DrawNavGridRect;

    public Vector2 navGridNodeDimensions;

    /// <summary>
    /// Returns the cached component, otherwise adopts any Haxx already in the scene, otherwise
    /// instantiates the Haxx prefab from Resources and takes its component. The cache is replaced
    /// only when it reads as null, so a destroyed instance is found or rebuilt again on the next
    /// access.
    /// </summary>
    public static Haxx instance
    {
        get
        {
            if (myInstance == null)
            {
                Haxx haxx = FindObjectOfType<Haxx>();
                if (haxx != null)
                {
                    myInstance = haxx;
                    return myInstance;
                }
                // Fallback when no Haxx exists in the scene; it needs a Resources prefab named
                // Haxx that carries this component, or GetComponent leaves the cache null.
                GameObject gameObject = Instantiate(
                    Resources.Load<GameObject>("Haxx")) as GameObject;
                gameObject.name = "Haxx";
                myInstance = gameObject.GetComponent<Haxx>();
            }
            return myInstance;
        }
    }

    void Start()
    {
    }

    void Update()
    {
        // Each hotkey below acts on key release (GetKeyUp), so one press fires once rather than
        // every frame it is held.
        if (!Application.isEditor)
        {
            return;
        }
        if (!Enabled)
        {
            return;
        }
        if (Input.GetKeyUp(KeyCode.PageUp))
        {
            GameEntity.PoolBullets = !GameEntity.PoolBullets;
            Debug.Log(string.Concat("Bullet pooling is now ",
                GameEntity.PoolBullets ? "ENABLED" : "DISABLED"));
        }
        if (Input.GetKeyUp(KeyCode.Delete))
        {
            // Deals 1 physical damage to each member of the local landing party, using the
            // character as its own source and its current weapon.
            foreach (Character character in
                MonoSingleton<LandingPartyHandler>.instance.party.members)
            {
                character.OnDamage(character, character.weapon,
                    1f, DamageType.physical, false, true);
            }
        }
        if (Input.GetKeyUp(KeyCode.Insert))
        {
            // The first argument is random between 0.1 and 2; the second is fixed at 0.5.
            LandingPartyCamera.instance.ShakeCamera(
                Random.Range(0.1f, 2f), 0.5f);
        }
        if (Input.GetKeyUp(KeyCode.PageDown))
        {
            Projectile.FixFakeGravityArcs = !Projectile.FixFakeGravityArcs;
            Debug.Log("Projectile fake gravity arc fixing now set to " +
                Projectile.FixFakeGravityArcs);
        }
        // Keypad plus and minus step the selected character forward or backward through the ranged
        // weapon templates.
        if (Input.GetKeyUp(KeyCode.KeypadPlus))
        {
            ChangeSelectedCharacterWeapon(true);
        }
        if (Input.GetKeyUp(KeyCode.KeypadMinus))
        {
            ChangeSelectedCharacterWeapon(false);
        }
        if (Input.GetKeyUp(KeyCode.Keypad1))
        {
            // Flips DPI scaling on the control UI and reports the new value both in the in-game
            // chat and the log.
            LandingPartyControlUI.instance.scaleByDPI =
                !LandingPartyControlUI.instance.scaleByDPI;
            string text = string.Format("Set scaleByDPI to {0}",
                LandingPartyControlUI.instance.scaleByDPI);
            MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, text);
            Debug.Log(text);
        }
        // While the right button is held, every frame logs the name of each collider under the
        // cursor and draws a short diagonal ray at the cursor's world point in the Scene view.
        if (Input.GetMouseButton(1))
        {
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Debug.DrawRay(mouseWorldPos, Vector3.right + Vector3.up);
            foreach (RaycastHit raycastHit in Physics.RaycastAll(ray))
            {
                Debug.Log(raycastHit.collider.gameObject.name);
            }
            // Keypad Enter during a right-button hold rolls one item at crew level, of a random
            // type among armour, helmet, tool and weapon, limited to loot that can be equipped,
            // and drops it at the cursor.
            if (Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                List<InventoryItem> spawnItems = new List<InventoryItem>();
                for (int j = 0; j < 1; j++)
                {
                    List<InventoryItem.Type> itemTypes =
                        new List<InventoryItem.Type>();
                    itemTypes.Add(InventoryItem.Type.armour);
                    itemTypes.Add(InventoryItem.Type.helmet);
                    itemTypes.Add(InventoryItem.Type.tool);
                    itemTypes.Add(InventoryItem.Type.weapon);
                    InventoryItem.Type type =
                        itemTypes.GetRandom<InventoryItem.Type>(false);
                    InventoryItem inventoryItem = Singleton<InventoryManager>
                        .instance.CreateRandom(type,
                        Singleton<CrewManager>.instance.GetCrewLevel(),
                        (Loot lool) => lool.canBeEquipped, null, null, false,
                        true, true, true);
                    // A null roll is skipped, so the spawn coroutine can receive an empty list.
                    if (inventoryItem != null)
                    {
                        spawnItems.Add(inventoryItem);
                    }
                }
                Room closestRoomByDistance = MonoSingleton<IMap>.instance
                    .GetClosestRoomByDistance(mouseWorldPos);
                StartCoroutine(RoomLootContainer.SpawnLootInSequence(null,
                    spawnItems, mouseWorldPos, closestRoomByDistance, 0f));
            }
        }
        // L is ignored while the chat window has focus, so typing an L in chat does not show the
        // overlay; a missing chat window counts as unfocused.
        if (Input.GetKey(KeyCode.L) &&
            (MonoSingletonMultiScene<ChatWindow>.instance == null ||
            !MonoSingletonMultiScene<ChatWindow>.instance.HasFocus()))
        {
            if (DebugRect == null)
            {
                DebugRect = Utils.InstantiateDebugRectangle(debugBoundsRect,
                    new Color(1f, 1f, 1f, 0.5f), "Debug rect for the screen", 0f);
            }
        }
        else if (DebugRect != null)
        {
            Destroy(DebugRect);
        }
        // Holding Left Control follows the entity CombatUI reports under the cursor and calls
        // OnMouseOut for the old target and OnMouseHover for the new one, but only on the frame it
        // changes. Releasing Control freezes the pair as it was.
        if (Input.GetKey(KeyCode.LeftControl))
        {
            previousHoverTarget = currentHoverTarget;
            currentHoverTarget = MonoSingleton<CombatUI>.instance.hoveredEntity;
            if (previousHoverTarget != currentHoverTarget)
            {
                currentHoverTarget = MonoSingleton<CombatUI>.instance.hoveredEntity;
                if (previousHoverTarget != null)
                {
                    OnMouseOut(previousHoverTarget);
                }
                if (currentHoverTarget != null)
                {
                    OnMouseHover(currentHoverTarget);
                }
            }
        }
    }

    /// <summary>
    /// Rolls every weapon template at the character's level and keeps the non-melee ones in
    /// template order. It then finds the current weapon by base name and swaps to the next or
    /// previous entry, wrapping at both ends. Example with ranged A, B, C and current C: increase
    /// gives A, decrease gives B. If no entry matches the base name, for instance a melee weapon,
    /// the first ranged entry is used. Nothing happens without a selected character.
    /// </summary>
    public void ChangeSelectedCharacterWeapon(bool increase = true)
    {
        Character character = MonoSingleton<CombatUI>.instance.selectedCharacter;
        if (character != null)
        {
            List<InventoryWeaponItem> rangedWeapons = new List<InventoryWeaponItem>();
            List<Loot> templates = MonoSingletonMultiScene<LootHandler>
                .instance.GetTemplates((Loot x) => x.type == LootType.weapon);
            foreach (Loot loot in templates)
            {
                // Each template is rolled fresh, so stats differ on every call; only the base name
                // is used to locate the current position.
                InventoryItem inventoryItem = Singleton<InventoryManager>
                    .instance.CreateRandomFromModel(loot.lootName,
                    character.stats.level, null, true, true, true, true);
                InventoryWeaponItem inventoryWeaponItem =
                    inventoryItem as InventoryWeaponItem;
                if (inventoryWeaponItem.baseStats.weaponType !=
                    WeaponItem.Type.melee)
                {
                    rangedWeapons.Add(inventoryWeaponItem);
                }
            }
            // The base name is read before the weapon is destroyed because it is the key for
            // finding the current position in the ranged list.
            string baseName = character.weapon.actualStats.baseName;
            character.DestroyCurrentWeapon();
            InventoryWeaponItem newWeaponItem = null;
            // Scanning continues after a match, so when several entries share the base name the
            // last one decides the neighbour.
            for (int j = 0; j < rangedWeapons.Count; j++)
            {
                if (rangedWeapons[j].baseName == baseName)
                {
                    if (increase)
                    {
                        if (j == rangedWeapons.Count - 1)
                        {
                            newWeaponItem = rangedWeapons[0];
                        }
                        else
                        {
                            newWeaponItem = rangedWeapons[j + 1];
                        }
                    }
                    else if (j == 0)
                    {
                        newWeaponItem = rangedWeapons[rangedWeapons.Count - 1];
                    }
                    else
                    {
                        newWeaponItem = rangedWeapons[j - 1];
                    }
                }
            }
            if (newWeaponItem == null)
            {
                newWeaponItem = rangedWeapons[0];
            }
            // The new weapon is added and then made current; the old one was already removed
            // above.
            Weapon weapon = character.AddWeapon(newWeaponItem);
            character.SetCurrentWeapon(weapon);
            Debug.Log("Set character's new weapon to " + newWeaponItem.baseName);
        }
    }

    /// <summary>
    /// True when the descendant is the base type itself or derives from it; IsSubclassOf alone
    /// returns false for the same type.
    /// </summary>
    private bool IsSameOrSubclass(System.Type potentialBase,
        System.Type potentialDescendant)
    {
        return potentialDescendant.IsSubclassOf(potentialBase)
            || potentialDescendant == potentialBase;
    }

    /// <summary>
    /// Acts only in combat mode. A null type means InventoryItem, and numTypes means one of armour,
    /// helmet, tool or weapon chosen at random. Templates of that loot type are rolled in order at
    /// crew level. Up to amount rolls are kept whose exact runtime type equals the requested class;
    /// requesting InventoryItem accepts any roll.
    /// </summary>
    public void SpawnLootAtMousePos(System.Type inventoryItemType = null,
        InventoryItem.Type type = InventoryItem.Type.numTypes,
        int amount = 1, bool allqualities = false)
    {
        if (MonoSingletonMultiScene<GameManager>.instance.scene !=
            GameManager.Scene.combatMode)
        {
            return;
        }
        if (inventoryItemType == null)
        {
            inventoryItemType = typeof(InventoryItem);
        }
        // Rejects classes outside the InventoryItem hierarchy. A subclass is later matched by
        // exact runtime type, so rolls of deeper subclasses are not accepted.
        if (!this.IsSameOrSubclass(typeof(InventoryItem),
            inventoryItemType))
        {
            return;
        }
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        List<InventoryItem> spawnItems = new List<InventoryItem>();
        if (type == InventoryItem.Type.numTypes)
        {
            List<InventoryItem.Type> itemTypes = new List<InventoryItem.Type>();
            itemTypes.Add(InventoryItem.Type.armour);
            itemTypes.Add(InventoryItem.Type.helmet);
            itemTypes.Add(InventoryItem.Type.tool);
            itemTypes.Add(InventoryItem.Type.weapon);
            type = itemTypes.GetRandom<InventoryItem.Type>(false);
        }
        // Casts InventoryItem.Type straight to LootType, so the two enums' numeric values must
        // line up.
        List<Loot> templates = MonoSingletonMultiScene<LootHandler>
            .instance.GetTemplates((Loot x) => x.type == (LootType)type);
        foreach (Loot loot in templates)
        {
            if (allqualities)
            {
                // Nine rolls, one per ItemQuality value 0 through 8, for the first template only.
                // The break then ends the template loop, so amount and the class filter are not
                // applied.
                for (int j = 0; j < 9; j++)
                {
                    InventoryItem item = Singleton<InventoryManager>.instance.CreateRandomFromModel(loot.lootName,
                        Singleton<CrewManager>.instance.GetCrewLevel(),
                        new QualityTable((ItemQuality)j), true, true, true, true);
                    spawnItems.Add(item);
                }
                break;
            }
            InventoryItem inventoryItem = Singleton<InventoryManager>
                .instance.CreateRandomFromModel(loot.lootName,
                Singleton<CrewManager>.instance.GetCrewLevel(),
                null, true, true, true, true);
            if (inventoryItem != null &&
                (inventoryItemType == typeof(InventoryItem) ||
                inventoryItem.GetType() == inventoryItemType))
            {
                // Once amount items are held, the next accepted roll ends the loop. With amount 2,
                // the first two matching rolls are kept and the third stops the scan.
                if (spawnItems.Count < amount)
                {
                    spawnItems.Add(inventoryItem);
                }
                else
                {
                    break;
                }
            }
        }
        // Items are tied to the room nearest the cursor. The coroutine runs on this component, so
        // it stops if this object is disabled or destroyed.
        Room closestRoomByDistance = MonoSingleton<IMap>
            .instance.GetClosestRoomByDistance(mouseWorldPos);
        StartCoroutine(RoomLootContainer.SpawnLootInSequence(null,
            spawnItems, mouseWorldPos, closestRoomByDistance, 0f));
    }

    /// <summary>
    /// Named-template version of the method above: it returns outside combat mode or when no
    /// template has that name. With allqualities it rolls one item per quality 0 through 8.
    /// Otherwise it rolls once and adds that one item object amount times.
    /// </summary>
    public void SpawnLootAtMousePos(string lootName,
        int amount = 1, bool allqualities = false)
    {
        if (MonoSingletonMultiScene<GameManager>.instance.scene !=
            GameManager.Scene.combatMode)
        {
            return;
        }
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        List<InventoryItem> spawnItems = new List<InventoryItem>();
        Loot itemTemplate = MonoSingletonMultiScene<LootHandler>.instance
            .GetItemTemplate(lootName);
        if (itemTemplate == null)
        {
            return;
        }
        if (allqualities)
        {
            for (int j = 0; j < 9; j++)
            {
                InventoryItem item = Singleton<InventoryManager>
                    .instance.CreateRandomFromModel(itemTemplate.lootName,
                    Singleton<CrewManager>.instance.GetCrewLevel(),
                    new QualityTable((ItemQuality)j), true, true, true, true);
                spawnItems.Add(item);
            }
        }
        else
        {
            InventoryItem inventoryItem = Singleton<InventoryManager>
                .instance.CreateRandomFromModel(itemTemplate.lootName,
                Singleton<CrewManager>.instance.GetCrewLevel(), null,
                true, true, true, true);
            if (inventoryItem != null)
            {
                for (int j = 0; j < amount; j++)
                {
                    spawnItems.Add(inventoryItem);
                }
            }
        }
        Room closestRoomByDistance = MonoSingleton<IMap>
            .instance.GetClosestRoomByDistance(mouseWorldPos);
        StartCoroutine(RoomLootContainer.SpawnLootInSequence(null,
            spawnItems, mouseWorldPos, closestRoomByDistance, 0f));
    }

    public void OnMouseOut(GameEntity target)
    {
        Debug.Log("OnMouseOut " + target.name);
    }

    /// <summary>
    /// Tints currentHoverTarget rather than the argument; Update has set both to the same entity
    /// before calling this.
    /// </summary>
    public void OnMouseHover(GameEntity target)
    {
        Debug.Log("OnMouseHover " + target.name);
        currentHoverTarget.tintEntity.ApplyTintOverTime(Color.green, 0.5f, true, 1f);
    }

    private void Teleport(GameEntity target, bool teleportIn)
    {
        target.Teleport(teleportIn, false, false, true, true);
    }

    /// <summary>
    /// Cache behind the instance property.
    /// </summary>
    private static Haxx myInstance;

    /// <summary>
    /// Stores the bounds for the L-key overlay. An overlay already on screen keeps its old bounds
    /// until it is destroyed and rebuilt.
    /// </summary>
    public void OnMyCoolEvent(Rect rect)
    {
        debugBoundsRect = rect;
    }
}
