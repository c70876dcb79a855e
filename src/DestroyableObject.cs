/*
 * A breakable scene object with a hover highlight. Its health scales with the content level, and
 * it is driven through Animator "health" and "death" parameters. Damage is only applied where the
 * game is not a network client. The host mirrors health changes and deaths to other players. Kill
 * sets health to zero and fires the death triggers, then OnDeath runs once the first animator
 * reaches its death state. OnDeath turns off all box colliders and, away from clients, rolls loot
 * for each player. SetDestroyed only takes effect if it is called before Start, because Start is
 * the only place that reads the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestroyableObject : MonoBehaviour, IHoverable
{
    public GameObject hoverObject;

    public float baseHealth = 25f;

    public float healthLevelMultiplier = 50f;

    public string lootTable = string.Empty;

    public Transform lootSpawnPosition;

    public CombatSound destroySound = CombatSound.none;

    private SpriteRenderer hoverRenderer;

    private byte objectID;

    protected float objectHealth;

    protected float objectMaxHealth;

    protected int objectLevel;

    protected Room objectRoom;

    private bool wasCreatedDuringMapLoad;

    public Outline outline;

    private Animator[] objectAnimators;

    private bool spawnDestroyed;

    public byte id => objectID;

    public float health => objectHealth;

    public float maxHealth => objectMaxHealth;

    public bool destroyed => objectHealth <= 0f;

    public int level => objectLevel;

    public Room room => objectRoom;

    public bool createdDuringMapLoad => wasCreatedDuringMapLoad;

    public HoveredObjectType hoverObjectType => HoveredObjectType.destroyableObject;

    /// <summary>
    /// Picks the trigger BoxCollider whose size vector is longest: sizes (1,1,0) and (2,1,0) have
    /// lengths 1.41 and 2.24, so the second wins. With no triggers it falls back to the first
    /// BoxCollider, and with none at all it returns null.
    /// </summary>
    public Collider hoverCollider
    {
        get
        {
            BoxCollider[] components = GetComponents<BoxCollider>();
            BoxCollider boxCollider = null;
            for (int i = 0; i < components.Length; i++)
            {
                if (!components[i].isTrigger)
                {
                    continue;
                }
                if (boxCollider == null || (!(boxCollider == null) && components[i].size.magnitude > boxCollider.size.magnitude))
                {
                    boxCollider = components[i];
                }
            }
            if (boxCollider != null)
            {
                return boxCollider;
            }
            if (components.Length != 0)
            {
                return components[0];
            }
            return null;
        }
    }

    public int hoverPriority => 0;

    protected virtual void Start()
    {
        // Example: baseHealth 25, multiplier 50 and level 3 give a maximum of 25 + 2 × 50 = 125;
        // level 1 gives just 25.
        ScaleStats(Singleton<SettingsManager>.instance.GetContentLevel());
        objectAnimators = base.gameObject.GetComponentsInChildren<Animator>();
        // An object that spawns already destroyed jumps straight to the death state with a
        // zero-length crossfade. It skips the Kill path, so there is no sound, no network message
        // and no loot.
        if (spawnDestroyed)
        {
            objectHealth = 0f;
            foreach (Animator animator in objectAnimators)
            {
                animator.CrossFade("death", 0f);
            }
        }
        if (!(hoverObject != null))
        {
            return;
        }
        // The hover sprite is activated but its renderer is switched off, with full alpha and its
        // animator and tweener disabled. From then on it only appears, static, when ToggleHover
        // turns it on.
        hoverObject.SetActive(value: true);
        hoverRenderer = hoverObject.GetComponent<SpriteRenderer>();
        if ((bool)hoverRenderer)
        {
            hoverRenderer.sortingLayerName = "Foreground";
            Color color = hoverRenderer.color;
            color.a = 1f;
            hoverRenderer.color = color;
            Animator hoverAnimator = hoverRenderer.GetComponent<Animator>();
            if ((bool)hoverAnimator)
            {
                hoverAnimator.enabled = false;
            }
            UITweener hoverTweener = hoverRenderer.GetComponent<UITweener>();
            if ((bool)hoverTweener)
            {
                hoverTweener.enabled = false;
            }
            hoverRenderer.enabled = false;
        }
    }

    private void ScaleStats(int level)
    {
        objectMaxHealth = baseHealth + (float)(level - 1) * healthLevelMultiplier;
        objectHealth = objectMaxHealth;
        objectLevel = level;
    }

    public void SetRoom(Room room, byte id)
    {
        objectRoom = room;
        objectID = id;
        // Records whether the object was attached to its room before InitGame reported the game as
        // ready.
        wasCreatedDuringMapLoad = !MonoSingleton<InitGame>.instance.gameReady;
    }

    public void SetDestroyed()
    {
        spawnDestroyed = true;
    }

    public virtual void OnDamage(GameEntity attacker, Weapon weapon, float damage, DamageType damageType)
    {
        // Clients never apply damage locally; only a host or single-player instance changes
        // health.
        if (destroyed || MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        SetHealth(objectHealth - damage);
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            // The health update is sent before the death check, so remote players see the final
            // health value before the death message.
            HostSend.WorldSync.DestroyableObjectHealth(this, attacker);
        }
        if (objectHealth <= 0f)
        {
            Kill(attacker);
        }
    }

    public void SetHealth(float health)
    {
        // Once health is at or below zero, further calls do nothing, so an object cannot be
        // brought back by raising its health.
        if (!destroyed)
        {
            objectHealth = ((health < 0f) ? 0f : health);
            // Health is passed as a whole percentage: 60 out of 125 gives 48.
            int healthPercent = (int)(100f * objectHealth / objectMaxHealth);
            foreach (Animator animator in objectAnimators)
            {
                animator.SetInteger("health", healthPercent);
            }
        }
    }

    public void Kill(GameEntity attacker)
    {
        objectHealth = 0f;
        foreach (Animator animator in objectAnimators)
        {
            animator.SetTrigger("death");
        }
        if (destroySound != CombatSound.none)
        {
            AudioHandler.instance.PlaySoundFromGO(base.gameObject, destroySound);
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.DestroyableObjectDeath(this, attacker);
        }
        // With no animators, death handling runs at once; otherwise it waits for the death
        // animation.
        if (objectAnimators.Length == 0)
        {
            OnDeath(attacker);
        }
        else
        {
            StartCoroutine(WaitForDeathAnimationToBegin(attacker));
        }
    }

    private IEnumerator WaitForDeathAnimationToBegin(GameEntity attacker)
    {
        // Only the first animator's base layer is polled, once per frame, until it enters the
        // "death" state.
        while (!objectAnimators[0].GetCurrentAnimatorStateInfo(0).IsName("death"))
        {
            yield return null;
        }
        OnDeath(attacker);
    }

    public virtual void OnDeath(GameEntity attacker)
    {
        // Turning off every BoxCollider also removes the hover collider, so the object can no
        // longer be hovered or hit.
        BoxCollider[] components = base.gameObject.GetComponents<BoxCollider>();
        foreach (BoxCollider boxCollider in components)
        {
            boxCollider.enabled = false;
        }
        if (!string.IsNullOrEmpty(lootTable) && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            SpawnLoot();
        }
    }

    private void OnMouseEnter()
    {
    }

    private void OnMouseExit()
    {
    }

    private void SpawnLoot()
    {
        bool isHost = MonoSingletonMultiScene<NetworkManager>.instance.isHost;
        // One list is returned per crew member level. The host hands them out in player-list
        // order, so the first player gets the first list, and so on.
        List<DroppedLootContainer>[] randomLoot = MonoSingletonMultiScene<LootTableHandler>.instance.GetRandomLoot(lootTable, MonoSingleton<LandingPartyHandler>.instance.GetCrewMemberLevels());
        if (randomLoot == null)
        {
            return;
        }
        int playerIndex = 0;
        int mapGenerationInitialDangerLevel = Singleton<MapManager>.instance.map.mapGenerationInitialDangerLevel;
        // Loot comes out at lootSpawnPosition if it is set, otherwise at the object itself.
        Vector3 spawnPosition = ((lootSpawnPosition != null) ? lootSpawnPosition.position : base.transform.position);
        if (isHost)
        {
            NetPlayer[] playerList = MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList.ToArray();
            foreach (NetPlayer netPlayer in playerList)
            {
                List<InventoryItem> items = MonoSingletonMultiScene<LootTableHandler>.instance.GenerateLoot(randomLoot[playerIndex++]);
                // The local player's loot is spawned here; each remote player's items are sent to
                // that player instead.
                if (netPlayer.local)
                {
                    StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, items, spawnPosition, objectRoom));
                }
                else
                {
                    HostSend.WorldSync.SpawnLootInSequence(netPlayer, items, spawnPosition, 0f);
                }
            }
            return;
        }
        // Outside host mode, only the first loot list is generated and spawned.
        List<InventoryItem> lootItems = MonoSingletonMultiScene<LootTableHandler>.instance.GenerateLoot(randomLoot[0]);
        StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, lootItems, spawnPosition, objectRoom));
    }

    public void ToggleHover(bool hover)
    {
        if ((bool)hoverRenderer)
        {
            hoverRenderer.enabled = hover;
        }
    }
}
