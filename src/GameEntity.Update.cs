/*
 * Runs a game entity's lifecycle: Start resolves its tech tree, stats, weapons, tools, room,
 * path-blocking bulkhead, health bar and effect timestamps. Update then handles room changes,
 * timed deactivation, position checks, weapon cooldowns and bars. After that it takes either the
 * dead path (dissolve, bleeding, clearing effects) or the living path (status effects, attachment,
 * sprint particles, incapacitation countdown, idle rotation). FixedUpdate and LateUpdate pin
 * attached entities, nudge airborne physics and place the blob shadow. The rest spawns blood
 * against closed room walls and keeps the status effect icon list, where positive icons sit in a
 * front block ending at positiveEffectTail and statusEffectIcons maps effect IDs to icons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameEntity is an extension of Entity that has a name and displays its name and health bar when player mouses over it.
/// </summary>
public partial class GameEntity : Entity, IHackable
{
	//		OVERRIDES
	/// <summary>
	/// GameEntity's member variables that are initialized when the game starts
	/// </summary>
	protected override void Start()
	{
		// The tech tree comes from the owning entity if there is one, otherwise the local tree,
		// and is resolved before SetTechTree below binds the stats to it.
		if (techTree == null)
		{
			techTree = (ownerEntity != null) ? ownerEntity.techs : TechTree.local;
			if (techTree == null)
				Debug.LogError("techtree alko olee nulli!!");
		}
		actualStats.SetTechTree();
		base.Start ();
		lastSmallKnockback = Time.time;


		// Map view mode must set hideHealthBar before the bar handler check further down, or a bar
		// would still be created.
		if (GameManager.instance.mapViewMode)
			hideHealthBar = true;

		// Initialize weapons not in use. ( if another GameEntity uses weapons )
		foreach (Weapon weaponInit in weaponList)
			weaponInit.SetEntity(this);
		
		// Rotation tweening for switching directions has to be disabled for popping to new directions
		if (tweenRotation != null)
		{
			tweenRotation.neverSyncFactor = true;
		}
		
		// set animation, rotation and idle state.
		ToggleWalkState(false, isWalkingLeft);
		// Starting idleAnimationTimer at 0 makes the first idle check in Update fire at once, and
		// the identity rotation is the first one it applies.
		stationarityStarted = Time.time;
		idleRotation = Quaternion.identity;
		idleAnimationTimer = 0f;
		
		// set room. If there's no room, find one.
		if (room == null)
		{
			// ChangeRoom with a null old room registers the entity in its room without leaving any
			// other; previousValidRoom starts equal to it.
			room = IMap.instance.GetRoom(transform.position);
			previousValidRoom = room;
			ChangeRoom(null, room);
		}
		
		InstantiateToolEffects();
		// This can only switch automatic tool use off, when the tool's usage container says not to
		// use it automatically; it never switches it on.
		if (toolActualStats != null)
			if (toolActualStats.usageContainer != null)
				if (!toolActualStats.usageContainer.useAutomatically)
					usingToolAutomatically = false;
		
		foreach (ToolUsageHandler thisTool in toolUsageList)
			thisTool.Equip(this);
		
		entityRenderer = GetComponent<Renderer>();

		// An aggro arrow is created when the NPC flag and the crew member type disagree: NPCs that
		// are not crew, or non-NPC crew.
		if ((isNPC && !IsType(GameEntityType.crewMember)) || (!isNPC && IsType(GameEntityType.crewMember)))
			aggroArrow = UIAggroArrow.Create(this);

		if(blocksPath && entityStats.hitRadius > 0.15f)//0.15 = extra effect radius of stasis grenade
		{
			// Example: hitRadius 0.4 gives a bulkhead of radius 0.25; radii of 0.15 or less create
			// no bulkhead at all.
			bulkhead = new RoomBulkhead(this, entityStats.hitRadius - 0.15f);//0.15 = extra effect radius of stasis grenade. Subtracted due to enemies trying to calc a path every grenade tick
			if(room != null)
				room.AddBulkhead(bulkhead);
		}

		gameEntityStarted = true;

		if (!isNPC && !hideHealthBar)
			barHandler = BarManager.instance.ToggleBarHandler(this, false);

		// A static entity counts as grounded only if its height lies between the floor and ceiling
		// reported by its room at that x.
		if (isStatic)
		{
			Vector3 position = transform.position;
			float floorHeight, ceilHeight;
			room.FloorBoundaries(position.x, position.y, onPlatform, out floorHeight, out ceilHeight);
			if (position.y >= floorHeight && position.y <= ceilHeight)
			{
				isInAir = false;
				collisionEntity.ForceUpdate();
			}
		}

		// Stamping these at start means, for example, the first blood cannot spawn until
		// bloodInstantiationMinInterval seconds after Start.
		lastBloodInstantiationTime = Time.time;
		lastBulletSparkTime = Time.time;
		lastImpactEffectTime = Time.time;
		lastBulletParticlesTime = Time.time;

		// Delayed position validation for spawned NPCs
		if (!isStatic && thruster == null)
			StartCoroutine(ValidateSpawnPosition());

		if (spawnEffectPrefab != null)
		{
			EntityEffect.Create(this, spawnEffectPrefab);
			ApplyStealthEffect(false, false, true);
		}
	}
	
	/// <summary>
	/// Same room setup as in Start but unconditional; a given room wins over the lookup by
	/// position.
	/// </summary>
	public void ForceRoomUpdate(Room theRoom = null)
	{
		room = theRoom ?? IMap.instance.GetRoom(transform.position);
		previousValidRoom = room;
		ChangeRoom(null, room);
	}

	/// <summary>
	/// Entity per-frame update loop. 
	/// </summary>
	protected override void Update ()
	{
		// Without a GameManager nothing in the update runs, not even base.Update.
		if(MonoSingletonMultiScene<GameManager>.instance == null)
		{
			return;
		}
		// While paused, living entities only refresh their icons; dead entities are not held by
		// the pause and run the rest of Update.
		if (MonoSingletonMultiScene<GameManager>.instance.paused && !isDead)
		{
			ProcessStatusEffectIcons();
			return;
		}
		if (isDisabled)
		    return;


		base.Update();
		// first update contains faulty previousRoom, so room variables have to be updated
		if (uiRoot == null)
			uiRoot = GameObject.Find("UI Root");
		
		// previousRoom holds last frame's currentRoom, so ChangeRoom fires once on the frame the
		// room differs.
		if (previousRoom != currentRoom && room != null)
			ChangeRoom(previousRoom, currentRoom);
		
		previousRoom = currentRoom;

		// A deactivationTimer of 0 means no deactivation is pending; any other value is a
		// Time.time deadline, and resetting it to 0 keeps the deactivation from running twice.
		if (deactivationTimer != 0f && deactivationTimer < Time.time)
		{
			if (neutralizeOnDeactivate)
			{
				// This "neutralization" was must before, but is not needed now if the enemy is supposed to despawn!
				threatHandler.NeutralizeSelf(false, true);
			}
			ActuallyDeactivate();
			deactivationTimer = 0f;
		}

		ValidateCurrentPosition();

		// process weapon cooldowns if character has a weapon
		if (weapon != null)
			weapon.Process();
		if (secondaryWeapon != null)
			secondaryWeapon.Process();

		// stop walking after a second passing heal value above zero.
		if (stopWalking && Time.time > stopWalkingTimer) 
		{
			ActuallyStopWalking();
		}
		
		// smooth rotation with small random values so each character doesnt rotate identically
		if (!isDead && isWalking)
		{
			// Walking facing snaps the yaw to 180 for left and 0 for right.
			if (noWalkAnimations || (entityAnimator != null && entityAnimator.SupportsAnimation(EntityAnimation.walk)))
			{
				// walking rotation
				transform.rotation = Quaternion.Euler(0f, walkingLeft ? 180 : 0, 0f);
			}
		}

		// start sniper aim coroutine when sniper has a target and is not aiming
		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isNPC 
		   && stats.characterClass == CharacterClass.scout && target != null && !target.IsFriendlyTowardsPlayer() && !sniperAiming)
			StartCoroutine(SnipersAim());
		
		ProcessBars();
		
		if (uiRoot == null)
			uiRoot = GameObject.Find("UI Root");

		// only do the following things when not dead
		if (isDead) 
		{
			// Synced entities never dissolve locally, and hasDissolved stops a second dissolve.
			if (!this.hasDissolved&& !isSynced&& IsAllowedToDissolve())
			{
				this.Dissolve();
			}
			timeDead += Time.deltaTime;
			
			// add blood on the floor near the body
			if (timeDead < bleedTimeAfterDeath)
			{
				// Blood drops come at random gaps of 0.1 to 0.8 seconds; if blood is off or there
				// is no prefab, the gap is not reset and the check repeats every frame.
				if (thisInterval < nextInterval)
				{
					thisInterval += Time.deltaTime;
				}
				else
				{
					if (bloodPrefab != null && Singleton<SettingsManager>.instance.UseBloodAndGoreEffects)
					{
						// The count shrinks linearly with time dead: a roll of 6 at half the bleed
						// time gives (int)(6 * 0.5) = 3 particles.
						InstantiateBlood((int)(UnityEngine.Random.Range(3f, 10f) * (1f - (timeDead / bleedTimeAfterDeath))), Vector3.zero, false);
						
						nextInterval = UnityEngine.Random.Range(0.1f, 0.8f);
						thisInterval = 0f;
					}
				}
			}

			// remove status effects and the status effect queue when dead
			if (actualStats.statusEffects.Count > 0)
			{
				// Effects and queued effects are cleared on every dead frame, so anything added
				// after death is dropped by the next update.
				actualStats.RemoveAllStatusEffects();
			}
			
			if (actualStats.statusEffectQueue.Count > 0)
			{
				actualStats.statusEffectQueue.Clear();
			}

			// A cloaked corpse with no pending deactivation has its stealth look removed.
			if (isCloaked && deactivationTimer == 0f)
			{
				tintableEntity.ApplyStealthEffect(false, true);
			}
			
			ProcessBars();
			
			// Dead entities stop here and skip all living logic below.
			return;
		}
		
		// Only non-NPC crew members whose crewMember has no owner pick up money.
		if (!isNPC && IsType(GameEntityType.crewMember) && ((Character)this).crewMember.owner == null)
			CollectMoney();
		
		// handle status effects of non-dead players
		actualStats.ProcessStatusEffects();
		ProcessStatusEffectIcons();
		actualStats.ProcessDamageTimeStamps();
		
		// set local position for attached entities
		if (isAttached)
		{
			// When the parent faces left, the attach offset is mirrored in z: (0.1, 0, 0.2)
			// becomes (0.1, 0, -0.2).
			Vector3 attachP = attachPosition;
			if (isParentFacingLeft())
				attachP.z = -attachP.z;
			
			transform.localPosition = attachP; 
			transform.localRotation = attachRotation;
		}

		// Jetpacking or sprinting let the player to sprint ignoring tile movement penalties
		if (ProcessSprinting())
		{
			// Crew members with a jetpack emit no sprint particles while sprinting; particles are
			// also turned off whenever sprinting stops.
			if (sprintParticles != null)
				sprintParticles.emissionRate = IsType(GameEntityType.crewMember) && ((Character)this).hasJetpack ? 0f : sprintEmission;
		}
		else if (sprintParticles != null)
			sprintParticles.emissionRate = 0f;

		// Synced entities stop here; everything below is simulated only locally.
		if (isSynced)
			return;

		// Following is for counting experience stats, so it's only important for actual players
		if (isInCombat)
			timeInCombat += Time.deltaTime;

		HandleStressRedirection();

		// Handle character being incapacitated, or dying for real
		if(isIncapacitated && !isDead) 
		{
			// Once an incapacitated entity has been down longer than timeToStayIncapacitated it is
			// marked dead and OnDeath gets the recorded potentialKiller; until then the return
			// skips the idle logic.
			float timeDown = Time.time - incapacitationTime;
			if (timeDown > timeToStayIncapacitated) 
			{
				isDead = true;
				if (!isSynced)
					OnDeath( potentialKiller );
			}
			return;
		}
		
		// Handle AI pathfinding in crawling phase in 3D room transitions in elevators and such
		if (isInAir && timeInAir > 0.2f)
			aiHandler.FlagAllPathsDirty();
		
		// rotate idle units once in a while for better aesthetics
		if (ai.idle)
		{
			// Every 3 to 6 seconds an idle entity applies the rotation chosen last time, then
			// picks the next one as yaw 0 or 180 at random.
			if (idleAnimationTimer < Time.time)
			{
				idleAnimationTimer = Time.time + UnityEngine.Random.Range(3f, 6f);
				if (!GetState(State.incapacitated) || isIncapacitated)
				{
					if (!idleRotationDisabled && !isDead)
					{
						transform.rotation = idleRotation;
						idleRotation = Quaternion.Euler(0f, 180 * UnityEngine.Random.Range(0, 2), 0f);
					}
				}
			}
		}
	}

	//	UNITY MODEL
	private void FixedUpdate()
	{
		if (isInAir)
		{
			// Only airborne entities moving faster than 0.1 force the physics fixing component to
			// update.
			if (rigidbody.velocity.magnitude > 0.1f && unityPhysicsFixingComponent != null)
				unityPhysicsFixingComponent.ForceUpdate();
		}

		// Position-attached entities are pinned every physics step, overriding any movement.
		if (isAttachedToPosition)
		{
			transform.position = attachPosition;
			transform.rotation = attachRotation;
		}
	}

	protected virtual void LateUpdate()
	{
		if(blobShadowInstance!=null)
        {
			if(currentRoom!=null)
            {
				Vector3 pos = transform.position;
				// The shadow sits 0.02 below the entity's floor level, just in front of the room's
				// decal plane in z.
				blobShadowInstance.transform.position = new Vector3(pos.x, currentRoom.FloorHeight(pos.x, pos.y, onPlatform)+floorOffset-0.02f, currentRoom.decalZ- 0.01f);
				float yFromFloor = this.transform.position.y - (currentRoom.FloorHeight(pos.x, pos.y, onPlatform)+floorOffset);
				// Scale shrinks with height above the floor: 1 / (1 + h), so 1 unit up gives half
				// size.
				blobShadowInstance.transform.localScale = new Vector3(1 / (1 + yFromFloor), 1 / (1 + yFromFloor), 1);
			}
            else
            {
				// With no current room, zero scale hides the shadow.
				blobShadowInstance.transform.localScale = Vector3.zero;
            }
		}
	}

	/// <summary>
	/// Validates spawn position after a delay to ensure everything else is initialized properly
	/// </summary>
	IEnumerator ValidateSpawnPosition()
	{
		// Wait until room exists and is initialized
		while (room == null || room.navGrid == null)
			yield return null;
		
		// Force immediate validation
		ForcePositionValidation();
	}
    /// <summary>
    /// Forces position validation to ensure entity is on valid navigation grid
    /// </summary>
    public void ForcePositionValidation()
	{
		// Static entities, thruster users, entities in hatches and those spawned in the air are
		// left where they are.
		if (!isStatic && thruster == null && entityOccupiedHatch == null && !spawnedInAir)
		{
			Vector3 pos = transform.position;
				GridNode gridNode = room.navGrid.WorldToGrid(pos);
				// The path check uses the position with y replaced by floorOffset, not the world
				// height.
				pos.y = floorOffset;

				
				// If the node is blocked or no path leads out, the entity snaps to the closest
				// allowed node, and floorOffset becomes its height above the floor there: y 2.3
				// over floor 2.0 gives 0.3.
				if (!room.navGrid.IsAllowed(gridNode) || !room.IsPathAvailableFromPosition(pos))
				{
					gridNode = Singleton<PathFinding>.instance.FindClosestAllowedNode(room.navGrid, gridNode);
					pos = room.navGrid.GridToWorld(gridNode);
					floorOffset = pos.y - room.FloorHeight(pos.x, pos.y, onPlatform);
					transform.position = pos;
				}
		}
	}

	/// <summary>
	/// use navigation grid to make sure the entities are walking on valid (walkable) areas
	/// </summary>
	private void ValidateCurrentPosition() 
	{
		// The per-frame check skips airborne, roomless, pinned and hatch-occupying entities and,
		// unlike the forced check, looks only at whether the node is allowed.
		if (isInAir || room == null || room.navGrid == null || isAttachedToPosition || occupiedHatch != null) return;

		timeSinceLastValidation += Time.deltaTime;
		// Elapsed time piles up each frame, so the grid check runs once per
		// PositionValidationInterval.
		if (timeSinceLastValidation < PositionValidationInterval) return;

		Vector3 pos = this.transform.position;
		GridNode	node = room.navGrid.WorldToGrid(pos);

		if (!room.navGrid.IsAllowed(node))
		{
			node = Singleton<PathFinding>.instance.FindClosestAllowedNode(room.navGrid, node);
			pos = room.navGrid.GridToWorld(node);
			floorOffset = pos.y - room.FloorHeight(pos.x, pos.y, onPlatform);
			transform.position = pos;
		}

		timeSinceLastValidation = 0f;

	}



	//		ENTITY-SPECIFIC



	public void InstantiateBlood(int maxParticles, Vector3 velocity, bool directionLeft)
	{
		// Calls closer together than bloodInstantiationMinInterval are dropped, which keeps a
		// burst of hits from spawning many blood objects.
		if (Time.time - lastBloodInstantiationTime < bloodInstantiationMinInterval)
			return; // Don't instantiate multiple blood particles per frame
		
		lastBloodInstantiationTime = Time.time;
		GameObject blood;
        // Inside a goo statue, goo blood is used instead, with 10000 max particles set at the end.
        if (!isInsideGooStatue)
        {
			blood = Instantiate(bloodPrefab, transform.position + (transform.rotation * new Vector3(0f, bloodOffset, 0f)), Quaternion.identity);
		}
		else
        {
			blood = Instantiate(MonoSingleton<EffectContainer>.instance.gooBlood, transform.position + (transform.rotation * new Vector3(0f, bloodOffset, 0f)), Quaternion.identity);
		}

		// The blood prefab must have three children: floor blood, left-wall blood and right-wall
		// blood.
		Transform extendedBlood1 = blood.transform.GetChild(0);
		Transform extendedBlood2 = blood.transform.GetChild(1);
		Transform extendedBlood3 = blood.transform.GetChild(2);
		
		// laitetaan verta seinien viereen
		if (currentRoom != null)
		{
			Vector3 worldPos = transform.position;
			// Floor blood is moved to the room's floor height under the entity.
			extendedBlood1.position = new Vector3(transform.position.x, currentRoom.FloorHeight(worldPos.x, worldPos.y, onPlatform) + floorOffset - 0.02f, transform.position.z);
			
			// vasemman puolinen pintaverta
			Room additionalRoom = currentRoom.GetRoomAtDirection(true, false, false);
			// Left-wall blood is kept and moved to the room's left boundary only when a neighbour
			// exists, the two rooms are not both outside, and the door between them is closed; the
			// next test is the exact opposite and destroys it.
			if (additionalRoom != null) if (additionalRoom.type != RoomType.outside || currentRoom.type != RoomType.outside)
			if (!additionalRoom.IsDoorBetweenRoomsOpen(currentRoom)) {
				
				extendedBlood2.position = new Vector3(currentRoom.boundaries.x, 
				                                      currentRoom.FloorHeight(worldPos.x, worldPos.y, onPlatform) + floorOffset - 0.02f, 
				                                      transform.position.z);
			} 
			if (additionalRoom == null ||
			    (additionalRoom.type == RoomType.outside && currentRoom.type == RoomType.outside) ||
			    additionalRoom.IsDoorBetweenRoomsOpen(currentRoom))
			{
				Destroy(extendedBlood2.gameObject);
			}
			
			//oikean puolinen pintaverta
			additionalRoom = currentRoom.GetRoomAtDirection(false, false, false);
			if (additionalRoom != null) if (additionalRoom.type != RoomType.outside || currentRoom.type != RoomType.outside)
			if (!additionalRoom.IsDoorBetweenRoomsOpen(currentRoom)) {
				
				// Right-wall blood sits at the right boundary minus the wall thickness, under the
				// same rule as the left side.
				extendedBlood3.position = new Vector3(currentRoom.boundaries.x+currentRoom.boundaries.width-currentRoom.thicknessOfWalls, 
				                                      currentRoom.FloorHeight(worldPos.x, worldPos.y, onPlatform) + floorOffset - 0.02f, 
				                                      transform.position.z);
			} 
			if (additionalRoom == null ||
			    (additionalRoom.type == RoomType.outside && currentRoom.type == RoomType.outside) ||
			    additionalRoom.IsDoorBetweenRoomsOpen(currentRoom))
			{
				if (extendedBlood3 != null) 
					Destroy(extendedBlood3.gameObject);
			}

		}
		
		
		// Velocity is added only when it is nonzero, so callers pass Vector3.zero for blood that
		// falls still.
		if (velocity != Vector3.zero)
			blood.GetComponent<ParticleAddVelocity>().AddOnce(velocity, directionLeft);
		
		blood.particleSystem.maxParticles = isInsideGooStatue ? 10000 : maxParticles;
	}

	/// <summary>
	/// gameobject's scaling of stats. overridden by enemies and crew members
	/// </summary>
	public virtual void ScaleStats()
	{
		
	}


	/// <summary>
	/// Sets bar properties
	/// </summary>
	private void ProcessBars()
	{
		// Process use bar circulation if Entity is using a tool 
		
			if (!dead)
		{
			// Only one bar is updated per frame, in this order: tool use, then primary reload,
			// then secondary reload; reload bars are set only below full progress.
			if (isUsingTool)
			{
				// The tool actually in use takes precedence over the equipped tool.
				ToolUsageHandler t = usedTool != null ? usedTool : tool;
				if (barHandler != null)
				{
					if (t != null)
					{
						if(t.castBar)
							barHandler.SetUseProgress(t.progress);
					}
				}
			}
			else if (weapon != null && weapon.reloading)
			{
				float reloadPercent = weapon.reloadProgress;
				if (reloadPercent < 1f)
				{
					if (barHandler != null)
						barHandler.SetReloadProgress(reloadPercent);
				}
			}
			else if(secondaryWeapon != null)
			{
				if (secondaryWeapon.reloading)
				{
					float reloadPercent = secondaryWeapon.reloadProgress;
					if (reloadPercent < 1f)
					{
						if (barHandler != null)
							barHandler.SetReloadProgress(reloadPercent);
					}
				}
			}
		}
	}

	/// <summary>
	/// Stop displaying bar and hp
	/// </summary>
	public void DeactivateBars()
	{
		BarManager.instance.InactivatePooledHandler(barHandler);
		// Clearing the reference makes ProcessBars skip bar updates until a new handler is
		// assigned.
		barHandler = null;
	}

	/// <summary>
	/// Handle stress redirections
	/// </summary>
	private void HandleStressRedirection()
	{
		// If the tech is achieved and a psychological effect is queued for a player entity, one
		// stress redirection effect scaled by intelligence times 100 is added; the break limits
		// this to one per frame, and it repeats every frame such an effect stays queued.
		if (techTree.tactStreRedi.achieved && !isNPC) 
		{
			foreach (StatusEffect effect in actualStats.statusEffectQueue) 
			{
				if (effect.effectGroup.effectGroups[(int)StatusEffectGroup.psychological]) 
				{
					actualStats.AddNewStatusEffect (new SE_StressRedirection (this, this, actualStats.ActualIntelligence () * 100f, 10f));
					break;
				}
			}
		}
	}
	/// <summary>
	/// Allows crewmembers to collect carryable money drops that are close
	/// </summary>
	private void CollectMoney()
	{
		if (currentRoom == null)	return;
		
		//  inefficientti, mutta valuuttojen määrä roomeissa on pieni ja se maksimoi robustiuden
		foreach (LootItem item in currentRoom.moneyDrops)
		{
            if (item == null || item.rigidbody == null) continue;

			// Money must be nearly still, ready and stationary, and within 0.3 in x of the entity,
			// to be collected.
			if (item.rigidbody.velocity.magnitude > 0.1f || !item.readyToBeCollected)	continue;

			if (Mathf.Abs(item.transform.position.x - transform.position.x) < 0.3 && item.isStationary)
			{
				LootHandler.instance.lootableItems.Remove(item);
				AudioHandler.instance.PlaySoundFromGO(item.gameObject, CombatSound.pickupMoney);
				// Each money drop is expected to carry an inventory credits item whose stats hold
				// the credit amount.
				int creditsCollected = ((CreditsMiscItem)((InventoryCreditsMiscItem)item.item).stats).creditsBaseAmount;
				GameManager.instance.ship.AddCredits(creditsCollected);
				MessageDisplay.instance.AddMoneyLabel(item.gameObject, "+" + creditsCollected + "", 0.55f);
				CombatMoneyCounter.instance.AddMoney(creditsCollected);
				ItemTagHandler.instance.RemoveTag(item);
				// Collected items are destroyed only after the loop over moneyDrops has finished.
				collectiblesToBeDeleted.Add(item);
			}
			
		
		}
		foreach (LootItem item in collectiblesToBeDeleted)
		{
			MonoSingleton<CombatUI>.instance.OnCursorLeave(item.gameObject, false);
			item.DestroyObjects();
			Destroy(item.gameObject); // This may cause lag when collected
		}
		collectiblesToBeDeleted.Clear();
	}



	public void RemoveIconFromRenderList(StatusEffect effect)
	{
		// Removing a positive icon shrinks the positive block by moving positiveEffectTail back
		// one.
		if (effect.effectGroup.effectGroups[(int)StatusEffectGroup.positive])
		{
			statusEffectIconsToBeRendered.Remove(statusEffectIcons[effect.ID]);
			positiveEffectTail--;
		}
		else
		{
			statusEffectIconsToBeRendered.Remove(statusEffectIcons[effect.ID]);
		}
		
	}
	
	/// <summary>
	/// Positive icons are inserted at positiveEffectTail so they stay ahead of other icons, which
	/// are appended; with [P1, N1, N2] and tail 1, a new positive gives [P1, P2, N1, N2] and tail
	/// 2.
	/// </summary>
	public void AddIconToRenderList(UIStatusEffectIcon icon, StatusEffect effect)
	{
		if (effect.effectGroup.effectGroups[(int)StatusEffectGroup.positive])
		{
			// The tail is first pulled back within the list, so a tail past the end is clamped to
			// the last index.
			if (positiveEffectTail > (statusEffectIconsToBeRendered.Count - 1))
				positiveEffectTail = Mathf.Max(0, statusEffectIconsToBeRendered.Count - 1);

			icon.borderSprite.color = new Color(0f, 0.65f, 0f);
			if (statusEffectIconsToBeRendered.Count == 0)
			{
				statusEffectIconsToBeRendered.Add(icon);
			}
			else
			{
				positiveEffectTail = Mathf.Clamp(positiveEffectTail, 0, statusEffectIconsToBeRendered.Count - 1);
				try{
					statusEffectIconsToBeRendered.Insert(positiveEffectTail, icon);
				}
				catch
				{
					Debug.LogError("Iconit räjähti! taili: " + positiveEffectTail + " renderlist.count: " + statusEffectIconsToBeRendered.Count);
				}
			}
			positiveEffectTail++;
		}
		else
		{
			icon.borderSprite.color = new Color(0.5f, 0f, 0f);
			statusEffectIconsToBeRendered.Add(icon);
		}
	}
	
	public GameObject AddNewStatusEffectIcon(StatusEffect effect, bool disableTweener = false)
	{
		return null;
	}


	
	private void ProcessStatusEffectIcons()
	{
		//	Dead entities render no icons, and if this Entity belongs to SkillBar.instance
		//	only characters and enemies with SkillBar.instance.enemyTarget as target render icons
		if (isDead)
		    return;
	    // Icons are handled only for the skill bar's own character or its enemy target.
	    if (SkillBar.instance.character != this && SkillBar.instance.enemyStats.enemyTarget != this)
	        return;
		
        if (updatedIcons == null)
            updatedIcons = new List<UIStatusEffectIcon>();
        updatedIcons.Clear();
		
		removedIcons.Clear();
		removedIndexes.Clear();
		
		int updatedIndex = 0;
		for (int i=0; i<statusEffectIconsToBeRendered.Count; i++)
		{
			// update icon position to be right
			if (!updatedIcons.Contains(statusEffectIconsToBeRendered[i]))
			{
				if (statusEffectIconsToBeRendered[i] == null)
				{
					// Null entries are skipped here and purged at the end of the method.
					removedIndexes.Add(i);
					continue;
				}
				else
				{
					// Each distinct icon is re-parented to the character or enemy root and laid
					// out left to right 42 units apart: the third icon goes to x = 84.
					statusEffectIconsToBeRendered[i].gameObject.transform.parent = (this == SkillBar.instance.character) ?
						SkillBar.instance.characterStatusEffectRoot.transform : SkillBar.instance.enemyStatusEffectRoot.transform;
					
					var maxOffset = 42;
					Vector3 buffOffset = new Vector3(maxOffset * updatedIndex, 0, 0);
					
					statusEffectIconsToBeRendered[i].transform.localPosition = buffOffset;
					
					updatedIndex++;
					updatedIcons.Add(statusEffectIconsToBeRendered[i]);
				}
			}
			
			
			if (statusEffectIconsToBeRendered[i].gameObject.activeSelf)
			{
				StatusEffect mostEffectiveEffect = null;
				if (statusEffectIconsToBeRendered[i].effect != null && statusEffectIconsToBeRendered[i].effect.toBeRemoved == false)
				{
					// An icon with a live effect that does not stack globally shows that effect; a
					// globally stacking one shows the first effect from the same caster.
					if (statusEffectIconsToBeRendered[i].effect.globalStacking == false)
					{
						mostEffectiveEffect = statusEffectIconsToBeRendered[i].effect;
					}
					else
					{
						try
						{
							// If the caster's list for this type is empty, the icon is dropped.
							if (statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster].Count == 0)
							{
								removedIcons.Add(statusEffectIconsToBeRendered[i]);
								continue;
							}
							mostEffectiveEffect = statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster][0];
						}
						catch
						{
							
							Debug.Log((StatusEffectType)statusEffectIconsToBeRendered[i].type);
							if (statusEffectIconsToBeRendered[i] == null)
								Debug.LogError("statusEffectIconsToBeRendered[i] oli nulli");
							else if (statusEffectIconsToBeRendered[i].parent == null)
								Debug.LogError("statusEffectIconsToBeRendered[i].parent oli nulli");
							else if (statusEffectIconsToBeRendered[i].parent.actualStatics == null)
								Debug.LogError("statusEffectIconsToBeRendered[i].parent.actualStatics oli nulli");
							else if (statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type] == null)
								Debug.LogError("statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type] oli nulli");
							else if (statusEffectIconsToBeRendered[i].caster == null)
								Debug.LogError("statusEffectIconsToBeRendered[i].caster oli nulli");
							else if (statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster] == null)
								Debug.LogError("statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster] oli nulli");
						}
					}
				}
				else
				{
					// An icon whose effect is gone or marked for removal falls back to the first
					// effect of its type, and drops out if there is none.
					if (statusEffectIconsToBeRendered[i].parent.actualStatics.typeSortedStatusEffects[statusEffectIconsToBeRendered[i].type].Count != 0)
					{
						if (statusEffectIconsToBeRendered[i].parent.actualStatics.typeSortedStatusEffects[statusEffectIconsToBeRendered[i].type][0].globalStacking == false)
						{
							mostEffectiveEffect = statusEffectIconsToBeRendered[i].parent.actualStatics.typeSortedStatusEffects[statusEffectIconsToBeRendered[i].type][0];
						}
						else
						{
							try
							{
								// Without a break, this keeps the last effect from the caster that
								// is not marked for removal.
								for (int j=0; j<statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster].Count; j++)
								{
									if (statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster][j].toBeRemoved == false)
									{
										mostEffectiveEffect = statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster][j];
									}
								}
								if (mostEffectiveEffect == null)
								{
									removedIcons.Add(statusEffectIconsToBeRendered[i]);
									continue;
								}
							}
							catch
							{
								if (statusEffectIconsToBeRendered[i] == null)
									Debug.LogError("statusEffectIconsToBeRendered[i] oli nulli");
								else if (statusEffectIconsToBeRendered[i].parent == null)
									Debug.LogError("statusEffectIconsToBeRendered[i].parent oli nulli");
								else if (statusEffectIconsToBeRendered[i].parent.actualStatics == null)
									Debug.LogError("statusEffectIconsToBeRendered[i].parent.actualStatics oli nulli");
								else if (statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type] == null)
									Debug.LogError("statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type] oli nulli");
								else if (statusEffectIconsToBeRendered[i].caster == null)
									Debug.LogError("statusEffectIconsToBeRendered[i].caster oli nulli");
								else if (statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster] == null)
									Debug.LogError("statusEffectIconsToBeRendered[i].parent.actualStatics.casterSortedStatusEffects[statusEffectIconsToBeRendered[i].type][statusEffectIconsToBeRendered[i].caster] oli nulli");
							}
						}
					} 
					else
					{
						removedIcons.Add(statusEffectIconsToBeRendered[i]);
						continue;
					}
				}
				if (mostEffectiveEffect != null)
				{
					// The remaining time is shown only for durations above 0 and under 1800
					// seconds; other durations leave the label blank.
					float tootTime = mostEffectiveEffect.GetDuration();
					statusEffectIconsToBeRendered[i].timeLabel.text = tootTime > 0f && tootTime < 1800f ?
						Utils.FormatDuration(mostEffectiveEffect.TimeRemaining()) : string.Empty;
				}
				else
				{
					removedIcons.Add(statusEffectIconsToBeRendered[i]);
					continue;
				}
			}

		}
		// let's destroy all removable effects
		if (removedIcons.Count > 0)
		{	
			foreach (UIStatusEffectIcon icon in removedIcons)
			{
				// Removing a positive icon moves the positive tail back one, matching
				// RemoveIconFromRenderList.
				if (icon.effect != null && icon.effect.effectGroup.effectGroups[(int)StatusEffectGroup.positive])
				{
					statusEffectIconsToBeRendered.Remove(icon);
					positiveEffectTail--;
				}
				else
				{
					statusEffectIconsToBeRendered.Remove(icon);
				}
				
				statusEffectIconsToBeRendered.Remove(icon);
				// The icon is also dropped from the ID map and the label map when present there.
				if (icon.effect != null && statusEffectIcons.ContainsKey(icon.effect.ID))
				{
					statusEffectIcons.Remove(icon.effect.ID);
				}
				if (statusEffectLabels.ContainsKey(icon.gameObject))
				{
					statusEffectLabels.Remove(icon.gameObject);
				}
			}
		}

		// Destroyed icons, which compare equal to null, are purged from the render list.
		statusEffectIconsToBeRendered.RemoveAll(x => x == null);
	}


	
	
	public void RemoveStatusEffectIcon(StatusEffect effect)
	{
		// Unknown effect IDs are ignored.
		if (!statusEffectIcons.ContainsKey(effect.ID))
			return;
		
		GameObject iconToBeRemoved = null;
		
		if (statusEffectIcons[effect.ID] != null)
		{
			iconToBeRemoved = statusEffectIcons[effect.ID].gameObject;
			statusEffectLabels.Remove(iconToBeRemoved);
			RemoveIconFromRenderList(effect);
		}
		
		statusEffectIcons.Remove(effect.ID);
		
		if (iconToBeRemoved != null)
		{
			NGUITools.Destroy(iconToBeRemoved);
		}
		
		// The counter drops even when the stored icon was already null.
		numStatusEffects--;
	}
	
	
	public void ToggleStatusEffectIcons(bool visible)
	{
		// Hides or shows every stored icon GameObject; null entries are skipped.
		if (statusEffectIcons == null) return;
		
		foreach (KeyValuePair<int, UIStatusEffectIcon> item in statusEffectIcons)
		{
			if (item.Value != null)
				NGUITools.SetActive(item.Value.gameObject, visible);
		}
	}

	public GameObject GetStatusEffectRelatedIcon(StatusEffect effect)
	{
		GameObject ret;
		int efID = -1;
		// Globally stacking effects are looked up among the same caster's effects of that type,
		// others among all effects of the type; the first one not marked for removal is taken.
		if (effect.globalStacking)
		{
			if (actualStatics.casterSortedStatusEffects[(int)effect.type].Count > 0)
			{
				for (int i = 0; i < actualStatics.casterSortedStatusEffects[(int)effect.type][effect.caster].Count; i++)
				{
					if (!actualStatics.casterSortedStatusEffects[(int)effect.type][effect.caster][i].toBeRemoved)
					{
						efID = actualStatics.casterSortedStatusEffects[(int)effect.type][effect.caster][i].ID;
						break;
					}
				}
            }
		}
        else
		{
			if (actualStatics.typeSortedStatusEffects[(int)effect.type].Count > 0)
			{
				for (int i = 0; i < actualStatics.typeSortedStatusEffects[(int)effect.type].Count; i++)
				{
					if (!actualStatics.typeSortedStatusEffects[(int)effect.type][i].toBeRemoved)
					{
						efID = actualStatics.typeSortedStatusEffects[(int)effect.type][i].ID;
						break;
					}
				}
			}
		}
		// An efID of -1 means no live effect was found, and null is returned, as it is when that
		// effect has no stored icon.
		if (efID >= 0)
			ret = statusEffectIcons.ContainsKey(efID) && statusEffectIcons[efID] != null ? statusEffectIcons[efID].gameObject : null;
		else
			ret = null;
		return ret;
	}
}
