/*
 * Runtime state and behaviour for a combat-capable actor in the scene. It covers weapon grip
 * points, status-effect UI, tool usage, combat statistics, attachment and linking, faction and
 * reputation, network sync and teardown. Awake creates every collection, caches components, parses
 * the faction, builds a formation wrapper and a sync handler, colours the outline by friendliness
 * and derives speech pitch from height, so most members throw or return null if used before Awake.
 * Teardown goes through DestroyInstantiatedObjects, reached at once by DestroyImmediately or later
 * by OnDissolveFinish's coroutine once casted status effects end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Extensions;
using UnityEngine;

public partial class GameEntity : Entity, IHackable
{
    private const float bloodInstantiationMinInterval = 0.1f;
    private const float impactEffectMinInterval = 0.1f;
    private const float bulletSparkMinInterval = 0.1f;
    private const float bulletParticlesMinInterval = 0.2f;
    /// <summary>
    /// Static and writable, so a change here applies to every entity at once.
    /// </summary>
    public static bool PoolBullets = true;
    private const float PositionValidationInterval = 2.5f;
    private const int MaxSnapshots = 32;
    private const float InterpolationWindow = 0.075f;
    private const float ErrorMargin = 0.01f;
    public GameObject rightArm;
    public GameObject leftArm;
    public GameObject weaponGripPoint;
    protected GameObject weaponGripPoint2;
    public UIPlayTween tweenPlayer;
    public TweenPosition positionTweener1;
    public TweenRotation tweenRotation;
    public float bloodOffset = 0.2f;
    public GameObject bloodPrefab;
    public PhysicMaterial phyMat;
    public float timeDead;
    public float bleedTimeAfterDeath = 10f;
    public GameObject blobShadowPrefab;
    protected GameObject blobShadowInstance;
    public Vector3 avatarImageOffset = Vector3.zero;
    public Transform statusEffectPoint;
    public GameObject statusEffectPrefab;
    public GameObject uiRoot;
    public Transform particleEffectPosition;
    public GameObject dingPrefab;
    public EntityAnimationController entityAnimator;
    private bool isMovingToToolTarget;
    private bool isUsingTool;
    private ToolUsageHandler usedTool;
    private Quaternion idleRotation;
    private float idleAnimationTimer;
    private bool stopWalking;
    private float stopWalkingTimer;
    private float movementStateChangeHappened;
    private float stationarityStarted;
    protected bool isWieldingTwoHander;
    /// <summary>
    /// Keyed by an int identifier; created empty in Awake together with the label map and the
    /// render list.
    /// </summary>
    public Dictionary<int, UIStatusEffectIcon> statusEffectIcons;
    public Dictionary<UnityEngine.GameObject, UILabel> statusEffectLabels;
    protected List<UIStatusEffectIcon> statusEffectIconsToBeRendered;
    public List<LootItem> collectiblesToBeDeleted;
    protected Entity overrideTargetEntity;
    private List<Entity> childEntityList;
    protected GameEntityStats actualStats;
    protected Renderer entityRenderer;
    private bool isCloaked;
    private bool cloakBreakingEventOccured;
    private GameObject toolStartEffectObj;
    private GameObject toolFinishEffectObj;
    protected List<ToolUsageHandler> toolUsageList;
    private GameEntity toolOverrideTarget;
    private Vector3 toolOverridePosition;
    private bool hasToolOverrideTarget;
    public DialogueClass dialogueClass;
    public GameObject outlineObject;
    private int numberOfDeaths;
    protected bool hasDissolved;
    private bool characterRevivalFailed;
    private float timeOfDeath;
    protected List<StatusEffect> statusEffectsToBeTransferedToNextTarget;
    protected ModelInfo modelInfo;
    private float nextInterval = 0.01f;
    private float previousLine;
    protected bool isInCombat;
    private float timeInCombat;
    private float damageCausedInCombat;
    public bool ignorePitchByHeight;
    private bool hasAttackedCurrentTarget;
    private bool hasReloadedSinceAttackingCurrentTarget;
    private float startedAttackingCurrentTarget;
    private float lastBloodInstantiationTime;
    private float lastImpactEffectTime;
    private float lastBulletSparkTime;
    private float lastBulletParticlesTime;
    protected GameEntityType gameEntityType;
    private Entity lastHostileEntity;
    private float deactivationTimer;
    private bool neutralizeOnDeactivate;
    protected bool isInvincible;
    private MountableEntity entityMount;
    private TintableEntity tintableEntity;
    protected GameEntity ownerEntity;
    private List<GameEntity> attachedEntityList;
    private bool isAttached;
    private GameEntity attachedPatentEntity;
    protected bool isAttachedToPosition;
    private Vector3 attachPosition;
    private Quaternion attachRotation;
    private float originalFloorOffset;
    private Func<bool> isParentFacingLeft;
    private GameEntity.LinkType entityLinkType;
    private GameEntity linkedEntity;
    private Hose linkHose;
    protected UIAggroArrow aggroArrow;
    protected bool gameEntityStarted;
    public bool idleRotationDisabled;
    private bool isFactionFriendly;
    private bool sniperAiming;
    private Faction entityFaction;
    private ReputationTable reputationTable;
    protected bool isNPCFriendly;

    public event Action<Entity, Entity, bool> OnEntityTargetChange;
    public event Action<Entity, Entity, bool> OnEntitySetOverrideTarget;
    public event Action<Entity, bool> OnEntityCombatStateChange;
    private bool canEntityBeAttacked = true;
    protected bool spawnLootOnDeath = true;

    protected bool rewardsXpOnDeath = true;
    public bool canBeResurrected = true;
    public bool playFactionalDeathSound = true;
    protected bool hasOutline = true;
    protected Color entityBaseTint = Color.white;
    private bool isTargetableBeforeEventTrigger = true;
    public bool rotateTowardsTarget = true;
    private bool isUsingToolAutomatically = true;
    public float speechPitch = -1.8f;
    /// <summary>
    /// Null when no shadow prefab is set, when a mount already exists at Awake, or after teardown
    /// has destroyed the shadow.
    /// </summary>
    public GameObject BlobShadowInstance
    {
        get { return blobShadowInstance; }
    }
    public GameEntity.OnFireWeaponCB OnFireWeapon;
    public Color baseTint
    {
        get
        {
            return entityBaseTint;
        }
    }

    public bool movingToToolTarget
    {
        get
        {
            return isMovingToToolTarget;
        }
    }
    public bool usingTool
    {
        get
        {
            return isUsingTool;
        }
    }
    public override bool targetable
    {
        get
        {
            // All three flags must hold, so cloaking hides the entity from targeting even when the
            // base targetable flag is true.
            return isTargetable && !isCloaked && isTargetableBeforeEventTrigger;
        }
    }
    public ToolUsageHandler toolBeingUsed
    {
        get
        {
            return usedTool;
        }
    }
    public bool stoppedWalking
    {
        get
        {
            // True only when the entity is not walking and no stop-walking transition is pending.
            return !walking && !stopWalking;
        }
    }
    public float movementStateChanged
    {
        get
        {
            // Elapsed seconds on the networked clock since the last recorded movement-state
            // change, unlike hasBeenStationary, which uses local Time.time.
            return NetTime.time - movementStateChangeHappened;
        }
    }
    public float hasBeenStationary
    {
        get
        {
            // Reports 0 while walking and otherwise the local seconds since stationarityStarted
            // was stamped.
            return isWalking ? 0f : Time.time - stationarityStarted;
        }
    }
    public bool wielding2Hander
    {
        get
        {
            return isWieldingTwoHander;
        }
    }
    public ReadOnlyCollection<Entity> childEntities
    {
        get
        {
            // The read-only wrapper still shows later changes to the list but stops callers adding
            // or removing children through it.
            return childEntityList.AsReadOnly();
        }
    }
    public Renderer rend
    {
        get
        {
            return entityRenderer;
        }
    }
    public bool cloaked
    {
        get
        {
            return isCloaked;
        }
    }
    public bool cloakBreakingEvent
    {
        get
        {
            return cloakBreakingEventOccured;
        }
        set
        {
            cloakBreakingEventOccured = value;
        }
    }
    public GameEntityStats actualStatics
    {
        get
        {
            return actualStats;
        }
    }
    public GameObject toolStartEffect
    {
        get
        {
            return toolStartEffectObj;
        }
    }
    public GameObject toolFinishEffect
    {
        get
        {
            return toolFinishEffectObj;
        }
    }
    public List<ToolUsageHandler> toolList
    {
        get
        {
            // Hands out the live list, so callers' changes affect this entity directly.
            return toolUsageList;
        }
    }
    public virtual ToolUsageHandler tool
    {
        get
        {
            return toolActualStats.usageContainer;
        }
    }
    public bool usingToolAutomatically
    {
        get
        {
            return isUsingToolAutomatically;
        }
        set
        {
            // Turning automatic use on drops any manually chosen tool target; turning it off keeps
            // the current target.
            isUsingToolAutomatically = value;
            if (value)
            {
                ResetToolTarget();
            }
        }
    }
    public GameEntity toolTarget
    {
        get
        {
            return toolOverrideTarget;
        }
    }
    public Vector3 toolPosition
    {
        get
        {
            return toolOverridePosition;
        }
    }
    public bool hasToolTarget
    {
        get
        {
            return hasToolOverrideTarget;
        }
    }
    public int deaths
    {
        get
        {
            return numberOfDeaths;
        }
    }
    public bool dissolved
    {
        get
        {
            return hasDissolved;
        }
    }
    public bool revivalFailed
    {
        get
        {
            return characterRevivalFailed;
        }
        set
        {
            characterRevivalFailed = value;
        }
    }
    public float deathTime
    {
        get
        {
            return timeOfDeath;
        }
    }
    public override Sprite sprite
    {
        get
        {
            // Looks up the component on every access and yields null when the object has no
            // SpriteRenderer.
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            return (spriteRenderer != null) ? spriteRenderer.sprite : null;
        }
    }
    public void TransferEffectsToNextTarget(List<StatusEffect> effects)
    {
        // Appends as given, keeping duplicates; the list only exists after Awake.
        statusEffectsToBeTransferedToNextTarget.AddRange(effects);
    }
    public ModelInfo model
    {
        get
        {
            return modelInfo;
        }
    }
    public bool inCombat
    {
        get
        {
            return isInCombat;
        }
    }
    public float damagePerSecond
    {
        get
        {
            // Average damage per combat second, e.g. 300 damage over 12 seconds gives 25; before
            // any combat time accrues it returns 0 instead of dividing by zero.
            return (timeInCombat != 0f) ? (damageCausedInCombat / timeInCombat) : 0f;
        }
    }
    public bool attackedCurrentTarget
    {
        get
        {
            return hasAttackedCurrentTarget;
        }
    }
    public bool attackedCurrentTargetForAWhile
    {
        get
        {
            return hasAttackedCurrentTarget && startedAttackingCurrentTarget >= 1f;
        }
    }
    public bool IsType(GameEntityType type)
    {
        // Flag test that passes when any requested bit is set: with flags A|B stored, IsType(A|C)
        // is true while IsStrictlyType(A|C) is false.
        return (gameEntityType & type) != 0;
    }
    public bool IsStrictlyType(GameEntityType type)
    {
        // Passes only when every requested bit is set; an empty mask always passes here and always
        // fails IsType.
        return (gameEntityType & type) == type;
    }
    public void AddType(GameEntityType type)
    {
        gameEntityType |= type;
    }
    public void RemoveType(GameEntityType type)
    {
        // Clears just the given bits and leaves every other type flag as it was.
        gameEntityType &= ~type;
    }
    public bool canbeAttacked
    {
        get
        {
            // An active conversation blocks attacks whatever the stored flag says, so the getter
            // can return false right after the setter stored true.
            return this.canEntityBeAttacked && (ConversationManager.instance == null || !ConversationManager.instance.HasConversation);
        }
        set
        {
            this.canEntityBeAttacked = value;
        }
    }
    public Entity lastHostileEnemy
    {
        get
        {
            return lastHostileEntity;
        }
    }
    public bool invincible
    {
        get
        {
            // Any active conversation also makes the entity invincible, on top of the stored flag.
            return isInvincible || (ConversationManager.instance != null && ConversationManager.instance.HasConversation);
        }
    }
    public MountableEntity mount
    {
        get
        {
            return entityMount;
        }
    }
    public override bool shouldBeKinematic
    {
        get
        {
            // Physics goes kinematic if the entity is mounted, attached to a parent or marked
            // static.
            return entityMount != null || isAttached || isStatic;
        }
    }
    public TintableEntity tintEntity
    {
        get
        {
            return tintableEntity;
        }
    }
    public GameEntity owner
    {
        get
        {
            return ownerEntity;
        }
        set
        {
            // A non-null owner passes on its faction, reputation table and friendliness; assigning
            // null clears only the owner and keeps whatever was inherited before.
            ownerEntity = value;
            if (value != null)
            {
                entityFaction = value.entityFaction;
                reputationTable = value.reputationTable;
                isFactionFriendly = value.isFactionFriendly;
            }
        }
    }
    public List<GameEntity> attachedEntities
    {
        get
        {
            return attachedEntityList;
        }
    }
    public bool attached
    {
        get
        {
            return isAttached;
        }
    }
    public GameEntity attachedParent
    {
        get
        {
            return attachedPatentEntity;
        }
    }
    public bool attachedToPosition
    {
        get
        {
            return isAttachedToPosition;
        }
    }
    public GameEntity.LinkType linkType
    {
        get
        {
            return entityLinkType;
        }
    }
    public GameEntity healthLink
    {
        get
        {
            // Returns the linked entity only for a health link; any other link type yields null.
            return this.entityLinkType == GameEntity.LinkType.health ? this.linkEntity : null;
        }
    }
    public GameEntity linkEntity
    {
        get
        {
            return linkedEntity;
        }
    }
    public bool hasStarted
    {
        get
        {
            return gameEntityStarted;
        }
    }
    public Faction faction
    {
        get
        {
            return entityFaction;
        }
    }
    public void SetOverrideFaction(Faction faction)
    {
        this.entityFaction = faction;
        // The player faction always counts as friendly; any other faction is decided by the ship's
        // friendliness check, and the reputation table is looked up again for the new faction.
        this.isFactionFriendly = this.entityFaction == Faction.player || MonoSingletonMultiScene<GameManager>.instance.ship.IsFactionFriendly(this.entityFaction, false);
        this.reputationTable = ReputationTable.GetTableForFaction(faction);
    }
    public ReputationTable reputation
    {
        get
        {
            return reputationTable;
        }
        set
        {
            reputationTable = value;
        }
    }
    public bool npcFriendly
    {
        get
        {
            return this.isNPCFriendly;
        }
        set
        {
            this.isNPCFriendly = value;
        }
    }
    public void SetSpawnLootOnDeath(bool loot)
    {
        spawnLootOnDeath = loot;
    }
    public void SetRewardsXpOnDeath(bool xp)
    {
        rewardsXpOnDeath = xp;
    }
    protected FormationEntity formationEntity;
    public FormationEntity formation
    {
        get
        {
            return formationEntity;
        }
        set
        {
            formationEntity = value;
        }
    }
    protected float entityDefaultFloorOffset;
    public float defaultFloorOffset
    {
        get
        {
            return entityDefaultFloorOffset;
        }
        set
        {
            entityDefaultFloorOffset = value;
            // Setting the default also resets the current floor offset to the same value.
            floorOffset = value;
        }
    }
    protected CharacterTargetMarker characterTargetMarker;
    public CharacterTargetMarker targetMarker
    {
        get
        {
            return characterTargetMarker;
        }
    }
    public void SetTargetMarker(CharacterTargetMarker marker)
    {
        // The replaced marker is destroyed once the new one is stored; passing null removes and
        // destroys the current marker without a replacement.
        var oldMarker = characterTargetMarker;
        characterTargetMarker = marker;

        if (oldMarker != null)
        {
            oldMarker.DestroySelf(false);
        }
    }

    public bool isStatic;

    private bool entityShouldBeFacingLeft;
    public bool shouldBeFacingLeft
    {
        get
        {
            return entityShouldBeFacingLeft;
        }
        set
        {
            entityShouldBeFacingLeft = value;
        }
    }
    public bool ignoreKnockbacks;
    public bool onlyMoveForward;
    public bool noWalkAnimations;
    public bool hideHealthBar;
    public bool onlyShowPanicBar;
    public bool hideDropletMessages;

    private float oxidativeStressRedirectionTriggerTime;

    public Vector2 targetPosition { get; set; }

    public bool shouldBeWalkingLeft
    {
        get
        {
            // Clients trust the synced walking direction; the host and single player derive it
            // from the target's x, so an equal x counts as not walking left.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                return this.isWalkingLeft;
            }

            return (this.targetPosition.x - base.transform.position.x) < 0 ? true : false;

        }
    }
    public bool isHostingEggs { get; set; }
    protected bool hasEnemyModifiers;
    public bool isChampion
    {
        get
        {
            return this.hasEnemyModifiers;
        }
    }

    protected DestroyableObject targetedDestroyable;
    private Transform targetTransform;
    public bool blocksPath;
    private RoomBulkhead bulkhead;
    public DestroyableObject targetedObject
    {
        get
        {
            return this.targetedDestroyable;
        }
    }
    public void SetTargetedDestroyable(DestroyableObject destroyable)
    {
        this.targetedDestroyable = destroyable;

        if (destroyable != null)
        {
            // Tasks are re-enabled and existing control tasks cleared before the attack task is
            // queued, so the new order is not blocked or overridden by older ones.
            stopAllTasks = false;

            RemoveAllControlTasks();

            // Crew members are cast to Character here; those with a jetpack get the flying attack
            // task and the rest the ground task, both at priority 100.
            if (IsType(GameEntityType.crewMember) && ((Character)this).hasJetpack)
            {
                aiHandler.AddTask(new GameEntityAITask_FlyAndAttackObject(aiHandler), 100, true);
            }
            else
            {
                aiHandler.AddTask(new GameEntityAITask_ProcessObjectAttack(aiHandler), 100, true);
            }
        }
        else
        {
            // Clearing the target removes both kinds of object-attack task, because either may
            // have been queued.
            aiHandler.RemoveAllTasks(GameEntityAITask.processObjectAttack);

            aiHandler.RemoveAllTasks(GameEntityAITask.flyAndAttackObject);
        }
    }
    private List<InventoryItem> additionalLoot;
    private bool hasAdditionalQuestItems;
    public bool hasQuestItems
    {
        get
        {
            return this.hasAdditionalQuestItems;
        }
    }
    protected NetEntity netEntity;
    protected TechTree techTree;
    public NetEntity syncEntity
    {
        get
        {
            return this.netEntity;
        }
    }
    public TechTree techs
    {
        get
        {
            return techTree;
        }
    }
    public bool IsBountyTarget;
    protected float timeToStayIncapacitated
    {
        get
        {
            // Base incapacitation is 5 seconds, or 7 for player-side crew whose ship has a medical
            // bay; NPCs and non-crew always get 5.
            float timeToStayIncapacitated = 5f;
            if (!isNPC && this.IsType(GameEntityType.crewMember))
            {
                ShipData data = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip;
                // In multiplayer, crew owned by another player are checked against their owner's
                // ship, not the local player's ship.
                if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && !((Character)this).IsOwnedByLocalPlayer() && ((Character)this).crewMember.owner != null)
                {
                    data = ((Character)this).crewMember.owner.ship;
                }

                if (data != null && data.HasModuleOfType(MainShipRoomType.medicalBay))
                {
                    timeToStayIncapacitated += 2f;
                }
            }

            return timeToStayIncapacitated;
        }
    }
    private GameObject eventInteractableIndicator;
    private bool eventInteractable;
    public bool IsEventInteractable
    {
        get
        {
            return eventInteractable;
        }
        set
        {
            eventInteractable = value;
            // The indicator is created once, as a child of the status effect point, and is kept
            // when the flag is later cleared.
            if (this.eventInteractable && this.eventInteractableIndicator == null)
            {
                this.eventInteractableIndicator = NGUITools.AddChild(this.statusEffectPoint.gameObject, MonoSingleton<EffectContainer>.instance.eventInteractableIndicatorPrefab);
                EventInteractableIndicator ei = this.eventInteractableIndicator.GetComponent<EventInteractableIndicator>();
                ei.gent = this;
            }

            if (this.eventInteractable)
            {
                // Interactable entities show a green outline; otherwise the colour returns to
                // green or red by friendliness towards the player, so the outline from Awake must
                // exist first.
                this.gameEntityOutline.color = Color.green;
            }
            else
            {
                this.gameEntityOutline.color = this.IsFriendlyTowardsPlayer() ? Color.green : Color.red;
            }
        }
    }
    protected float incapacitationTime;
    public float RemainingIncapacitationBeforeDeath
    {
        get
        {
            float timeDiff = Time.time - incapacitationTime;
            // With a 7 second window and incapacitation 3 seconds ago this yields 4; it clamps to
            // 0 once the window has passed.
            return Mathf.Clamp(timeToStayIncapacitated - timeDiff, 0, timeToStayIncapacitated);
        }
    }
    protected Entity potentialKiller;
    private float[] consumableCooldownEnds;
    public float GetConsumableCooldownEnd(ConsumableType type)
    {
        // Indexed by the enum's integer value into the 15-slot array from Awake; a type value of
        // 15 or more throws IndexOutOfRangeException.
        return this.consumableCooldownEnds[(int)type];
    }
    public void SetConsumableCooldownEnd(ConsumableType type, float time)
    {
        this.consumableCooldownEnds[(int)type] = time;
    }
    public ParticleSystem sprintParticles;
    public GameObject teleportInPrefab;
    public GameObject teleportOutPrefab;
    private float sprintEmission;
    protected bool isSprinting;
    protected float currentSprintTime;
    public bool sprinting
    {
        get
        {
            return this.isSprinting;
        }
    }
    public float sprintTime
    {
        get
        {
            return this.currentSprintTime;
        }
    }
    protected GameEntity overrideHitEffectTarget;
    public void SetOverrideHitEffectTarget(GameEntity target)
    {
        this.overrideHitEffectTarget = target;
    }
    protected RoomHatch entityOccupiedHatch;
    public RoomHatch occupiedHatch
    {
        get
        {
            return entityOccupiedHatch;
        }
        set
        {
            entityOccupiedHatch = value;
            // The blob shadow is hidden while a hatch is occupied and shown again when the hatch
            // is cleared.
            if (blobShadowInstance != null)
            {
                if (value != null)
                {
                    blobShadowInstance.SetActive(false);
                }
                else if (value == null)
                {
                    blobShadowInstance.SetActive(true);
                }
            }
        }
    }

    protected float previousAttack;
    public float timeSincePreviousAttack
    {
        get
        {
            return Time.time - previousAttack;
        }
    }
    public override bool threatening
    {
        get
        {
            // Requires the base threatening flag, existing runtime stats and no knocked-out
            // debuff.
            return isThreatening && actualStatics != null && !actualStatics.HasDebuffOfType(StatusEffectType.knockedOut);
        }
    }

    protected List<NamedObject> namedObjects;
    protected DontGoThroughThings unityPhysicsFixingComponent;
    public ParticleSystem[] particleSystems;
    public GameObject[] effectsToBeDisabledOnDeath;
    private GameEntity medicHealingThisEntity;
    public GameEntity healingMedic
    {
        get
        {
            return this.medicHealingThisEntity;
        }
    }
    public bool beingHealed
    {
        get
        {
            return this.medicHealingThisEntity != null;
        }
    }
    public bool isInsideGooStatue
    {
        get
        {
            // True under a goo statue debuff, or under solidifying goo whose first listed effect
            // of that type is marked shootable.
            return actualStats != null && (actualStats.HasDebuffOfType(StatusEffectType.gooStatue) || (actualStats.HasDebuffOfType(StatusEffectType.solidifyingGoo) && ((SE_SolidifyingGoo)actualStats.typeSortedStatusEffects[(int)StatusEffectType.solidifyingGoo][0]).shootable));
        }
    }
    public bool spawnedInAir
    {
        get;
        set;
    }
    public Transform meleeOverrideTargetPosition;
    public Transform beamPosition;
    public bool preferRangedTargets
    {
        get;
        set;
    }
    public virtual bool allowedToExitCombat
    {
        get { return true; }
    }
    public bool IsTargetedByCrewMember
    {
        get
        {
            // Characters always answer false; others are found by scanning every landing party
            // member's target list.
            if (this is Character)
                return false;

            for (int i = 0; i < LandingPartyHandler.instance.party.members.Count; ++i)
            {
                if (LandingPartyHandler.instance.party.members[i].targets.Contains(this))
                    return true;
            }

            return false;
        }
    }
    public bool IsTargetingCrewMember
    {
        get
        {
            // Can only evaluate, for now, enemies
            if (this is Character)
                return false;

            // Counts only when the current target is a Character.
            if (this.target != null && this.target is Character)
                return true;

            return false;
        }
    }
    public GameObject stealthEffectPrefab;
    public GameObject spawnEffectPrefab;
    public bool triggerSpawnAnimation;
    private bool isDissolving;
    protected Outline gameEntityOutline;
    public Outline outline
    {
        get
        {
            return gameEntityOutline;
        }
    }
    protected Weapon mostRecentlyFiredWeapon;
    public virtual bool isRotativeTurret
    {
        get
        {
            return false;
        }
    }
    public Weapon previouslyFiredWeapon
    {
        get
        {
            return mostRecentlyFiredWeapon;
        }
    }
    protected Weapon mostRecentlyReloadedWeapon;
    public Weapon previouslyReloadedWeapon
    {
        get
        {
            return mostRecentlyReloadedWeapon;
        }
    }
    public bool IsTalking
    {
        get
        {
            // Talking means the latest chat bubble still has its speech bubble script; a missing
            // bubble or script counts as silent.
            if (mostRecentChatBubble == null || mostRecentChatBubble.speechBubbleScript == null)
                return false;

            return true;
        }
    }
    protected bool isElite;
    public bool elite
    {
        get
        {
            return isElite;
        }
    }
    private RigidbodyConstraints deathConstraints;
    private float timeSinceLastValidation;
    private float thisInterval;
    protected int numStatusEffects;
    protected int positiveEffectTail;
    private List<UIStatusEffectIcon> updatedIcons;
    private List<UIStatusEffectIcon> removedIcons = new List<UIStatusEffectIcon>();
    private List<int> removedIndexes = new List<int>();
    private float bloodFloorDecalCooldown;
    private static float totalXPGained;
    private float lastSmallKnockback;
    private static int bulletID;
    protected static GameEntity currentlyInspectedIndividual;
    private MessageDisplay.MessageBubble mostRecentChatBubble;
    protected SpriteRenderer[] cmModifyRenderers;
    protected SpriteRenderer[] cmModifyRenderers2;
    protected MeshRenderer[] cmModifyMeshRenderers;
    private GameObject hackingEffectObject;
    private GameObject hackingBeamObject;
    private GameEntitySnapshot[] snapshots;
    private int currentSnapshot;
    private Transform syncTransform;
    private float smallKnockBackMagnitudeLimit = 1.3f;
    protected override void Awake()
    {
        base.Awake();
        // A component already assigned is kept; the lookup only fills an empty field.
        if (unityPhysicsFixingComponent == null)
        {
            unityPhysicsFixingComponent = GetComponent<DontGoThroughThings>();
        }

        if (this.leftArm != null)
        {
            // The second weapon grip is found by child name under the left arm and stays null if
            // no such child exists.
            Transform weaponGrip = this.leftArm.transform.FindChild("Weapon Grip");
            if (weaponGrip != null)
            {
                this.weaponGripPoint2 = weaponGrip.gameObject;
            }
        }

        if (this.tweenRotation != null)
        {
            // Rotation tweening starts off and has to be enabled explicitly.
            this.tweenRotation.enabled = false;
        }

        if (this.blobShadowPrefab != null && this.entityMount == null)
        {
            // The shadow is instantiated as a separate root object rather than a child, so
            // teardown has to destroy it explicitly.
            this.blobShadowInstance = UnityEngine.Object.Instantiate(this.blobShadowPrefab, base.transform.position, Quaternion.identity);
        }

        this.childEntityList = new List<Entity>();
        this.toolUsageList = new List<ToolUsageHandler>();
        this.collectiblesToBeDeleted = new List<LootItem>();
        this.modelInfo = base.GetComponent<ModelInfo>();
        this.tintableEntity = base.GetComponent<TintableEntity>();
        this.attachedEntityList = new List<GameEntity>();
        this.additionalLoot = new List<InventoryItem>();
        this.namedObjects = new List<NamedObject>();
        this.statusEffectsToBeTransferedToNextTarget = new List<StatusEffect>();

        // One cooldown end time per consumable type, read and written by the consumable cooldown
        // accessors.
        this.consumableCooldownEnds = new float[15];

        this.statusEffectIcons = new Dictionary<int, UIStatusEffectIcon>();
        this.statusEffectLabels = new Dictionary<GameObject, UILabel>();
        this.statusEffectIconsToBeRendered = new List<UIStatusEffectIcon>();

        if (this.sprintParticles != null)
        {
            // The authored emission rate is saved and emission zeroed, leaving the system active
            // but silent until sprinting restores the rate.
            this.sprintEmission = this.sprintParticles.emissionRate;
            this.sprintParticles.emissionRate = 0f;
            this.sprintParticles.gameObject.SetActive(true);
        }

        // Faction parsing runs before the outline colour is chosen by IsFriendlyTowardsPlayer
        // further down.
        ParseFaction();

        if (this.formationEntity == null)
        {
            // A formation assigned before Awake is kept; otherwise a new one wraps this entity.
            this.formationEntity = new FormationEntity(this);
        }
        CreateSyncHandler();

        if (this.triggerSpawnAnimation && this.entityAnimator != null)
        {
            this.entityAnimator.entityAnimator.SetTrigger("spawn");
        }

        this.gameEntityOutline = gameObject.GetOrCreateComponent<Outline>();
        // Green for entities friendly towards the player, red for the rest; IsEventInteractable
        // later overrides this colour.
        this.gameEntityOutline.color = IsFriendlyTowardsPlayer() ? Color.green : Color.red;
        this.gameEntityOutline.parentEntity = this;

        this.techTree = TechTree.local;

        if (!this.ignorePitchByHeight)
        {
            // Shorter entities speak higher: height 0 gives 20, height 0.075 gives 9.1, height 0.5
            // gives about -7.3 and heights of 1.65 or more bottom out at -20.
            speechPitch = Mathf.Clamp((this.entityHeight < 0.15f ? (-1.8f + 21.8f * (1f - this.entityHeight / 0.15f)) : (-20f + 18.2f * (1 - this.entityHeight / 1.65f))), -20f, 20f);
        }
    }

    public void CreateActualStats()
    {
        // Builds fresh runtime stats from the base stats and replaces any previous set.
        actualStats = new GameEntityStats(stats, this);
    }

    private void CreateSyncHandler()
    {
        // Runs only in multiplayer and only once, since an existing sync entity is kept.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && netEntity == null)
        {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                // Clients mark the entity as synced, meaning its state comes from the host; the
                // host-side wrapper leaves the flag false.
                netEntity = new ClientEntity(this);
                this.isSynced = true;
            }
            else
            {
                netEntity = new HostEntity(this);
                this.isSynced = false;
            }
        }
    }

    private void InstantiateToolEffects()
    {
        // Does nothing without a tool usage container; otherwise it hides an existing start effect
        // object.
        if (this.toolActualStats == null || this.toolActualStats.usageContainer == null)
        {
            return;
        }

        if (this.toolStartEffectObj != null)
        {
            this.toolStartEffectObj.SetActive(false);
        }
    }
    private void OnDissolveFinish()
    {
        // Cleanup is scheduled only on the first dissolve; it runs on the InitGame singleton so
        // the coroutine keeps going even if this object is deactivated.
        if (!hasDissolved)
        {
            MonoSingleton<InitGame>.instance.StartCoroutine(this.DestroyInstantiatedObjectsSometimeIntheFuture());
        }
        isDissolving = false;
        hasDissolved = true;
    }
    private IEnumerator DestroyInstantiatedObjectsSometimeIntheFuture()
    {
        // Waits a frame at a time while this entity still has active casted status effects;
        // missing stats end the wait at once.
        while (this.actualStats != null && this.actualStats.HasActiveCastedStatusEffects())
        {
            yield return null;
        }

        this.DestroyInstantiatedObjects(true);

        yield break;
    }
    public void DestroyImmediately()
    {
        // Deactivating first stops the entity acting and rendering during the rest of the frame,
        // since Unity's Destroy only takes effect at the end of the frame.
        gameObject.SetActive(false);
        DestroyInstantiatedObjects(true);
    }
    private void DestroyInstantiatedObjects(bool destroySelf)
    {
        // The single bar evaluates both comparisons; if either the hovered object or the hovered
        // entity is this one, the hover is released.
        if (MonoSingleton<CombatUI>.instance.hovered == gameObject | MonoSingleton<CombatUI>.instance.hoveredEntity == this)
            MonoSingleton<CombatUI>.instance.OnCursorLeave(gameObject, false);

        // The entity leaves network sync before its room, event and weapon references are removed.
        SyncManager.instance.RemoveSyncObject(this);

        if (this.entityOccupiedHatch != null)
        {
            this.entityOccupiedHatch.RemoveOccupant(this);
        }

        if (currentRoom != null && currentRoom.randomEvent != null)
        {
            // Both the event's entity list and its named-entity map are cleaned, the latter only
            // when this entity has an event ID.
            if (currentRoom.randomEvent.entities.Contains(this))
            {
                currentRoom.randomEvent.entities.Remove(this);
            }

            if (!string.IsNullOrEmpty(this.eventID) && currentRoom.randomEvent.namedEntities.ContainsKey(this.eventID))
            {
                currentRoom.randomEvent.namedEntities.Remove(this.eventID);
            }
        }

        if (this.collisionEntity != null)
        {
            this.collisionEntity.DestroyObjects();
        }

        if (this.currentRoom != null)
        {
            this.currentRoom.UnregisterEntity(this);
        }

        DestroyWeapons();

        // Tool effect objects, the aggro arrow and the blob shadow are destroyed and their fields
        // set to null, so a second teardown pass skips them.
        if (this.toolStartEffectObj != null)
        {
            UnityEngine.Object.Destroy(this.toolStartEffectObj.gameObject);
            this.toolStartEffectObj = null;
        }
        if (this.toolFinishEffectObj != null)
        {
            UnityEngine.Object.Destroy(this.toolFinishEffectObj.gameObject);
            this.toolFinishEffectObj = null;
        }

        if (this.aggroArrow != null)
        {
            UnityEngine.Object.Destroy(this.aggroArrow.gameObject);
            this.aggroArrow = null;
        }

        if (this.blobShadowInstance != null)
        {
            UnityEngine.Object.Destroy(this.blobShadowInstance);
            this.blobShadowInstance = null;
        }

        this.startedFlying = Time.time;

        if (destroySelf)
        {
            // NPC enemies are also removed from their spawn room's event list, and an error is
            // logged when that room or event is missing.
            Enemy e = this as Enemy;
            if (isNPC && e != null)
            {
                if (e.spawnRoom != null && e.spawnRoom.randomEvent != null)
                {
                    e.spawnRoom.randomEvent.entities.Remove(this);
                }
                else
                {
                    Debug.LogError("Enemy spawnroom is null, it would appear that something went wrong");
                }
            }
            // Only called with destroySelf true does the entity's own GameObject get destroyed;
            // otherwise just its satellites and registrations are removed.
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
