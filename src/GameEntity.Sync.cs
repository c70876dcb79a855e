/*
 * Holds the GameEntity logic for health changes, loot transfer, sniper aim stacking, weapon
 * modifier forwarding, hacking, and network state sync. Health changes and hack outcomes are
 * broadcast through HostSend only when this side is the host. Network sync keeps a ring buffer of
 * snapshots. CreateSnapshot fills the next slot, and WriteSnapshot and ReadSnapshot delta-encode
 * that slot against an earlier one. ProcessInterpolation blends the newest slot with an older one
 * to drive position, rotation, weapons, targeting and AI state. Unity lifecycle hooks stop and
 * restart a DeathDissolve component when the entity is disabled, enabled or destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameEntity : Entity, IHackable
{
	public delegate void OnFireWeaponCB(Weapon weapon);

	public enum LinkType
	{
		none = 0,
		health = 1,
		tumor = 2
	}

	public enum OutlineValuesType
	{
		SelectedSkillbar = 0,
		Selected = 1,
		Incapacitated = 2,
		Hovered = 3
	}

	protected virtual void OnDestroy()
	{
		// Unparenting the tool's usage container keeps it from being destroyed along with this
		// entity's hierarchy.
		if (toolActualStats != null && toolActualStats.usageContainer != null)
		{
			toolActualStats.usageContainer.SetParent(null);
		}
		DeathDissolve deathDissolve = GetComponent<DeathDissolve>();
		if (deathDissolve != null)
		{
			deathDissolve.ForceStopInitialization();
		}
	}

	protected virtual void OnDisable()
	{
		DeathDissolve deathDissolve = GetComponent<DeathDissolve>();
		if (deathDissolve != null)
		{
			deathDissolve.ForceStopInitialization();
		}
	}

	protected virtual void OnEnable()
	{
		// Dissolve initialization is restarted only once hasStarted is true, pairing with the
		// forced stop in OnDisable.
		if (hasStarted)
		{
			DeathDissolve deathDissolve = GetComponent<DeathDissolve>();
			if (deathDissolve != null)
			{
				deathDissolve.ForceStartInitialization();
			}
		}
	}

	/// <summary>
	/// Negative input is clamped to zero, so an overkill value such as -12 lands exactly on 0 and
	/// triggers OnDeath. Only the host broadcasts the change. Weapon modifiers receive the health
	/// from before the write.
	/// </summary>
	public void SetHealthSynced(float value, Entity attacker = null)
	{
		if (value < 0f)
		{
			value = 0f;
		}
		float previousHealth = actualStats.health;
		actualStats.health = value;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.EntitySync.HealthChange(this);
		}
		ApplyOnHealthChangeModifiers(previousHealth);
		if (value == 0f)
		{
			OnDeath(attacker);
		}
	}

	public void SetHealth(float prc)
	{
		StartCoroutine(SetHealthDelayed(prc));
	}

	/// <summary>
	/// Polls once per frame until actualStats exists, then sets health to a floored fraction of max
	/// health. Example: max 150 and prc 0.333 give 49.95, floored to 49, then clamped to 0..150.
	/// </summary>
	public IEnumerator SetHealthDelayed(float prc)
	{
		while (true)
		{
			if (actualStats != null)
			{
				float newHealth = Mathf.Clamp(Mathf.FloorToInt(actualStats.TotalMaxHealth(false) * prc), 0f, actualStats.TotalMaxHealth(false));
				actualStats.health = newHealth;
				break;
			}
			yield return null;
		}
	}

	public virtual void Interact(GameEntity entity)
	{
		NPC.InteractWith(this);
	}

	/// <summary>
	/// The quest flag is only ever raised here; TransferAdditionalLoot is what clears it.
	/// </summary>
	public void AddAdditionalLootItem(InventoryItem item)
	{
		additionalLoot.Add(item);
		if (item.type == InventoryItem.Type.misc && ((InventoryMiscItem)item).stats.miscType == MiscItemType.questItem)
		{
			hasAdditionalQuestItems = true;
		}
	}

	protected void TransferAdditionalLoot(GameEntity target)
	{
		// The target's flag is recomputed over the merged list rather than copied, because the
		// target may already hold quest items of its own.
		target.additionalLoot.AddRange(additionalLoot);
		target.hasAdditionalQuestItems = target.additionalLoot.Find((InventoryItem x) => x.type == InventoryItem.Type.misc && ((InventoryMiscItem)x).stats.miscType == MiscItemType.questItem) != null;
		additionalLoot.Clear();
		hasAdditionalQuestItems = false;
	}

	/// <summary>
	/// Adds one SE_SnipersAim stack to the current target per tick while the entity keeps aiming
	/// without walking, sprinting, being disabled or incapacitated. The tick is 1 second, or 0.75
	/// seconds once the scout_V tech is achieved.
	/// </summary>
	private IEnumerator SnipersAim()
	{
		sniperAiming = true;
		float timeAimedSinceLastTick = 0f;
		Entity aimedTarget = target;
		float tickTime = ((!techs.scout_V.achieved) ? 1f : 0.75f);
		while (!dead && !isWalking && !disabled && !incapacitated && !sprinting && target != null && aimedTarget == target)
		{
			if (timeAimedSinceLastTick > tickTime)
			{
				// Subtracting instead of resetting carries leftover time: with a 1 second tick,
				// 1.02 seconds adds a stack and leaves 0.02 toward the next one.
				timeAimedSinceLastTick -= tickTime;
				((GameEntity)target).actualStatics.AddNewStatusEffect(new SE_SnipersAim((GameEntity)target, this), false);
			}
			yield return null;
			timeAimedSinceLastTick += Time.deltaTime;
			// When the target switched and the previous target holds stacks from this caster, each
			// stack is re-created on the new target and the old one is marked for removal, so the
			// aim count carries over.
			if (aimedTarget != target && ((Character)this).previousTarget != null && ((Character)this).previousTarget.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim].ContainsKey(this))
			{
				int aimCount = ((Character)this).previousTarget.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim][this].Count;
				if (aimCount > 0)
				{
					for (int i = 0; i < aimCount; i++)
					{
						if (target != null)
						{
							((GameEntity)target).actualStatics.AddNewStatusEffect(new SE_SnipersAim((GameEntity)target, this), false);
						}
						((Character)this).previousTarget.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim][this][i].toBeRemoved = true;
					}
				}
			}
			// Updating aimedTarget here keeps the while condition true after a switch, so aiming
			// continues on the new target instead of ending.
			if (aimedTarget != target)
			{
				aimedTarget = target;
			}
		}
		sniperAiming = false;
	}

	protected virtual bool ProcessSprinting()
	{
		return false;
	}

	public void UpdateFloorPositionSometimeInTheFuture(Room spawnRoom)
	{
		// The entity is held static and kinematic until the floor is placed. Its own static flag
		// and kinematic state are restored afterwards.
		bool shouldBeStatic = isStatic;
		bool wasKinematic = base.rigidbody.isKinematic;
		isStatic = true;
		base.rigidbody.isKinematic = true;
		// Outside slope rooms the coroutine reaches no yield before positioning, so Unity runs it
		// to completion inside this StartCoroutine call.
		StartCoroutine(UpdateFloorPositionSometimeInTheFuture(spawnRoom, shouldBeStatic, wasKinematic));
	}

	private IEnumerator UpdateFloorPositionSometimeInTheFuture(Room spawnRoom, bool shouldBeStatic, bool wasKinematic)
	{
		// A slope room may not have its floor yet; the coroutine waits frame by frame until it
		// exists.
		while (spawnRoom.type == RoomType.slopeRoom && spawnRoom.floor == null)
		{
			yield return null;
		}
		Vector3 pos = base.transform.position;
		// The entity is placed floorOffset above the floor's minimum y at its x, and its depth is
		// derived from the same offset.
		spawnRoom.FloorBoundaries(pos.x, pos.y, false, out var minY, out var maxY);
		pos.y = minY + floorOffset;
		pos.z = spawnRoom.CalculateZFromFloorOffset(pos.x, floorOffset, false);
		base.transform.position = pos;
		isStatic = shouldBeStatic;
		base.rigidbody.isKinematic = wasKinematic;
		if (collisionEntity != null)
		{
			collisionEntity.ForceUpdate();
		}
	}

	public bool IsPlayerOrOwnedByPlayer()
	{
		// True for a non-NPC, or for an NPC whose owner entity is not an NPC.
		if (!isNPC || (ownerEntity != null && !ownerEntity.isNPC))
		{
			return true;
		}
		return false;
	}

	public void RegisterNamedObject(NamedObject obj)
	{
		// Duplicates are ignored, so GetNamedObjects returns each registered object at most once.
		if (!namedObjects.Contains(obj))
		{
			namedObjects.Add(obj);
		}
	}

	public List<GameObject> GetNamedObjects(string name)
	{
		List<GameObject> objects = new List<GameObject>();
		// Matching uses exact string equality; no match yields an empty list, not null.
		namedObjects.ForEach(delegate(NamedObject o)
		{
			if (o.objectName == name)
			{
				objects.Add(o.gameObject);
			}
		});
		return objects;
	}

	public void SetBeingHealedBy(GameEntity healer)
	{
		medicHealingThisEntity = healer;
	}

	/// <summary>
	/// Each Apply...Modifiers method forwards its event to the primary and then the secondary
	/// weapon, skipping a slot that is empty or has no stats.
	/// </summary>
	protected virtual void ApplyOnWeaponFireModifiers(GameEntity target)
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyOnWeaponFireModifiers(this, target);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyOnWeaponFireModifiers(this, target);
		}
	}

	protected virtual void ApplyOnWeaponReloadModifiers()
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyOnWeaponReloadModifiers(this);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyOnWeaponReloadModifiers(this);
		}
	}

	protected virtual void ApplyOnWeaponHitModifiers(GameEntity target)
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyOnWeaponHitModifiers(this, target);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyOnWeaponHitModifiers(this, target);
		}
	}

	protected virtual void ApplyOnWeaponCritModifiers(GameEntity target)
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyOnWeaponCritModifiers(this, target);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyOnWeaponCritModifiers(this, target);
		}
	}

	protected virtual void ApplyOnDeathModifiers(GameEntity killer)
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyOnDeathModifiers(this, killer);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyOnDeathModifiers(this, killer);
		}
	}

	protected virtual void ApplyOnKillModifiers(GameEntity victim)
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyOnKillModifiers(this, victim);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyOnKillModifiers(this, victim);
		}
	}

	protected virtual void ApplyOnHealthChangeModifiers(float previousHealth)
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyOnHealthChangeModifiers(this, previousHealth);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyOnHealthChangeModifiers(this, previousHealth);
		}
	}

	protected virtual void ApplyOnEquipperBeingHitModifiers(GameEntity attacker)
	{
		if (weapon != null && weapon.actualStats != null)
		{
			weapon.actualStats.ApplyEquipperBeingHitModifiers(this, attacker);
		}
		if (secondaryWeapon != null && secondaryWeapon.actualStats != null)
		{
			secondaryWeapon.actualStats.ApplyEquipperBeingHitModifiers(this, attacker);
		}
	}

	public bool CanBeChampion()
	{
		return !(this is EnemySpawner);
	}

	public virtual bool IsPanicBarAvailable()
	{
		return !IsFriendlyTowardsPlayer();
	}

	/// <summary>
	/// Hacking effects are placed half of entityHeight above the transform position.
	/// </summary>
	public Vector3 hackablePosition => base.transform.position + new Vector3(0f, entityHeight / 2f, 0f);

	public Room hackableRoom => room;

	public HackableType hackableType => HackableType.entity;

	public T GetHackedObject<T>() where T : UnityEngine.MonoBehaviour
	{
		// Only an exact GameEntity request succeeds; asking for a subclass such as Turret returns
		// null even when this instance is one.
		if (typeof(T) == typeof(GameEntity))
		{
			return (object)this as T;
		}
		return null;
	}

	public virtual bool IsHackable()
	{
		// Only non-friendly mechanical entities that do not already carry a hacked debuff qualify.
		if (IsFriendlyTowardsPlayer())
		{
			return false;
		}
		return IsType(GameEntityType.mechanical) && !actualStatics.HasDebuffOfType(StatusEffectType.hacked);
	}

	public virtual float GetHackSuccessChance(GameEntity entity)
	{
		// Based on this entity's intelligence: 30% base plus up to 70% scaled by intelligence/100.
		// Intelligence 50 gives 0.3 + 0.35 = 0.65; intelligence 100 gives 1.0.
		return 0.3f + 0.7f * (actualStatics.ActualIntelligence() / 100f);
	}

	public virtual float GetHackTime(GameEntity entity)
	{
		return 1.5f;
	}

	public virtual void OnHackStart(GameEntity entity)
	{
		entity.SayLine("entity_hacking_attempt");
		// An effect left from an earlier attempt is faded out first so a repeated attempt does not
		// stack effects.
		if (hackingEffectObject != null)
		{
			DisableHackingEffect();
		}
		Vector3 position = hackablePosition;
		// The hacking effect is parented to this entity so it follows it, while the beam spawns at
		// the hacker and SetupBeam links it to both entities.
		hackingEffectObject = UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.hackingPrefab);
		hackingEffectObject.transform.position = position;
		hackingEffectObject.transform.parent = base.transform;
		hackingBeamObject = UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.hackingBeamPrefab, entity.transform.position, Quaternion.identity);
		BeamAnimator beamAnimator = hackingBeamObject.GetComponent<BeamAnimator>();
		beamAnimator.SetupBeam(entity, this);
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_hacking, base.gameObject, -1f);
		// Only the host broadcasts hack progress; every hack outcome below repeats this check.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.HackingProcess(entity, this, HackingState.started);
		}
	}

	public virtual void OnHack(GameEntity entity)
	{
		// The hacked status is applied on the host or when not running as a client, so clients
		// only show the outcome.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			actualStatics.AddNewStatusEffect(new SE_Hacked(this, entity), false);
		}
		if (entity != null)
		{
			entity.SayLine("entity_hacking_attempt_succeeded");
		}
		DisableHackingEffect();
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.HackingProcess(entity, this, HackingState.succeeded);
		}
	}

	public virtual void OnHackFailed(GameEntity entity)
	{
		entity.SayLine("entity_hacking_attempt_failed");
		DisableHackingEffect();
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.HackingProcess(entity, this, HackingState.failed);
		}
	}

	public virtual void OnHackCancelled(GameEntity entity)
	{
		DisableHackingEffect();
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.HackingProcess(entity, this, HackingState.cancelled);
		}
	}

	protected void DisableHackingEffect()
	{
		if (hackingEffectObject != null)
		{
			// Emission is stopped instead of destroying at once so existing particles can finish
			// within the one second delay. Clearing the fields makes repeated calls do nothing.
			ParticleSystem[] componentsInChildren = hackingEffectObject.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particleSystem in componentsInChildren)
			{
				particleSystem.emissionRate = 0f;
			}
			UnityEngine.Object.Destroy(hackingEffectObject, 1f);
			hackingEffectObject = null;
		}
		if (hackingBeamObject != null)
		{
			// The beam fades over 0.25 seconds and is destroyed after 1 second.
			hackingBeamObject.GetComponent<BeamAnimator>().FadeOut(0.25f);
			UnityEngine.Object.Destroy(hackingBeamObject, 1f);
			hackingBeamObject = null;
		}
	}

	public override void InitializeSyncStuff()
	{
		// Snapshots form a fixed ring of MaxSnapshots slots, with currentSnapshot pointing at the
		// newest.
		snapshots = new GameEntitySnapshot[MaxSnapshots];
		currentSnapshot = 0;
		syncTransform = base.transform;
	}

	public override bool RequiresSyncing()
	{
		if (isDisabled)
		{
			return false;
		}
		if (isDissolving)
		{
			return false;
		}
		// A dead entity keeps syncing for its first second after death, then stops.
		if (isDead && timeDead >= 1f)
		{
			return false;
		}
		if (MonoSingletonMultiScene<GameManager>.instance == null)
		{
			return false;
		}
		if (MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
		{
			return false;
		}
		return true;
	}

	public override void CreateSnapshot(uint snapshot, float time = 0f)
	{
		// Pre-increment fills the slot after the current one, wrapping to 0; after
		// InitializeSyncStuff the first snapshot lands in slot 1.
		if (++currentSnapshot >= MaxSnapshots)
		{
			currentSnapshot = 0;
		}
		snapshots[currentSnapshot] = new GameEntitySnapshot(this, snapshot);
		// A time of 0 means no override and leaves the constructed snapshot's time as it is.
		if (time != 0f)
		{
			snapshots[currentSnapshot].time = time;
		}
	}

	public override void WriteSnapshot(NetPacket p, uint previousIndex)
	{
		// Writes the newest slot as one bool flag followed, when changed, by a delta against the
		// snapshot whose index is previousIndex. If that index is no longer in the ring, the Empty
		// snapshot is the baseline.
		GameEntitySnapshot snapshot = snapshots[currentSnapshot];
		GameEntitySnapshot previous = FindPreviousSnapshot(previousIndex);
		if (!snapshot.HasChanged(previous))
		{
			p.Write(value: false);
			return;
		}
		p.Write(value: true);
		snapshot.DeltaCompress(p, previous);
	}

	public override void ReadSnapshot(NetPacket p)
	{
		// The current slot must already be filled by CreateSnapshot. The layout mirrors
		// WriteSnapshot: a false flag means no change, so the most recent earlier snapshot is
		// cloned into the current slot; with no earlier snapshot the slot keeps its constructed
		// values.
		GameEntitySnapshot snapshot = snapshots[currentSnapshot];
		GameEntitySnapshot previous = FindPreviousSnapshot();
		if (p.ReadBool())
		{
			snapshot.DeltaUncompress(p, previous);
		}
		else if (previous != GameEntitySnapshot.Empty)
		{
			snapshot.Clone(previous);
		}
	}

	private GameEntitySnapshot FindPreviousSnapshot(uint previousIndex)
	{
		// Walks backward from the slot before currentSnapshot, wrapping from 0 to slot 31, for
		// MaxSnapshots steps.
		int index = currentSnapshot;
		for (int i = 0; i < MaxSnapshots; i++)
		{
			if (--index < 0)
			{
				index = 31;
			}
			if (snapshots[index] != null && snapshots[index].index == previousIndex)
			{
				return snapshots[index];
			}
		}
		return GameEntitySnapshot.Empty;
	}

	private GameEntitySnapshot FindPreviousSnapshot()
	{
		// Returns the nearest older non-null slot with no index check; ReadSnapshot decodes deltas
		// against it, so it must match the baseline the writer used.
		int index = currentSnapshot;
		for (int i = 0; i < MaxSnapshots; i++)
		{
			if (--index < 0)
			{
				index = 31;
			}
			if (snapshots[index] != null)
			{
				return snapshots[index];
			}
		}
		return GameEntitySnapshot.Empty;
	}

	public override void ProcessInterpolation()
	{
		if (room == null)
		{
			return;
		}
		// Rendering runs InterpolationWindow behind local time so that older snapshots can bracket
		// the render time.
		float time = NetTime.localFixedTime - InterpolationWindow;
		if (!GetInterpolationData(time, out var current, out var previous))
		{
			return;
		}
		// Example: previous at 10.0, current at 10.1 and render time 10.05 give a factor of 0.5. A
		// zero span leaves the factor at 0 and shows previous; Mathf.Lerp clamps factors above 1
		// to current.
		float snapshotSpan = current.time - previous.time;
		float lerpFactor = 0f;
		if (snapshotSpan > 0f)
		{
			lerpFactor = (time - previous.time) / snapshotSpan;
		}
		// States and turret rotation are applied before the early return below, so they update
		// even for entities whose position is not driven by sync.
		ApplyEntityStates(current, previous, lerpFactor);
		if (isRotativeTurret)
		{
			Turret turret = this as Turret;
			if (turret != null)
			{
				float targetRotation = Mathf.LerpAngle(previous.rotationZ, current.rotationZ, lerpFactor);
				turret.SetTargetRotation(targetRotation);
			}
		}
		// Mounted, dead, attached and static entities, and incapacitated ones on the ground, keep
		// their local position.
		if ((entityMount != null && !isDead) || isDead || attachedToPosition || isStatic || (isIncapacitated && !inAir))
		{
			return;
		}
		float x = Interpolate(previous.position.x, current.position.x, lerpFactor);
		float y = Interpolate(previous.position.y, current.position.y, lerpFactor);
		float z = -1.01f;
		float syncedFloorOffset = Interpolate(previous.floorOffset, current.floorOffset, lerpFactor);
		if (room != null)
		{
			// In an elevator while on a platform the local y is kept instead of the synced one.
			// Depth comes from the room's floor offset unless the snapshot overrides it.
			y = ((!room.IsElevator() || !current.isOnPlatform) ? y : syncTransform.position.y);
			z = ((!current.hasOverrideDepth) ? room.CalculateZFromFloorOffset(x, syncedFloorOffset, current.isOnPlatform) : current.position.z);
		}
		Vector3 syncedPosition = new Vector3(x, y, z);
		// Drifts below ErrorMargin in x and y are ignored; Vector2.Distance drops z.
		// Override-depth positions always go through SetPosition so the synced z is kept.
		if (Vector2.Distance(syncTransform.position, syncedPosition) >= ErrorMargin && !current.hasOverrideDepth)
		{
			syncTransform.position = syncedPosition;
		}
		else if (current.hasOverrideDepth)
		{
			SetPosition(syncedPosition, overrideZDepth: true);
		}
		floorOffset = syncedFloorOffset;
		// Velocity and z rotation are synced only while airborne with a non-kinematic rigidbody;
		// dead entities keep their own rotation.
		if (current.isInAir && base.rigidbody != null && !base.rigidbody.isKinematic)
		{
			base.rigidbody.velocity = Interpolate(previous.velocity, current.velocity, lerpFactor);
			if (!isDead)
			{
				Vector3 euler = syncTransform.rotation.eulerAngles;
				euler.z = Mathf.LerpAngle(previous.rotationZ, current.rotationZ, lerpFactor);
				syncTransform.rotation = Quaternion.Euler(euler);
			}
		}
	}

	private float Interpolate(float from, float to, float t)
	{
		return Mathf.Lerp(from, to, t);
	}

	private Vector2 Interpolate(Vector2 from, Vector2 to, float t)
	{
		return new Vector2(Interpolate(from.x, to.x, t), Interpolate(from.y, to.y, t));
	}

	private bool GetInterpolationData(float time, out GameEntitySnapshot current, out GameEntitySnapshot previous)
	{
		// current is the newest slot; previous is the nearest older slot whose time is at or
		// before the render time. With nothing old enough the method returns false and the entity
		// is left untouched.
		current = snapshots[currentSnapshot];
		previous = null;
		int index = currentSnapshot;
		for (int i = 0; i < MaxSnapshots; i++)
		{
			if (--index < 0)
			{
				index = 31;
			}
			if (snapshots[index] != null && snapshots[index].time <= time)
			{
				previous = snapshots[index];
				return current != null && previous != null;
			}
		}
		return false;
	}

	private void ApplyEntityStates(GameEntitySnapshot snapshot, GameEntitySnapshot previous, float t)
	{
		// Incapacitated or dead entities keep their facing.
		if (!isIncapacitated && !isDead)
		{
			TurnTowards(snapshot.isFacingLeft);
		}
		ToggleWalkState(snapshot.isWalking, snapshot.isFacingLeft);
		if (overrideDepth != snapshot.hasOverrideDepth)
		{
			overrideDepth = snapshot.hasOverrideDepth;
		}
		// The target arrives as a sync ID; an ID that does not resolve to a GameEntity yields
		// null, which clears the target.
		GameEntity syncedTarget = SyncManager.instance.FindSyncObject(snapshot.targetEntityID) as GameEntity;
		if (syncedTarget != targetEntity)
		{
			ForceTargetEntity(syncedTarget);
		}
		if (weapon != null)
		{
			// With a target, the weapon is forced to attack; autoFire stays on only for weapons
			// that ShouldWeaponSyncBeHandledAsState treats as a continuous state. Without a
			// target, or when not firing, the override stops and autoFire is restored.
			if (snapshot.isFiringPrimaryWeapon)
			{
				if (targetEntity != null || targetedObject != null)
				{
					if (!weapon.canOverrideAttack)
					{
						// A weapon that cannot override yet is made ready, and any reload is
						// cancelled, before OverrideAttack.
						weapon.AllowImmediateAction();
					}
					if (weapon.reloading)
					{
						weapon.StopOverrideReload();
					}
					weapon.OverrideAttack();
					if (!ShouldWeaponSyncBeHandledAsState(weapon))
					{
						weapon.autoFire = false;
					}
					else
					{
						weapon.autoFire = true;
					}
				}
				else
				{
					weapon.StopOverrideAttack();
					weapon.autoFire = true;
				}
			}
			else
			{
				weapon.StopOverrideAttack();
				weapon.autoFire = true;
			}
			// Reload progress comes from the shared toolReloadProgress field. A weapon still
			// reloading locally after the snapshot stops reloading has its reload and attack
			// overrides stopped.
			if (snapshot.isReloadingPrimaryWeapon)
			{
				weapon.SetOverrideReload(snapshot.toolReloadProgress);
			}
			else if (weapon.reloading)
			{
				weapon.StopOverrideReload();
				weapon.StopOverrideAttack();
				weapon.autoFire = true;
			}
		}
		if (secondaryWeapon != null)
		{
			// Same handling as the primary weapon, driven by the secondary flags.
			if (snapshot.isFiringSecondaryWeapon)
			{
				if (targetEntity != null || targetedObject != null)
				{
					if (!secondaryWeapon.canOverrideAttack)
					{
						secondaryWeapon.AllowImmediateAction();
					}
					if (secondaryWeapon.reloading)
					{
						secondaryWeapon.StopOverrideReload();
					}
					secondaryWeapon.OverrideAttack();
					if (!ShouldWeaponSyncBeHandledAsState(secondaryWeapon))
					{
						secondaryWeapon.autoFire = false;
					}
					else
					{
						secondaryWeapon.autoFire = true;
					}
				}
				else
				{
					secondaryWeapon.StopOverrideAttack();
					secondaryWeapon.autoFire = true;
				}
			}
			else
			{
				secondaryWeapon.StopOverrideAttack();
				secondaryWeapon.autoFire = true;
			}
			if (snapshot.isReloadingSecondaryWeapon)
			{
				secondaryWeapon.SetOverrideReload(snapshot.toolReloadProgress);
			}
			else if (secondaryWeapon.reloading)
			{
				secondaryWeapon.StopOverrideReload();
				secondaryWeapon.StopOverrideAttack();
				secondaryWeapon.autoFire = true;
			}
		}
		if (snapshot.isUsingTool && usingTool && toolBeingUsed != null)
		{
			toolBeingUsed.SetOverrideProgress(snapshot.toolReloadProgress);
		}
		// The AI state is compared only as idle versus not idle, and set to aggro or idle to
		// match.
		if (snapshot.isAggroed != (aiHandler.state != EntityAI.State.idle))
		{
			aiHandler.SetState(snapshot.isAggroed ? EntityAI.State.aggro : EntityAI.State.idle);
		}
		if (!isNPC && IsType(GameEntityType.crewMember))
		{
			((Character)this).dashing = snapshot.isDashing;
		}
		if (snapshot.isInvincible != invincible)
		{
			SetInvincible(snapshot.isInvincible);
		}
		if (snapshot.isTargetable != canbeAttacked)
		{
			canbeAttacked = snapshot.isTargetable;
		}
		SetOnPlatformSynced(snapshot.isOnPlatform);
		if (entityThruster != null)
		{
			entityThruster.TogglePower(snapshot.isThrusterActive);
		}
	}

	protected bool ShouldWeaponSyncBeHandledAsState(Weapon wep)
	{
		// Non-melee weapons firing at least twice per second, or a player firing rapidly, count as
		// a continuous state. Example: a fire rate of 2.5 returns true, while a melee weapon
		// returns false regardless of rate.
		if (!wep.actualStats.baseStats.isMelee && (actualStatics.TotalFireRate(wep.actualStats) >= 2f || (!isNPC && ((Character)this).firingRapidly)))
		{
			return true;
		}
		return false;
	}
}
