/*
 * Enemy behaviours built as EntityAI tasks: each constructor sets a taskType, and each class
 * overrides hooks of its base task such as Process, GetTarget, ProcessComplete, OnToolUsed and the
 * cleanup methods. Most tool tasks only decide which entity the inherited tool logic aims at,
 * usually the entity's current target if the tool can be used on it. The larger tasks keep their
 * own state across Process calls: mimicking a threat target's movement and fire timing, hovering
 * between random points, pinning a tumor to a room surface, walking mergers together, and a
 * parasite chain that walks to a host, queues a jump task and then an attach task. Event
 * subscriptions to OnFireWeapon and OnEntityDeath are made when a target is taken and removed in
 * the cleanup paths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Very specialised thing. Mimics an entity.
public class EnemyAITask_MimicTargetEntity : EntityAITask_Move
{
    // State
    GameEntity			entity;
    /// <summary>
    /// The entity being copied. While it is non-null this task is subscribed to its OnFireWeapon,
    /// and every path that replaces or clears it unsubscribes first.
    /// </summary>
    GameEntity			targetEntity = null;
    /// <summary>
    /// True only while OnTargetFireWeapon has raised the animator speed and weapon warmup.
    /// RestoreSpeed checks it, so resetting both to 1 happens once.
    /// </summary>
    bool				animatorSpeedAltered = false;
    /// <summary>
    /// Time until which Process returns early so the special action animation is not overwritten; 0
    /// means no lock.
    /// </summary>
    float				targetChanged = 0f;
    /// <summary>
    /// Earliest time at which a living target may be swapped for another one. It starts at 0, so
    /// the first Process call can always pick a target.
    /// </summary>
    float				canChangeTarget;
        
    /// <summary>
    /// Both numbers passed to the move base are zero because the destination is recomputed by
    /// SetTargetPosition on every Process call.
    /// </summary>
    public EnemyAITask_MimicTargetEntity(EntityAI ai) : base(ai, 0, 0)
    {
        taskType = EnemyAITask.mimicTarget;
            
        // Combined with ProcessComplete never finishing, this keeps the mimic running for the
        // entity's whole life.
        permanentTask = true;
        entity = (GameEntity)ai.entity;
    }
        
    
    /// <summary>
    /// A melee entity first looks for the most threatening melee entity; if none exists, or the
    /// entity is ranged, it takes the most threatening entity of any kind. The threat value is
    /// discarded, and the result can be null.
    /// </summary>
    GameEntity GetTarget()
    {
        float value;
            
        if (entity.weapon.actualStats.baseStats.isMelee)
        {
            Entity target = entity.threat.GetMostThreateningEntityMatching((e) =>
                                                                           {
                                                                               return e.weapon.actualStats.baseStats.isMelee;
                                                                           }
                                                                           , out value);
            if (target != null)
                return (GameEntity)target;
        }
            
        return (GameEntity)entity.threat.GetMostThreateningEntity(out value);
    }

    /// <summary>
    /// Order of checks: animation lock, target switching, no-target stop, firing, standing target,
    /// then moving opposite to a walking target. Only the last branch runs the move base.
    /// </summary>
    public override bool Process()
    {
        float time = Time.time;
        // Once the lock time has passed it is cleared to 0, so this check costs nothing until the
        // next switch.
        if (targetChanged != 0f && time < targetChanged)
            // Protect contextic animations from being overwritten
            return false;
            
        targetChanged = 0f;
            
        GameEntity target = GetTarget();
            
        // A switch needs a different candidate plus either the 5 second hold having run out or the
        // current target being gone or dead. Example: after switching at time 0, a new top threat
        // at time 3 is ignored while the old target lives, but is adopted at time 6.
        if ((time > canChangeTarget || targetEntity == null || targetEntity.dead) && targetEntity != target)
        {
            // Change target and trigger some generic stuff if present
            if (targetEntity != null)
                targetEntity.OnFireWeapon -= OnTargetFireWeapon; 
                
            targetEntity = target;
            // The override target and threat refresh keep the entity's own aim on the entity it
            // copies.
            entity.SetOverrideTargetEntity(targetEntity);
            entity.threat.UpdateThreatEntity();
                
            if (targetEntity != null)
            {
                targetEntity.OnFireWeapon += OnTargetFireWeapon; 
                    
                if (entity.entityAnimator != null && entity.entityAnimator.SupportsAnimation(EntityAnimation.specialAction1) )
                {
                    // The 1 second set here is what the lock at the top of Process waits for.
                    entity.entityAnimator.TriggerSpecialAction(1);
                    targetChanged = Time.time + 1f;
                }
            }
                
            // Set on every switch, including a switch to null.
            canChangeTarget = time + 5f;
                
            return true;
        }
            
        // Nothing to copy, so any walk in progress is stopped and the move base is skipped.
        if (targetEntity == null)
        {
            if (entity.walking)
                StopMovement();
                
            return false;
        }
            
        // Don't allow the duplicate to fire bullets; it'll mess up friend-or-foe when point-blank
        entity.weapon.autoFire = false;
        // autoFire is cleared right before ProcessFire on every call, so the weapon is processed
        // each frame without being left in automatic mode.
        entity.weapon.ProcessFire();
        // A raised speed is dropped as soon as the target starts reloading.
        if (targetEntity.weapon.reloading && animatorSpeedAltered)
        {
            // When target reloads, while faster, need to alter speed depending on what's going to happen after
            RestoreSpeed();
        }
            
        // A standing target means standing still too, facing it, without running the move base.
        if (!targetEntity.walking)
        {
            if (entity.walking)
                StopMovement();
                
            // TurnTowards gets the side the target is on, as given by IsToTheLeft.
            entity.TurnTowards(entity.IsToTheLeft(targetEntity));
            return true;
        }
            
        // Speed changes only matter for firing; while the target walks, normal speed is used.
        if (animatorSpeedAltered)
            RestoreSpeed();
            
        // Just mimics entity in front/behind it
        Vector3 pos = entity.transform.position;
        // The point is one unit from the mimic's own position: +1 in x when the target walks left,
        // −1 when it walks right, so each frame it steps opposite to the target's direction. y is
        // fixed at 0.
        Vector2 targetPosition = new Vector3(pos.x + (targetEntity.walkingLeft ? 1f : -1f), 0f);
            
        // Don't mimic floor height when not on floor
        if (targetEntity.inAir == false)
            entity.targetFloorOffset = targetEntity.floorOffset;
            
        // The second argument is true only when the new point is more than 0.25 from the current
        // destination; e.g. current x 10 and new x 10.2 gives false, new x 10.4 gives true.
        SetTargetPosition(targetPosition, Mathf.Abs(this.target.x - targetPosition.x) > 0.25f);
            
        return base.Process();
    }


    /// <summary>
    /// Runs each time the copied entity fires. The mimic's rate is the target's total rate for the
    /// fired weapon plus 0.05; e.g. target 1.5 against own 1.2 gives 1.55, which is applied to the
    /// animator and warmup speed. If the result is not above its own rate nothing is raised.
    /// </summary>
    void OnTargetFireWeapon(Weapon weapon)
    {
        // Change entity stats temporarily to handle different fire rate depending on the target's
        float fireRate = targetEntity.actualStatics.TotalFireRate(weapon.actualStats) + 0.05f;
        // Only raising is done here; lowering back to 1 happens in RestoreSpeed.
        if (fireRate > entity.actualStatics.TotalFireRate(entity.weapon.actualStats))
        {
            if (entity.entityAnimator != null)
                entity.entityAnimator.entityAnimator.speed = fireRate;
                
            entity.weapon.warmupSpeed = fireRate;
            animatorSpeedAltered = true;
        }
            
        // We need melee attacks to happen when we're in range or attacks will be really slow. Projectile attacks can just start firing asap
        if (entity.weapon.actualStats.baseStats.isMelee || Vector2.Distance(entity.transform.position, targetEntity.transform.position) < entity.actualStatics.TotalRange(entity.weapon.actualStats) )
            // Fire immediately at next allowed time
            entity.weapon.FireImmediately();
        else if (animatorSpeedAltered)
        {
            // The charge attack would fire MUCH faster than the animation for charging, resulting in a faster rate of fire. Need to restore speed until in range of target
            RestoreSpeed();
        }
    }
    
    /// <summary>
    /// Returning null with isNotReadyToComplete set keeps this task alive instead of ending it.
    /// </summary>
    protected override EntityAITask ProcessComplete()
    {
        isNotReadyToComplete = true;
        
        return null;
    }
    
    // Cleanup
    public override void DoHaltCleanup()
    {
        // Speed reset comes before releasing the target so the animator is never left sped up
        // after the task stops.
        base.DoHaltCleanup();
        
        RestoreSpeed();
        ResetTarget();
    }

    public override void Destroy()
    {
        // Same cleanup as the halt path; both helpers are guarded, so running them twice does
        // nothing extra.
        base.Destroy();
        
        RestoreSpeed();
        ResetTarget();
    }

    /// <summary>
    /// Puts animator speed and warmup back to 1 only if OnTargetFireWeapon changed them.
    /// </summary>
    void RestoreSpeed()
    {
        if (animatorSpeedAltered)
        {
            if (entity.entityAnimator != null)
                entity.entityAnimator.entityAnimator.speed = 1f;
    
            entity.weapon.warmupSpeed = 1f;
            animatorSpeedAltered = false;
        }
    }

    /// <summary>
    /// Unsubscribes before clearing so no fire events from the old target reach this task.
    /// </summary>
    void ResetTarget()
    {
        if (targetEntity != null)
        {
            targetEntity.OnFireWeapon -= OnTargetFireWeapon;
            targetEntity = null;
        }
    }
}

/// <summary>
/// Uses scintillator fragments on the current target
/// </summary>
public class EnemyAITask_CastScintillatorFragments : GameEntityAITask_UseToolOnTarget<EnemyAbility_ScintillatorFragments>
{
    public EnemyAITask_CastScintillatorFragments(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.castScintillatorFragments;
    }

    public override string GetDescription()
    {
        return "Activating Scintillator Fragments";
    }
    
    /// <summary>
    /// Casts on the current target only
    /// </summary>
    protected override GameEntity GetTarget()
    {
        // Only the current target is considered; if the tool can't be used on it the task gets no
        // target.
        GameEntity currentTarget = (GameEntity)entity.target;
        
        if (currentTarget != null && CanUseToolOn(currentTarget))
            return currentTarget;
        
        return null;
    }
}

public class EnemyAITask_CastDisruptorShards : GameEntityAITask_UseToolOnTarget<EnemyAbility_DisruptorShards>
{
    public EnemyAITask_CastDisruptorShards(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.castDisruptorShards;
    }

    public override string GetDescription()
    {
        return "Activating Disruptor Shards";
    }
    
    /// <summary>
    /// Casts on the current target only
    /// </summary>
    protected override GameEntity GetTarget()
    {
        GameEntity currentTarget = (GameEntity)entity.target;
        
        if (currentTarget != null && CanUseToolOn(currentTarget))
            return currentTarget;
        
        return null;
    }
}

/// <summary>
/// Take over nearby drones
/// </summary>
public class EnemyAITask_OverrideDrones : GameEntityAITask_UseToolOnTarget<EnemyAbility_DroneOverride>
{
    /// <summary>
    /// Last entity the override tool was used on, kept so its override effect can be removed when a
    /// different one is taken.
    /// </summary>
    GameEntity droneTarget;
    
    public EnemyAITask_OverrideDrones(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.overrideDrones;
    }

    public override string GetDescription()
    {
        return "Overriding nerby drones";
    }
    
    protected override GameEntity GetTarget()
    {
        // Live drones in the entity's room; with none present the task has no target even if the
        // current target is valid.
        List <Entity> drones = entity.currentRoom.GetEntities((e) =>
                                                              {
                                                                  return !e.dead && ((GameEntity)e).IsType(GameEntityType.drone);
                                                              }
                                                              , false, true);
        
        if (drones.Count == 0)
            return null;
        
        // With at least one drone present the current target is used if the tool can be used on
        // it.
        GameEntity currentTarget = (GameEntity)entity.target;
        
        if (currentTarget != null && CanUseToolOn(currentTarget))
            return currentTarget;
        
        return null;
    }
    
    /// <summary>
    /// When the tool lands on a new entity, the previous one loses its droneTargetOverride effects
    /// if it still has them, and then the new one is remembered.
    /// </summary>
    protected override void OnToolUsed()
    {
        // Vanish status effects upon taking over others
        if (targetEntity != droneTarget && droneTarget != null && droneTarget.actualStatics.HasDebuffOfType(StatusEffectType.droneTargetOverride))
            droneTarget.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.droneTargetOverride);
        
        droneTarget = targetEntity;
    }
}

public class EnemyAITask_Stomp : GameEntityAITask_UseToolOnTarget<EnemyAbility_Stomp>
{
    public EnemyAITask_Stomp(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.stomp;
    }

    public override string GetDescription()
    {
        return "Stomping";
    }
    
    /// <summary>
    /// Casts on the current target only
    /// </summary>
    protected override GameEntity GetTarget()
    {
        // The current target is used only if the tool can be used on it; otherwise there is no
        // target.
        GameEntity currentTarget = (GameEntity)entity.target;
        
        if (currentTarget != null && CanUseToolOn(currentTarget))
            return currentTarget;
        
        return null;
    }
}

public class EnemyAITask_Jump : GameEntityAITask_UseToolOnTarget<EnemyAbility_Jump>
{
    public EnemyAITask_Jump(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.jump;
    }

    public override string GetDescription()
    {
        return "Jumping";
    }
    
    /// <summary>
    /// Casts on the current target only
    /// </summary>
    protected override GameEntity GetTarget()
    {
        // Current target only, and only if the tool can be used on it.
        GameEntity currentTarget = (GameEntity)entity.target;
        
        if (currentTarget != null && CanUseToolOn(currentTarget))
            return currentTarget;
        
        return null;
    }
    
    /// <summary>
    /// The jump is skipped while the target is closer than the larger of 0.75 and the weapon's
    /// total range; e.g. range 0.5 gives 0.75, range 3 gives 3.
    /// </summary>
    public override bool Process()
    {
        if (entity.target == null)
            return false;
        
        float distance = Vector2.Distance(myTransform.position, entity.target.transform.position);
        
        if (distance < Mathf.Max(0.75f, entity.actualStatics.TotalRange(entity.weapon.actualStats)))
            // Don't even try to use the ability when we're too close
            return false;
        
        return base.Process();
    }
}

/// <summary>
/// Use a shield to block attacks
/// </summary>
public class EnemyAITask_UseShieldToBlock : GameEntityAITask_UseGenericTool
{
    /// <summary>
    /// Set from the latest damage event and used to face the attacker once the shield is raised.
    /// </summary>
    Entity attackerEntity = null;
    /// <summary>
    /// Gate for CanUseTool: the shield is only used after damage has been taken.
    /// </summary>
    bool hasBeenAttacked = false;
    
    public EnemyAITask_UseShieldToBlock(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.useShieldToBlock;
        
        // The damage subscription is made once, in the constructor, for the entity running this
        // AI.
        ai.entity.OnEntityDamage += OnEntityDamage; 
    }

    public override string GetDescription()
    {
        return "Using a shield";
    }
    
    protected override bool CanUseTool()
    {
        return hasBeenAttacked;
    }
    
    protected override ToolUsageHandler GetTool()
    {
        return entity.GetToolUsage<EnemyAbility_ShieldSmall>();
    }
    
    /// <summary>
    /// Records the attacker unless the parent AI currently has a wander task, in which case the hit
    /// is ignored.
    /// </summary>
    void OnEntityDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
    {
        // Don't use shields if there are other tasks in place
        if (parentAI.HasTasksOfType(EnemyAITask.wander))
            return;
        
        hasBeenAttacked = true;
        attackerEntity = attacker;
    }
    
    /// <summary>
    /// Clearing the flag means each later use of the shield needs a fresh hit.
    /// </summary>
    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        
        hasBeenAttacked = false;
        attackerEntity = null;
    }
    
    /// <summary>
    /// After the shield goes up the entity turns to the last recorded attacker.
    /// </summary>
    protected override void OnToolUsed()
    {
        if (attackerEntity != null)
            entity.TurnTowards(attackerEntity.transform.position);
    }
}

public class EnemyAITask_CloneLooks : GameEntityAITask_UseToolOnTarget<EnemyAbility_Simulacrum>
{
    /// <summary>
    /// When given, this entity is used instead of searching threats for a target.
    /// </summary>
    GameEntity overrideTarget;
    
    public EnemyAITask_CloneLooks(EntityAI ai, GameEntity overrideTarget = null) : base(ai)
    {
        taskType = EnemyAITask.cloneLooks;
        // Set so this task is not held back by the AI's idle timers.
        ignoreIdleTimers = true;
        this.overrideTarget = overrideTarget;
    }

    public override string GetDescription()
    {
        return "Changing looks";
    }
    
    /// <summary>
    /// Takes the override if set, else the most threatening entity the simulacrum tool can be used
    /// on; the as cast applies to the search result, so a non GameEntity result becomes null.
    /// </summary>
    protected override GameEntity GetTarget()
    {
        float _;
        
        return overrideTarget ?? entity.threat.GetMostThreateningEntityMatching((e) =>
                                                                                {
                                                                                    return tool.CanBeUsedOn(entity, (GameEntity)e);
                                                                                }
                                                                                , out _) as GameEntity;
    }
    
    public override bool Process()
    {
        // Runs the tool only when there is a target and it differs from the simulacrum's current
        // target, so the same looks are not copied again.
        GameEntity target = overrideTarget == null ? GetTarget() : overrideTarget;
        
        if (target != null && target != tool.simulacrumComp.target)
            return base.Process();
        
        return false;
    }
}

/// <summary>
/// Jump then stomp
/// </summary>
public class EnemyAITask_JumpStomp : GameEntityAITask_UseToolOnTarget<EnemyAbility_JumpStomp>
{
    public EnemyAITask_JumpStomp(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.jumpStomp;
    }

    public override string GetDescription()
    {
        return "Jumping";
    }
    
    /// <summary>
    /// Casts on the current target only
    /// </summary>
    protected override GameEntity GetTarget()
    {
        // Current target only, and only if the tool can be used on it.
        GameEntity currentTarget = (GameEntity)entity.target;
        
        if (currentTarget != null && CanUseToolOn(currentTarget))
            return currentTarget;
        
        return null;
    }
    
    /// <summary>
    /// Same range gate as the plain jump, with a 0.55 floor; e.g. range 0.3 gives 0.55, range 2
    /// gives 2.
    /// </summary>
    public override bool Process()
    {
        if (entity.target == null)
            return false;
        
        float distance = Vector2.Distance(myTransform.position, entity.target.transform.position);
        
        if (distance < Mathf.Max(0.55f, entity.actualStatics.TotalRange(entity.weapon.actualStats)))
            // Don't even try to use the ability when we're too close
            return false;
        
        return base.Process();
    }
}

public class EnemyAITask_FlyCasually : EntityAITask_Hover
{
    // State
    bool reachedPreviousPosition = false;
    /// <summary>
    /// Altitude and power are picked once per task and reapplied by SetThrusterParameters.
    /// </summary>
    float thrusterAltitude;
    float thrusterPower;
    /// <summary>
    /// Time after which the next destination may be picked; 0 lets it be picked at once.
    /// </summary>
    protected float calculateNewTarget;
    
    public EnemyAITask_FlyCasually(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.flyCasually;
        
        thrusterAltitude = UnityEngine.Random.Range(0.5f, 1.25f);
        thrusterPower = UnityEngine.Random.Range(0.3f, 1f);
        thruster.TurnTowardsPosition(false);
        // Starts true so the first arrival does not call OnStopMoving, and with calculateNewTarget
        // at 0 a destination is chosen right away.
        reachedPreviousPosition = true;
        calculateNewTarget = 0f;
    }

    public override string GetDescription()
    {
        return "Flying casually";
    }
    
    /// <summary>
    /// x is drawn from bounds.x + 2t to bounds.x + 2t + width − 3t, where t is the wall thickness;
    /// e.g. x 0, width 20, t 1 gives 2 to 19. y is the floor height there plus the floor offset,
    /// and a new random altitude goes straight to the thruster.
    /// </summary>
    void GetNewTargetPosition()
    {
        Room room = hoverEntity.currentRoom;
        Rect bounds = room.boundaries;
        
        float minX = bounds.x + 2f * room.thicknessOfWalls;
        float range = bounds.width - 3f * room.thicknessOfWalls;
        
        float x = UnityEngine.Random.Range(minX, minX + range);
            
        thruster.SetTargetPosition(new Vector3(x, room.FloorHeight(x, hoverEntity.transform.position.y, hoverEntity.onPlatform) + hoverEntity.floorOffset, 0));
        thruster.SetAltitude(UnityEngine.Random.Range(0.5f, 1.25f));
        hoverEntity.TurnTowards(thruster.targetPosition);
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(thrusterAltitude);
        thruster.SetPower(thrusterPower);
        thruster.TurnTowardsPosition(false);
    }

    public override bool Process()
    {
        if (hoverEntity.currentRoom == null)
            return false;
        
        // An incapacitated entity still runs the hover base so physics continue, but the roaming
        // logic is skipped.
        if (hoverEntity.GetState(Entity.State.incapacitated) || hoverEntity.incapacitated)
        {
            base.Process();
            return false;
        }


        Vector3 position = hoverEntity.transform.position;
        // Only horizontal distance counts as arrival.
        float distFromTarget = Mathf.Abs(position.x - thruster.targetPosition.x);
        
        // Reached new position, where should we go from here?
        if (distFromTarget < 0.1f)
        {
            // Not first area
            if (!reachedPreviousPosition)
                OnStopMoving();

            // The destination is pinned to the current position so the thruster holds it while
            // waiting.
            thruster.SetTargetPosition(position);
            reachedPreviousPosition = true;
            
            // After a real arrival OnStopMoving has set a 2 second wait; at the very first arrival
            // the value is 0, so movement starts at once.
            if (Time.time > calculateNewTarget)
                // Start moving again
                OnStartMoving();
        }
        
        return base.Process();
    }

    /// <summary>
    /// Virtual so derived tasks can change what starting and stopping do.
    /// </summary>
    protected virtual void OnStartMoving()
    {
        GetNewTargetPosition();
        reachedPreviousPosition = false;
        calculateNewTarget = 0f;
    }
    
    protected virtual void OnStopMoving()
    {
        // Sets the pause before the next destination is picked.
        calculateNewTarget = Time.time + 2f;
    }
}

public class EnemyAITask_TumorAttach : EntityAITask
{
    /// <summary>
    /// Surface the tumor sticks to; it picks the position range and rotation used in
    /// FindPlaceToAttach.
    /// </summary>
    enum AttachPoint
    {
        floor,
        leftWall,
        rightWall,
        ceiling
    }
    
    // State
    GameEntity entity;
    Transform myTransform;
    /// <summary>
    /// Set only after AttachToPosition, so Destroy only detaches what was attached.
    /// </summary>
    bool isAttached = false;
    Vector3 attachPosition;
    Quaternion attachRotation;
    /// <summary>
    /// True only for a task made on a non-client before the game is initialized; then the first
    /// Process call does the attaching.
    /// </summary>
    bool delayedAttach = false;
    /// <summary>
    /// Stays at its default, floor, if no attach happened, which makes IsSomeoneBelowMe return
    /// false.
    /// </summary>
    AttachPoint attachPoint;
    
    public EnemyAITask_TumorAttach(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.tumorAttach;
        
        entity = ai.entity as GameEntity;
        // Set on every tumor, whether or not it attaches later.
        entity.spawnedInAir = true;
        
        myTransform = entity.transform;
        
        // An initialized game or a client returns here, so FindPlaceToAttach never runs for that
        // task.
        if (MonoSingleton<InitGame>.instance.gameInitialized || MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;
        
        delayedAttach = true;
    }

    public override string GetDescription()
    {
        return "Attached";
    }
    
    /// <summary>
    /// Picks a surface at random, computes a position and rotation on it, and attaches the entity.
    /// Without a room at the current position nothing happens.
    /// </summary>
    void FindPlaceToAttach()
    {
        Vector3 pos = myTransform.position;
        Room room = MonoSingleton<IMap>.instance.GetRoom(pos);
        
        if (room == null)
            return;

        List<AttachPoint> possibleAttachPoints = new List<AttachPoint>();
        possibleAttachPoints.Add(AttachPoint.floor);

        // Ordinary rooms allow all four surfaces; outside, elevator and cave rooms allow the floor
        // plus only those side walls that have a non-virtual door to the neighbouring room.
        if (room.type != RoomType.outside && room.type != RoomType.elevator && !room.isCave)
        {
            possibleAttachPoints.Add(AttachPoint.leftWall);
            possibleAttachPoints.Add(AttachPoint.rightWall);
            possibleAttachPoints.Add(AttachPoint.ceiling);
        }
        else
        {
            Door doorLeft = room.GetDoorLeadingTo(room.GetRoomAtDirection(true));
            
            if (doorLeft != null && !doorLeft.isVirtual)
                possibleAttachPoints.Add(AttachPoint.leftWall);
            
            Door doorRight = room.GetDoorLeadingTo(room.GetRoomAtDirection(false));

            if (doorRight != null && !doorRight.isVirtual)
                possibleAttachPoints.Add(AttachPoint.rightWall);
        }

        // The integer Random.Range excludes its upper bound, so each listed surface is equally
        // likely.
        attachPoint = possibleAttachPoints[UnityEngine.Random.Range(0, possibleAttachPoints.Count)];
        
        float thickness = room.thicknessOfWalls;
        float roomHeight = room.boundaries.height;
        float hysteresis = EntityAITask.hysteresis;

        switch (attachPoint)
        {
            case AttachPoint.floor:
                // Floor: random x from one wall thickness inside the left edge to two inside the
                // right edge, keeping the current y.
                attachPosition = new Vector3(UnityEngine.Random.Range(room.boundaries.x + thickness, room.boundaries.x + room.boundaries.width - 2f * thickness), pos.y, 0f);
                attachRotation = Quaternion.identity;
                break;

            case AttachPoint.leftWall:
                // Outside rooms take the wall height from the neighbouring room on that side.
                if (room.type == RoomType.outside)
                {
                    Room elevatorRoom = room.GetRoomAtDirection(true);
                    roomHeight = elevatorRoom.boundaries.height;
                }
                float fH = room.FloorHeight(room.boundaries.x + hysteresis, room.floorBoundaries.y);
                // Height runs from 0.5 above the floor to roomHeight − 2t − hysteresis above it;
                // rotated −90 degrees about z.
                attachPosition = new Vector3(room.boundaries.x + hysteresis, UnityEngine.Random.Range(fH + 0.5f, fH + roomHeight - 2f * thickness - hysteresis), 0f);
                attachRotation = Quaternion.Euler(0f, 0f, -90f);
                break;

            case AttachPoint.rightWall:
                if (room.type == RoomType.outside)
                {
                    Room elevatorRoom = room.GetRoomAtDirection(false);
                    roomHeight = elevatorRoom.boundaries.height;
                }

                // Mirror of the left wall, one wall thickness plus hysteresis in from the right
                // edge, rotated +90 degrees.
                fH = room.FloorHeight(room.boundaries.x + room.boundaries.width - thickness - hysteresis, room.floorBoundaries.y);
                attachPosition = new Vector3(room.boundaries.x + room.boundaries.width - thickness - hysteresis, UnityEngine.Random.Range(fH + 0.5f, fH + roomHeight - 2f * thickness - hysteresis), 0f);
                attachRotation = Quaternion.Euler(0f, 0f, 90f);
                break;

            case AttachPoint.ceiling:
                // Ceiling: random x as for the floor, y one wall thickness plus hysteresis below
                // the top, turned upside down.
                float xPos = UnityEngine.Random.Range(room.boundaries.x + thickness, room.boundaries.x + room.boundaries.width - 2f * thickness);
                attachPosition = new Vector3(xPos, room.boundaries.y + room.boundaries.height - thickness - hysteresis, 0f);
                attachRotation = Quaternion.Euler(0f, 0f, 180f);
                break;
        }

        entity.AttachToPosition(attachPosition, attachRotation);
        isAttached = true;
    }

    /// <summary>
    /// Always returns true; the task only ends when a crew member comes below a wall or ceiling
    /// tumor.
    /// </summary>
    public override bool Process()
    {
        if (delayedAttach)
        {
            FindPlaceToAttach();
            delayedAttach = false;
        }
        
        if (IsSomeoneBelowMe())
            Complete();
        
        return true;
    }
    
    /// <summary>
    /// Releases the attachment when the task is destroyed, but only if one was made.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();

        if (isAttached)
            entity.DetachFromPosition();
    }

    /// <summary>
    /// True if any living, not incapacitated crew member in the same room is within 0.5
    /// horizontally; e.g. tumor at x 4, crew at 4.3 is true, at 4.6 is false. Floor tumors always
    /// return false.
    /// </summary>
    bool IsSomeoneBelowMe()
    {
        if (attachPoint == AttachPoint.floor)
            return false;
        
        Vector3 myPos = entity.transform.position;
        
        foreach (Character crewMate in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            if (crewMate.dead || crewMate.incapacitated)
                continue;
            
            if (crewMate.currentRoom != entity.currentRoom)
                continue;
            
            Vector3 crewMatePos = crewMate.transform.position;
            
            if (Mathf.Abs(crewMatePos.x - myPos.x) < 0.5f)
                return true;
        }
        
        return false;
    }
}

public class EnemyAITask_MergeWithOthers : EntityAITask_Move
{
    // State
    EnemyMerger entity;
    /// <summary>
    /// The merger this entity walks to; cleared when it is merged or dies so a new one is searched.
    /// </summary>
    EnemyMerger targetEntity;

    public EnemyAITask_MergeWithOthers(EntityAI ai) : base(ai, 0, 0)
    {
        taskType = EnemyAITask.mergeWithOthers;
        entity = ai.entity as EnemyMerger;
        
        // Non-merger entities mark the task for deletion right away.
        if (entity == null)
            flaggedForDeletion = true;
    }

    public override string GetDescription()
    {
        return "Merging with another entity";
    }
    
    /// <summary>
    /// Candidates are other living, unattached, unmerged mergers in the room. One already marked
    /// beingTargeted is taken as is; otherwise the highest mergerLevel wins, ties going to the
    /// nearest horizontally, and that one is marked. Example: A level 2 at 5, B level 3 at 8, C
    /// level 3 at 4 gives C.
    /// </summary>
    bool FindEntityToMergeWith()
    {
        if (entity.currentRoom == null)
            return false;

        Predicate<Entity> swarmPredicate = (e) =>
        {
            return e != entity && !e.dead && !((GameEntity)e).attachedToPosition && ((GameEntity)e).IsType(GameEntityType.merger) && !((EnemyMerger)e).merged;
        };
        
        List<Entity> swarm = entity.currentRoom.entities.FindAll(swarmPredicate);

        // Someone is already mine, don't look further
        EnemyMerger swarmMember = swarm.Find(e => ((EnemyMerger)e).beingTargeted) as EnemyMerger;
        
        if (swarmMember != null)
        {
            targetEntity = swarmMember;
            
            return true;
        }

        EnemyMerger bestEntity = null;
        // The start value is replaced by the first candidate's distance before it is compared.
        float minDistance = 100000f;

        foreach (Entity me in swarm)
        {
            swarmMember = (EnemyMerger)me;

            if (bestEntity == null)
            {
                bestEntity = swarmMember;
                minDistance = entity.GetHorizDistanceFrom(bestEntity);
                continue;
            }
            
            // A higher level replaces the best entity no matter how far away it is.
            if (swarmMember.mergerLevel > bestEntity.mergerLevel)
            {
                bestEntity = swarmMember;
                minDistance = entity.GetHorizDistanceFrom(swarmMember);
                continue;
            }
            
            float distance = entity.GetHorizDistanceFrom(swarmMember);
            
            if (swarmMember.mergerLevel == bestEntity.mergerLevel && distance < minDistance)
            {
                bestEntity = swarmMember;
                minDistance = distance;
            }
        }
        
        if (bestEntity != null)
        {
            targetEntity = bestEntity;
            targetEntity.SetBeingTargetedForMerge();
            
            return true;
        }
        
        return false;        
    }

    /// <summary>
    /// An entity that others are walking to waits instead of moving, and true is returned while
    /// walking to a target.
    /// </summary>
    public override bool Process()
    {
        if (entity.beingTargeted)
            return false;
        
        if (targetEntity == null && !FindEntityToMergeWith())
            return false;

        // A target that merged or died is dropped, and the next call searches again.
        if (targetEntity.merged || targetEntity.dead)
        {
            targetEntity = null;
            return false;
        }
        
        // Matching floor offset lets the two meet at the same height.
        entity.targetFloorOffset = targetEntity.floorOffset;

        SetTargetPosition(targetEntity.transform.position);
        
        base.Process();
        
        return true;
    }

    /// <summary>
    /// On arrival the target's MergeWith is called with this entity.
    /// </summary>
    protected override EntityAITask ProcessComplete()
    {
        targetEntity.MergeWith(entity);
        return null;
    }
}

/// <summary>
/// Spit shit on the target
/// </summary>
public class EnemyAITask_SpitShit : GameEntityAITask_UseToolOnTarget<EnemyAbility_NoxiousSludge>
{
    public EnemyAITask_SpitShit(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.spitShit;
    }

    public override string GetDescription()
    {
        return "Spitting sludge";
    }
    
    protected override GameEntity GetTarget()
    {
        // Unlike the other tool tasks, the current target is passed on without a CanUseToolOn
        // check.
        return entity.target as GameEntity;
    }
}

public class EnemyAITask_CrawlAround : EnemyAITask_Wander
{
    public EnemyAITask_CrawlAround(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.crawlAround;
        movementSpeedMultiplier = 1f;
    }

    public override string GetDescription()
    {
        return "Crawling around";
    }
    
    /// <summary>
    /// Never finishes: the task stays and waits 1.5 to 4 seconds before the next wander point.
    /// </summary>
    protected override EntityAITask ProcessComplete()
    {
        isNotReadyToComplete = true;
        getNextTarget = Time.time + UnityEngine.Random.Range(1.5f, 4f);
        
        return null;
    }
}

public class EnemyAITask_ParasiteFindTarget : EntityAITask_Move
{
    // State
    GameEntity entity;
    GameEntity targetEntity;
    bool isAttached = false;

    public EnemyAITask_ParasiteFindTarget(EntityAI ai) : base(ai, 0, 0)
    {
        taskType = EnemyAITask.parasiteFindTarget;
        entity = ai.entity as GameEntity;
        
        // Use slightly bigger hysteresis so parasites are reliably close enough to jump to its target
        targetDistanceMin = 0.2f;
    }

    public override string GetDescription()
    {
        return "Finding an entity to attach to";
    }
    
    /// <summary>
    /// Picks the most threatening entity that passes IsViableTarget; the threat value is discarded.
    /// </summary>
    bool FindAttachEntity()
    {
        float _;
        
        targetEntity = entity.threat.GetMostThreateningEntityMatching(e =>
                                                                                  {
                                                                                      return IsViableTarget((GameEntity)e);
                                                                                  }
                                                                                  , out _) as GameEntity;
        
        return targetEntity != null;
    }
    
    /// <summary>
    /// Viable means alive, targetable and carrying fewer than 4 attached entities; a host with 4 is
    /// rejected.
    /// </summary>
    bool IsViableTarget(GameEntity entity)
    {
        const int MAX_ATTACHED_ENTITIES = 4;
        
        return !entity.dead && entity.targetable && entity.attachedEntities.Count < MAX_ATTACHED_ENTITIES;
    }

    public override bool Process()
    {
        // A target is searched only when none is held.
        if (targetEntity == null && !FindAttachEntity())
            return false;

        // Rechecked on every call, so a host that dies or fills up while the parasite walks is
        // dropped.
        if (!IsViableTarget(targetEntity))
        {
            targetEntity = null;
            return false;
        }
        
        SetTargetPosition(targetEntity.transform.position);
        base.Process();
        
        return true;
    }
    
    /// <summary>
    /// The offset lies on a circle of radius entityHeight around the host's position, up to 30
    /// degrees from straight up: angle 0 gives (0, h), 30 degrees gives (0.5h, 0.87h). A movement
    /// playback task jumps the parasite there and is returned as the next task.
    /// </summary>
    protected override EntityAITask ProcessComplete()
    {
        float angle = UnityEngine.Random.Range(-30f, 30f) * Mathf.Deg2Rad;
        Vector3 attachOffset = new Vector3(targetEntity.entityHeight * Mathf.Sin(angle), targetEntity.entityHeight * Mathf.Cos(angle), -0.01f);

        AudioHandler.instance.PlaySoundFromGO(entity.gameObject, CombatSound.gnawer_jump);
        
        GameEntityAITask_PlaybackMovement jump = new GameEntityAITask_PlaybackMovement(parentAI, entity.entityAnimator.GetMovementCurve("jump"), 0.2f, targetEntity.transform.position + attachOffset);

        parentAI.AddTask(jump, 100);

        // Add final attach task on completion
        jump.OnComplete += delegate(EntityAITask task, EntityAITask nextTask)
        {
            task.ai.AddTask(new EnemyAITask_ParasiteAttach(parentAI, targetEntity, attachOffset), 100);
        };

        return jump;
    }
}

public class EnemyAITask_ParasiteAttach : EntityAITask
{
    // State
    GameEntity entity;
    GameEntity targetEntity;
    Vector3 attachOffset;
    /// <summary>
    /// Rotation given to AttachEntity; set in Attach.
    /// </summary>
    Vector3 attachRotation;
    
    public EnemyAITask_ParasiteAttach(EntityAI ai, GameEntity target, Vector3 offset) : base(ai)
    {
        taskType = EnemyAITask.parasiteAttach;
        entity = ai.entity as GameEntity;
        targetEntity = target;
        attachOffset = offset;
        
        // Abort!
        if (targetEntity.dead)
        {
            flaggedForDeletion = true;
            return;
        }
            
        Attach();
    }

    public override string GetDescription()
    {
        return "Attached to " + targetEntity.name;
    }
        
    /// <summary>
    /// Always true; the task only ends through OnDeath calling Complete.
    /// </summary>
    public override bool Process()
    {
        return true;
    }
    
    /// <summary>
    /// Subscribed on both parasite and host, so either death ends the task; a host death also
    /// refreshes the AI's state.
    /// </summary>
    void OnDeath(Entity entity, Entity killer)
    {
        Complete();
        
        // Target died, refresh
        if (entity != ai.entity)
            ai.RefreshState();
    }
        
    public override void Destroy()
    {
        base.Destroy();

        Detach();
    }
    
    /// <summary>
    /// Detach returns early once the host is cleared, so the several cleanup paths can all call it.
    /// </summary>
    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();

        Detach();
    }
    
    protected override EntityAITask ProcessComplete()
    {
        Detach();

        return null;
    }

    /// <summary>
    /// The z rotation is asin(offset.x / height); since offset.x is height times the sine of the
    /// chosen angle, this gives back that angle in radians, e.g. 30 degrees gives 0.52.
    /// </summary>
    void Attach()
    {
        attachRotation = targetEntity.transform.eulerAngles;
        attachRotation.z = Mathf.Asin(attachOffset.x / targetEntity.entityHeight);
        
        targetEntity.AttachEntity(entity, attachOffset, attachRotation);
        targetEntity.SayLine("parasite_attach");
        // Attaching generates 100 global threat and adds a parasite effect of 3 per parasite
        // level; e.g. level 4 gives 12.
        entity.threat.GenerateGlobalThreat(100);
        targetEntity.actualStatics.AddNewStatusEffect(new SE_Parasite(targetEntity, entity, 3f * entity.stats.level));
        
        // Detach if either parasite or host dies
        entity.OnEntityDeath += OnDeath;
        targetEntity.OnEntityDeath += OnDeath;
    }
    
    void Detach()
    {
        if (targetEntity == null)
            return;
        
        // Remove both subscriptions
        entity.OnEntityDeath -= OnDeath;
        targetEntity.OnEntityDeath -= OnDeath;
        targetEntity.DetachEntity(entity);
        targetEntity = null;
    }
}

/// <summary>
/// Flies and spits wax
/// </summary>
public class EnemyAITask_FlyAndSpit : GameEntityAITask_UseToolWhileFlying<EnemyAbility_WaxSpit>
{
    public EnemyAITask_FlyAndSpit(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.flyAndSpit;
    }

    public override string GetDescription()
    {
        return "Spitting wax";
    }
}

/// <summary>
/// Spit on the target
/// </summary>
public class EnemyAITask_VomitShit : GameEntityAITask_UseToolOnTarget<EnemyAbility_SlimyVomit>
{
    public EnemyAITask_VomitShit(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.vomitShit;
    }

    public override string GetDescription()
    {
        return "Vomitting";
    }
    
    protected override GameEntity GetTarget()
    {
        // The current target is passed on without a CanUseToolOn check.
        return entity.target as GameEntity;
    }
}

public class EnemyAITask_Mutate : GameEntityAITask_UseStaticTool<EnemyAbility_Mutate>
{
    public EnemyAITask_Mutate(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.mutate;
    }

    public override string GetDescription()
    {
        return "Mutating";
    }
}
