/*
 * Provides the shared base behaviour for game characters as a Unity component: weapons, equipment,
 * target and aggro bookkeeping, room membership, depth placement and line-of-sight checks. Awake
 * builds the per-entity containers, and Start checks the network ID and subscribes to floor
 * contact. Each Update then places the entity in depth, keeps its room valid, pushes it out of
 * bulkheads and runs the idle and aggro part of its AI through the Threat helper. Target changes
 * go through ForceTargetEntity, which keeps each target's aggro count in step. Many members are
 * virtual hooks with empty or trivial bodies, and the sync interface members here only expose the
 * ID and defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[System.Serializable]
public class Entity : MonoBehaviour, ISyncObject, IHoverable
{
	/// <summary>
	/// Static hooks that fire after each entity's own death and damage events, so outside code can
	/// observe every entity; they receive only the affected entity, not the attacker or the amount.
	/// </summary>
	public static Action<Entity> GlobalOnEntityDeath = null;
	public static Action<Entity> GlobalOnEntityDamaged = null;

	public event OnRoomChangeCB OnRoomChange;
	public event OnEntityDeathCB OnEntityDeath;
	public event OnEntityDamageCB OnEntityDamage;
	public event OnEntityHealCB OnEntityHeal;

	public delegate void OnEntityDamageCB(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage);
	public delegate void OnEntityDeathCB(Entity entity, Entity killer);
	public delegate void OnEntityHealCB(Entity entity, Entity healer, float amount);
	public delegate void OnRoomChangeCB(Entity entity, Room oldRoom, Room newRoom);

	public CollisionEntity collisionEntity;

	[NonSerialized]
	protected bool entityAttacksOnlyWhenProvoked;

	/// <summary>
	/// Number of entities currently targeting this one. OnGetAggro raises it and OnLoseAggro lowers
	/// it, and ForceTargetEntity calls those only when a target actually changes.
	/// </summary>
	[System.NonSerialized]
	private int aggroCount = 0;

	public enum BulletSpecialOverrideType
	{
		none = 0,
        biocidalBullet = 1,
        amplifiedBulle = 2
	}

	/// <summary>
	/// Holds one shot's endpoints, whether it is going to miss and its special override, together
	/// with the weapon that fired it and the GameObject that currently represents it.
	/// </summary>
	public class Bullet
	{
		public Vector3 from;
		public Vector3 to;
		public bool isGoingToMiss;
		public BulletSpecialOverrideType specialOverrideType;

		private Weapon parentWeapon;
		private GameObject gameObject;

		public Bullet(Weapon parentWeapon)
		{
			this.parentWeapon = parentWeapon;
		}

		public Weapon weapon { get { return parentWeapon; } }
		public GameObject bulletGO { get { return gameObject; } }

		public void SetNewGameObject(GameObject newGO) {
			// When bullet pooling is on and the old object is tagged as pooled, it is only
			// deactivated so the pool can reuse it; any other old object is destroyed. Either way
			// the new object replaces it, and passing null just releases the current one.
			if (GameEntity.PoolBullets && gameObject != null && gameObject.tag == "PooledObject")
				gameObject.SetActive(false);
			else if (gameObject != null)
				Destroy(gameObject);

			gameObject = newGO;
		}

		public void SetName(string newName) {
			if (gameObject != null)
				gameObject.name = newName;
		}
	}

	/// <summary>
	/// Each value is a distinct power of two, so stateFlags can hold several states at once, and
	/// GetState, SetState and HoldingPosition test or change them with bit masks.
	/// </summary>
	public enum State
	{
		none = 0,
		incapacitated = 1,
		snare = 2,
		disarmed = 4,
		concentrated = 8,
		avoidMovement = 16,
		holdPosition = 32,
		standGround = 64,
		unableToUseTools = 128,
		unableToReload = 256,
		zombified = 512,
        stopMovement = 1024,
		waitForFormation = 2048
	}

	//new
	protected EntityAI aiHandler = null;
	protected Threat threatHandler = null;
	protected Entity targetEntity = null;
	protected bool targetEntityIsOverride = false;
	protected EntityStats entityStats = null;
	protected List<Weapon> weaponList = null;
	/// <summary>
	/// Set whenever AddWeaponLogic appends a weapon; nothing in this class clears it.
	/// </summary>
	protected bool hasWeaponListChanged = false;
	public bool transitiveEntity = false;
	private bool isThisNPC = true;

	//syncable
	protected bool isSynced = false;
	/// <summary>
	/// Index of the equipped weapon in weaponList. int.MaxValue means none, because it is never
	/// less than the list count, so the weapon getters return null; secondaryWeaponID works the
	/// same way.
	/// </summary>
	protected int weaponID = int.MaxValue;
	protected int secondaryWeaponID = int.MaxValue;
	protected bool isDisabled = true;
	protected bool isInAir = true;
	protected bool isTargetable = true;
	protected bool independentAI = true;

	public float entityHeight = 0.15f;

	protected bool isThreatening = true;

	//network / sync related specific
	protected bool hasReachedTargetPosition = true;
	
	protected BarHandler barHandler = null;

	/// <summary>
	/// ushort.MaxValue marks an entity without a network ID; Start logs an error if SetNetworkID
	/// has not replaced it by then.
	/// </summary>
	private ushort entityID = ushort.MaxValue;

	//tasks
	[System.NonSerialized]
	private bool stopWhateverYoureDoing = false;

	/// <summary>
	/// Latch that records that stopAllTasks was set to true at some point. Setting stopAllTasks
	/// back to false leaves it set; only the stopAllTasksSet setter clears it.
	/// </summary>
	[System.NonSerialized]
	private bool stopWhateverYoureDoinghasBeenSet = false;

	protected bool isDead = false;

	protected bool isIncapacitated = false;

	protected InventoryArmorItem armorItemActualStats = null;
	protected InventoryHelmetItem helmetItemActualStats = null;
	protected InventoryToolItem toolItemActualStats = null;

	private float entityFloorOffset;
	/// <summary>
	/// Random jitter between -0.005 and 0.005, chosen in Awake and added when targetFloorOffset is
	/// read, so entities given the same target offset end up with slightly different values.
	/// </summary>
	private float entityFloorOffsetOffset;

	private float entityTargetFloorOffset;
	private bool entityTargetFloorOffsetChanged;
	private bool overrideZDepth;

	//these are valuable to the animators
	protected float startedFlying = 0f;

	protected Thruster entityThruster = null;

	protected Room room = null;
	protected Room previousRoom = null;
	protected Room previousValidRoom = null;

	protected float eventTriggerTimeout;

	protected bool isWalking = false;
	protected bool isWalkingLeft = false;

	protected State stateFlags = State.none;

	protected bool ableToOpenDoors = false;

	private float entityMainColliderWidth;

	private string entityEventID = null;

	/// <summary>
	/// Created in Awake, so AddEventIDGroup and IsInEventIDGroup only work after Awake has run.
	/// </summary>
	private HashSet<string> entityEventIdGroups = null;

	/// <summary>
	/// Stays false until UpdatePositionOnPlatform has a previous platform position to compare
	/// against, so the first update records the position instead of applying a jump.
	/// </summary>
	private bool platformPositionSet = false;
	private Vector3 previousPlatformPosition;

	/// <summary>
	/// Shared by all entities: the number whose renderer some camera can currently see, kept by the
	/// two Unity callbacks below.
	/// </summary>
	public static int numEntitiesVisible = 0;

	public bool ignoreBulkheads = false;


	public bool isCritter = false;

	public bool dontRegisterAsThreat = false;

	public bool canBeKinematic = true;

	private bool isOnPlatform = false;

	protected bool isOnPlatformSynced = false;

	private Platform currentSpecialPlatform;

	protected void OnBecameVisible()
	{
		++numEntitiesVisible;
	}

	protected void OnBecameInvisible()
	{
		--numEntitiesVisible;
	}

	/// <summary>
	/// isNPC starts true and only this call clears it. That flag decides friendliness, which
	/// entities count as opponents in aggro range, and whether room visibility can disable the
	/// entity.
	/// </summary>
	public virtual void SetAsPC()
	{
		isThisNPC = false;
	}

	public bool attacksOnlyWhenProvoked
	{
		get { return entityAttacksOnlyWhenProvoked; }
		set { entityAttacksOnlyWhenProvoked = value; }
	}

	public int aggroedEntities { get { return aggroCount; } }
	public bool isNPC { get { return isThisNPC; } }
	public EntityAI ai { get { return aiHandler; } }
	public Threat threat { get { return threatHandler; } }
	public Entity target { get { return targetEntity; } }
	public virtual bool targetIsOverride { get { return targetEntityIsOverride; } }
	public EntityStats stats { get { return entityStats; } }
	public List<Weapon> weapons { get { return weaponList; } }
	public bool weaponListChanged { get { return hasWeaponListChanged; } }

	public bool disabled
	{
		get
		{
			return isDisabled;
		}
		set
		{
			if (isDisabled != value)
			{
				// The message goes out only on a real change and before the field is written, so
				// receivers get the new value as the argument while the disabled property still
				// reports the old one. OnRoomVisibilityChange and OnAIStateChange write the field
				// directly and send no message.
				SendMessage("OnDisabledToggle", value, SendMessageOptions.DontRequireReceiver);
				isDisabled = value;
			}
		}
	}

	public bool synced { get { return isSynced; } }
	public BarHandler HealthBar { get { return barHandler; } set { barHandler = value; } }

	public bool stopAllTasks { get { return stopWhateverYoureDoing; } set { stopWhateverYoureDoing = value; if(value) stopWhateverYoureDoinghasBeenSet =true; } }
	public bool stopAllTasksSet { get { return stopWhateverYoureDoinghasBeenSet; } set { stopWhateverYoureDoinghasBeenSet = value; } }

	public virtual bool shouldBeKinematic { get { return false; } }

	/// <summary>
	/// Returns null both for the int.MaxValue "none" marker and for any index past the end of the
	/// list.
	/// </summary>
	public Weapon weapon { get { return weaponID < weaponList.Count ? weaponList[weaponID] : null; } }
	public Weapon secondaryWeapon { get { return secondaryWeaponID < weaponList.Count ? weaponList[secondaryWeaponID] : null; } }
	public Weapon mainWeapon { get { return weaponList.Count > 0 ? weaponList[0] : null; } }
	/// <summary>
	/// True only when both the primary and the secondary index point inside the list.
	/// </summary>
	public bool dualWielding { get { return weaponID < weaponList.Count && secondaryWeaponID < weaponList.Count; } }
	public bool mainWeaponIsMelee { get { return weaponList.Count == 0 ? false : weaponList[0].actualStats.baseStats.isMelee; } }
	public int weaponIndex { get { return weaponID; } }
	public int weaponCount { get { return weaponList.Count; } }

	public InventoryArmorItem armorActualStats { get { return armorItemActualStats; } }
	public InventoryHelmetItem helmetActualStats { get { return helmetItemActualStats; } }
	public InventoryToolItem toolActualStats { get { return toolItemActualStats; } }

	public bool dead { get { return isDead; } }
	public bool incapacitated { get { return isIncapacitated; } }

	/// <summary>
	/// Keeps the collision component's floor offset in step. Update uses entityFloorOffset as the
	/// depth offset while the entity is in the air.
	/// </summary>
	public float floorOffset { get { return entityFloorOffset; }
		set
		{
			entityFloorOffset = value;
			if (collisionEntity != null) collisionEntity.floorOffset = value;
		}
	}
	public float offsetOffset { get { return entityFloorOffsetOffset; } }


	public float targetFloorOffset
	{
		get
		{
			// Adds the per-entity jitter on read, so the getter does not return exactly what was
			// set: setting 0.1 with a jitter of 0.003 reads back 0.103. The setter raises
			// targetFloorOffsetChanged, which a consumer must clear through its property.
			return entityTargetFloorOffset + entityFloorOffsetOffset;
		}

		set
		{
			entityTargetFloorOffset = value;
			entityTargetFloorOffsetChanged = true;
		}
	}

	public bool targetFloorOffsetChanged
	{
		get
		{
			return entityTargetFloorOffsetChanged;
		}

		set
		{
			entityTargetFloorOffsetChanged = value;
		}
	}

	public bool overrideDepth { get { return overrideZDepth; } set { overrideZDepth = value; } }

	public bool inAir { get { return isInAir; } }
	public float timeInAir { get { return Time.time - startedFlying; } }
	public virtual bool targetable { get { return isTargetable; } }

	public Thruster thruster { get { return entityThruster; } }
	public bool thrusterEnabled { get { return entityThruster != null && entityThruster.activated; } }

	public void SetThruster(Thruster thruster)
	{
		entityThruster = thruster;
	}

	public Room currentRoom
	{
		get
		{
			return room;
		}
	}

	public bool walking { get { return isWalking; } }
	public bool walkingLeft { get { return isWalkingLeft; } }
	public State state { get { return stateFlags; } }

	public bool GetState(State s)
	{
		// True if any bit of the mask is set, so a combined mask asks whether at least one of
		// those states is active.
		return (stateFlags & s) != 0;
	}

	public void SetState(State s, bool enabled)
	{
		if (enabled)
			stateFlags |= s;
		else
			stateFlags &= ~s;
	}

	public bool HoldingPosition()
	{
		// Any one of hold position, stop movement or wait for formation counts as holding
		// position.
		return (stateFlags & (State.holdPosition | State.stopMovement | State.waitForFormation)) != 0;
	}

	public bool canOpenDoors { get { return ableToOpenDoors; } }

	public float entityWidth { get { return entityMainColliderWidth; } }

	public string eventID { get { return entityEventID; } set { entityEventID = value; } }

	public void AddEventIDGroup(string group)
	{
		if (!entityEventIdGroups.Contains(group))
			entityEventIdGroups.Add(group);
	}

	public bool IsInEventIDGroup(string group)
	{
		return entityEventIdGroups.Contains(group);
	}

	public virtual Sprite sprite { get { return null; } }

	public virtual bool threatening { get { return isThreatening; } }
	public virtual bool reachedTargetPosition { get { return hasReachedTargetPosition; } set { hasReachedTargetPosition = value; } }

	public bool IsClickable { get { return !dead && !disabled && targetable; } }

	protected virtual void ChangeRoom(Room oldRoom, Room newRoom)
	{
		// Only transitive entities with an event ID move their name entry from the old room to the
		// new one. Registration then uses the previousRoom field and the current room rather than
		// the parameters, and the collider handler and the OnRoomChange event get that same pair.
		if(transitiveEntity && !string.IsNullOrEmpty(entityEventID))
		{
			if (oldRoom != null)
				oldRoom.RemoveEntityWithName(entityEventID);
			if (newRoom != null)
				newRoom.AddEntityWithName(this, entityEventID);
		}

		if (previousRoom != null) previousRoom.UnregisterEntity(this);
		if (currentRoom != null) currentRoom.RegisterEntity(this);

		MonoSingleton<ColliderHandler>.instance.OnEntityRoomChange(collisionEntity, previousRoom, currentRoom);

		if(OnRoomChange != null) OnRoomChange(this, previousRoom, currentRoom);
	}

	public virtual void OnRoomVisibilityChange(Room room, bool visible)
	{
		// Only NPCs react. A room going out of view disables the entity only if its AI is idle, so
		// an NPC in another AI state keeps running; the room becoming visible always re-enables
		// it.
		if(!isNPC)
			return;

		if (!visible)
		{
			isDisabled = (ai.state == EntityAI.State.idle);
		}
		else
			isDisabled = false;
	}

	// Use this for initialization
	protected virtual void Awake()
	{
		// Containers are built here before anything can call into them, while entityStats stays
		// null until SetStats. The floor offset is reset through its property so the collision
		// component is updated too, and that component gets a back-reference to this entity.
		aiHandler = GetComponent<EntityAI>();

		threatHandler = new Threat(this);

        entityStats = null;
		weaponList = new List<Weapon>();

		entityEventIdGroups = new HashSet<string>();

		isWalking = true;
		isWalkingLeft = false;

		ableToOpenDoors = false;

		floorOffset = 0;
		entityFloorOffsetOffset = Random.Range(-0.005f, 0.005f);

		if (collisionEntity == null)
			collisionEntity = GetComponent<CollisionEntity>();

		if (collisionEntity != null)
			collisionEntity.entity = this;
		else
			Debug.LogWarning("No CollisionEntity component found!");
	}

	// Use this for initialization
	protected virtual void Start()
	{
		// The ID must be assigned with SetNetworkID before Start runs.
		if (entityID == ushort.MaxValue)
		{
			Debug.LogError("Entity '" + name + "' does not have a valid ID! Desync will commence");
		}

		if (collisionEntity != null)
		{
            // Floor contact reported by the collision component drives isInAir through
            // OnTouchFloorCollider, and the collider width read here is what entityWidth returns.
            collisionEntity.OnTouchFloorCollider += OnTouchFloorCollider;
            if (collisionEntity.entityCollider != null)
                entityMainColliderWidth = collisionEntity.entityCollider.size.x;
		}
    }

    // Update is called once per frame
    protected virtual void Update()
	{
		// Runs in a fixed order each frame: platform detection, depth from the floor offset, room
		// tracking with a move back into a valid room, bulkhead push-out, and then the AI aggro
		// state machine. The AI part is skipped for synced, non-independent or zombified entities
		// and for AI profiles without aggro tasks.
		Vector3 pos = transform.position;

		// Platform membership is checked again only while a full-size elevator platform is
		// standing still. While the platform moves, the last value is kept; outside elevators it
		// is cleared.
		if (room != null && room.IsElevator())
		{
			ElevatorShaft elevShaft = (ElevatorShaft)room;
			if (!elevShaft.IsPlatformMoving() && elevShaft.fullSizePlatform)
			{
				isOnPlatform = elevShaft.IsOnPlatform(pos);
			}
		}
		else
			isOnPlatform = false;

		// The room turns the chosen floor offset into z. In the air the stored offset is used; on
		// the ground it is the height above the floor at this x, capped at the floor's span.
		// Example with a floor shape: pos.y 1.3 and a minimum y of 1.0 give 0.3, which a maximum y
		// of 1.2 caps at 0.2.
		if (!overrideZDepth)
		{
			if (room != null)
			{
				float usedOffset;
				float floor, headroom;

				room.FloorBoundaries(pos.x, pos.y, onPlatform, out floor, out headroom);

				if(room.floor != null)
				{
					if (isInAir)
					{
						usedOffset = entityFloorOffset;
					}
					else
					{
						usedOffset = onPlatform ? floorOffset : pos.y - room.floor.GetMinYforX(pos.x, true);
					}
					usedOffset = Mathf.Min(usedOffset, room.floor.GetMaxYforX(pos.x, true) - room.floor.GetMinYforX(pos.x, true));
				}
				else
				{
					if (isInAir)
						usedOffset = entityFloorOffset;
					else
						usedOffset = onPlatform ? floorOffset : pos.y - floor;

					// Without a floor shape, the room's headroom minus its floor caps the offset,
					// except on a platform.
					if (!onPlatform)
						usedOffset = Mathf.Min(usedOffset, headroom - floor);
				}

				pos.z = room.CalculateZFromFloorOffset(pos.x, usedOffset, onPlatform);
			}
			else
			{
				// Gives each ID its own depth: ID 20 gives -1.01 - 0.01 = -1.02.
				pos.z = -1.01f - entityID * 0.0005f; //should normally not happen, but kept to avoid weirdness;

				MonoSingleton<DebugDisplay>.instance.AddErrorMessage(this +": something weird happened", Color.red, 5f, false);
			}

			transform.position = pos;
		}

		// The map is asked for a room only when the entity has left its current one;
		// previousValidRoom keeps the last non-null answer for the recovery step below.
		if (room == null || !room.IsInRoom(pos))
		{
			room = MonoSingleton<IMap>.instance.GetRoom(pos);

			if(room != null)
				previousValidRoom = room;
		}

		// An active entity that ended up outside every room is moved to the closest safe point of
		// its last valid room. It is raised by its floor offset, keeps its depth, and has its
		// velocity zeroed first unless it is kinematic. A dead entity is then made kinematic.
		if (room == null && previousValidRoom != null && gameObject.activeInHierarchy)
		{
			if(previousRoom != null)
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage(string.Format("{0}'s room is invalid, warping (pos: {1}, previous boundaries: {2}", this, transform.position, previousRoom.boundaries), Color.red, 5f, false);

			if (!rigidbody.isKinematic) //if we are kinematic, the pathfinder is already working on a new path or we didnt have one
				rigidbody.velocity = Vector3.zero;

			Vector3 closestSafePos = previousValidRoom.GetClosestSafePositionInsideRoom(transform.position, 1.5f);
			closestSafePos.y += floorOffset;
			closestSafePos.z = transform.position.z;
			transform.position = closestSafePos;
			room = previousValidRoom;

			if (isDead)
				rigidbody.isKinematic = true;
		}

		// Only non-kinematic bodies on a non-client are pushed. On clients, or when no bulkhead
		// overlaps, the blocker and the timer are reset. If this outer condition fails, both keep
		// their previous values.
		if (room != null && !ignoreBulkheads && rigidbody != null && !rigidbody.isKinematic)
		{
			RoomBulkhead roomBulkhead = room.IsInsideBulkhead(pos);
			
			//prevent them from being stuck inside a destructible bulkhead
			if (roomBulkhead != null && !rigidbody.isKinematic && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				if (isInAir)
				{
					// In the air, NPCs with an active thruster are left alone. Anyone else at a
					// bulkhead that has an entity and a width is steered to just past its edge, on
					// the side it is already on, at unit horizontal speed. Otherwise only
					// horizontal motion toward the bulkhead centre is cancelled.
					if (!isNPC || thruster == null || !thruster.activated)
					{
						Vector3 vel = rigidbody.velocity;

						if (roomBulkhead.entity != null && roomBulkhead.width > 0)
						{
							Vector3 posThing = roomBulkhead.position;
							// Example: a bulkhead at x 5 with width 0.4 and an entity at x 4.9
							// give a target x of 5 - 0.45 = 4.55.
							posThing.x += ((pos.x < roomBulkhead.position.x) ? -1f : 1f) * (roomBulkhead.width + 0.05f);
							if (entityThruster != null)
								entityThruster.SetTargetPosition(posThing);

							vel.x = (pos.x < roomBulkhead.position.x) ? -1f : 1f;
							rigidbody.velocity = vel;
						}
						else if ((vel.x > 0) == (pos.x < roomBulkhead.position.x))
						{
							vel.x = 0;
							rigidbody.velocity = vel;
						}
					}
				}
				else
				{
					// On the ground the entity is pushed away from the bulkhead centre at 2 units
					// sideways, with a small upward component.
					Vector3 go_thisway = new Vector3((pos.x < roomBulkhead.position.x) ? -2f : 2f, 0.4f, 0f);
					rigidbody.velocity = go_thisway;
				}

				// insideBulkhead reports this blocker, and the seconds spent overlapping add up
				// for timeInsideBulkhead.
				blockingBulkhead = roomBulkhead;
				timeSpentInsideBulkhead += Time.deltaTime;
			}
			else
			{
				blockingBulkhead = null;
				timeSpentInsideBulkhead = 0;
			}
		}

		if (isSynced)
			return;

		if (!independentAI)
			return;

		if (GetState(State.zombified))
			return;

		if(aiHandler.profile != null && !aiHandler.profile.hasAggroTasks)
			return;

		switch (aiHandler.state)
		{
			// If there is no target and threatening targets remain, the threat table fills it. A
			// target this entity is allowed to aggro then switches the AI to active and registers
			// aggro with the threat handler.
			case EntityAI.State.idle:
				if (targetEntity == null && threatHandler.HasThreateningTargetsLeft())
				{
					threatHandler.UpdateThreatEntity();
				}

				if (targetEntity != null && IsAllowedToAggro())
				{
					aiHandler.SetState(EntityAI.State.active);
					threatHandler.AggroUs(targetEntity);
				}
				break;

			// With no target, the threat table is asked again, and the AI goes idle only if there
			// is still none and dropping aggro is allowed.
			case EntityAI.State.aggro:
				if (targetEntity == null)
				{
					threatHandler.UpdateThreatEntity();
					if (targetEntity == null && threatHandler.isAllowedToDropAggro)
						aiHandler.SetState(EntityAI.State.idle);
				}
				else if ((!threatHandler.IsStillAggroing(targetEntity) && !IsWithinAggroRange(targetEntity)) || targetEntity.dead || targetEntity.disabled)
				{
					// A target is given up when it is dead, disabled, or both no longer aggroed
					// and out of range. Override targets are dropped only when nothing is aggroed
					// any more. ForceTargetEntity(null) lowers the old target's aggro count before
					// the next target is chosen.
					if (!threatHandler.IsStillAggroing())
	                {
	                    DropAggroOnOverrideTargets();
	                }
	                threatHandler.DropAggroOn(targetEntity);
                    
	                ForceTargetEntity(null);
	                threatHandler.UpdateThreatEntity();
                    
	                if (targetEntity == null)
	                {
	                    aiHandler.SetState(EntityAI.State.idle);
	                }
				}
				break;
		}
	}

	public void SetStats(EntityStats entStats)
	{
		// Replacing existing stats carries the old level over: a current level of 7 and new stats
		// at level 1 leave level 7. Passing null installs a fresh EntityStats and so discards the
		// old level.
		if(entStats != null)
		{
			if(entityStats != null)
			{
				int lvl = entityStats.level;
				entityStats = entStats;
				entityStats.level = lvl;
			}
			else
				entityStats = entStats;
		}
		else
		{
			entityStats = new EntityStats();
		}
	}

	protected Weapon AddWeaponLogic(InventoryWeaponItem weaponItem)
	{
		// The new weapon's id is the list count before adding, so ids match list positions as long
		// as weapons are only appended; weaponID and secondaryWeaponID rely on this. The weapon's
		// events go to this entity's virtual handlers, and the cast requires this entity to be a
		// GameEntity.
		Weapon newWeap = new Weapon(weaponItem ?? InventoryWeaponItem.empty, weaponList.Count);
		if (newWeap != null)
		{
			newWeap.OnWeaponFire += OnWeaponFire;
			newWeap.OnWeaponPreFire += OnWeaponPreFire;
			newWeap.OnWeaponReload += OnWeaponReload;
			newWeap.OnWeaponReloadEnd += OnWeaponReloadEnd;
			newWeap.actualStats.ApplyOnEquipModifiers((GameEntity)this);
		}
		weaponList.Add(newWeap);
		hasWeaponListChanged = true;
		return newWeap;
	}

	/// <summary>
	/// Stores the weapon's id, which is its list index; null resets to the int.MaxValue marker.
	/// </summary>
	public virtual void SetCurrentWeapon(Weapon wep) { weaponID = wep == null ? int.MaxValue : wep.id; }
	public virtual void SetCurrentSecondaryWeapon(Weapon wep) { secondaryWeaponID = wep == null ? int.MaxValue : wep.id; }

	public void SetArmor(InventoryArmorItem armorInvItem)
	{
		armorItemActualStats = armorInvItem;
		armorItemActualStats.ApplyOnEquipModifiers((GameEntity)this);
	}

	public void SetHelmet(InventoryHelmetItem helmetInvItem)
	{
		helmetItemActualStats = helmetInvItem;
		helmetItemActualStats.ApplyOnEquipModifiers((GameEntity)this);
	}

	public virtual void SetTool(InventoryToolItem toolInvItem)
	{
		toolItemActualStats = toolInvItem;
		toolItemActualStats.ApplyOnEquipModifiers((GameEntity)this);
		// Needs entityStats to be set already, because Awake leaves it null and the character
		// class is written into it.
		entityStats.SetCharacterClass(toolInvItem);
	}

	public virtual void ProcessAttack(Entity target)
	{
		//Called before ProcessDamage, modifies the Entity/parameters instead of the final Damage
	}

	public virtual float ProcessDamage(Entity attacker, Weapon wep, float damage, int enemyLvl, DamageType type)
	{
		return damage;
	}

	public virtual void OnDamage(Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage = false, bool processAbsorbAndResist = true, Bullet bullet=null)
	{
		//this one can be overridden by individual classes, but be careful to always do base.OnDamage() at the end, since we need it
		if (OnEntityDamage != null)
			OnEntityDamage(this, attacker, weapon, damage, type, reflectedDamage);

		if(GlobalOnEntityDamaged != null)
			GlobalOnEntityDamaged(this);
	}

	public virtual void OnHeal(Entity healer, float healAmount, bool healFromPills=false, bool healFromConsumable=false, bool healFromLeech = false)
	{
		//again, same as OnDamage
		if (OnEntityHeal != null)
			OnEntityHeal(this, healer, healAmount);
	}

	public virtual void OnMoraleChange(float amount)
	{
	}

	public virtual void OnDeath(Entity killer)
	{
		// Walking stops while the facing flag is kept. Then listeners are told, the threat handler
		// neutralizes this entity, and the target is cleared through ForceTargetEntity so the old
		// target's aggro count drops. Finally all AI tasks are removed.
		ToggleWalkState(false, isWalkingLeft);

		if (OnEntityDeath != null)
			OnEntityDeath(this, killer);

		if(GlobalOnEntityDeath != null)
			GlobalOnEntityDeath(this);

		threat.NeutralizeSelf(!isNPC, false);
        
        ForceTargetEntity(null);
		aiHandler.RemoveAllTasks(true);
	}

	public virtual Entity TestLineOfSight(Entity attacker)
	{
		//give our weapon the options to fire through a shield
		return this;
	}

	public bool IsLineOfSightClear(Entity otherEntity, bool ignoreDoors)
	{
		if (otherEntity == null)
			return false;

        Room myRoom = currentRoom;
		Room otherRoom = otherEntity.room;
        Vector3 myPosition = transform.position;
		Vector3 otherPosition = otherEntity.transform.position;

		// Returns false, with a debug message, when either room is unknown. If the other entity is
		// in an elevator shaft, only whether both positions map to the same shaft floor is
		// checked.
		if (myRoom == null || otherRoom == null)
		{
			if (myRoom == null)
                MonoSingleton<DebugDisplay>.instance.AddErrorMessage(this + "'s room is invalid (IsLineOfSightClear)!", Color.red, 5f, false);
			if (otherRoom == null)
                MonoSingleton<DebugDisplay>.instance.AddErrorMessage("Other entity's room room is invalid for "+ this+" (IsLineOfSightClear)!", Color.red, 5f, false);

			return false;
		}

		if (otherRoom.IsElevator())
		{
			ElevatorShaft elevShaft = (ElevatorShaft)otherRoom;
			return (elevShaft.GetFloor(myPosition.y, true) == elevShaft.GetFloor(otherPosition.y, true));
		}

		// In the same room, only a bulkhead between the two points blocks. Across rooms, a closed
		// door blocks unless ignoreDoors is set, and then each room in the chain, fetched with a
		// limit of 6, is tested for a blocking bulkhead.
		if (myRoom == otherRoom)
			return !myRoom.IsBulkheadBlockingLineOfSight(myPosition, otherPosition, this);

		List<Room> rooms;
		if (!ignoreDoors && !myRoom.IsDoorBetweenRoomsOpen(otherRoom))
			return false;

		rooms = myRoom.GetRoomChain(otherRoom, 6);

		foreach (Room r in rooms)
		{
			if (r.IsBulkheadBlockingLineOfSight(myPosition, otherPosition, this))
				return false;
		}

		return true;
	}

	public void FireWeaponImmediately(Weapon wep, Entity target)
    {
        // The target is swapped directly rather than through ForceTargetEntity, so no aggro
        // callbacks fire and no counts change; the previous target comes back once the fire
        // handler returns.
        var prevTarget = targetEntity;
        targetEntity = target;

        OnWeaponFire(wep); // instantly fire

        targetEntity = prevTarget;
    }

    protected virtual void OnWeaponFire(Weapon wep) { }
	protected virtual void OnWeaponPreFire(Weapon wep) { }

	//happens when the bullet is to be destroyed, but did not hit or it was blocked (e.g. player might want to take that into account for achivements)
	protected virtual void OnWeaponMiss(Weapon wep, Bullet bullet, bool blocked = false)
	{

	}

	protected virtual void OnWeaponReload(WeaponEventArgs args)
	{
        Entity target = targetEntity;

        if(target == null) return;

		if (secondaryWeapon != null || weapon.dontHideOnSwitch)
			return; //ignore
	}

	public Weapon GetNextWeapon()
	{
		//search for another weapon that hasnt been emptied yet (should avoid equipping the same weapon twice)
		foreach (Weapon wep in weaponList)
		{
			// Skips whatever is equipped in either hand and returns the first remaining weapon in
			// list order that has ammo or is melee, or null when none qualifies.
			if (wep.id == weaponID || wep.id == secondaryWeaponID)
				continue;

			if (wep.ammo > 0)
				return wep;
			if (wep.actualStats.baseStats.isMelee)
				return wep;
		}

		return null;
	}

	public Weapon GetAWeaponThatNeedsToBeReloaded()
	{
		// Returns the first weapon in list order that needs reloading or is already reloading.
		foreach (Weapon wep in weaponList)
		{
			if (wep.NeedsReloading())
				return wep;

			if (wep.reloading)
				return wep;
		}

		return null;
	}

	protected virtual void OnWeaponReloadEnd(Weapon wep)
	{
	}

	public virtual bool IsAllowedToAttack(Entity target)
	{
		if (target == this)
			return false;

		return true;
	}

	public virtual void OnNeutralTargetAttacking(Entity attacker)
	{
		threat.AddEntity(attacker);
	}

	public virtual void OnIdleStateChange(bool idle)
	{
	}

	public virtual void ToggleWalkState(bool walking, bool walkingLeft)
	{
		isWalking = walking;
		isWalkingLeft = walkingLeft;
	}

	public void TurnTowards(Entity entity)
	{
		// A yaw of 180 faces left; when both x positions are equal, the entity faces right.
		transform.rotation = Quaternion.Euler(0, (transform.position.x > entity.transform.position.x) ? 180 : 0, 0);
	}

	public void TurnTowards(Vector3 position)
	{
		transform.rotation = Quaternion.Euler(0, (transform.position.x > position.x) ? 180 : 0, 0);
	}

	public void TurnTowards(bool left)
	{
		transform.rotation = Quaternion.Euler(0, left ? 180 : 0, 0);
	}

	public bool IsFacingLeft()
	{
		// Reads the quaternion's y component: Euler(0, 180, 0) has a y of 1 and Euler(0, 0, 0) a y
		// of 0, which matches the two facings that TurnTowards sets.
		return transform.rotation.y != 0; ;
	}

	public bool IsToTheLeft(Entity other)
	{
		return transform.position.x > other.transform.position.x;
	}

	public bool IsToTheLeft(Vector3 position)
	{
		return transform.position.x > position.x;
	}

	public virtual void SetTargetEntity(Entity entity, bool isOverride)
	{
        ForceTargetEntity(entity);
		targetEntityIsOverride = isOverride;
	}

    public void ForceTargetEntity(Entity entity)
    {
        // Aggro callbacks fire only when the target actually changes, so assigning the same target
        // again does not count twice. The old target loses its count before the new one gains one.
        var prevTarget = targetEntity;
        targetEntity = entity;

        if (prevTarget != entity)
        {
            if (prevTarget != null) prevTarget.OnLoseAggro(this);
            if(entity != null) entity.OnGetAggro(this);
        }
    }

	public virtual Entity GetOverrideTargetEntity()
	{
		//override without a "SetTargetEntity", so you don't cache the reference
		return null;
	}

	public virtual void OnGetAggro(Entity entity)
	{
		aggroCount++;
	}

	public virtual void OnLoseAggro(Entity entity)
	{
		aggroCount--;
	}

	public virtual void OnGenerateThreat(Entity target, float amount)
	{
	}

	public virtual void DropAggroOnOverrideTargets()
	{
	}

	public virtual void OnAIStateChange(EntityAI.State state)
	{
		// Any non-idle AI state re-enables a disabled entity. It writes the field directly, so no
		// OnDisabledToggle message goes out.
		if(state != EntityAI.State.idle)
		{
			//if disabled turn it on
			if (isDisabled)
				isDisabled = false;
		}
	}

	public virtual void OnPostAIStateChange(EntityAI.State state)
	{
	}

	public virtual void OnTouchFloorCollider(bool collision)
	{
		isInAir = !collision;
	}

	public virtual void Kill(Entity killer)
	{
	}

	public bool IsInFront(Entity otherEntity)
	{
		// Uses the same quaternion test as IsFacingLeft: facing left, the other entity must be at
		// a smaller x; facing right, at a larger x. An equal x is never in front.
		if (transform.rotation.y != 0)
			return otherEntity.transform.position.x < transform.position.x;
		else if (transform.rotation.y == 0)
			return otherEntity.transform.position.x > transform.position.x;
		
		return false;
	}

	public bool HasClearLineOfSightTo(Entity entity)
	{
		//check if entity is in the forward direction first
		if (!IsInFront(entity))
			return false;

		//see if entity is inside the same room
		if (room == entity.room)
		{
			// In the same room, facing the right way is enough; no bulkhead or distance check is
			// made.
			return true;
		}

        // if different rooms, check if entity is in the space between rooms
		Vector3 p1 = transform.position;
		Vector3 p2 = entity.transform.position;
		
		if (room != entity.room) // not the same room
		{
			// let's see if it's attacking through the door
			if (room.IsDoorBetweenRoomsOpen(entity.room) && room.CanBeAccessedBy(entity))
			{
                // Example: from y 2.0, a target at 2.25 passes and one at 2.35 does not.
                if (p2.y < p1.y + 0.3f && p2.y > p1.y - 0.3f) // allow for some leeway in Y axis
                {
                	// npc is considered to have a clear line of sight towards the entity
                    return true;
                }
			}
		}

		return false;
	}

	public bool CanOurEntitySee(Entity other)
	{
        if (room == null || other.room == null) return false; // cannot see if there is not room involved

		// Returns false when either room is unknown; otherwise the map decides from both positions
		// and both rooms.
		return MonoSingleton<IMap>.instance.IsLineOfSightBetweenTwoPointsClear(transform.position, other.transform.position, room, other.room, this);
	}

	public virtual bool IsWithinAggroRange(Entity enemy)
	{
		// The conversion to Vector2 drops z, so only x and y count. The limit is a strict 2:
		// offsets of (1.5, 1.5) give about 2.12, which is out of range.
		return Vector2.Distance(enemy.transform.position, transform.position) < 2f;
	}

	public float GetHorizDistanceFrom(Entity other)
	{
		return Mathf.Abs(transform.position.x - other.transform.position.x);
	}

	public List<Entity> GetEntitiesWithinAggroRange()
	{
		List<Entity> ents = new List<Entity>();

		// Needs a current room. Only living entities on the opposite side, NPC against non-NPC, in
		// that room are considered.
		foreach (Entity entity in room.entities)
		{
			if (entity.dead || entity.isNPC == isNPC)
				continue;

			if (IsWithinAggroRange(entity))
			{
				ents.Add(entity);
				continue;
			}
		}

		return ents;
	}

	public void UpdatePositionOnPlatform(Vector3 currentPos)
	{
		// Only the vertical change since the previous call is applied: a platform going from 3.0
		// to 3.4 moves the entity up 0.4. The first call after a reset only records the position.
		if(platformPositionSet)
		{
			Vector3 deltaPos = currentPos - previousPlatformPosition;
			transform.position += new Vector3(0, deltaPos.y, 0);
		}

		previousPlatformPosition = currentPos;
		platformPositionSet = true;
	}
	
	public void ResetPositionOnPlatform()
	{
		previousPlatformPosition = gameObject.transform.position;
		// Clearing the flag makes the next UpdatePositionOnPlatform record the position instead of
		// moving the entity.
		platformPositionSet = false;
	}

	public void ForcePositionOnPlatform(Platform platform)
	{
		previousPlatformPosition = gameObject.transform.position;
		// Seeds the stored y with the platform height, so the next UpdatePositionOnPlatform moves
		// the entity by how far the platform has moved from that height.
		previousPlatformPosition.y = platform.height;
		platformPositionSet = true;
		isOnPlatform = true;
	}

    public virtual bool IsAllowedToAggro()
    {
        return true;
    }

	public void SetThreatening(bool threatening)
	{
		isThreatening = threatening;
	}

	public virtual bool IsFriendly(Entity other)
	{
		// Friendship depends only on whether both entities are NPCs or both are not.
		return isNPC == other.isNPC;
	}

	public virtual bool IsFriendlyTowardsPlayer()
	{
		return !isNPC;
	}

	public virtual void SetVelocity(Vector3 velocity)
	{
		if (!rigidbody.isKinematic)
			rigidbody.velocity = velocity;
	}

	public void ForceVelocity(Vector3 velocity)
	{
		// Same as the base SetVelocity but not overridable, so subclass rules in SetVelocity are
		// bypassed.
		if (!rigidbody.isKinematic)
			rigidbody.velocity = velocity;
	}

	public virtual float GetMovementSpeed()
	{
		return stats.movementBaseSpeed;
	}

	public void SetIndependentAI(bool isIndependent)
	{
		independentAI = isIndependent;
	}

	public override string ToString()
	{
		// Gives, for example, "(12) name", using the stats' entity name when stats exist and the
		// GameObject name otherwise.
		return "(" + entityID + ") " + (entityStats != null ? entityStats.entityName : name);
	}

	#region ISyncObject

	public SyncObjectType syncType { get { return SyncObjectType.entity; } }
	public int snapshotMaxSize { get { return 30; } } //self snapshot
	public ushort id { get { return entityID; } }

	public HoveredObjectType hoverObjectType { get { return HoveredObjectType.entity; } }
	public Collider hoverCollider { get {
			// Computed on each read: the first enabled trigger box collider wins, then the first
			// box collider of any kind, else null.
			BoxCollider[] comps = GetComponents<BoxCollider>();
			foreach (BoxCollider comp in comps) {
				if (comp != null && comp.isTrigger && comp.enabled) {
					return comp;
				}
			}
			if (comps.Length > 0) {
				return comps[0];
			}

			return null;
		}
	}
	/// <summary>
	/// Entities friendly to the player get 1 and all others get 3.
	/// </summary>
	public int hoverPriority { get { return IsFriendlyTowardsPlayer() ? 1 : 3; } }

	public void SetNetworkID(ushort id)
	{
		entityID = id;
	}

	//Init once everything on the objects exists already
	public virtual void InitializeSyncStuff() { }

	public virtual bool RequiresSyncing()
	{
		return false;
	}

	public virtual void CreateSnapshot(uint snapshot, float time = 0)
	{
	}

	public virtual void WriteSnapshot(NetPacket p, uint previous)
	{
	}


	public virtual void ReadSnapshot(NetPacket p)
	{
	}

	public virtual void ProcessInterpolation()
	{
	}

	#endregion

	public static float MaxHealingAmount(int level, int crewCount)
	{
		// Example: level 10 with 3 crew gives (470 - 211.12) * 3 * 2/3 = 517.76. Levels 4 and
		// below give a negative amount.
		return (47f * level - 211.12f) * crewCount * (2f /3f);
	}

	public bool onPlatform {
		get {
			// Clients use the flag set by SetOnPlatformSynced. Elsewhere, the detection in Update
			// or an assigned special platform counts.
			return MonoSingletonMultiScene<NetworkManager>.instance.isClient ? isOnPlatformSynced : (isOnPlatform || currentSpecialPlatform != null);
		}
	}

	public Platform specialPlatform {
		get { return currentSpecialPlatform; }
		set { currentSpecialPlatform = value; }
	}

	public void SetOnPlatformSynced(bool onPlatform) {
		isOnPlatformSynced = onPlatform;
	}

	#region Bulkhead crap
	protected RoomBulkhead blockingBulkhead = null;
	public Rect rectangle
	{
		get
		{
			// The rectangle starts at the entity's y and is centred on its x. Its width is at
			// least 0.2 and its height at least entityHeight: collider extents of 0.15 in x give a
			// width of 0.3, from x - 0.15 to x + 0.15.
			float width = 0.2f;
			float height = entityHeight;
			Vector3 position = transform.position;
			BoxCollider entityCollider = collisionEntity.entityCollider;

			if (entityCollider != null)
			{
				width = Mathf.Max(width, entityCollider.bounds.extents.x * 2f);
				height = Mathf.Max(height, entityCollider.bounds.extents.y * 2f);
			}

			return new Rect(position.x - width / 2, position.y, width, height);
		}
	}

	protected float timeSpentInsideBulkhead = 0;

	public bool insideBulkhead { get { return blockingBulkhead != null; } }
	public float timeInsideBulkhead { get { return timeSpentInsideBulkhead; } }
	#endregion
}
