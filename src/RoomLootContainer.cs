/*
 * Runs a lootable room container: loot is rolled into per-player lists, the container opens when
 * its room control is used, and the items are thrown out of the spawn point one at a time after a
 * delay. SetRoom must come before Start and GenerateLoot, and so must SetSeed,
 * SetOverrideLootCount or MarkAsAsyncContainer when they are used. For ordinary containers, the
 * host or a single-player game rolls and spawns the loot, and the host relays openings and remote
 * players' items. Async containers are rolled, opened and spawned by each machine for its own
 * player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoomLootContainer : MonoBehaviour, IHoverable
{
    [HideInInspector]
    public bool ScaledLevel;
    /// <summary>
    /// When set, a use only clears tutorial pointers; the container neither opens nor relays.
    /// </summary>
    [HideInInspector]
    public bool LockedByEvent;

    #region Editor Properties
    public RoomControl roomControl;
    public string lootTable;
    public Transform lootSpawn;
    public float lootSpawnDelay;
    public Animator openingAnimator;
    public CombatSound openingSound = CombatSound.none;
    #endregion

    #region Properties
    protected bool hasBeenOpened = false;
    public bool opened { get { return hasBeenOpened; } }
    
    private bool generatedByAnEvent = false;
    public bool generatedByEvent { get { return generatedByAnEvent; } }
    
    /// <summary>
    /// One list per player. The host's ordinary path indexes it by peer-list order, and other paths
    /// read index 0. It stays null on clients of ordinary containers.
    /// </summary>
    private List<DroppedLootContainer>[] loot;
    
    /// <summary>
    /// Time.time at which Update spawns the loot. Zero means nothing is pending, and
    /// InstantiateLoot clears it first so the spawn fires once.
    /// </summary>
    private float spawnLoot = 0;
    
    private Room lootSpawnRoom;
    public Room room { get { return lootSpawnRoom; } }
    
    private byte containerID;
    public byte id { get { return containerID; } }
    
    private int modelIndex;
    public int model { get { return modelIndex; } }
    
    private int containerSeed;
    public int seed { get { return containerSeed; } }
    
    private bool containerSeedSet;
    
    private int overrideLootCount;
    /// <summary>
    /// Zero means no override, in which case loot must already have been generated.
    /// </summary>
    public int lootCount { get { return overrideLootCount != 0 ? overrideLootCount : loot[0].Count; } }
    
    private bool isAsyncLootContainer;
    public bool isAsyncContainer { get { return isAsyncLootContainer; } }
    #endregion

    #region IHoverable implementation
    public HoveredObjectType hoverObjectType { get { return HoveredObjectType.lootContainer; } }
    public Collider hoverCollider { get { return ((IHoverable)roomControl).hoverCollider; } }
    public int hoverPriority { get { return 0; } }
    #endregion

    #region Unity Callbacks
    void Start()
    {
        if (roomControl == null) 
            roomControl = GetComponent<RoomControl>();

        roomControl.CanBeUsed = new System.Func<bool>(CanBeOpened);

        // The container is marked on the minimap only when the room's random event is done and it
        // is still unopened. Containers already opened are shown open silently.
        if (lootSpawnRoom.IsRandomEventCompleted() && !hasBeenOpened)
            CombatMiniMap.instance.CreateMarker(gameObject, Color.white, CombatMiniMapMarker.MarkerType.lootContainer);

        if (hasBeenOpened)
        {
            SetAsOpened();
        }
    }
    void Update()
    {
        if (spawnLoot != 0 && Time.time > spawnLoot)
            InstantiateLoot();
    }
    #endregion

    /// <summary>
    /// Each per-player list gets its own random equippable template of this type whose minimum item
    /// level is within the map target's danger level. Loot must already be generated. A missing
    /// template is logged and that list gets nothing.
    /// </summary>
    public void AddItemToLoot(InventoryItem.Type itemType, QualityTable qualityTable)
    {
        foreach (List<DroppedLootContainer> droppedContainers in loot)
        {
            Loot lootTemplate = LootHandler.instance.GetRandomTemplate(itemType, x => {
                    return x.minILvl <= ((GameMap)MonoSingleton<IMap>.instance).mapTarget.dangerLevel && x.canBeEquipped;
                }
            );

            if (lootTemplate != null)
            {
                droppedContainers.Add(new DroppedLootContainer(lootTemplate, ((GameMap)MonoSingleton<IMap>.instance).mapTarget.dangerLevel, qualityTable));
            }
            else
            {
                Debug.LogError("Can't add item to the loot (template not found)");
            }
        }
    }

    /// <summary>
    /// Seeded from SetSeed when it was called, inside a BeginRandom/EndRandom bracket.
    /// </summary>
    public void GenerateLoot(string lootTableName)
    {
        if (containerSeedSet)
            Utils.BeginRandom(containerSeed);
        else
            Utils.BeginRandom();

        // Clients of ordinary containers roll nothing, because the host rolls for them. An empty
        // name falls back to the lootTable field.
        if (!NetworkManager.instance.isClient || isAsyncContainer)
        {
            if (string.IsNullOrEmpty(lootTableName))
                lootTableName = lootTable;

            // Async rolls use only the local crew's levels; other rolls use all crew levels plus
            // the settings' quality modifier.
            if (isAsyncContainer)
                loot = LootTableHandler.instance.GetRandomLoot(lootTableName, LandingPartyHandler.instance.GetLocalCrewMemberLevels(), overrideLootCount);
            else
                loot = LootTableHandler.instance.GetRandomLoot(lootTableName, LandingPartyHandler.instance.GetCrewMemberLevels(), overrideLootCount, -1, SettingsManager.instance.GetQualityTableModifier());
        }

        Utils.EndRandom();
    }
    
    public void OnUseRoomControl(RoomControlEventArgs args)
    {
        if (GameManager.instance.currentlyInTutorialGalaxy)
        {
            PointyArrowSystem.instance.ClearPointers();
        }

        if (LockedByEvent)
        {
            return;
        }

        var entity = (GameEntity)args.entity;
        bool host = NetworkManager.instance.isHost;

        //this condition depends on the container type...
        if (isAsyncContainer)
        {
            // On async containers only characters count. A character owned by another player never
            // opens this machine's copy; the host only relays that opening.
            var character = entity as Character;
            if (character == null)
                return;

            if (!character.IsOwnedByLocalPlayer())
            {
                if (host)
                {
                    HostSend.WorldSync.OpenLootContainer(entity, this);
                }

                return;
            }
        }
        else
        {
            // The host relays every use, even repeats after opening, because this comes before the
            // opened check.
            if (host)
            {
                HostSend.WorldSync.OpenLootContainer(entity, this);
            }
        }

        if (hasBeenOpened)
        {
            return;
        }

        hasBeenOpened = true;

        // The fixed close sound plays together with the opening sound, and only when an opening
        // sound is set.
        if (openingSound != CombatSound.none)
        {
            AudioHandler.instance.PlaySoundFromPosition(transform.position, openingSound);
            AudioHandler.instance.PlaySoundFromPosition(transform.position, CombatSound.turtle_bot_close);
        }
            
        if (openingAnimator != null)
        {
            openingAnimator.enabled = true;
            openingAnimator.SetTrigger("open");
        }
        
        DisableColliders();

        CombatUI.instance.OnCursorLeave(this.gameObject, false);
        
        // Clients of ordinary containers receive their items from the host.
        if(NetworkManager.instance.isClient && !isAsyncContainer)
            return;
        
        //only spawn loot on hosts, or singleplayer games
        spawnLoot = Time.time + lootSpawnDelay;
    }

    /// <summary>
    /// Shows the open state without sound, loot or marker, for containers already opened on the
    /// map. A zero-length cross-fade switches to the open state, and any RoomHatch on this object
    /// is forced open.
    /// </summary>
    public void SetAsOpened()
    {
        hasBeenOpened = true;
        
        if (openingAnimator != null)
        {
            openingAnimator.enabled = true;
            //use CrossFade rather than trigger
            openingAnimator.CrossFade("open", 0);
        }
        
        RoomHatch roomHatch = GetComponent<RoomHatch>();
        if (roomHatch)
        {
            roomHatch.ForceOpenHatch();
        }
        
        DisableColliders();
    }
    
    /// <summary>
    /// Host copies of ordinary containers spawn one list per player in peer-list order, so loot
    /// needs at least as many lists as there are players. Single-player games and async containers
    /// spawn list 0 locally. An empty first list spawns nothing.
    /// </summary>
    void InstantiateLoot()
    {
        spawnLoot = 0;

        if(NetworkManager.instance.isClient&&!isAsyncContainer)
            return;

        if (loot == null || loot[0].Count == 0) return;

        //host spawns loot for every player
        if (NetworkManager.instance.isHost && !isAsyncContainer)
        {
            int playerIndex = 0;
            foreach (NetPlayer player in NetworkManager.instance.peer.playerList)
            {
                List<InventoryItem> itemList = LootTableHandler.instance.GenerateLoot(loot[playerIndex++], false);
                




                // The local player's items drop here after 0.5 s; remote players are sent their
                // list to spawn.
                if(player.local)
                    StartCoroutine(SpawnLootInSequence(this, itemList, lootSpawn.position, lootSpawnRoom, 0.5f));
                else
                    HostSend.WorldSync.SpawnLootInSequence(player, itemList, lootSpawn.position, 0.5f);
            }
        }
        //this is done locally for the local player.
        else
        {
            List<InventoryItem> itemList = LootTableHandler.instance.GenerateLoot(loot[0], false);
            StartCoroutine(SpawnLootInSequence(this, itemList, lootSpawn.position, lootSpawnRoom, 0.5f));
        }
    }
    
    /// <summary>
    /// Same branching as InstantiateLoot, but only the first item of each list becomes a spinning
    /// pickup here. Remote players are sent their whole list.
    /// </summary>
    void InstantiateSpinningLoot()
    {
        if(NetworkManager.instance.isClient&&!isAsyncContainer)
            return;
        
        if (loot == null || loot[0].Count == 0)
            return;
        
        if (NetworkManager.instance.isHost && !isAsyncContainer)
        {
            int lootIndex = 0;
            foreach (NetPlayer player in NetworkManager.instance.peer.playerList)
            {
				int adjustedLevel = this.ScaledLevel ? Mathf.Min(CrewManager.instance.GetCrewLevel(), lootSpawnRoom.randomEvent.eventLevel + 2) : lootSpawnRoom.randomEvent.eventLevel; 
                List<InventoryItem> itemList = LootTableHandler.instance.GenerateLoot(loot[lootIndex++], false);




                
                if(player.local)
                    SpawnSpinningLootItem(itemList[0]);
                else
                    HostSend.WorldSync.SpawnSpinningLootItem(player, itemList, this);
            }
        }
        else
        {
            List<InventoryItem> itemList = LootTableHandler.instance.GenerateLoot(loot[0], false);

            if(itemList.Count!=0)
                SpawnSpinningLootItem(itemList[0]);
        }
    }
    
    public void SpawnSpinningLootItem(InventoryItem item)
    {
        GameObject lootObj = (GameObject)GameObject.Instantiate(WeaponModelManager.instance.spinningLootPrefab, lootSpawn.position, Quaternion.identity);
        lootObj.transform.parent = this.transform;
        LootItem lootItem = lootObj.GetComponent<LootItem>();
        lootItem.CreateItem(item);
        LootHandler.instance.lootableItems.Add(lootItem);
    }

    /// <summary>
    /// Waits for the delay, then adds each item to the InitGame totals and spawns it as a physics
    /// pickup, with items 0.15 to 0.35 s apart.
    /// </summary>
    public static IEnumerator SpawnLootInSequence(RoomLootContainer container, List<InventoryItem> itemList, Vector3 position, Room spawnRoom, float delay = 0f)
    {
        float timeSinceStartup = 0f;
        float timeInterval = 0f;

        yield return new WaitForSeconds(delay);

        foreach (var item in itemList)
        {
            if(item.type!=InventoryItem.Type.misc)
            {
                InitGame.itemsLooted[item.actualQuality] += 1;
                InitGame.totalMatterFromDisintegration += item.MatterReceivedFromDisintegration();
                // Epic or better adds (itemLevel + (quality + 1) / 2) * 9 with integer halving.
                // For example, itemLevel 10 and quality value 4 give (10 + 2) * 9 = 108.
                if((int)item.actualQuality>=(int)ItemQuality.epic)
                    InitGame.totalRPCost += (int)((item.itemLevel + ((int)(item.actualQuality + 1)) / 2) * 9.0f);
            }
            else if(item.type == InventoryItem.Type.misc)
            {
                if(((InventoryMiscItem)item).stats.miscType == MiscItemType.credits)
                {
                    InitGame.totalCreditsLooted += ((CreditsMiscItem)((InventoryMiscItem)item).stats).creditsBaseAmount;
                }
                else if(((InventoryMiscItem)item).stats.miscType == MiscItemType.alienItem)
                {
                    InitGame.totalRPLooted += ((AlienMiscItem)((InventoryMiscItem)item).stats).baseResearchPoints;
                }
                else if(((InventoryMiscItem)item).stats.miscType == MiscItemType.fuelPacket)
                {
                    InitGame.totalFuelLooted += ((FuelPacketMiscItem)((InventoryFuelPacketMiscItem)(InventoryMiscItem)item).stats).baseFuelAmount;
                }
                else if(((InventoryMiscItem)item).stats.miscType == MiscItemType.matterPacket)
                {
                    InitGame.totalMatterLooted += ((MatterPacketMiscItem)((InventoryMatterPacketMiscItem)(InventoryMiscItem)item).stats).baseMatterAmount;
                }
            }
            
            item.unidentified = true;
            // The target accumulates from the coroutine's start, so frame-length overshoot doesn't
            // add up across items. The do-while yields at least one frame per item.
            timeInterval += Random.Range(0.15f, 0.35f);
            
            do
            {
                timeSinceStartup += Time.deltaTime;
                yield return null;
            }
            while (timeInterval > timeSinceStartup);

            InventoryQuestMiscItem questItem = item as InventoryQuestMiscItem;
            // A quest collectible missing from its handler's list is logged and skipped, after it
            // has already been counted in the totals.
            if (questItem != null && questItem.IsQuestCollectible())
            {
                if (!questItem.itemHandler.collectibles[questItem.itemTypeIndex].items.Contains(questItem))
                {
                    Debug.Log(string.Format("This thing happened while trying to spawn a quest collectible item {0} for itemTypeIndex {1}.", questItem.name, questItem.itemTypeIndex));
                    continue;
                }
            }
            
            // Each drop gets random half-turn flips on x and y, a spin on z, and a small, mostly
            // upward offset. z is pinned on the local copy of position.
            Quaternion spawnRot = Quaternion.Euler(new Vector3(Utils.FlipCoin(0.5f) ? 180 : 0, Utils.FlipCoin(0.5f) ? 180 : 0, Random.Range(0f, 360f)));
            Vector3 explosionOffset = new Vector3(Random.Range(-0.01f, 0.01f), Random.Range(0.1f, 0.5f), 0);
            position.z = -1.02f;
            
            GameObject lootObj = (GameObject)GameObject.Instantiate(WeaponModelManager.instance.weaponLootPrefab, position + explosionOffset, spawnRot);
            LootItem lootItem = lootObj.GetComponent<LootItem>();
            lootItem.CreateItem(item);
            LootHandler.instance.lootableItems.Add(lootItem);
            
            if (questItem != null && questItem.IsQuestCollectible())
            {
                Debug.Log(string.Format("Instantiate loot: Setting loot item for quest collectible item {0}.", questItem.name));
                questItem.SetLootItem(lootItem);
            }
            
            lootItem.SetSpawnRoom(spawnRoom);
            lootObj.rigidbody.velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(0.2f, 1.13f), 0);
            AudioHandler.instance.PlaySoundFromPosition(position, CombatSound.lootdrop_general);
        }
    }
    
    /// <summary>
    /// Async containers stay usable after opening, because each player opens their own copy. Other
    /// containers are usable only until they are opened.
    /// </summary>
    public bool CanBeOpened()
    {
        return isAsyncContainer || !hasBeenOpened;
    }
    
    public void SetGeneratedByEvent(Room eventRoom)
    {
        generatedByAnEvent = true;
    }
    
    public void SetModel(int model)
    {
        modelIndex = model;
    }
    
    /// <summary>
    /// Must run before Start. It also restores the opened state from the map target's record.
    /// </summary>
    public void SetRoom(Room room, byte index)
    {
        lootSpawnRoom = room;
        containerID = index;

        room.lootContainers.Add(this);

        hasBeenOpened = ((GameMap)room.parentMap).mapTarget.HasLootContainerBeenOpened(this);
    }
    
    public void SetSeed(int seed)
    {
        containerSeed = seed;
        containerSeedSet = true;
    }

    void OnMouseEnter()
    {
    }
    
    void OnMouseExit()
    {
    }

    /// <summary>
    /// Zero means no override. The value is passed to the loot roll and reported by lootCount.
    /// </summary>
    public void SetOverrideLootCount(int count)
    {
        overrideLootCount = count;
    }
    
    public void MarkAsAsyncContainer()
    {
        isAsyncLootContainer = true;
    }
    
    /// <summary>
    /// Affects only this GameObject's own BoxColliders; children's colliders stay enabled.
    /// </summary>
    private void DisableColliders()
    {
        BoxCollider[] boxes = GetComponents<BoxCollider>();
        foreach (BoxCollider box in boxes)
        {
            box.enabled = false;
        }
    }
}
