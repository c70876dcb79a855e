/*
 * Traps are networked world objects that sit in a room and apply an effect to entities that come
 * within range. Start registers the trap with its room, the room's visibility event and, if placed
 * there, an elevator platform. Each frame on a non-client, Update either ends an expired trap or
 * passes every entity in the room through ProcessTrigger, which calls TriggerCondition, then
 * IsInTrapRange, then Trigger. The host announces creation, triggers, moves, disarms and removals
 * through HostSend.WorldSync; clients act only on calls marked isSynced. Create is the factory: it
 * builds the prefab, sets level, quality and owner, then calls CreateObject.
 */
using UnityEngine;
using System.Collections;

public class Trap : NetObject
{
    /// <summary>
    /// Raised through TriggerDestroyCallbacks while the trap is still intact, before its effects
    /// and network registration are torn down.
    /// </summary>
    public delegate void OnDestroySelfCB(Trap trap);
    public event OnDestroySelfCB OnDestroySelf;

	/// <summary>
	/// Compared against 2D distance in IsInTrapRange; TrapPuddle scales it in Start and
	/// TrapDomeShield sizes its effect from it.
	/// </summary>
	public float triggerRange = 0.2f;
	/// <summary>
	/// Lifetime in seconds; 0 means the trap never expires on its own.
	/// </summary>
	public float destroyAfter;
	public GameObject effectPrefab;

	protected Transform myTransform;
	/// <summary>
	/// Cleared in the ship builder and recomputed whenever the room's visibility changes; while
	/// false, Update does nothing.
	/// </summary>
	protected bool isActive = true;
	protected Room room;
	protected int trapLevel;
    protected ItemQuality trapQuality;
    /// <summary>
    /// Absolute Time.time at which the trap expires; 0 means no timer.
    /// </summary>
    protected float destroyTimer;
    protected GameEntity ownerEntity;
	protected GameObject particleEffectObject;
	/// <summary>
	/// Set by the disarm fade and by TrapMine once it fires, so a mine cannot explode twice;
	/// TrapMine.IsHackable also reads it.
	/// </summary>
	protected bool isTriggered;
    protected Platform elevatorPlatform;

    public GameEntity owner { get { return ownerEntity; } }

    protected virtual void Start()
    {
        myTransform = transform;
        
        // The room found here is also used by OnDestroy to unregister, so the trap must start
        // inside a room.
        room = MonoSingleton<IMap>.instance.GetRoom(myTransform.position);
        room.OnVisibilityChange += OnRoomVisibilityChange;
       
		room.AddTrap(this);

        if (destroyAfter != 0)
        {
            // Example: destroyAfter 10 set at Time.time 5 gives 15, and Update ends the trap on
            // the first frame after 15.
            destroyTimer = Time.time + destroyAfter;
        }
		
		if(effectPrefab != null)
		{
			particleEffectObject = (GameObject)Instantiate(effectPrefab, transform.position, Quaternion.identity);
		}

        if (GameManager.instance.shipBuilder)
		{
			// Ship-builder traps are placed but never check for triggers.
			isActive = false;
		}

        if (room.IsElevator())
        {
            // The cast relies on IsElevator; a trap on the platform is registered so it moves with
            // it, and both teardown paths remove it again.
            ElevatorShaft elevatorRoom = (ElevatorShaft)room;
            if (elevatorRoom.IsOnPlatform(myTransform.position))
            {
                elevatorPlatform = elevatorRoom.elevatorPlatform;
                elevatorPlatform.AddStaticObjectToPlatform(gameObject);
            }
        }
    }

    protected virtual void Update()
	{
		// Only a host or offline game with the room visible runs trap logic; clients wait for host
		// messages.
		if(!isActive)
		{
			return;
		}

        if(NetworkManager.instance.isClient)
        {
            return;
        }
		
		// Expiry is checked first, so an expired trap does not trigger on its last frame.
		if(destroyTimer != 0 && Time.time > destroyTimer)
		{
			DestroySelf();
		}
		else
		{
            room.ForEachEntity(ProcessTrigger);
		}
    }

    /// <summary>
    /// Every teardown path ends in Destroy(gameObject), so this runs for each of them and stops the
    /// room calling back into a destroyed trap.
    /// </summary>
    void OnDestroy()
    {
        // Detach trap & visibility events
        room.RemoveTrap(this);
        room.OnVisibilityChange -= OnRoomVisibilityChange;
    }

    void OnRoomVisibilityChange(Room room, bool visible)
    {
        // Becoming visible reactivates the trap except in the ship builder.
        isActive = visible && !GameManager.instance.shipBuilder;
    }

    public bool IsInTrapRange(Entity entity)
	{
        // Vector2.Distance ignores z; the test is strict, so an entity exactly at triggerRange is
        // out of range.
        float entityDistance = Vector2.Distance(myTransform.position, entity.transform.position);
		
		if(entityDistance < triggerRange)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

    /// <summary>
    /// On the main ship only owned traps with an unfriendly owner count; elsewhere ownerless traps
    /// count too.
    /// </summary>
    public bool IsDangerousToPlayer()
    {
        if (Singleton<MapManager>.instance.map.mapType == MapType.mainShip)
        {
            return ownerEntity != null && !ownerEntity.IsFriendlyTowardsPlayer();
        }
        else
        {
            return ownerEntity == null || ownerEntity != null && !ownerEntity.IsFriendlyTowardsPlayer();
        }
    }

    protected virtual void ProcessTrigger(Entity e)
    {
        // Entities from the room are assumed to be GameEntity; dead and airborne entities are
        // skipped.
        GameEntity entity = (GameEntity)e;

        if(entity.dead)
        {
            return;
        }

        if (entity.inAir)
        {
            return;
        }
        
        if(TriggerCondition(entity) && IsInTrapRange(entity))
        {
            Trigger(entity);
        }
    }

    // Default check for npcs & stuff
    // use this for scanning
    protected virtual bool TriggerCondition(GameEntity entity)
    {
        // On planets an owned trap also spares entities with the dismantle ability; subclasses add
        // their own debuff check in front of this result.
        if (Singleton<MapManager>.instance.map.mapType == MapType.mainShip)
        {
            // Ship Trap
            // Friendly towards players
            // No owner but Friendly towards player character
            return ((ownerEntity == null && !entity.IsType(GameEntityType.crewMember) && !entity.IsFriendlyTowardsPlayer()) ||
                // Owner but not owner Template Faction or owner Character Faction
                (ownerEntity != null && !ownerEntity.IsFriendly(entity)));

        }
        else
        {
            // Planet Trap
            // Hostile towards players
            // No owner but Hostile towards Player character
            return ((ownerEntity == null && entity.IsFriendlyTowardsPlayer()) ||
                // Owner but not owner Template Faction or owner Character Faction
                (ownerEntity != null && !ownerEntity.IsFriendly(entity) && entity.GetToolUsage<EnemyAbility_Dismantle>() == null));
        }
    }
	
	/// <summary>
	/// The base only broadcasts the trigger; overrides such as TrapFire.Trigger replace it without
	/// calling base.
	/// </summary>
	public virtual void Trigger(GameEntity entity, bool isSynced = false)
	{
        if (NetworkManager.instance.isHost)
        {
            HostSend.WorldSync.TriggerTrap(this, entity);
        }
    }

    // Isynced prevents messages to clients from being created, used to receive host events
    // disabling isSynced prevents duplicates messages from being sent
    public virtual void DestroySelf(bool isSynced = false)
    {
        // Order matters: listeners run first, particles stop emitting and get one second to fade,
        // DestroyObject informs clients and unregisters, then the platform link and the object go.
        bool shipBuilder = GameManager.instance.shipBuilder;
        // Prevent clients from destroying Save! traps
        if (NetworkManager.instance.isClient && !isSynced && !shipBuilder)
        {
            return;
        }

        TriggerDestroyCallbacks();

        if (particleEffectObject != null)
		{
			ParticleSystem[] systems = particleEffectObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem s in systems)
			{
				s.emissionRate = 0;
			}
			
			Destroy(particleEffectObject, 1f);
            particleEffectObject = null;

        }

        // Send Destroy to Clients
        DestroyObject();

        if (elevatorPlatform != null)
        {
            elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
        }

        Destroy(gameObject);
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;

        if (NetworkManager.instance.isHost)
        {
            HostSend.WorldSync.SetTrapPosition(this, position);
        }
    }

    public void TriggerDestroyCallbacks()
    {
        if (OnDestroySelf != null)
        {
            OnDestroySelf(this);
        }
    }

    /// <summary>
    /// The trap leaves the network registry at once, while the fade coroutine does the actual
    /// destruction.
    /// </summary>
    public void Disarm(bool isSynced = false)
    {
        bool shipBuilder = GameManager.instance.shipBuilder;

        // Prevent clients from trying to disarm something - especially Save! traps
        if (NetworkManager.instance.isClient && !isSynced && !shipBuilder)
        {
            return;
        }

        // Send Destroy to Clients
        if (NetworkManager.instance.isHost && !shipBuilder)
        {
            HostSend.WorldSync.DisarmTrap(this);
        }

        NetObjectManager<Trap>.instance.Remove(this);

        StartCoroutine(DisarmTrap());
    }

    IEnumerator DisarmTrap()
    {
        // Set before fading so a mine cannot fire during the fade; alpha falls linearly, e.g. 0.75
        // after 0.25 seconds, and needs a SpriteRenderer.
        isTriggered = true;

        SpriteRenderer rend = GetComponent<SpriteRenderer>();

        float time = 0;
        const float fadeTime = 1f;

        do
        {
            float ratio = time / fadeTime;
            float t = Mathf.Clamp01(1 - ratio);
            rend.color = new Color(1, 1, 1, t);
            time += Time.deltaTime;
            yield return null;
        } while (time < fadeTime);

        if (particleEffectObject != null)
        {
            Destroy(particleEffectObject);
            particleEffectObject = null;
        }

        if (elevatorPlatform != null)
        {
            elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
        }

        Destroy(gameObject);
    }

    // Plants a trap on the map, informs players
    public override void CreateObject(byte objectID = 255)
    {
        // NetOBjects created on clients are only created temporarily
        // Don't create temporary stuff in the ship builder
        bool shipBuilder = GameManager.instance.shipBuilder || !InitGame.instance.gameReady;
       
        // Registration happens before the CreateTrap message, which sends networkID.
        Singleton<NetObjectManager<Trap>>.instance.Add(this, objectID);

        if (NetworkManager.instance.isHost && !shipBuilder)
        {
            // The prefab needs ModelInfo; its modelName lets receivers rebuild the trap through
            // Create.
            ModelInfo model = GetComponent<ModelInfo>();
            HostSend.WorldSync.CreateTrap(ownerEntity, transform.position, model.modelName, trapLevel, trapQuality, networkID);
        }
    }

    // Removes a trap from the map, informs players
    public override void DestroyObject()
    {
        bool shipBuilder = GameManager.instance.shipBuilder || !InitGame.instance.gameReady;

        if (NetworkManager.instance.isHost && !shipBuilder)
        {
            HostSend.WorldSync.DestroyTrap(this);
        }

        Singleton<NetObjectManager<Trap>>.instance.Remove(this);
    }

    // Createst onto the map, syncs with players
    public static Trap Create(string model, int level, ItemQuality quality, GameEntity owner, bool isSynced = false)
    {
        // Prevent clients from creating non-synced traps
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return null;
        }

        // Uses the owner's position, so owner must not be null here.
        Trap t = Trap.Create(model, level, quality, owner.transform.position, owner, isSynced);

        return t;
    }

    // Creates t onto the map, syncs with players
    public static Trap Create(string model, int level, ItemQuality quality, Vector3 position, GameEntity owner = null, bool isSynced = false)
    {
        // Shipbuilder traps will be created locally only as long as of no players are connected
        bool shipBuilder = GameManager.instance.shipBuilder || !InitGame.instance.gameReady;

        // Prevent clients from creating non-synced traps
        if (NetworkManager.instance.isClient && !isSynced && !shipBuilder)
        {
            return null;
        }

        // An unknown model name is logged and yields null.
        GameObject prefab = WeaponModelManager.instance.GetModel(model);
        
        if(prefab == null)
        {
			Debug.LogError("Trap model '" + model + "' does not exist!");
            return null;
        }

        GameObject obj = (GameObject)Instantiate(prefab, position, Quaternion.identity);
        Trap trap = obj.GetComponent<Trap>();
		
		if(trap == null)
		{
			// A prefab without a Trap component is removed again so no stray object remains.
			Destroy(obj);
			Debug.LogError("Trap has no 'Trap' component attached! Well done! *slow clap*");
			return null;
		}
        
        // Set before CreateObject so the broadcast carries them; Unity runs Start later, so Start
        // also sees them.
        trap.trapLevel = level;
        trap.trapQuality = quality;
        trap.ownerEntity = owner;

        if (owner != null && !owner.isNPC && owner.techs.general_V.achieved && trap.destroyAfter != 0)
        {
            // Changes this instance only, e.g. a lifetime of 8 becomes 16.
            trap.destroyAfter *= 2;
        }

        trap.CreateObject();

        if (owner != null)
        {
            // Bot-type traps get a spawn effect parented to the trap so it moves and dies with it.
            if (trap is TrapHealBot || trap is TrapSlowField || trap is TrapTauntBot || trap is TrapVacuumBot)
            {
                GameObject shaderObj = EffectContainer.instance.SpawnEffect("turretSpawnEffect", owner.currentRoom);
                shaderObj.transform.position = trap.gameObject.transform.position + new Vector3(0, 0.05f, -1);
                shaderObj.transform.parent = trap.gameObject.transform;
                AudioHandler.instance.PlaySoundFromGO(shaderObj.gameObject, CombatSound.engi_deploy_bot);
            }
        }
        
		return trap;
    }
}
