/*
 * Drives a crew character in combat, which may also be an NPC, on top of GameEntity. Awake
 * allocates the action queue and the targeted-entity collections. Start applies the crew member's
 * data, the cold-breath timing, the minimap marker and the damage subscription. Update then runs
 * each frame: breathing visuals, upright correction, host-side status auras, the rolling damage
 * window behind panic bars, gear drop and manual combat exit. On normal difficulty, lethal damage
 * leads to incapacitation, then second wind, death, defibrillator-style revival or clone
 * resurrection, each step broadcast by the host. Override targets are resolved in the order
 * attackMyTarget, formation group target, initialOverrideTarget, then the base class.
 */
using UnityEngine;           // Unity core
using System.Collections;    // coroutines & IEnumerator
using System.Collections.Generic; // lists, dictionaries
using System.Collections.ObjectModel; // read‑only list wrapper
using System;              // Action / Predicate delegates

using Mathf = UnityEngine.Mathf;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Rect = UnityEngine.Rect;
using Time = UnityEngine.Time;
using Bounds = UnityEngine.Bounds;
using ParticleSystem = UnityEngine.ParticleSystem;
using GameObject = UnityEngine.GameObject;
using Quaternion = UnityEngine.Quaternion;

public class Character : GameEntity
{
    /// <summary>
    /// Seconds a melee dash stays unavailable after it starts or stops; the dashing setter halves
    /// it to 15 seconds for a vanguard with vanguard_VIII.
    /// </summary>
    private const float MeleeDashCD = 30f;
    /// <summary>
    /// If an unsynced incapacitation comes within this many seconds of the last second wind,
    /// OnIncapacitated skips the downed state and hands straight to the base handling.
    /// </summary>
    private const float MinTimeBetweenDownedStates = 5f;
    /// <summary>
    /// Each damage entry expires this many seconds after it is taken, so totalDamageTaken only sums
    /// recent hits.
    /// </summary>
    private const float DamageWindow = 4f;
    /// <summary>
    /// Fraction of total max health that must be lost inside the damage window before
    /// CalculateDamageTaken opens the panic bar.
    /// </summary>
    private const float DamageThreshold = 0.33f;
    /// <summary>
    /// Seconds the panic bar stays open after a damage burst triggers it; OnHeal closes it early on
    /// any non-leech heal.
    /// </summary>
    private const float PanicBarAvailable = 3f;

    public string characterName { get; set; }
    public CrewMember crewMember { get; set; }
    /// <summary>
    /// Counts completed clone resurrections; ReviveAfterClone increments it.
    /// </summary>
    public int cloneNum => timesCloned;

    // Reference to the renderer that draws the outline when a character is selected
    public Renderer outlineRenderer;

    /// <summary>
    /// Start takes entityRenderer from this paperdoll, and Update writes the breathing shader time
    /// into that renderer's material.
    /// </summary>
    public CrewMemberPaperdoll paperDoll;

    // the centre of the model
    public GameObject characterCenter;

    // visual effect used for cold breathing
    public GameObject coldBreath;
    /// <summary>
    /// The particle system on the first child of coldBreath, resolved in Start; Update plays it
    /// once per breathing cycle.
    /// </summary>
    protected ParticleSystem coldParticles;

    // number of times this character has been cloned
    private int timesCloned;

    /// <summary>
    /// Highest-priority override target, set through SetAttackMyTarget; cleared when a manual
    /// override picks another entity, or when GetOverrideTargetEntity finds it dead or disabled.
    /// </summary>
    private Entity attackMyTarget;
    /// <summary>
    /// Lowest-priority override target, below the formation group target; set by
    /// SetInitialOverrideTarget, for example to the nearest enemy on entering combat, and cleared
    /// once the character targets any other entity.
    /// </summary>
    private Entity initialOverrideTarget;

    /// <summary>
    /// Reports whether a SetAttackMyTarget target is currently held.
    /// </summary>
    public bool attackingOtherTarget => attackMyTarget != null;

    // whether the current target is an override (manually set or inherited)
    public override bool targetIsOverride => targetEntityIsOverride && initialOverrideTarget != targetEntity;

    // gear dropped flag
    private bool hasDroppedGear;

    /// <summary>
    /// Three slots indexed by tech tier (0, 1, 2); a slot stays null when its tier or class gives
    /// nothing. InstantiateAbilities must run before the ability lookups, which index the array
    /// directly.
    /// </summary>
    private CharacterAbilityHandler[] abilities;

    // true while we're processing a post‑clone step
    private bool beingCloned;

    // pause action queue
    private PauseActionQueue pauseActionQueue;

    // keep track of target changes
    private float timeLastTargetChange;
    /// <summary>
    /// The target replaced by the last real change in SetTargetEntity, kept together with
    /// timeLastTargetChange.
    /// </summary>
    private GameEntity prevTarget;

    // combined bounds of the child box colliders
    private Bounds combinedBounds;

    protected bool isSelected;

    public CharacterAbilityHandler[] abilityArray => abilities;
    public bool processingCloning => beingCloned;
    public PauseActionQueue actionQueue => pauseActionQueue;
    public float lastTargetChange => timeLastTargetChange;
    public GameEntity previousTarget => prevTarget;

    // combined overlap rectangle
    public Rect OverlapRect
    {
        get
        {
            // Recomputed on every read. The first child box collider seeds the bounds and each
            // later one is encapsulated into them, so colliders spanning x 0..1 and 2..3 give a
            // rectangle at x 0 with width 3. With no box colliders, the bounds from the previous
            // read are returned.
            var boxCols = GetComponentsInChildren<BoxCollider>();
            foreach (BoxCollider collider in boxCols)
            {
                if (collider == boxCols[0])
                    combinedBounds = collider.bounds;
                else
                    combinedBounds.Encapsulate(collider.bounds);
            }
            return new Rect(combinedBounds.min.x,
                             combinedBounds.min.y,
                             combinedBounds.size.x,
                             combinedBounds.size.y);
        }
    }

    /// <summary>
    /// Only engineers who have unlocked the jetpack tech have one; Revive and ProcessSprinting
    /// depend on this check.
    /// </summary>
    public bool hasJetpack => techTree.jetpack.achieved && entityStats.characterClass == CharacterClass.engineer;
    public bool selected { get => isSelected; set => isSelected = value; }

    // Melee dash state
    private bool isMeleeDashAvailable => (mainWeaponIsMelee && Time.time >= meleeDashPossible) || dashAlwaysAvailable;
    /// <summary>
    /// Game time from which a melee dash may start again; isMeleeDashAvailable compares Time.time
    /// against it unless dashAlwaysAvailable is set.
    /// </summary>
    private float meleeDashPossible;
    /// <summary>
    /// Start time of the last dash, used to ignore dash toggles that come within half a second of
    /// it.
    /// </summary>
    private float meleeDashStarted;
    protected bool isDashing;

    public bool dashing
    {
        get => isDashing;
        set
        {
            // A change of state restarts the cooldown only if at least 0.5 s have passed since the
            // last dash began; faster toggles still flip isDashing but leave the timers alone.
            float now = Time.time;
            if (isDashing != value && (now - meleeDashStarted) >= 0.5f)
            {
                if (value) meleeDashStarted = now;
                // Stopping a dash also pushes the cooldown forward. Example: a dash that ends at t
                // = 40 blocks the next one until t = 70, or until t = 55 for a vanguard with
                // vanguard_VIII.
                meleeDashPossible = Time.time + (entityStats.characterClass == CharacterClass.vanguard && techTree.vanguard_VIII.achieved ? 0.5f : 1f) * MeleeDashCD;
            }
            isDashing = value;
        }
    }
    /// <summary>
    /// The previous frame's breathing sine sample; Update compares against it to detect the falling
    /// half of the cycle.
    /// </summary>
    private float lastBreathSin;
    /// <summary>
    /// Random phase in 0..80 so characters do not breathe in step; added to the shader time and the
    /// sine argument.
    /// </summary>
    protected float breathOffset;
    /// <summary>
    /// Seconds left before the cold-breath object is switched on outdoors in the snow zone; Update
    /// counts it down.
    /// </summary>
    protected float coldBreathDelay;
    /// <summary>
    /// Time of the last second wind; OnIncapacitated measures MinTimeBetweenDownedStates from it.
    /// </summary>
    private float secondWindHappened;
    /// <summary>
    /// Running sum of the damage in damageEntries; OnTakeDamage adds to it and CalculateDamageTaken
    /// subtracts expired entries.
    /// </summary>
    private float totalDamageTaken;
    /// <summary>
    /// Game time until which IsPanicBarAvailable stays true after a damage burst; 0 means closed.
    /// </summary>
    private float panicBarAvailableUntil;

    /// <summary>
    /// When set, every real target change starts a dash, whatever the weapon and cooldown.
    /// </summary>
    public bool dashAlwaysAvailable;
    /// <summary>
    /// Makes dashes triggered by a target change or by the AI combat state also start
    /// ProcessCombatJump.
    /// </summary>
    public bool jumpInsteadOfDash;
    public bool firingRapidly { get; set; }
    /// <summary>
    /// Time the character first stood tilted past 45 degrees; 0 means it is not tilted.
    /// </summary>
    private float timeWhenUpsideDownStarted;

    /// <summary>
    /// Read-only view of the manually engaged entities, in insertion order.
    /// </summary>
    public ReadOnlyCollection<Entity> targets => targetedEntityList.AsReadOnly();

    // targeted entities and the time they were last engaged
    private Dictionary<Entity, float> targetedEntities;
    /// <summary>
    /// Holds the same entities as targetedEntities. The list gives an order that Update can walk
    /// backwards with RemoveAt; the dictionary holds each entity's last-engaged time, which is 0
    /// for entities pulled in from the same room.
    /// </summary>
    private List<Entity> targetedEntityList;

    // hologram shown at the resurrection spot while cloning, faded out on revival
    private ResurrectHologram resurrectHologram;

    /// <summary>
    /// Set false when a player character enters combat under manual targeting; Update sets it true
    /// once no recent or nearby targets remain, and death always sets it true.
    /// </summary>
    private bool isAllowedToExitCombat = true;

    public override bool allowedToExitCombat => isAllowedToExitCombat;

    #region Damage history
    // we keep a rolling window of damage events to calculate “damage taken” for panic bars
    private List<DamageEntry> damageEntries = new List<DamageEntry>();

    /// <summary>
    /// Static, so the decay clock is shared by every Character: whichever character's Update gets
    /// there first does the one-per-second decay.
    /// </summary>
    private static float lastTimeDecayed;
    /// <summary>
    /// Static time of the most recent HasGoneOverSpecialDamageTreshold call on any character; after
    /// 10 s without one the shared peak resets.
    /// </summary>
    private static float timeLastDamage;
    /// <summary>
    /// Static peak of the hits above 200 recorded by any character, shrunk by 3 % per decay step.
    /// </summary>
    private static float highestDamageValue = 0;
    /// <summary>
    /// Per-character count of calls to HasGoneOverSpecialDamageTreshold; the first 10 only record,
    /// and DecayHighDamageValue resets it after 10 quiet seconds.
    /// </summary>
    private int timesRecorded;

    /// <summary>
    /// One hit in the rolling damage window. The time field holds the expiry moment (hit time plus
    /// DamageWindow), not the moment of the hit.
    /// </summary>
    private struct DamageEntry
    {
        public float damage;
        public float time;

        public DamageEntry(float dmg, float t)
        {
            damage = dmg;
            time = t;
        }
    }
    #endregion

    /// <summary>
    /// Allocates the collections before Start and before any threat or targeting call can reach
    /// AddTargetedEntity or HandleThreatEvent, and ORs the crew-member flag into the entity type.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        gameEntityType |= GameEntityType.crewMember;
        pauseActionQueue = new PauseActionQueue(this);
        targetedEntities = new Dictionary<Entity, float>();
        targetedEntityList = new List<Entity>();
    }

    /// <summary>
    /// Runs after base.Start. A crew member flagged dead starts as a corpse with zero health;
    /// OnDeath(null) then skips the base death handling and only sets up the corpse collider, pose
    /// and selection.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        isDisabled = false;
        stats.SetName(crewMember.name);
        if (stats.gender == EntityGender.female)
        {
            speechPitch = 6f;
        }
        ableToOpenDoors = true;
        if (crewMember != null)
        {
            Color armColor = crewMember.bodyColor;
            // The body colour is forced fully opaque before it tints both arm materials.
            armColor.a = 1f;
            if (leftArm != null)
            {
                leftArm.renderer.material.color = armColor;
            }
            if (rightArm != null)
            {
                rightArm.renderer.material.color = armColor;
            }
            if (crewMember.dead)
            {
                isDead = true;
                actualStats.health = 0f;
                OnDeath(null);
            }
        }
        breathOffset = Random.Range(0f, 80f);
        // Turns the 0..80 breath phase into a 0..4 s delay by shifting it 40 and wrapping: an
        // offset of 10 gives (80 - 30) / 20 = 2.5 s, and an offset of 60 gives 20 / 20 = 1 s.
        coldBreathDelay = (breathOffset - 40f < 0f ? 80f + (breathOffset - 40f) : breathOffset - 40f) / 20f;
        coldParticles = coldBreath.transform.GetChild(0).gameObject.GetComponent<ParticleSystem>();
        entityRenderer = paperDoll.theRealActualRenderer;
        if (!isNPC)
        {
            CombatMiniMap.instance.CreateMarker(gameObject, Color.green, CombatMiniMapMarker.MarkerType.playerCharacter);
        }
        // OnTakeDamage is removed again in OnDestroy; the room-change handler is not removed in
        // this class.
        OnRoomChange += CombatMiniMap.instance.OnCrewRoomChange;
        actualStats.OnTakeDamage += OnTakeDamage;
        // Only a locally owned player character carrying one of these five tool types gets a
        // quick-use button, parented under the UI root found by name on first need.
        if (!isNPC && IsOwnedByLocalPlayer() && tool != null)
        {
            if (tool.type == ToolUsage.ampfield || tool.type == ToolUsage.multibot || tool.type == ToolUsage.multiturret || tool.type == ToolUsage.assault_frame || tool.type == ToolUsage.aura_shield)
            {
                if (uiRoot == null)
                {
                    uiRoot = GameObject.Find("UI Root");
                }
                GameObject buttonObject = NGUITools.AddChild(uiRoot, BarManager.instance.quickToolUsePrefab);
                QuickToolUseButton button = buttonObject.GetComponent<QuickToolUseButton>();
                button.SetCharacter(this);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (actualStats != null)
        {
            actualStats.OnTakeDamage -= OnTakeDamage;
        }
    }

    /// <summary>
    /// Returns before base.Update when no GameManager exists. The high-damage decay is skipped
    /// while the game is paused; everything else below runs each frame.
    /// </summary>
    protected override void Update()
    {
        if (MonoSingletonMultiScene<GameManager>.instance == null)
        {
            return;
        }
        base.Update();
        if (!MonoSingletonMultiScene<GameManager>.instance.paused)
        {
            DecayHighDamageValue();
        }
        if (!isDead)
        {
            entityRenderer.material.SetFloat("_BreathTime", Time.time / 20f + breathOffset);
            // Samples the same phase as the shader, sped up by 80. One puff plays when the sine is
            // falling and below 0.9 and no puff is already playing; for example a drop from 0.95
            // to 0.85 starts it.
            float breathSin = Mathf.Sin((Time.time / 20f + breathOffset) * 80f);
            if (breathSin < lastBreathSin && breathSin < 0.9f && !coldParticles.isPlaying)
            {
                coldParticles.Play(true);
            }
            lastBreathSin = breathSin;
        }

        Vector3 euler = transform.rotation.eulerAngles;
        float time = Time.time;
        // DeltaAngle maps the z angle into -180..180, so z = 300 becomes -60 and counts as tipped
        // over.
        float tilt = Mathf.DeltaAngle(0f, euler.z);
        // A grounded, conscious, alive character tilted past 45 degrees for one continuous second
        // has its roll zeroed; a single upright frame, a jump or being downed restarts the timer.
        if (!isInAir && !isDead && !isIncapacitated && (tilt > 45f || tilt < -45f))
        {
            if (timeWhenUpsideDownStarted == 0f)
            {
                timeWhenUpsideDownStarted = time;
            }
            else if (time - timeWhenUpsideDownStarted >= 1f)
            {
                euler.z = 0f;
                timeWhenUpsideDownStarted = 0f;
                transform.rotation = Quaternion.Euler(euler);
            }
        }
        else
        {
            timeWhenUpsideDownStarted = 0f;
        }

        if (!dead)
        {
            // Outdoors in the snow zone, the breath object turns on once the delay goes below
            // zero. The else branch also keeps counting down while it is already on, and the delay
            // is never reset, so coming back outdoors later turns it on at once.
            if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map.mapType == MapType.snowZone && currentRoom.type == RoomType.outside)
            {
                if (!coldBreath.activeInHierarchy && coldBreathDelay < 0f)
                {
                    coldBreath.SetActive(true);
                }
                else
                {
                    coldBreathDelay -= Time.deltaTime;
                }
            }
            else if (coldBreath.activeInHierarchy)
            {
                coldBreath.SetActive(false);
            }

            // These auras are added only on the host or offline, and are re-added whenever
            // missing, so they work as permanent effects that come back after removal.
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                if (!isNPC && techs.medic_VIII.achieved && actualStatics.baseStats.characterClass == CharacterClass.medic && !actualStatics.HasDebuffOfType(StatusEffectType.rejuvenatingPresence))
                {
                    // Strength is level × intelligence / 10 plus healing bonus / 10; for example
                    // level 5, intelligence 20 and bonus 10 give 10 + 1 = 11.
                    actualStatics.AddNewStatusEffect(new SE_RejuvenatingPresence(this, this, actualStatics.baseStats.level * actualStatics.ActualIntelligence() / 10f + actualStatics.TotalHealingBonus() / 10f), false);
                }
                // A local character reads the game's own player ship; a remote player's character
                // reads its owner's ship.
                ShipData ship = IsOwnedByLocalPlayer() ? MonoSingletonMultiScene<GameManager>.instance.ship.playerShip : crewMember.owner.ship;
                if (!isNPC && ship != null && ship.HasModuleOfType(MainShipRoomType.armory) && !actualStatics.HasDebuffOfType(StatusEffectType.lootPreservator))
                {
                    actualStatics.AddNewStatusEffect(new SE_LootPreservator(this, this), false);
                }
                if (!isNPC && ship != null && ship.HasModuleOfType(MainShipRoomType.shipCouncelor) && !actualStatics.HasDebuffOfType(StatusEffectType.integratedExperiences))
                {
                    actualStatics.AddNewStatusEffect(new SE_IntegratedExperience(this, this), false);
                }
                if (!isNPC && MonoSingleton<InitGame>.instance.gameReady)
                {
                    // The high-energy shield is also held back while disruptorShards is present.
                    if (techTree.highEnePersAbsShield.achieved && entityStats.characterClass == CharacterClass.vanguard && !actualStats.HasDebuffOfType(StatusEffectType.highEnergyShield) && !actualStats.HasDebuffOfType(StatusEffectType.disruptorShards))
                    {
                        actualStats.AddNewStatusEffect(new SE_HighEnergyShield(this, this), false);
                    }
                    if (techTree.scout_II.achieved && entityStats.characterClass == CharacterClass.scout && !actualStats.HasDebuffOfType(StatusEffectType.stealthDetectionField))
                    {
                        actualStats.AddNewStatusEffect(new SE_StealthDetectionField(this, this), false);
                    }
                }
            }
            // Runs every frame while alive, so expired damage entries leave the sum and a burst
            // can open the panic bar.
            CalculateDamageTaken();
        }

        // Copies the dead state into the crew member data every frame.
        crewMember.dead = dead;
        // Gear drops once, only after death and only when revival is no longer possible.
        if (dead && !CanBeRevived() && !hasDroppedGear)
        {
            DropGear();
            hasDroppedGear = true;
        }

        // Manual-targeting combat exit. Dead or disabled targets are removed first, walking
        // backwards so RemoveAt keeps later indices valid.
        if (isInCombat && !isDead && !isNPC && !Threat.automaticCharacterTargetAcquiring && targetEntity == null)
        {
            for (int i = targetedEntityList.Count - 1; i >= 0; i--)
            {
                Entity targeted = targetedEntityList[i];
                if (targeted.dead || targeted.disabled)
                {
                    targetedEntities.Remove(targeted);
                    targetedEntityList.RemoveAt(i);
                }
            }
            // Leaves combat when nothing is tracked, or when every target was last engaged 15 s or
            // more ago and is outside aggro range. Example: a target last hit at t = 100 and out
            // of range lets combat end at t = 115; room-mates added with time 0 count as stale at
            // once.
            if (targetedEntities.Count == 0 || targetedEntityList.TrueForAll(e => time - targetedEntities[e] >= 15f && !IsWithinAggroRange(e)))
            {
                isAllowedToExitCombat = true;
                OnCombatStateChange(false);
            }
        }
        // A dead character always leaves combat, whatever the targeting mode.
        if (isDead && isInCombat)
        {
            isAllowedToExitCombat = true;
            OnCombatStateChange(false);
        }
    }

    /// <summary>
    /// Does nothing on normal difficulty, where characters are downed rather than killed outright.
    /// Otherwise it gathers each equipped non-empty item.
    /// </summary>
    protected virtual void DropGear()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.normal)
        {
            return;
        }
        List<InventoryItem> items = new List<InventoryItem>();
        if (weapon != null && weapon.actualStats != null && weapon.actualStats != InventoryWeaponItem.empty)
        {
            items.Add(weapon.actualStats);
        }
        if (secondaryWeapon != null && secondaryWeapon.actualStats != null && secondaryWeapon.actualStats != InventoryWeaponItem.empty)
        {
            items.Add(secondaryWeapon.actualStats);
        }
        if (helmetActualStats != null && helmetActualStats != InventoryHelmetItem.empty)
        {
            items.Add(helmetActualStats);
        }
        if (armorActualStats != null && armorActualStats != InventoryArmorItem.empty)
        {
            items.Add(armorActualStats);
        }
        if (toolActualStats != null && toolActualStats != InventoryToolItem.empty)
        {
            items.Add(toolActualStats);
        }
        if (items.Count > 0)
        {
            // The host spawns the loot locally for the local player entry and sends a spawn
            // message to every other player; a non-host spawns only on its own side.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
                {
                    if (player.local)
                    {
                        StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, items, transform.position, currentRoom, 0f));
                    }
                    else
                    {
                        HostSend.WorldSync.SpawnLootInSequence(player, items, transform.position, 0f);
                    }
                }
            }
            else
            {
                StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, items, transform.position, currentRoom, 0f));
            }
        }
    }

    /// <summary>
    /// Every visibility change re-enables the character, whichever way it goes, so room visibility
    /// never disables crew.
    /// </summary>
    public override void OnRoomVisibilityChange(Room room, bool visible)
    {
        isDisabled = false;
    }

    /// <summary>
    /// Order matters: stats and crew data come first, then the owner's tech tree, then actual
    /// stats. A null tree is only logged, after CreateActualStats has already run. A null member
    /// gets a random name and base stats, with no tech tree or actual stats built here.
    /// </summary>
    public void InitializeFromCrewMember(CrewMember member)
    {
        if (member != null)
        {
            characterName = member.name;
            crewMember = member;
            SetStats(member.stats);
            entityStats.SetCrewMember(member);
            techTree = TechTree.GetPlayerTechTree(crewMember.owner);
            CreateActualStats();
            if (techTree == null)
            {
                Debug.LogError("GetPlayerTechTree returned an invalid tree for character " + this + "! Owner: " + crewMember.owner);
            }
        }
        else
        {
            characterName = Utils.GeterateRandomName();
            crewMember = null;
            SetStats(null);
        }
    }

    /// <summary>
    /// Outside normal difficulty the kill goes to the base class. On normal difficulty health drops
    /// to zero and OnIncapacitated runs instead, and it may still fall back to the base handling.
    /// </summary>
    public override void Kill(Entity killer)
    {
        if (MonoSingletonMultiScene<GameManager>.instance.difficulty != Difficulty.normal)
        {
            base.Kill(killer);
            return;
        }
        actualStatics.health = 0f;
        OnIncapacitated(killer);
    }

    /// <summary>
    /// Base death handling runs only when a killer is given. The corpse collider is added once: a
    /// 0.06 radius sphere set slightly below the centre and registered with the collision system.
    /// </summary>
    public override void OnDeath(Entity killer)
    {
        if (killer != null)
        {
            base.OnDeath(killer);
        }
        if (GetComponent<SphereCollider>() == null)
        {
            SphereCollider corpseCollider = gameObject.AddComponent<SphereCollider>();
            corpseCollider.center = new Vector3(0f, -0.015f, 0f);
            corpseCollider.radius = 0.06f;
            collisionEntity.AddCollider(corpseCollider);
            MonoSingleton<ColliderHandler>.instance.CollidersChanged(collisionEntity);
        }
        // Tilts 30 degrees away from the killer, or to a random side without one, and throws the
        // body 0.3 upward plus 0.3 along the direction away from the killer.
        bool killerOnRight = killer != null ? killer.transform.position.x > transform.position.x : Random.Range(0, 2) != 0;
        rigidbody.transform.RotateAround(transform.position, new Vector3(0f, 0f, 1f), killerOnRight ? 30f : -30f);
        Vector3 knockDirection = killer != null ? (transform.position - killer.transform.position).normalized : Vector3.zero;
        Vector3 velocity = knockDirection * 0.3f + new Vector3(0f, 0.3f, 0f);
        rigidbody.velocity = velocity;
        ToggleOutline(false);
        // While part of the party lives, this character leaves the selection; an empty selection
        // becomes select-all. If it was the skill-bar character, the leader takes over, or the
        // first character in line if the leader is dead. With everyone dead, the selection is
        // cleared.
        if (!MonoSingleton<LandingPartyHandler>.instance.isEveryoneDead)
        {
            List<Character> remaining = new List<Character>(MonoSingleton<LandingPartyHandler>.instance.party.selected);
            remaining.Remove(this);
            if (remaining.Count == 0)
            {
                MonoSingleton<LandingPartyHandler>.instance.party.SelectAll();
            }
            else
            {
                MonoSingleton<LandingPartyHandler>.instance.party.SelectMembers(remaining, true);
            }
            if (MonoSingleton<CombatUI>.instance.selectedCharacter == this)
            {
                if (!MonoSingleton<LandingPartyHandler>.instance.leader.dead)
                {
                    MonoSingleton<CombatUI>.instance.SelectCrewMember(MonoSingleton<LandingPartyHandler>.instance.leader, true);
                }
                else
                {
                    Character firstInLine = MonoSingleton<LandingPartyHandler>.instance.party.GetFirstCharacterInLine();
                    MonoSingleton<CombatUI>.instance.SelectCrewMember(firstInLine, true);
                }
            }
        }
        else
        {
            MonoSingleton<CombatUI>.instance.SelectCrewMember(null, false);
        }
    }

    /// <summary>
    /// Death modifiers fire first. NPCs, non-normal difficulty, a tutorial with incapacitation off,
    /// or an unsynced repeat within 5 s of a second wind skip the downed state; these go to base
    /// handling unless the call came from network sync.
    /// </summary>
    public override void OnIncapacitated(Entity killer)
    {
        ApplyOnDeathModifiers((GameEntity)killer);
        if (isNPC || MonoSingletonMultiScene<GameManager>.instance.difficulty != Difficulty.normal || !TutorialManager.instance.incapacitationEnabled || (!isSynced && Time.time - secondWindHappened < MinTimeBetweenDownedStates))
        {
            if (!isSynced)
            {
                base.OnIncapacitated(killer);
            }
            return;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.EntitySync.Incapacitated(this, (GameEntity)killer);
        }
        // incapacitationTime and potentialKiller record the moment and the attacker of the
        // downing.
        isIncapacitated = true;
        incapacitationTime = Time.time;
        potentialKiller = killer;
        ToggleOutline(true);
        SetOutlineValues(GameEntity.OutlineValuesType.Incapacitated);
        if (actualStatics != null)
        {
            // Removes the status effects that loosely match a group with only one flag set.
            actualStatics.RemoveStatusEffectLooseGroupMatch(new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, false, false, false, false, true, false, false));
        }
        if (!isSynced)
        {
            SayLine("character_incapacitated", false, false, false, null);
        }
        if (rigidbody != null && !isStatic)
        {
            // The downed collider is larger (0.1) for characters with enemy modifiers and 0.062
            // otherwise. Z rotation is unfrozen only for non-kinematic bodies, so the body can tip
            // with the 30 degree tilt and the knock-back.
            SphereCollider downedCollider = gameObject.AddComponent<SphereCollider>();
            downedCollider.center = new Vector3(0f, 0.02f, 0f);
            downedCollider.radius = hasEnemyModifiers ? 0.1f : 0.062f;
            downedCollider.material = phyMat;
            if (collisionEntity != null)
            {
                collisionEntity.AddCollider(downedCollider);
                MonoSingleton<ColliderHandler>.instance.CollidersChanged(collisionEntity);
            }
            bool killerOnRight = killer.transform.position.x > transform.position.x;
            rigidbody.transform.RotateAround(transform.position, new Vector3(0f, 0f, 1f), killerOnRight ? 30f : -30f);
            Vector3 velocity = (transform.position - killer.transform.position).normalized * 0.3f + new Vector3(0f, 0.3f, 0f);
            if (!rigidbody.isKinematic)
            {
                rigidbody.velocity = velocity;
                rigidbody.constraints &= ~RigidbodyConstraints.FreezeRotationZ;
            }
        }
        ToggleShadow(false);
        if (thruster != null)
        {
            thruster.TogglePower(false);
        }
        // Halves the threat this character generates while it is down.
        threat.MultiplyGeneratedThreat(0.5f);
    }

    /// <summary>
    /// Does nothing unless the character is downed and alive, except that synced calls always go
    /// through. The host broadcasts, and the outline goes back to its selected or skill-bar style.
    /// </summary>
    public override void OnSecondWind(Entity healer)
    {
        if ((!isIncapacitated || isDead) && !isSynced)
        {
            return;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.EntitySync.SecondWind(this, (GameEntity)healer);
        }
        if (MonoSingleton<LandingPartyHandler>.instance.party.IsSelected(this))
        {
            if (MonoSingleton<CombatUI>.instance.selectedCharacter == this)
            {
                SetOutlineValues(GameEntity.OutlineValuesType.SelectedSkillbar);
            }
            else
            {
                SetOutlineValues(GameEntity.OutlineValuesType.Selected);
            }
            ToggleOutline(true);
        }
        else
        {
            ToggleOutline(false);
        }
        isIncapacitated = false;
        potentialKiller = null;
        // This timestamp blocks another downed state for MinTimeBetweenDownedStates.
        secondWindHappened = Time.time;
        // GetComponent returns the first SphereCollider on the object; it is removed from the
        // collision entity before it is destroyed.
        SphereCollider downedCollider = GetComponent<SphereCollider>();
        if (downedCollider != null)
        {
            if (collisionEntity != null)
            {
                collisionEntity.RemoveCollider(downedCollider);
            }
            Destroy(downedCollider);
        }
        // Stands the character upright, facing a random one of the two yaw directions, 0 or 180
        // degrees.
        transform.rotation = Quaternion.Euler(0f, 180 * Random.Range(0, 2), 0f);
        SetThreatening(true);
        // The thank-you exchange plays only locally and only when someone else did the healing.
        if (!isSynced && healer != null && healer != this)
        {
            StartCoroutine(SecondWindDialogue(healer));
        }
    }

    /// <summary>
    /// Yields one frame at a time until SayLine's completion callback sets the flag, then lets the
    /// healer reply if it is still a living GameEntity.
    /// </summary>
    private IEnumerator SecondWindDialogue(Entity healer)
    {
        bool nextLine = false;
        SayLine("character_second_wind", false, false, false, () => nextLine = true);
        do
        {
            yield return null;
        } while (!nextLine);
        GameEntity healerEntity = healer as GameEntity;
        if (healerEntity != null && !healerEntity.dead)
        {
            healerEntity.SayLine("character_second_wind_healer", false, false, false, null);
        }
    }

    /// <summary>
    /// Stopping movement always ends a dash, which also restarts the dash cooldown through the
    /// setter.
    /// </summary>
    public override void ActuallyStopWalking()
    {
        base.ActuallyStopWalking();
        dashing = false;
    }

    /// <summary>
    /// Makes sure the threat handler tracks the entity and counts it as aggroed on us before it
    /// recomputes its threat entity, so the new override is picked up. Passing null just clears the
    /// override and recomputes.
    /// </summary>
    public void SetAttackMyTarget(Entity entity)
    {
        attackMyTarget = entity;
        if (entity != null && !threatHandler.HasAggroedUs(entity))
        {
            threatHandler.AddEntity(entity);
            threatHandler.AggroUs(entity);
        }
        threatHandler.UpdateThreatEntity();
    }

    /// <summary>
    /// A manual override to another entity drops attackMyTarget, and any different entity drops
    /// initialOverrideTarget. Only a real change records the previous target and time, and starts a
    /// host-side dash or jump for dashAlwaysAvailable characters.
    /// </summary>
    public override void SetTargetEntity(Entity entity, bool isOverride)
    {
        if (entity != attackMyTarget && isOverride)
        {
            attackMyTarget = null;
        }
        if (entity != initialOverrideTarget)
        {
            initialOverrideTarget = null;
        }
        if (target != entity)
        {
            prevTarget = (GameEntity)target;
            timeLastTargetChange = Time.time;
            if (dashAlwaysAvailable && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                dashing = true;
                if (jumpInsteadOfDash)
                {
                    ProcessCombatJump();
                }
            }
        }
        base.SetTargetEntity(entity, isOverride);
    }

    /// <summary>
    /// Invalid entries are cleared as a side effect. A group target is returned only if it meets
    /// the aggro condition; if that target is dead, the party target is reset and the search goes
    /// on to initialOverrideTarget and then the base class.
    /// </summary>
    public override Entity GetOverrideTargetEntity()
    {
        if (attackMyTarget != null && !attackMyTarget.dead && !attackMyTarget.disabled)
        {
            return attackMyTarget;
        }
        attackMyTarget = null;
        FormationGroup group = formationEntity.group;
        if (group != null)
        {
            LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(this);
            Entity groupTarget = group.target;
            if (groupTarget != null)
            {
                if (!threatHandler.HasAggroedUs(groupTarget))
                {
                    threatHandler.AggroUs(groupTarget);
                }
                if (threat.MatchesAggroCondition(groupTarget))
                {
                    return groupTarget;
                }
                if (party != null && groupTarget.dead)
                {
                    party.ResetTarget();
                }
            }
        }
        if (initialOverrideTarget != null && !initialOverrideTarget.dead && !initialOverrideTarget.disabled)
        {
            return initialOverrideTarget;
        }
        initialOverrideTarget = null;
        return base.GetOverrideTargetEntity();
    }

    public void SetInitialOverrideTarget(Entity target)
    {
        initialOverrideTarget = target;
        threatHandler.UpdateThreatEntity();
    }

    /// <summary>
    /// Airborne attackers, and NPC attackers shooting at a player character, always hit this
    /// character. Otherwise the crewmate nearest the attacker, on the same side and closer than us,
    /// whose vertical cover segment crosses the shot line, takes the hit instead.
    /// </summary>
    public override Entity TestLineOfSight(Entity attacker)
    {
        if (attacker.inAir || (!isNPC && attacker.isNPC))
        {
            return this;
        }
        Vector2 ownPosition = transform.position;
        Vector2 attackerPosition = attacker.transform.position;
        float closestDistance = Vector2.Distance(ownPosition, attackerPosition);
        Entity blocker = this;
        foreach (Character crewmate in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            if (crewmate.dead || crewmate == this)
            {
                continue;
            }
            Vector2 crewmatePosition = crewmate.transform.position;
            if ((ownPosition.x > attackerPosition.x && crewmatePosition.x > attackerPosition.x) || (ownPosition.x < attackerPosition.x && crewmatePosition.x < attackerPosition.x))
            {
                float distance = Vector2.Distance(attackerPosition, crewmatePosition);
                Vector2 intersection;
                // The segment is centred on the crewmate and as tall as this character's
                // GetCoverWidth. Example: attacker at x 0 and self at x 5 give a crewmate at x 2
                // with width 0.2 a segment from y - 0.1 to y + 0.1.
                float coverWidth = GetCoverWidth();
                if (distance < closestDistance && MapNode.LineSegmentIntersectsLineSegment2(ownPosition, attackerPosition, crewmatePosition + new Vector2(0f, coverWidth / 2f), crewmatePosition - new Vector2(0f, coverWidth / 2f), out intersection))
                {
                    blocker = crewmate;
                    closestDistance = distance;
                }
            }
        }
        return blocker;
    }

    /// <summary>
    /// Player characters refresh their landing-party grid button whenever they gain aggro;
    /// OnLoseAggro below does the same on loss.
    /// </summary>
    public override void OnGetAggro(Entity entity)
    {
        base.OnGetAggro(entity);
        if (!isNPC)
        {
            MonoSingleton<LandingPartyGrid>.instance.UpdateButton(this);
        }
    }

    public override void OnLoseAggro(Entity entity)
    {
        base.OnLoseAggro(entity);
        if (!isNPC)
        {
            MonoSingleton<LandingPartyGrid>.instance.UpdateButton(this);
        }
    }

    /// <summary>
    /// Clears all three override sources, the formation group target, initialOverrideTarget and
    /// attackMyTarget, so GetOverrideTargetEntity falls through to the base class.
    /// </summary>
    public override void DropAggroOnOverrideTargets()
    {
        if (formationEntity.group != null && formationEntity.group.target != null)
        {
            formationEntity.group.target = null;
        }
        if (initialOverrideTarget != null)
        {
            initialOverrideTarget = null;
        }
        if (attackMyTarget != null)
        {
            attackMyTarget = null;
        }
    }

    /// <summary>
    /// Cancelled reloads stay silent; other reloads pick a line by which weapon reloaded.
    /// </summary>
    protected override void OnWeaponReload(WeaponEventArgs args)
    {
        base.OnWeaponReload(args);
        if (!args.cancel)
        {
            if (args.weapon == weapon)
            {
                SayLine("reload", false, false, false, null);
            }
            else if (args.weapon == secondaryWeapon)
            {
                SayLine("reload_secondary", false, false, false, null);
            }
        }
    }

    /// <summary>
    /// Firing ends a dash before the base handling; both tool-start overloads below end it after.
    /// </summary>
    protected override void OnWeaponFire(Weapon wep)
    {
        dashing = false;
        base.OnWeaponFire(wep);
    }

    public override void OnStartUsingTool(ToolUsageHandler tool)
    {
        base.OnStartUsingTool(tool);
        dashing = false;
    }

    public override void OnStartUsingTool(ToolUsageHandler tool, GameEntity target)
    {
        base.OnStartUsingTool(tool, target);
        dashing = false;
    }

    /// <summary>
    /// Notifies the party first. With automatic targeting, a vanguard or melee user entering combat
    /// without an override adopts the valid threat ranked by distance as its initial override;
    /// melee users skip airborne enemies.
    /// </summary>
    protected override void OnCombatStateChange(bool enteredCombat)
    {
        base.OnCombatStateChange(enteredCombat);
        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(this);
        if (party != null)
        {
            party.OnCharacterCombatStateChange(this, isInCombat);
        }
        if (Threat.automaticCharacterTargetAcquiring && enteredCombat && !targetIsOverride)
        {
            if (entityStats.characterClass == CharacterClass.vanguard || mainWeaponIsMelee)
            {
                Vector2 position = transform.position;
                Entity closest = Extensions.Extensions.FindBestMatch<Entity>(
                    threatHandler.GetEntities(e => !e.dead && !e.disabled && !e.isCritter && e.threatening && ((GameEntity)e).canbeAttacked && (!mainWeaponIsMelee || !e.inAir)),
                    e => Vector2.Distance(position, e.transform.position),
                    false);
                if (closest != null)
                {
                    SetInitialOverrideTarget(closest);
                }
            }
        }
        // Leaving combat makes a melee dash available at once; entering it under manual targeting
        // blocks combat exit until Update finds the targets stale.
        if (!enteredCombat)
        {
            meleeDashPossible = Time.time;
        }
        else if (!isNPC && !Threat.automaticCharacterTargetAcquiring)
        {
            isAllowedToExitCombat = false;
        }
    }

    /// <summary>
    /// Attacks from player-side entities only trigger a friendly-fire line, unless the character is
    /// inside a goo statue; any other attacker is added to every crewmate's threat list.
    /// </summary>
    public override void OnNeutralTargetAttacking(Entity attacker)
    {
        GameEntity attackerEntity = (GameEntity)attacker;
        if (attackerEntity.IsPlayerOrOwnedByPlayer())
        {
            if (!isInsideGooStatue)
            {
                SayLine("friendly_fire", false, false, false, null);
            }
            return;
        }
        foreach (Character crewmate in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            crewmate.threat.AddEntity(attacker);
        }
    }

    /// <summary>
    /// The profile key comes from the equipped tool and the owner's tech tree; the default AI is
    /// used when no profile matches.
    /// </summary>
    public void SetAIProfile()
    {
        if (toolActualStats == null)
        {
            Debug.LogError("toolActualStats is null!");
            return;
        }
        EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(toolActualStats.baseStats.GetAIProfile(this), TechTree.GetPlayerTechTree(crewMember.owner));
        ai.SetProfile(profile ?? MonoSingleton<EntityAIProfileManager>.instance.defaultAI);
    }

    public override bool HasResurrectingAbilities()
    {
        return this.GetToolUsage<Defibrillator>() != null;
    }

    /// <summary>
    /// Only a dead character revives. Afterwards it rejoins the party, refreshes its grid button,
    /// re-equips every tool usage, and re-freezes Z rotation for jetpack users.
    /// </summary>
    public override void Revive(GameEntity medic, float healthBonus = 0f)
    {
        if (!isDead)
        {
            return;
        }
        base.Revive(medic, healthBonus);
        crewMember.dead = false;
        MonoSingleton<LandingPartyHandler>.instance.ReAddCharacter(this);
        MonoSingleton<LandingPartyGrid>.instance.UpdateButton(this);
        foreach (ToolUsageHandler usage in toolUsageList)
        {
            usage.Equip(this);
        }
        if (hasJetpack)
        {
            rigidbody.constraints |= RigidbodyConstraints.FreezeRotationZ;
        }
    }

    /// <summary>
    /// Ignored unless dead and not already cloning. The host broadcasts only when a grid button is
    /// given, which is the locally started path from ActivateCombatResurrect.
    /// </summary>
    public void CombatTeleportClone(Room room, Vector3 position, UILandingPartyGridButton button = null, bool teleportingToShip = false)
    {
        if (!isDead || processingCloning)
        {
            return;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && button != null)
        {
            HostSend.EntitySync.CombatRevive(this, room, position);
        }
        // Hides the corpse: downed state, bars off, a one-second deactivation, teleport effect and
        // sound, tint, and stealth look.
        SetState(Entity.State.incapacitated, true);
        DeactivateBars();
        Deactivate(1f, true);
        Instantiate(MonoSingleton<EffectContainer>.instance.transportClonePrefab, characterCenter.transform.position, Quaternion.identity);
        AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.transportLong);
        tintEntity.ApplyTintOverTime(new Color(0.23529412f, 1f, 0.84313726f, 1f), 0.5f, false, 1f, false, true);
        ApplyStealthEffect(true, false, false);
        // A teleport to the ship stops here. Otherwise beingCloned stays set until
        // ReviveAfterClone, and a hologram marks the destination in the meantime.
        if (!teleportingToShip)
        {
            beingCloned = true;
            MonoSingleton<LandingPartyHandler>.instance.ReviveAfterClone(button, this, room, position);
            GameObject hologramObject = (GameObject)Instantiate(MonoSingleton<EffectContainer>.instance.resurrectHologramPrefab, position, Quaternion.identity);
            if (hologramObject != null)
            {
                resurrectHologram = hologramObject.GetComponent<ResurrectHologram>();
                resurrectHologram.SetParent(this);
            }
        }
    }

    /// <summary>
    /// Starts from the skill-bar character, falling back to the party leader when it is missing,
    /// dead or downed, and from our own room if neither can serve. Returns false with a zero
    /// position when no room qualifies.
    /// </summary>
    public bool DetermineCombatTeleportClonePosition(out Room room, out Vector3 position)
    {
        Character anchor = SkillBar.instance.character;
        if (anchor == null || anchor.dead || anchor.incapacitated)
        {
            anchor = MonoSingleton<LandingPartyHandler>.instance.party.leader;
        }
        position = Vector3.zero;
        room = MonoSingleton<IMap>.instance.GetClosestRoom(anchor != null && !anchor.dead && !anchor.incapacitated ? anchor.currentRoom : currentRoom, r =>
        {
            // A room qualifies only if it was visited or its event is done, it is not an elevator,
            // and each entity in it is dead, disabled, a critter, a dummy, friendly, or a non-NPC
            // out of combat.
            if (!r.visited && !r.IsRandomEventCompleted())
            {
                return false;
            }
            if (r.IsElevator())
            {
                return false;
            }
            return r.IsTrueForEachEntity(e => e.dead || e.disabled || e.isCritter || ((GameEntity)e).IsType(GameEntityType.dummy) || IsFriendly(e) || (!e.isNPC && !((GameEntity)e).inCombat), false, true);
        });
        if (room != null)
        {
            // Picks a floor point at 40–60 % of the width and 10–70 % of the depth, then derives z
            // from that point's floor offset.
            position = room.GetFloorPosition(new Vector2(Random.Range(0.4f, 0.6f), Random.Range(0.1f, 0.7f)));
            position.z = room.CalculateZFromFloorOffset(position.x, room.CalculateFloorOffset(position.x, position.y, false, true), false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Order matters: the cloning flag clears and the count rises before Revive, which requires the
    /// dead state. The object is reactivated before it is moved, and the floor offset falls back to
    /// 0.15 when no room is given.
    /// </summary>
    public void ReviveAfterClone(Room room, Vector3 position)
    {
        beingCloned = false;
        timesCloned++;
        Revive(this, 0f);
        TutorialManager.instance.privateerRevived = true;
        isDisabled = false;
        gameObject.SetActive(true);
        BarManager.instance.ToggleBarHandler(this, false);
        Reactivate();
        SetPosition(position, false);
        floorOffset = room != null ? room.CalculateFloorOffset(position.x, position.y, false, true) : 0.15f;
        collisionEntity.ForceUpdate();
        // Faces the leader: the character walks left when the leader stands to its left.
        isWalkingLeft = MonoSingleton<LandingPartyHandler>.instance.leader != null && MonoSingleton<LandingPartyHandler>.instance.leader.transform.position.x < transform.position.x;
        AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.transportLong);
        Instantiate(MonoSingleton<EffectContainer>.instance.transportCloneINPrefab, position + new Vector3(0f, 0.05f, 0f), Quaternion.identity);
        tintEntity.ApplyTintOverTime(new Color(0.23529412f, 1f, 0.84313726f, 1f), 0.5f, false, 1f, false, true);
        ApplyStealthEffect(false, false, false);
        if (resurrectHologram != null)
        {
            resurrectHologram.FadeOut();
            resurrectHologram = null;
        }
        // Ignores collisions with the entities in the destination room, fades out the hologram,
        // and applies cloning sickness.
        collisionEntity.IgnoreEntitiesInRoom(room, true);
        actualStats.AddNewStatusEffect(new SE_CloningSickness(this), false);
    }

    /// <summary>
    /// Characters carrying a personal shield or an assault frame use the shield's cover width; both
    /// types are read through PersonalShield. Everyone else gets the base width.
    /// </summary>
    public override float GetCoverWidth()
    {
        if (toolActualStats == null || toolActualStats == InventoryToolItem.empty || (toolActualStats.usageContainer.type != ToolUsage.personal_shield && toolActualStats.usageContainer.type != ToolUsage.assault_frame))
        {
            return base.GetCoverWidth();
        }
        return ((PersonalShield)toolActualStats.usageContainer).shieldCover;
    }

    /// <summary>
    /// Slot 0 comes from the class alone, slot 1 needs tier 2 and slot 2 needs tier 3. A marine's
    /// set depends on a melee weapon and dual wielding, and a medic's tier-3 slot depends on the
    /// tool type, staying empty for other tools.
    /// </summary>
    public void InstantiateAbilities()
    {
        abilities = new CharacterAbilityHandler[3];
        bool tierTwoAvailable = techTree.IsTierAvailable(2);
        bool tierThreeAvailable = techTree.IsTierAvailable(3);
        switch (entityStats.characterClass)
        {
            case CharacterClass.scout:
                abilities[0] = new AssassinateAbility(this);
                if (tierTwoAvailable)
                {
                    abilities[1] = new StealthAbility(this);
                }
                if (tierThreeAvailable)
                {
                    abilities[2] = new TranquilizerDartAbility(this);
                }
                break;
            case CharacterClass.vanguard:
                abilities[0] = new UniversalProfanophoneAbility(this);
                if (tierTwoAvailable)
                {
                    abilities[1] = new TractorBeamAbility(this);
                }
                if (tierThreeAvailable)
                {
                    abilities[2] = new SecondWindAbility(this);
                }
                break;
            case CharacterClass.marine:
                if (weapon.actualStats.baseStats.isMelee)
                {
                    if (dualWielding)
                    {
                        abilities[0] = new DualStrikeAbility(this);
                    }
                    else
                    {
                        abilities[0] = new CrushingBlowAbility(this);
                    }
                    if (tierTwoAvailable)
                    {
                        abilities[1] = new CleaveAbility(this);
                    }
                }
                else
                {
                    if (dualWielding)
                    {
                        abilities[0] = new RapidFireAbility(this);
                    }
                    else
                    {
                        abilities[0] = new OverloadShotAbility(this);
                    }
                    if (tierTwoAvailable)
                    {
                        abilities[1] = new SuppressiveFireAbility(this);
                    }
                }
                if (tierThreeAvailable)
                {
                    abilities[2] = new FrenzyAbility(this);
                }
                break;
            case CharacterClass.engineer:
                abilities[0] = new SmokeBombAbility(this);
                if (tierTwoAvailable)
                {
                    abilities[1] = new HackingAbility(this);
                }
                if (tierThreeAvailable)
                {
                    abilities[2] = new EmpAbility(this);
                }
                break;
            case CharacterClass.medic:
                abilities[0] = new CalmingWhisperAbility(this);
                if (tierTwoAvailable)
                {
                    abilities[1] = new PainSuppressionAbility(this);
                }
                if (tool != null && tierThreeAvailable)
                {
                    switch (tool.type)
                    {
                        case ToolUsage.defib:
                            abilities[2] = new ElectricDischargeAbility(tool, this);
                            break;
                        case ToolUsage.tissue_repair:
                            abilities[2] = new DeadlyMassAbility(tool, this);
                            break;
                        case ToolUsage.nanobot_injection:
                            abilities[2] = new MutagenicStreamAbility(tool, this);
                            break;
                        case ToolUsage.mphaseboost:
                            abilities[2] = new PressureReleaseAbility(tool, this);
                            break;
                    }
                }
                break;
        }
        // Each filled slot joins toolUsageList, followed by the passive actions unlocked by tech.
        for (int i = 0; i < 3; i++)
        {
            if (abilities[i] != null)
            {
                toolUsageList.Add(abilities[i]);
            }
        }
        if (entityStats.characterClass == CharacterClass.vanguard && techTree.vanguard_IX.achieved)
        {
            toolUsageList.Add(new EntityAction_Retaliate(this));
        }
        if (entityStats.characterClass == CharacterClass.medic && techTree.happyPills.achieved)
        {
            toolUsageList.Add(new EntityAction_HappyPills(this));
        }
        if (techTree.bremmssAmplif.achieved)
        {
            toolUsageList.Add(new EntityAction_BremmstrahlungProc(this));
        }
    }

    /// <summary>
    /// Adds target practice only in map view mode.
    /// </summary>
    public void IntantiateShipAbilities()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
        {
            toolUsageList.Add(new EntityAction_TargetPractice(this));
        }
    }

    /// <summary>
    /// ability must be 0..2; it returns false for the dead or for empty slots before asking the
    /// handler.
    /// </summary>
    public bool CanUseAbility(int ability)
    {
        if (isDead)
        {
            return false;
        }
        if (abilities[ability] == null)
        {
            return false;
        }
        return abilities[ability].CanBeUsed(this);
    }

    /// <summary>
    /// Targeted abilities toggle the control UI's targeting mode, and only the six listed ones do.
    /// A targeted ability on cooldown or one not listed does nothing further. Instant abilities are
    /// requested by clients and activated directly on the host or offline.
    /// </summary>
    public void UseAbility(int ability)
    {
        if (!CanUseAbility(ability))
        {
            LandingPartyControlUI.instance.OnUnavailableAbilityUse();
            return;
        }
        if (abilities[ability].hasTargetPosition)
        {
            if (abilities[ability].IsInCooldown())
            {
                LandingPartyControlUI.instance.OnUnavailableAbilityUse();
                return;
            }
            switch (abilities[ability].ability)
            {
                case CharacterAbility.tranquilizerDart:
                case CharacterAbility.tractorBeam:
                case CharacterAbility.hacking:
                case CharacterAbility.emp:
                case CharacterAbility.smokeBomb:
                case CharacterAbility.painSuppression:
                    if (LandingPartyControlUI.instance.usage != abilities[ability])
                    {
                        LandingPartyControlUI.instance.SetActiveTool(abilities[ability], null);
                    }
                    else
                    {
                        LandingPartyControlUI.instance.ResetControlMode();
                    }
                    break;
            }
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            abilities[ability].RequestUse(this, ability);
        }
        else
        {
            abilities[ability].Activate(this);
        }
    }

    /// <summary>
    /// Matches the exact runtime type, not subclasses, and returns the first match or null.
    /// </summary>
    public T GetAbility<T>() where T : CharacterAbilityHandler
    {
        foreach (CharacterAbilityHandler handler in abilities)
        {
            if (handler != null && handler.GetType() == typeof(T))
            {
                return (T)handler;
            }
        }
        return null;
    }

    public CharacterAbilityHandler GetAbility(CharacterAbility ability)
    {
        foreach (CharacterAbilityHandler handler in abilities)
        {
            if (handler != null && handler.ability == ability)
            {
                return handler;
            }
        }
        return null;
    }

    public CharacterAbilityHandler GetAbility(int ability)
    {
        return abilities[ability];
    }

    /// <summary>
    /// Returns -1 for null or for a handler not in the slots.
    /// </summary>
    public int GetAbilityIndex(CharacterAbilityHandler ability)
    {
        if (ability == null)
        {
            return -1;
        }
        for (int i = 0; i < abilities.Length; i++)
        {
            if (abilities[i] == ability)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// An ownerless crew member counts as locally owned.
    /// </summary>
    public bool IsOwnedByLocalPlayer()
    {
        return crewMember.owner == null || crewMember.owner.local;
    }

    /// <summary>
    /// True for the owner itself. A null player stands for the local player, and the local player
    /// also owns ownerless characters.
    /// </summary>
    public bool IsOwnedByPlayer(NetPlayer player)
    {
        if (crewMember.owner == player || (player == null && crewMember.owner.local))
        {
            return true;
        }
        return player != null && player.local && crewMember.owner == null;
    }

    public bool IsLeader()
    {
        return formationEntity != null && formationEntity.group != null && formationEntity.group.leader == this;
    }

    /// <summary>
    /// Entering combat starts combat data gathering and, on the host, may dash toward a non-critter
    /// target. Leaving combat stops gathering and ends any dash.
    /// </summary>
    public override void OnAIStateChange(EntityAI.State state)
    {
        base.OnAIStateChange(state);
        if (isInCombat)
        {
            if (actualStatics != null)
            {
                actualStatics.StartGatheringCombatData();
            }
            if (isMeleeDashAvailable && !MonoSingletonMultiScene<NetworkManager>.instance.isClient && targetEntity != null && !targetEntity.isCritter)
            {
                dashing = true;
                if (jumpInsteadOfDash)
                {
                    ProcessCombatJump();
                }
            }
        }
        else
        {
            if (actualStatics != null)
            {
                actualStatics.StopGatheringCombatData();
            }
            dashing = false;
        }
    }

    /// <summary>
    /// Only a selected player character that is walking or has a jetpack sprints, either while
    /// dashing or on sprint input out of combat. Sprint time rises 1 per second and falls 3 per
    /// second within 0..1, so from full it empties in 1/3 s.
    /// </summary>
    protected override bool ProcessSprinting()
    {
        isSprinting = false;
        if (!isNPC && isSelected && (isWalking || hasJetpack))
        {
            LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(this);
            if (party != null)
            {
                bool sprintPressed = LandingPartyControlUI.instance.IsSprinting(crewMember.owner);
                isSprinting = isDashing || (!party.inCombat && sprintPressed);
            }
        }
        currentSprintTime += isSprinting ? Time.deltaTime : -3f * Time.deltaTime;
        currentSprintTime = Mathf.Clamp01(currentSprintTime);
        return currentSprintTime > 0f;
    }

    /// <summary>
    /// Host-side leap toward the target. It lands beside the target, offset by its hit radius +
    /// 0.15 on the side IsToTheLeft picks, or beside the connecting door when the target is in
    /// another room.
    /// </summary>
    private void ProcessCombatJump()
    {
        if (targetEntity == null)
        {
            return;
        }
        if (hasJetpack || isIncapacitated || targetEntity.inAir)
        {
            return;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        Vector3 destination = targetEntity.transform.position;
        destination.x += (IsToTheLeft(destination) ? 1f : -1f) * (targetEntity.stats.hitRadius + 0.15f);
        if (currentRoom != targetEntity.currentRoom)
        {
            Door door = currentRoom.GetClosestActualDoorBetweenRooms(targetEntity.currentRoom);
            if (door != null)
            {
                destination = door.position;
                destination.x += (IsToTheLeft(destination) ? 1f : -1f) * 0.15f;
            }
        }
        float distance = Vector2.Distance(destination, transform.position);
        if (distance < 0.3f)
        {
            return;
        }
        // Example: distance 2 gives duration 0.8 s and arc height 0.6; distance 0.5 gives 0.5 s
        // and height 0.1 + 0.5 × (0.2 / 0.5) = 0.3. Height peaks at 0.6 for distances of 0.8 and
        // more.
        float duration = Mathf.Clamp(0.4f * distance, 0.5f, 1.5f);
        destination.y += Mathf.Lerp(0.1f, 0.6f, Mathf.Clamp01(distance - 0.3f) / 0.5f);
        TurnTowards(destination);
        GameEntityAITask_PlaybackMovement jumpTask = new GameEntityAITask_PlaybackMovement(aiHandler, MonoSingletonMultiScene<AnimationCurveContainer>.instance.characterJumpCurve, duration, destination);
        // Queued at priority 100 with landing dust on completion, after which tasks at 102 are
        // removed.
        aiHandler.AddTask(jumpTask, 100, true);
        jumpTask.OnPlaybackComplete += () =>
        {
            EntityAction_LandingDust landingDust = this.GetToolUsage<EntityAction_LandingDust>();
            if (landingDust != null)
            {
                landingDust.Use(this);
            }
        };
        aiHandler.RemoveAllTasks(102);
    }

    /// <summary>
    /// Hostile NPCs always show the panic bar and friendly NPCs never do. Player characters show it
    /// below the low-HP setting, while downed, or during a recent damage burst.
    /// </summary>
    public override bool IsPanicBarAvailable()
    {
        if (isNPC && !IsFriendlyTowardsPlayer())
        {
            return true;
        }
        return !isNPC && (actualStats.relativeHealth < Singleton<SettingsManager>.instance.LowHPWarningLimit || isIncapacitated || panicBarAvailableUntil > Time.time);
    }

    /// <summary>
    /// Entries are appended in time order, so expired ones sit at the front. Example: max health
    /// 300 makes the threshold 99; hits of 60 and 50 within 4 s sum to 110, which opens the panic
    /// bar for 3 s if health is below 75 % and no nanobots, medkit or pain suppression is active.
    /// </summary>
    private void CalculateDamageTaken()
    {
        if (damageEntries.Count == 0)
        {
            totalDamageTaken = 0f;
            return;
        }
        float now = Time.time;
        while (damageEntries.Count != 0)
        {
            if (damageEntries[0].time > now)
            {
                break;
            }
            totalDamageTaken -= damageEntries[0].damage;
            damageEntries.RemoveAt(0);
        }
        if (totalDamageTaken >= DamageThreshold * actualStats.TotalMaxHealth(false) && actualStatics.relativeHealth < 0.75f && !actualStatics.HasDebuffOfType(StatusEffectType.nanobots) && !actualStatics.HasDebuffOfType(StatusEffectType.medkit) && !actualStatics.HasDebuffOfType(StatusEffectType.painSuppression))
        {
            panicBarAvailableUntil = now + PanicBarAvailable;
        }
    }

    /// <summary>
    /// Subscribed in Start; records the expiry time so CalculateDamageTaken can drop the entry
    /// later.
    /// </summary>
    private void OnTakeDamage(float amount)
    {
        damageEntries.Add(new DamageEntry(amount, Time.time + DamageWindow));
        totalDamageTaken += amount;
    }

    /// <summary>
    /// Any heal except leech wipes the damage window and closes the panic bar.
    /// </summary>
    public override void OnHeal(Entity healer, float healAmount, bool healFromPills = false, bool healFromConsumable = false, bool healFromLeech = false)
    {
        base.OnHeal(healer, healAmount, healFromPills, healFromConsumable, healFromLeech);
        if (healFromLeech)
        {
            return;
        }
        totalDamageTaken = 0f;
        panicBarAvailableUntil = 0f;
        damageEntries.Clear();
    }

    /// <summary>
    /// Removing control tasks also ends an active dash.
    /// </summary>
    public override void RemoveAllControlTasks()
    {
        base.RemoveAllControlTasks();
        if (isDashing)
        {
            dashing = false;
        }
    }

    /// <summary>
    /// Needs normal difficulty, resurrection enabled, a dead, locally owned, not-cloning player
    /// character, and its party out of combat. Single-player also needs the landing party alive;
    /// multiplayer needs someone, from any player, alive.
    /// </summary>
    public bool IsCombatResurrectPossible()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.difficulty != Difficulty.normal)
        {
            return false;
        }
        if (!MonoSingleton<LandingPartyHandler>.instance.combatResurrectAvailable)
        {
            return false;
        }
        if (!isDead || isNPC || !IsOwnedByLocalPlayer() || processingCloning)
        {
            return false;
        }
        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(this);
        if (party == null || party.inCombat)
        {
            return false;
        }
        if ((!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && MonoSingleton<LandingPartyHandler>.instance.landingPartyDead) || (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && MonoSingleton<LandingPartyHandler>.instance.isEveryCharacterDeadEvenOtherPlayersCharacters))
        {
            return false;
        }
        return true;
    }

    public void ActivateCombatResurrect()
    {
        Room room;
        Vector3 position;
        if (!DetermineCombatTeleportClonePosition(out room, out position))
        {
            SkillBar.instance.DisplayError(Language.GetTranslationByOriginal("Could not find a safe position for resurrection"));
            return;
        }
        // The cost multiplier is 1 minus the resurrection discount, floored at 0: a 100 matter
        // clone with a 0.25 discount costs 75.
        float costMultiplier = 1f - actualStatics.TotalResurrectionCostMultiplier();
        if (costMultiplier < 0f)
        {
            costMultiplier = 0f;
        }
        float matterCost = Singleton<CloningLabManager>.instance.GetCloneMatterCost(crewMember) * costMultiplier;
        if (matterCost > MonoSingletonMultiScene<GameManager>.instance.ship.matter)
        {
            SkillBar.instance.DisplayError(Language.GetTranslationByOriginal("Not enough matter to resurrect!"));
            return;
        }
        // Matter is spent before cloning; a client sends a request, while the host or offline game
        // clones locally with the grid button so the host broadcasts.
        MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(matterCost);
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.CombatRevive(this, room, position);
        }
        else
        {
            CombatTeleportClone(room, position, MonoSingleton<LandingPartyGrid>.instance.GetCharacterButton(this), false);
        }
    }

    /// <summary>
    /// Runs the base modifiers, then the armor, helmet and tool of the crew member in that order;
    /// the six handlers below forward the same way.
    /// </summary>
    protected override void ApplyOnWeaponFireModifiers(GameEntity target)
    {
        base.ApplyOnWeaponFireModifiers(target);
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyOnWeaponFireModifiers(this, target);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyOnWeaponFireModifiers(this, target);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyOnWeaponFireModifiers(this, target);
        }
    }

    protected override void ApplyOnWeaponReloadModifiers()
    {
        base.ApplyOnWeaponReloadModifiers();
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyOnWeaponReloadModifiers(this);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyOnWeaponReloadModifiers(this);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyOnWeaponReloadModifiers(this);
        }
    }

    protected override void ApplyOnWeaponHitModifiers(GameEntity target)
    {
        base.ApplyOnWeaponHitModifiers(target);
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyOnWeaponHitModifiers(this, target);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyOnWeaponHitModifiers(this, target);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyOnWeaponHitModifiers(this, target);
        }
    }

    protected override void ApplyOnWeaponCritModifiers(GameEntity target)
    {
        base.ApplyOnWeaponCritModifiers(target);
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyOnWeaponCritModifiers(this, target);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyOnWeaponCritModifiers(this, target);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyOnWeaponCritModifiers(this, target);
        }
    }

    /// <summary>
    /// Also called at the start of OnIncapacitated, so equipment death effects fire when the
    /// character is downed as well as on death.
    /// </summary>
    protected override void ApplyOnDeathModifiers(GameEntity killer)
    {
        base.ApplyOnDeathModifiers(killer);
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyOnDeathModifiers(this, killer);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyOnDeathModifiers(this, killer);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyOnDeathModifiers(this, killer);
        }
    }

    protected override void ApplyOnKillModifiers(GameEntity victim)
    {
        base.ApplyOnKillModifiers(victim);
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyOnKillModifiers(this, victim);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyOnKillModifiers(this, victim);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyOnKillModifiers(this, victim);
        }
    }

    protected override void ApplyOnHealthChangeModifiers(float previousHealth)
    {
        base.ApplyOnHealthChangeModifiers(previousHealth);
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyOnHealthChangeModifiers(this, previousHealth);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyOnHealthChangeModifiers(this, previousHealth);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyOnHealthChangeModifiers(this, previousHealth);
        }
    }

    protected override void ApplyOnEquipperBeingHitModifiers(GameEntity attacker)
    {
        base.ApplyOnEquipperBeingHitModifiers(attacker);
        if (crewMember.hasArmor)
        {
            crewMember.armor.ApplyEquipperBeingHitModifiers(this, attacker);
        }
        if (crewMember.hasHelmet)
        {
            crewMember.helmet.ApplyEquipperBeingHitModifiers(this, attacker);
        }
        if (crewMember.hasTool)
        {
            crewMember.tool.ApplyEquipperBeingHitModifiers(this, attacker);
        }
    }

    /// <summary>
    /// With engineer_XIX, a dead player character becomes hackable, and the hack acts as a revival
    /// that always succeeds and is instant.
    /// </summary>
    public override bool IsHackable()
    {
        return techTree.engineer_XIX.achieved && !isNPC && isDead;
    }

    public override float GetHackSuccessChance(GameEntity entity)
    {
        return 1f;
    }

    public override float GetHackTime(GameEntity entity)
    {
        return 0f;
    }

    public override void OnHackStart(GameEntity entity)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.started);
        }
    }

    /// <summary>
    /// Plays the defibrillator effect, then revives only inside a window of 30 / 2^(deaths - 1)
    /// seconds: 30 s after the first death, 15 s after the second, 7.5 s after the third. Later
    /// attempts set revivalFailed instead.
    /// </summary>
    public override void OnHack(GameEntity entity)
    {
        EntityEffect.Create(this, MonoSingleton<EffectContainer>.instance.defibPrefab);
        AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.defibrillator);
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.succeeded);
        }
        float timeSinceDeath = Time.time - deathTime;
        if (timeSinceDeath > 30f / Mathf.Pow(2f, deaths - 1))
        {
            revivalFailed = true;
            entity.SayLine("defib_revive_failed", false, false, false, null);
            return;
        }
        Revive(entity, 0f);
    }

    public override void OnHackCancelled(GameEntity entity)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.cancelled);
        }
    }

    /// <summary>
    /// Called from each character's Update, but the clock and peak are static, so decay steps at
    /// most once per second in total: 1000 becomes 970. After 10 s with no recorded damage the peak
    /// resets, along with this character's count.
    /// </summary>
    public void DecayHighDamageValue()
    {
        if (Time.time - lastTimeDecayed > 1f)
        {
            highestDamageValue *= 0.97f;
            lastTimeDecayed = Time.time;
        }
        if (Time.time - timeLastDamage > 10f)
        {
            highestDamageValue = 0f;
            timesRecorded = 0;
        }
    }

    /// <summary>
    /// Every call stamps the shared damage time. Each character's first 10 calls only raise the
    /// peak; after that, a hit above 200 that beats the decayed peak becomes the new peak and
    /// returns true. Example: peak 500 and a hit of 600 return true.
    /// </summary>
    public bool HasGoneOverSpecialDamageTreshold(float value)
    {
        timeLastDamage = Time.time;
        float threshold = 200f;
        if (timesRecorded < 10)
        {
            timesRecorded++;
            if (highestDamageValue < value && value > threshold)
            {
                highestDamageValue = value;
            }
            return false;
        }
        if (highestDamageValue < value && value > threshold)
        {
            highestDamageValue = value;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Used only under manual targeting. Player-side entities, critters, dummies and friendly
    /// entities are ignored; the target gets the current time, new or not.
    /// </summary>
    public void AddTargetedEntity(GameEntity entity)
    {
        if (Threat.automaticCharacterTargetAcquiring)
        {
            return;
        }
        if (entity.IsPlayerOrOwnedByPlayer() || entity.isCritter || entity.IsType(GameEntityType.dummy) || entity.IsFriendlyTowardsPlayer())
        {
            return;
        }
        Enemy enemy = entity as Enemy;
        // An enemy's spawn room is preferred over its current room; other hostile members of that
        // room's event join at time 0, so they keep combat going only until Update finds them
        // stale and out of range.
        Room room = enemy != null && enemy.spawnRoom != null ? enemy.spawnRoom : entity.currentRoom;
        if (!targetedEntities.ContainsKey(entity))
        {
            targetedEntities.Add(entity, Time.time);
            targetedEntityList.Add(entity);
        }
        else
        {
            targetedEntities[entity] = Time.time;
        }
        foreach (Entity other in room.randomEvent.entities)
        {
            GameEntity otherEntity = (GameEntity)other;
            if (otherEntity != entity && !targetedEntities.ContainsKey(otherEntity) && !otherEntity.IsPlayerOrOwnedByPlayer() && !otherEntity.isCritter && !otherEntity.IsType(GameEntityType.dummy) && !otherEntity.IsFriendlyTowardsPlayer())
            {
                targetedEntities.Add(other, 0f);
                targetedEntityList.Add(other);
            }
        }
    }

    /// <summary>
    /// Only refreshes the engaged time of entities already tracked; others are ignored, and
    /// automatic targeting skips this entirely.
    /// </summary>
    public override void HandleThreatEvent(GameEntity entity)
    {
        if (Threat.automaticCharacterTargetAcquiring)
        {
            return;
        }
        if (targetedEntities.ContainsKey(entity))
        {
            targetedEntities[entity] = Time.time;
        }
    }
}
