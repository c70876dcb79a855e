/*
 * Extends GameEntity with activation and deactivation, friendliness and range checks, attaching
 * entities to other entities, fixed positions or transforms, paired hose links, default NPC stat
 * getters, shader tinting, and spawning of NPCs into a room. Most state changes run locally first,
 * and on the host are then sent to clients through HostSend.EntitySync, so client copies follow
 * the host. SetPosition, AttachToPosition and DetachFromPosition share the attachPosition,
 * floorOffset, overrideDepth and isAttachedToPosition fields. FormLinkWith and DisconnectLink keep
 * linkedEntity and entityLinkType set the same way on both partners.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public partial class GameEntity : Entity, IHackable {
	/// <summary>
	/// Unity's renderer.material gives this renderer its own material instance, so these values
	/// change only this outline and not other objects that share the material.
	/// </summary>
	public void SetOutlineValues(Color outlineColor, Color glowColor, float innerGlowIntensity = 2f, float outerGlowIntensity = 2f) {
		outlineObject.renderer.material.SetColor("_TintColor", outlineColor);
		outlineObject.renderer.material.SetColor("_GlowColor", glowColor);
		outlineObject.renderer.material.SetFloat("_Inner", innerGlowIntensity);
		outlineObject.renderer.material.SetFloat("_Outter", outerGlowIntensity);
	}
	/// <summary>
	/// With no actualStatics every enemy counts as in range. Otherwise the range is the weapon's
	/// total range with a floor of 2, so a range of 1.5 becomes 2. The distance is 2D and the check
	/// is strict less-than.
	/// </summary>
	public override bool IsWithinAggroRange(Entity enemy) {
		if(actualStatics == null) {
			return true;
		}
		float range = Mathf.Max(2, actualStatics.TotalRange(weapon.actualStats));
		return Vector2.Distance(enemy.transform.position, transform.position) < range;
	}

	/// <summary>
	/// Uses the same floor of 2 as IsWithinAggroRange.
	/// </summary>
	public float AggroRange {
		get {
            return Mathf.Max(2, actualStatics.TotalRange(weapon.actualStats));
		}
	}

	/// <summary>
	/// deactivationTimer stores an absolute deadline of Time.time plus time, not a duration.
	/// Reactivate clears it back to 0.
	/// </summary>
	public void Deactivate(float time, bool neutralizeThreat = true) {
		deactivationTimer = Time.time + time;
		neutralizeOnDeactivate = neutralizeThreat;
		BarManager.instance.ToggleBarHandler(this, true);

		// remove from random event, if there is one
        Room sr = currentRoom;
        Enemy enemy = this as Enemy;
        // An enemy's random event is looked up in the room it spawned in, which can differ from
        // the room it is in now.
        if (enemy != null && enemy.spawnRoom != null) {
            sr = enemy.spawnRoom;
		}
		if (sr != null && sr.randomEvent.entities.Contains(this)) {
			sr.randomEvent.entities.Remove(this);
		}
	}

	/// <summary>
	/// Sends a non-fading deactivation to clients, sets a deadline of zero seconds and turns off
	/// the collider so nothing keeps hitting the entity.
	/// </summary>
	public virtual void Deactivate() {
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.Deactivate(this, false);
		}

		Deactivate(0, neutralizeThreat: true);
		if (collider != null) {
			collider.enabled = false;
		}
	}

	/// <summary>
	/// Differs from Deactivate() in three ways: it applies the stealth effect first, it sends the
	/// fade flag to clients, and it uses a one-second deadline.
	/// </summary>
	public void DeactivateAndFadeOut() {
		ApplyStealthEffect(true, false, true);
		
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.Deactivate(this, true);
		}
		
		Deactivate(1, neutralizeThreat: true);
		if (collider != null) {
			collider.enabled = false;
		}
	}

	/// <summary>
	/// Clears the target and hides the shadow and aggro arrow before SetActive(false) disables the
	/// object. Unlike ActuallyActivate, it sends nothing to clients.
	/// </summary>
	public void ActuallyDeactivate() {

		ForceTargetEntity(null);

		// disable an aggro sprite
		ToggleShadow(false);
		if (aggroArrow != null) {
			aggroArrow.Activate(false);
		}

		isDisabled = true;
		isTargetable = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Mirrors ActuallyDeactivate step for step. On the host it also tells clients.
	/// </summary>
	public void ActuallyActivate() {
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.Activate(this);
		}

		ToggleShadow(true);

		// enable an aggro sprite
		if (aggroArrow != null) {
			aggroArrow.Activate(true);
		}

		isDisabled = false;
		isTargetable = true;
		gameObject.SetActive(true);
	}

	public void Reactivate() {
		deactivationTimer = 0;
	}

	public void SetInvincible(bool invincible) {
		isInvincible = invincible;
	}

	/// <summary>
	/// The blob shadow is hidden while the entity is mounted. Passing null unmounts it and shows
	/// the shadow again.
	/// </summary>
	public void SetMount(MountableEntity entity) {
		entityMount = entity;
		if (blobShadowInstance != null) {
			blobShadowInstance.SetActive(entity == null);
		}
	}

	/// <summary>
	/// A cloaked entity may not aggro unless it is an NPC or a critter.
	/// </summary>
	public override bool IsAllowedToAggro() {
		return !isCloaked || isNPC || isCritter;
	}

	/// <summary>
	/// Returns false with no target, or when the target is in another room and no open door joins
	/// the two rooms. Unlike the aggro range there is no floor of 2 here. With a total range of 1.5
	/// and a distance of 1.8, IsWithinAggroRange is true but this is false.
	/// </summary>
	public bool IsTargetWithinWeaponsRange() {
		if (targetEntity == null) {
			return false;
		}
		if (currentRoom != targetEntity.currentRoom && !currentRoom.IsDoorBetweenRoomsOpen(targetEntity.currentRoom)) {
			return false;
		}
		float distance = Vector2.Distance(transform.position, targetEntity.transform.position);
		return distance < actualStatics.TotalRange(weapon.actualStats);
	}

	void ParseFaction() {
		// Entities with an owner keep whatever faction they already have.
		if (ownerEntity != null) {
			return;
		}
		Faction faction = Faction.none;
		Ship ship = MonoSingletonMultiScene<GameManager>.instance.ship;
		// With no modelInfo the entity is treated as the player's. isFactionFriendly is not
		// touched on that path.
		if (modelInfo == null) {
			entityFaction = Faction.player;
			reputationTable = ReputationTable.player;
			return;
		} else {
			faction = modelInfo.GetEntityFaction();
		}

		entityFaction = faction;
		reputationTable = ReputationTable.GetTableForFaction(faction);
		isFactionFriendly = ship.IsFactionFriendly(faction);
		// The pacifier faction adds the robot flag by bitwise OR and keeps any type flags already
		// set.
		if (faction == Faction.pacifier) {
			gameEntityType |= GameEntityType.robot;
		}
	}

	void OnFactionStanceChange(Faction faction, bool friendly) {
		isFactionFriendly = friendly;
	}

	/// <summary>
	/// Debuffs adjust the base answer in order. Agnosia always gives false. Mind control turns a
	/// real friend hostile. Hacked inverts whatever is left. With real false, mind control and
	/// hacked together give true, because the mind-control test needs real to be true.
	/// </summary>
	public override bool IsFriendly(Entity other) {
		bool real = IsSupposedToBeFriendly(other);
		if (actualStatics != null) {
			if (actualStatics.HasDebuffOfType(StatusEffectType.agnosia) || (real && actualStatics.HasDebuffOfType(StatusEffectType.mindControl))) {
				return false;
			}
			if (actualStatics.HasDebuffOfType(StatusEffectType.hacked)) {
				real = !real;
			}

		}
		return real;
	}

	public bool IsSupposedToBeFriendly(Entity other) {
		// The cast runs before the null check. A null other casts to null, but an Entity that is
		// not a GameEntity throws InvalidCastException.
		GameEntity entity = (GameEntity) other;
		if (other == null) {
			Debug.LogError("Other entity is null!");
			return false;
		}
		// An owned entity judges friendliness exactly as its owner would.
		if (ownerEntity != null) {
			return ownerEntity.IsSupposedToBeFriendly(entity);
		}
		// An owned target is judged by its owner, unless the target sits inside a goo statue,
		// which makes it hostile.
		if(entity.ownerEntity != null) {
			if(entity.isInsideGooStatue) {
				return false;
			}
			return IsSupposedToBeFriendly(entity.ownerEntity);
		}
		// Player-side branch. An entity inside a goo statue is friendly to everyone. A
		// player-aligned target inside a goo statue is hostile.
		if (!isNPC) {
			if (isInsideGooStatue) {
				return true;
			}
			if (!entity.isNPC || entity.isNPCFriendly || entity.isFactionFriendly) {
				if (entity.isInsideGooStatue) {
					return false;
				}
			}
			// Decoys count as friends, and so do non-NPC, faction-friendly and npcFriendly
			// targets. SpawnNPC sets npcFriendly, so spawned NPCs are friendly here.
			if (entity.IsType(GameEntityType.decoy)) {
				return true;
			}
			else {
				return !entity.isNPC ||
					entity.isFactionFriendly || 
					entity.npcFriendly || 
					(entity.ownerEntity != null && IsFriendly(entity.ownerEntity));
			}
		}
		// NPC branch. A decoy NPC is friendly to non-NPCs, and an isNPCFriendly NPC is friendly to
		// crew members.
		if(!other.isNPC && IsType(GameEntityType.decoy)) {
			return true;
		}
		if(isNPCFriendly && entity.IsType(GameEntityType.crewMember)) {
			return true;
		}
		if (!other.isNPC) {
			// An NPC with no actualStatics, or one under the droneTargetOverrideChild debuff, is
			// hostile to every non-NPC.
			if(actualStatics == null || actualStatics.HasDebuffOfType(StatusEffectType.droneTargetOverrideChild)) {
				return false;
			}
		}
		if(IsFriendlyTowardsPlayer() && other.IsFriendlyTowardsPlayer()) { 
			return true;
		}

		// Otherwise NPC targets are judged by this entity's reputation table against their
		// faction, and non-NPC targets by whether this entity favours the player.
		return (entity.isNPC && reputationTable.IsFriendlyToFaction(entity.faction)) ||
			entity.ownerEntity == this ||
			ownerEntity == entity ||
			(!entity.isNPC && IsFriendlyTowardsPlayer());
	}

	/// <summary>
	/// Follows the owner chain like IsSupposedToBeFriendly. A goo statue turns an otherwise
	/// player-aligned entity hostile. NPCs of type shipDude, and hacked NPCs, count as
	/// player-friendly.
	/// </summary>
	public override bool IsFriendlyTowardsPlayer() {
		if(ownerEntity != null) {
			if(actualStatics != null && isInsideGooStatue) {
				return false;
			}
			return ownerEntity.IsFriendlyTowardsPlayer();
		}
		if(!isNPC || isNPCFriendly || isFactionFriendly) {
			if (isInsideGooStatue) {
				return false;
			}
		}
		if (isNPC && IsType(GameEntityType.shipDude)) {
			return true;
		}
		if(isNPC && actualStatics != null && actualStatics.HasDebuffOfType(StatusEffectType.hacked)) {
			return true;
		}
		return !isNPC || isNPCFriendly || isFactionFriendly || (ownerEntity != null && ownerEntity.IsFriendlyTowardsPlayer());
	}

	/// <summary>
	/// Clears every listed command task from aiHandler and stops the formation update, so
	/// formationEntity must be set. A new control task type is only cleared here if it is added to
	/// this list.
	/// </summary>
	public virtual void RemoveAllControlTasks() {
		aiHandler.RemoveAllTasks(CharacterAITask.stickTogether);
		aiHandler.RemoveAllTasks(CharacterAITask.followGuyInFront);
		aiHandler.RemoveAllTasks(CharacterAITask.useAbilityOnTarget);
		aiHandler.RemoveAllTasks(GameEntityAITask.combatFormation);
		aiHandler.RemoveAllTasks(CharacterAITask.moveToControl);
		aiHandler.RemoveAllTasks(CharacterAITask.moveToRoom);
		aiHandler.RemoveAllTasks(CharacterAITask.useAbilityOnTargetPosition);
		aiHandler.RemoveAllTasks(CharacterAITask.moveToPlatform);
		aiHandler.RemoveAllTasks(CharacterAITask.moveToDoor);
		aiHandler.RemoveAllTasks(CharacterAITask.useHackingAbility);
		aiHandler.RemoveAllTasks(HackerAITask.flyToControl);
		aiHandler.RemoveAllTasks(HackerAITask.jetpackUseEMP);
		aiHandler.RemoveAllTasks(HackerAITask.jetpackHack);
		aiHandler.RemoveAllTasks(HackerAITask.jetpackUseSmokeBomb);
		aiHandler.RemoveAllTasks(HackerAITask.flyToPlatform);
		aiHandler.RemoveAllTasks(HackerAITask.flyToNPC);
		aiHandler.RemoveAllTasks(CharacterAITask.moveToNPC);
		aiHandler.RemoveAllTasks(HackerAITask.flyToPosition);

		formationEntity.updating = false;
	}

	public bool IsExecutingControlTask() {
		return aiHandler.isExecutingPlayerTask;     
	}
	/// <summary>
	/// Unity calls these mouse callbacks. The virtual one lets subclasses add hover behaviour.
	/// </summary>
	protected virtual void OnMouseEnter () {
	}

	void OnMouseExit () {
	}

	public override void SetVelocity(Vector3 velocity) {
		// Clients never set physics velocity themselves. The host applies the velocity locally,
		// then makes sure a sync handler exists before recording it for clients.
		if(rigidbody == null || MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}
		rigidbody.velocity = velocity;
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			CreateSyncHandler();
			HostEntity he = (HostEntity) netEntity;
			he.SetSyncVelocity(velocity);
		}
	}

	/// <summary>
	/// If room is null, the room comes from the map lookup at the new position.
	/// </summary>
	public void SetPosition(Vector3 position, bool overrideZDepth = false) {
        overrideDepth = overrideZDepth;
        transform.position = position;

        Room debugRoom = room ?? MonoSingleton<IMap>.instance.GetRoom(position);
        // The depth override stores the height above the floor. For example, y 3.2 over a floor
        // height of 2.9 gives a floorOffset of 0.3. The rigidbody is made kinematic so physics
        // keeps the fixed placement.
        if (overrideZDepth && debugRoom != null) 
        {
            floorOffset = position.y  - debugRoom.FloorHeight(position.x, position.y, isOnPlatform: onPlatform);

            if (rigidbody != null)
			{
                rigidbody.isKinematic = true;
			}

			// Keeps the stored attach pose at the same depth as the new position.
			if(isAttachedToPosition)
			{
				attachPosition.z = position.z;
			}

        }

		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.SetPosition(this);
		}
	}

	// ===== ATTACHED ENTITIES ======

	public void AttachEntity(GameEntity entity, Vector3 offset, Vector3 attachRotation) {
		// A duplicate attach does not add the entity to the list twice. The child is parented to
		// particleEffectPosition when it exists, else to the root. The offset is local, but the
		// rotation is set in world space.
		if(!attachedEntityList.Contains(entity)) {
			attachedEntityList.Add(entity);
		}
		entity.transform.parent = particleEffectPosition != null ? particleEffectPosition : transform;
		entity.transform.localPosition = offset;
		entity.transform.rotation = Quaternion.Euler(attachRotation);
		entity.isAttached = true;
		entity.attachedPatentEntity = this;
		entity.rigidbody.isKinematic = true;
		// The closure captures this parent, so the child reads the parent's facing at the time it
		// is called.
		entity.isParentFacingLeft = () => this.IsFacingLeft();
		// Saves the resulting local pose as the child's attach pose.
		entity.attachPosition = entity.transform.localPosition;
		entity.attachRotation = entity.transform.rotation;
		if(entity.entityAnimator != null) {
			entity.entityAnimator.SetSpecialState(1, true);
		}
		if (entity.blobShadowInstance != null) {
			entity.blobShadowInstance.SetActive(false);
		}
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.AttachEntity(this, entity, offset, attachRotation);
		}
	}

	/// <summary>
	/// Returns the child to the scene root with physics on. Its blob shadow comes back only if it
	/// is alive.
	/// </summary>
	public void DetachEntity(GameEntity entity) {
		if(attachedEntityList.Contains(entity)) {
			attachedEntityList.Remove(entity);
		}
		entity.transform.parent = null;
		entity.isAttached = false;
		entity.attachedPatentEntity = null;
		entity.rigidbody.isKinematic = false;
		if(entity.entityAnimator != null) {
			entity.entityAnimator.SetSpecialState(1, false);
		}
		if (entity.blobShadowInstance != null && !entity.dead) {
			entity.blobShadowInstance.SetActive(true);
		}
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.DetachEntity(this, entity);
		}
	}

	/// <summary>
	/// This local currentRoom hides the member of the same name. The z of the anchor is recomputed
	/// from floorOffset, so depth matches the floor at that x.
	/// </summary>
	public void AttachToPosition(Vector3 position, Quaternion rotation) {
		Room currentRoom = room ?? MonoSingleton<IMap>.instance.GetRoom(position);
		attachPosition = position;
		attachPosition.z = currentRoom.CalculateZFromFloorOffset(position.x, floorOffset); 
		attachRotation = rotation;
		isAttachedToPosition = true;
		originalFloorOffset = floorOffset;
		idleRotationDisabled = true;
		this.transform.rotation = attachRotation;

		// SetPosition with override true recomputes floorOffset, makes the body kinematic and
		// copies z into attachPosition. isStatic is set only after that call.
		SetPosition(attachPosition, true);
		isStatic = true;
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.AttachToPosition(this, attachPosition, rotation.eulerAngles);
		}
	}

	/// <summary>
	/// Does nothing unless the entity is attached to a position. Otherwise it picks a new random
	/// floor offset in the current room, turns physics back on and idles the AI through
	/// StayIdle(1).
	/// </summary>
	public void DetachFromPosition() {
		if(!isAttachedToPosition) {
			return;
		}
		this.transform.rotation = Quaternion.identity;
		overrideDepth = false;
		floorOffset = currentRoom.CalculateRandomFloorOffset(transform.position);
		idleRotationDisabled = false;
		this.rigidbody.isKinematic = false;
		isStatic = false;
		timeSinceLastValidation = 0;
		this.aiHandler.StayIdle(1);
		isAttachedToPosition = false;
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.DetachFromPosition(this);
		}
	}

	/// <summary>
	/// Attach this entity to a transform (transforms, remember, our own transform)
	/// </summary>
	public void AttachToTransform(Transform target, Vector3 offset, Func<bool> isFacingLeft) {
		// Unlike AttachEntity, this records nothing in any list, does not move the entity to the
		// offset (it only stores it in attachPosition), and sends nothing to clients.
		this.transform.parent = target;
		isAttached = true;
		idleRotationDisabled = true;
		attachPosition = offset;
		attachRotation = Quaternion.identity;
		this.rigidbody.isKinematic = true;
		this.isParentFacingLeft = isFacingLeft;
	}

	/// <summary>
	/// Leaves attachPosition and isParentFacingLeft as they are.
	/// </summary>
	public void DetachFromTransform() {
		this.transform.parent = null;
		isAttached = false;
		idleRotationDisabled = false;
		this.rigidbody.isKinematic = false;
	}

	// ======= HOSE ======
	public void FormLinkWith(GameEntity other, LinkType type) {
		// Refuses when the other entity already has a link and is alive, so a dead entity's link
		// can be replaced.
		if(other.linkedEntity != null && !other.dead) {
			return;
		}
		// Health is summed before linking. For a health link both sides are forced to that total,
		// so 40 and 60 become 100 each. A tumor link shares no health.
		float health = actualStats.health + other.actualStats.health;
		linkedEntity = other;
		entityLinkType = type;
		other.linkedEntity = this;
		other.entityLinkType = type;
		if(type == LinkType.health) {
			actualStatics.ForceHealth(health);
			other.actualStatics.ForceHealth(health);
		}

		if(linkHose != null) {
			GameObject.Destroy(linkHose.gameObject);
		}
		GameObject prefab = null;
		switch(type) {
			case LinkType.health:
				prefab = MonoSingleton<EffectContainer>.instance.hosePrefab;
				break;
			case LinkType.tumor:
				prefab = MonoSingleton<EffectContainer>.instance.pinkHosePrefab;
				break;
		}
		// For a type with no prefab, this returns after both entities already hold the link
		// fields.
		if(prefab == null) {
			Debug.LogError("GameEntity.FormLinkWith: No hose prefab has been defined for link type " + type + "!");
			return;
		}
		GameObject instance = GameObject.Instantiate(prefab, transform.position, Quaternion.identity);
		linkHose = instance.GetComponent<Hose>();
		// The hose starts at the first child three levels down, so the model must have that depth.
		// The end offset works out to (0, entityHeight, 0), for example (0, 1.2, 0) for a height
		// of 1.2.
		linkHose.startPositionTargetTransform = this.transform.GetChild(0).GetChild(0).GetChild(0);
		linkHose.endPositionTargetTransform = other.transform;
		linkHose.endPointOffset = other.transform.position - (other.transform.position + new Vector3(0, other.entityHeight, 0));
		linkHose.endPointOffset *= -1;
		EntityEffect.Create(other, MonoSingleton<EffectContainer>.instance.flyMindHoseSplashPrefab);
		AudioHandler.instance.PlaySoundFromGO(other.gameObject, CombatSound.tumor_fly_attachment);
		if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			HostSend.EntitySync.FormLinkWithEntity(this, other, type);
		}
	}

	/// <summary>
	/// With false, only this side's fields are cleared. With true, the whole teardown runs later
	/// through Utils.ExecuteAfter(…, 1).
	/// </summary>
	public void DisconnectLink(bool cleanupObjects) {
		if(!cleanupObjects) {
			linkedEntity = null;
			entityLinkType = LinkType.none;
			return;
		}

		Utils.ExecuteAfter(delegate() {
			if(linkHose != null) {
				GameObject.Destroy(linkHose.gameObject);
				linkHose = null;
			}

			if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
				HostSend.EntitySync.DisconnectLink(this);
			}

			if(linkedEntity == null) {
				return;
			}
			// The partner is saved, and removeStats is read, before DisconnectLink(false) clears
			// linkedEntity and resets entityLinkType to none. In the other order the health case
			// would never be detected.
			GameEntity save = linkedEntity;
			bool removeStats = (entityLinkType == LinkType.health);
			DisconnectLink(false);
			save.DisconnectLink(false);

			// After a health link breaks, both sides have their max health recalculated through
			// TotalMaxHealth(false).
			if(removeStats) {
				save.actualStats.TotalMaxHealth(false);
				actualStats.TotalMaxHealth(false);
			}
		}, 1);
	}

	/// <summary>
	/// Falls back to the base movement speed before actualStatics exists.
	/// </summary>
	public override float GetMovementSpeed() {
		return actualStatics != null ? 
			actualStatics.ActualMovementSpeed() : 
			entityStats.movementBaseSpeed;
	}

	/// <summary>
	/// NPCs get fixed default values that subclasses can override. Non-NPCs get -1 or 0 as a marker
	/// value.
	/// </summary>
	public virtual float GetNPCArmor() {
		return isNPC ? 0.1f : -1;
	}

	public virtual float GetNPCFireResistance() {
		return isNPC ? 0.1f : -1;
	}

	public virtual float GetNPCCorrosionResistance() {
		return isNPC ? 0.1f : -1;
	}

	public virtual float GetNPCRadiationResistance() {
		return isNPC ? 0.1f : -1;
	}

	public virtual float GetNPCMeleeMinDmg() {
		return isNPC ? 10.1f : -1;
	}

	public virtual  float GetNPCMeleeMaxDmg() {
		return isNPC ? 10.1f : -1;
	}

	public virtual float GetNPCDodgeChance() {
		return isNPC ? 0.05f : 0;
	}

	public virtual float GetNPCStrength() {
		return isNPC ? 1 : 0;
	}

	public virtual float GetNPCAgility() {
		return isNPC ? 1 : 0;
	}

	public virtual float GetNPCSpeed() {
		return isNPC ? 1 : 0;
	}

	public virtual float GetNPCIntelligence() {
		return isNPC ? 1 : 0;
	}

	public virtual float GetNPCWillpower() {
		return isNPC ? 1 : 0;
	}

	public virtual float GetNPCStamina() {
		return isNPC ? 1 : 0;
	}

	public virtual float GetNPCHitRating() {
		return isNPC ? 10 : 0;
	}

	/// <summary>
	/// Reload time, clip size and fire rate are the reverse case: non-NPCs get 10 and NPCs get 1.
	/// </summary>
	public virtual float GetNPCReloadTime() {
		return isNPC ? 1 : 10;
	}

	public virtual float GetNPCClipSize() {
		return isNPC ? 1 : 10;
	}

	public virtual float GetNPCFireRate() {
		return isNPC ? 1 : 10;
	}
		
	public virtual float GetNPCCritChance() {
		return isNPC ? 0.05f : 0;
	}
		
	public virtual float GetNPCCritDmgMult() {
		return isNPC ? 0.5f : 0;
	}
		
	public virtual float GetNPCMovementSpeed() {
		return isNPC ? 1 : 0;
	}
		
	public virtual float GetNPCMoral() {
		return isNPC ? 100 : 0;
	}
		
	/// <summary>
	/// NPC range depends on the weapon: 0.3 for melee, 3 otherwise.
	/// </summary>
	public virtual float GetNPCRange(Weapon wep) {
		if(wep.actualStats.baseStats.isMelee) {
			return isNPC ? 0.3f : 0;
		}
		return isNPC ? 3 : 0;
	}

	/// <summary>
	/// These damage and leech getters return 0 either way.
	/// </summary>
	public virtual float GetNPCFireDmg() {
		return isNPC ? 0 : 0;
	}

	public virtual float GetNPCCorrDmg() {
		return isNPC ? 0 : 0;
	}

	public virtual float GetNPCRadDmg() {
		return isNPC ? 0 : 0;
	}

	public virtual float GetNPCHealthLeech() {
		return isNPC ? 0 : 0;
	}

	public virtual float GetNPCBulletLeech() {
		return isNPC ? 0 : 0;
	}

	/// <summary>
	/// Applies only to NPCs. Slots holding the shared empty item are skipped so the empty item is
	/// not given a level.
	/// </summary>
	public void SetItemLevels(int level) {
		if(!isNPC) {
			return;
		}

		if(armorItemActualStats != InventoryArmorItem.empty) {
			armorItemActualStats.SetItemLevel(level);
		}
		if(toolItemActualStats != InventoryToolItem.empty) {
			toolItemActualStats.SetItemLevel(level);
		}
		if(weapon != null && weapon.actualStats != InventoryWeaponItem.empty) {
			weapon.actualStats.SetItemLevel(level);
		}
		if(secondaryWeapon != null && secondaryWeapon.actualStats != InventoryWeaponItem.empty) {
			secondaryWeapon.actualStats.SetItemLevel(level);
		}
		if(helmetActualStats != InventoryHelmetItem.empty) {
			helmetItemActualStats.SetItemLevel(level);
		}
	}

	public void SetBaseTint(Color newBaseTint) {
		entityBaseTint = newBaseTint;
	} 

	/// <summary>
	/// Overwrites the four channel-mixer vectors. GetComponentsInChildren includes the object's own
	/// renderers, so those get the same values twice, which gives the same result.
	/// </summary>
	public void SetChannelMixerSettings(Vector4 redChannel, Vector4 greenChannel, Vector4 blueChannel, Vector4 constant) {
		if (!isNPC) {
			Debug.Log(this + " settailen " + redChannel + ", " + greenChannel + ", " + blueChannel + ", " + constant);
		}
		var renderers = GetComponents<SpriteRenderer>();
		var children = GetComponentsInChildren<SpriteRenderer>();
		foreach (var renderer in renderers) {
			renderer.material.SetVector("_Red", redChannel);
			renderer.material.SetVector("_Green", greenChannel);
            renderer.material.SetVector("_Blue", blueChannel);
            renderer.material.SetVector("_Constant", constant);
		}

        foreach (var renderer in children) {
            renderer.material.SetVector("_Red", redChannel);
            renderer.material.SetVector("_Green", greenChannel);
            renderer.material.SetVector("_Blue", blueChannel);
            renderer.material.SetVector("_Constant", constant);
        }
	}

	/// <summary>
	/// Adds to the current vectors instead of replacing them. For example, red (1,0,0,0) plus
	/// (-0.2,0,0,0) becomes (0.8,0,0,0), and calling again with negated values undoes it.
	/// </summary>
	public void ModifyChannelMixerSettings(Vector4 redChannel, Vector4 greenChannel, Vector4 blueChannel, Vector4 constant) {
		// The renderer arrays are cached on the first call, so renderers added later are never
		// tinted here.
		if(cmModifyRenderers == null) {
			cmModifyRenderers = GetComponents<SpriteRenderer>();
		}
		if (cmModifyRenderers2 == null) {
            // The root object is excluded because it is already in cmModifyRenderers. Adding twice
            // would double the change.
            cmModifyRenderers2 = GetComponentsInChildren<SpriteRenderer>().Where(r => r.gameObject != gameObject).ToArray();
        }
		if(cmModifyMeshRenderers == null) {
			cmModifyMeshRenderers = GetComponentsInChildren<MeshRenderer>();
		}

		foreach (var renderer in cmModifyRenderers) {
            // Materials without the _Red property are skipped.
            if (renderer != null && renderer.material.HasProperty("_Red")) {
				Vector4 oldR = renderer.material.GetVector("_Red");
                Vector4 oldG = renderer.material.GetVector("_Green");
                Vector4 oldB = renderer.material.GetVector("_Blue");
                Vector4 oldC = renderer.material.GetVector("_Constant");

                renderer.material.SetVector("_Red", oldR + redChannel);
                renderer.material.SetVector("_Green", oldG + greenChannel);
                renderer.material.SetVector("_Blue", oldB + blueChannel);
                renderer.material.SetVector("_Constant", oldC + constant);
			}
        }

        foreach (var renderer in cmModifyRenderers2) {
            if (renderer != null && renderer.material.HasProperty("_Red")) {
                Vector4 oldR = renderer.material.GetVector("_Red");
                Vector4 oldG = renderer.material.GetVector("_Green");
                Vector4 oldB = renderer.material.GetVector("_Blue");
                Vector4 oldC = renderer.material.GetVector("_Constant");

                renderer.material.SetVector("_Red", oldR + redChannel);
                renderer.material.SetVector("_Green", oldG + greenChannel);
                renderer.material.SetVector("_Blue", oldB + blueChannel);
                renderer.material.SetVector("_Constant", oldC + constant);
            }
        }

       foreach (var renderer in cmModifyMeshRenderers) {
            if (renderer != null && renderer.material.HasProperty("_Red")) {
                Vector4 oldR = renderer.material.GetVector("_Red");
                Vector4 oldG = renderer.material.GetVector("_Green");
                Vector4 oldB = renderer.material.GetVector("_Blue");
                Vector4 oldC = renderer.material.GetVector("_Constant");

                renderer.material.SetVector("_Red", oldR + redChannel);
                renderer.material.SetVector("_Green", oldG + greenChannel);
                renderer.material.SetVector("_Blue", oldB + blueChannel);
                renderer.material.SetVector("_Constant", oldC + constant);
			}
        }
	}

	public virtual void HandleThreatEvent(GameEntity entity) {

	}

	public void SetTargetableBeforeEventTrigger(bool targetable) {
		isTargetableBeforeEventTrigger = targetable;
	}

	/// <summary>
	/// A floorPositionX or floorPositionY of zero or more selects a spot through
	/// room.GetFloorPosition plus the offset. The default -1 means a random spot inside the walls.
	/// </summary>
	public static GameEntity SpawnNPC(GameObject prefab, EntityAIProfile aiProfile, Room room, string name = null,
		float floorPositionX = -1, float floorPositionY = -1, float offsetX = 0, float offsetY = 0) {
		float w = room.boundaries.width;
		float floorY = UnityEngine.Random.Range(0.1f, room.floorBoundaries.height - 0.13f);
		// With x 10, width 8 and walls 0.5, x is drawn from 10.5 to 17.
		float x = room.boundaries.x + UnityEngine.Random.Range(room.thicknessOfWalls, w - 2 * room.thicknessOfWalls);
		float y = room.floorBoundaries.y + floorY;
		Vector3 floorPosition = room.GetFloorPosition(new Vector2(floorPositionX, floorPositionY));
		if(floorPositionX >= 0) {
			x = floorPosition.x + offsetX;
		}
		if(floorPositionY >= 0) {
			y = floorPosition.y + offsetY;
			// When y is given, the floor depth is recomputed from it so that floorOffset matches.
			floorY = y - room.FloorHeight(x, y);
		}
		GameObject instance = GameObject.Instantiate(prefab, new Vector3(x,y,prefab.transform.position.z), Quaternion.identity);
		if(instance == null) {
			return null;
		}
		// An instance with no GameEntity is destroyed, and null is returned.
		GameEntity entity = instance.GetComponent<GameEntity>();
		if(entity == null) {
			GameObject.Destroy(instance);
			return null;
		}
		SyncManager.instance.AddSyncObject(entity);
		
		Character ch = entity as Character;
		NPC npc = entity as NPC;
		// Characters and NPCs get a new crew member with random stats for the content level and a
		// 50/50 gender. Characters take the whole crew member, while NPCs take only its stats.
		if(ch != null) {
			CrewMember cm = new CrewMember(name ?? NameGenerator.instance.GetName(), false);
			CrewMember.GenerateRandomStats(Singleton<SettingsManager>.instance.GetContentLevel(), ref cm);
			cm.stats.SetGender((Utils.FlipCoin(0.5f) ? EntityGender.female : EntityGender.male));
			cm.AddEmptyItems();
			cm.InitActualStats();
			ch.InitializeFromCrewMember(cm);
		}
		else if(npc != null) {
			CrewMember cm = new CrewMember(name ?? NameGenerator.instance.GetName(), false);
			CrewMember.GenerateRandomStats(Singleton<SettingsManager>.instance.GetContentLevel(), ref cm);
			cm.stats.SetGender((Utils.FlipCoin(0.5f) ? EntityGender.female : EntityGender.male));
			cm.AddEmptyItems();
			cm.InitActualStats();
			npc.SetStats(cm.stats);
			npc.CreateActualStats();
		}
		else {
			// Other entities take stats by model name from EnemyStatHandler. If none are found
			// they stay without stats.
			ModelInfo mi = entity.GetComponent<ModelInfo>();
			if (mi != null) {
				EntityStats stats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(mi.modelName);
				if (stats != null) {
					entity.SetStats(stats);
					entity.CreateActualStats();
				}
			}
		}

		RandomSpriteContainer randomSpriteContainer = instance.GetComponent<RandomSpriteContainer>();
		if (randomSpriteContainer != null) {
			randomSpriteContainer.SetRandomSprite();
		}

		// The level is set before ScaleStats so scaling uses the content level. A given name then
		// replaces the generated one.
		entity.stats.level = Singleton<SettingsManager>.instance.GetContentLevel();
		entity.ScaleStats();
		if(name != null) {
            entity.stats.SetName(name);
		}

		// items
		Weapon wep = entity.AddWeapon(InventoryWeaponItem.empty);
		// Every slot is filled with its shared empty item, so the weapon and equipment fields are
		// never null. SetItemLevels skips these items.
		entity.SetCurrentWeapon(wep);
		entity.SetArmor(InventoryArmorItem.empty);
		entity.SetHelmet(InventoryHelmetItem.empty);
		entity.SetTool(InventoryToolItem.empty);

		// update position to point on slope
		if(room.type == RoomType.slopeRoom) {
			entity.UpdateFloorPositionSometimeInTheFuture(room);
		}
		
		// Collision and room state are refreshed at once, so the new entity is placed correctly
		// before its first update.
		if(entity.collisionEntity != null) {
			entity.collisionEntity.ForceUpdate();
		}

		if(entity.currentRoom == null) {
			entity.ForceRoomUpdate();
		}

		// update floor offset
		entity.floorOffset = floorY;
		// The AI falls back to the default profile and starts idle. npcFriendly makes player-side
		// entities treat the spawn as friendly in IsSupposedToBeFriendly.
		entity.ai.SetProfile(aiProfile ?? MonoSingleton<EntityAIProfileManager>.instance.defaultAI);
		entity.ai.SetState(EntityAI.State.idle);
		entity.npcFriendly = true;

		return entity;
	}

}
