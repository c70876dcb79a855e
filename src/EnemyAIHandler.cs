/*
 * Defines the enemy AI tasks, each tied to one ability (tool) on its entity, that decide when and
 * on whom that ability is used. Most subclass generic base tasks (static tool, tool on target,
 * tool while flying, move, follow) and override only GetTarget, CanUseAbility, Process or the
 * description, leaving the base class to run the tool. Several constructors fetch their ability
 * with GetToolUsage and set flaggedForDeletion when it is missing, so the task is marked for
 * deletion instead of running without it. The two running tasks place their move target at a wall
 * of the last room reachable through open doors. Shared state comes from
 * LandingPartyHandler.instance, IMap.instance and the entity's room, target, owner and threat
 * list.
 */
using Extensions;
using UnityEngine;

/// <summary>
/// Keeps the goblin running toward the far wall of the rooms it can reach in one direction. It
/// picks a new run target each time a move completes, so the task never ends by itself.
/// </summary>
public class EnemyAITask_GoblinRunAndTeleport : EntityAITask_Move
{
    private GameEntity entity;
    private EnemyAbility_TeleportAway teleportAbility;
    /// <summary>
    /// Running direction. It starts away from the leader and is reversed when the point just ahead
    /// lies outside the room and cannot be entered through an open door.
    /// </summary>
    private bool directionIsLeft;

    public EnemyAITask_GoblinRunAndTeleport(EntityAI ai)
        : base(ai, 0, 0)
    {
        taskType = EnemyAITask.goblinRunAndTeleport;
        entity = ai.entity as GameEntity;
        teleportAbility = entity.GetToolUsage<EnemyAbility_TeleportAway>();
        // Without the teleport ability the task flags itself for deletion, but the constructor
        // still goes on to work out a running target.
        if (teleportAbility == null)
        {
            flaggedForDeletion = true;
        }
        var leader = LandingPartyHandler.instance.leader;
        // Runs left when the entity is left of the landing party leader, and right otherwise or
        // with no leader. Example: entity x=3, leader x=5 gives directionIsLeft = true.
        directionIsLeft = (leader != null && entity.transform.position.x < leader.transform.position.x);
        GetNewRunningTarget();
    }

    protected override EntityAITask ProcessComplete()
    {
        // A finished move picks a new target, and isNotReadyToComplete keeps the task alive.
        // Returning null gives no follow-up task.
        GetNewRunningTarget();
        isNotReadyToComplete = true;
        return null;
    }

    private void GetNewRunningTarget()
    {
        // Probes a point one unit ahead of the entity in the current direction.
        var newPosition = entity.transform.position;
        var targetPosition = newPosition;
        var currentRoom = entity.currentRoom;
        newPosition.x += directionIsLeft ? -1 : 1;

        // Do not allow moving to a room that we can't get into
        if (!currentRoom.IsInRoom(newPosition))
        {
            // A probe outside the room is allowed only if a room exists there and DoorsOpenToRoom
            // returns that same room. Otherwise the direction flips before the wall search below.
            var newRoom = IMap.instance.GetRoom(newPosition);
            if (newRoom == null || currentRoom.DoorsOpenToRoom(newRoom) != newRoom)
            {
                directionIsLeft = !directionIsLeft;
            }
        }

        // Find the boundary of the room
        var nextRoom = currentRoom.GetRoomAtDirection(directionIsLeft);
        // Walks room by room while each door ahead is open, so currentRoom ends as the last room
        // reachable in that direction.
        while (nextRoom != null && currentRoom.DoorsOpenToRoom(nextRoom) == nextRoom)
        {
            currentRoom = nextRoom;
            nextRoom = currentRoom.GetRoomAtDirection(directionIsLeft);
        }

        // Try to stay away from the closed door
        targetPosition.x = currentRoom.boundaries.x + (directionIsLeft ? currentRoom.thicknessOfWalls * 1 : currentRoom.boundaries.width - currentRoom.thicknessOfWalls * 2);
        SetTargetPosition(targetPosition, true);
    }
}


/*
 * 
 * Tesla Coil
 * 
 */

public class EnemyAITask_TeslaCoilZap : GameEntityAITask_UseStaticTool<EnemyAbility_TeslaCoilZap>
{
    /// <summary>
    /// The coil entity itself, kept for its poweredUp flag.
    /// </summary>
    private BossDroneHiveTeslaCoil teslaCoil;


    public EnemyAITask_TeslaCoilZap(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.teslaCoilZap;

        // Can only be used by a Tesla Coil
        teslaCoil = ai.entity as BossDroneHiveTeslaCoil;
        // This task only works on a BossDroneHiveTeslaCoil. Any other entity flags it for
        // deletion.
        if (teslaCoil == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription()
    {
        return "Zapping enemies";
    }

    public override bool Process()
    {
        // While the zap is cooling down, Process does nothing and returns false.
        if (tool.IsInCooldown())
        {
            return false;
        }

        // Tesla Coils don't have the standard state handling or activation conditions so we need to check manually
        if (!CanBeUsed())
        {
            // If the tool is in use when zapping stops being possible, DoHaltCleanup ends that use
            // before returning.
            if (usingTool)
            {
                DoHaltCleanup();
            }
            return false;
        }

        // The base static-tool task handles the zap once the manual checks pass.
        return base.Process();
    }

    /// <summary>
    /// Needs the coil powered up. The predicate returns true for entities that can't be zapped
    /// (dead, friendly, or farther than toolRange), so negating the result asks whether any entity
    /// can be zapped.
    /// </summary>
    private bool CanBeUsed()
    {
        // Check if the zap is even possible
        if (!teslaCoil.poweredUp)
        {
            return false;
        }
        var position = entity.transform.position;
        return !entity.currentRoom.IsTrueForEachEntity(e =>
        {
            if (e.dead || entity.IsSupposedToBeFriendly(e))
            {
                return true;
            }
            // Example: toolRange 3 and an enemy 2.5 away makes the predicate false for that enemy,
            // so the zap can be used.
            var distance = Vector2.Distance(e.transform.position, position);
            return distance > tool.toolRange;
        }, false, true);
    }
}

/*
 * 
 * Loot Hoarder
 * 
 */

public class EnemyAITask_LootHoarderWander : EnemyAITask_Wander
{
    private GameEntity entity;
    /// <summary>
    /// Makes sure the crew are added to the threat list only once over the task's life.
    /// </summary>
    private bool threatRegistered;


    public EnemyAITask_LootHoarderWander(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.lootHoarderWander;
        // Wanders at normal speed and waits between 1.5 and 4.5 between moves.
        movementSpeedMultiplier = 1;
        minWaitTime = 1.5f;
        maxWaitTime = 4.5f;
        entity = (GameEntity)ai.entity;
    }

    public override string GetDescription()
    {
        return "Searching for loot";
    }

    protected override EntityAITask ProcessComplete()
    {
        // Runs the base completion logic but drops its returned task and returns null.
        base.ProcessComplete();
        return null;
    }

    public override bool Process()
    {
        // Runs once, when the room's random event has triggered and the AI is idle. A null room
        // skips the check. Every living crew member is then added to the entity's threat list.
        if (!threatRegistered && entity.currentRoom != null && entity.currentRoom.randomEvent.triggered && entity.ai.state == EntityAI.State.idle)
        {
            var landingParty = LandingPartyHandler.instance;
            foreach (var c in landingParty.crew)
            {
                if (!c.dead)
                {
                    entity.threat.AddEntity(c);
                }
            }
            threatRegistered = true;
        }

        return base.Process();
    }
}

/*
 * 
 * Hook
 * 
 */

public class EnemyAITask_UseHook : GameEntityAITask_UseToolOnTarget<EnemyAbility_Hook>
{
    public EnemyAITask_UseHook(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.useHook;
    }

    public override string GetDescription()
    {
        // Falls back to "someone" while no target has been picked.
        return "Grabbing " + (targetEntity != null ? targetEntity.stats.entityName : "someone");
    }

    protected override GameEntity GetTarget()
    {
        // Grabs whatever the entity is targeting. The `as` cast gives null for a target that is
        // not a GameEntity.
        return entity.target as GameEntity;
    }
}

/*
 * 
 * Laser
 * 
 */

public class EnemyAITask_SpitLaser : GameEntityAITask_UseStaticTool<EnemyAbility_SpitLaser>
{
    /// <summary>
    /// Only sets the task type. The base static-tool task decides when to fire.
    /// </summary>
    public EnemyAITask_SpitLaser(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.spitLaser;
    }

    public override string GetDescription()
    {
        return "Firing a laser";
    }
}

/*
 * 
 * Drain Blood
 * 
 */

public class EnemyAITask_DrainBlood : GameEntityAITask_UseToolOnTarget<EnemyAbility_DrainBlood>
{
    public EnemyAITask_DrainBlood(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.drainBlood;
    }

    public override string GetDescription()
    {
        return "Draining blood";
    }

    protected override GameEntity GetTarget()
    {
        float distance;
        // Picks the most threatening entity on the threat list that the ability accepts. The
        // returned distance is not used.
        var target = entity.threat.GetMostThreateningEntityMatching(e => tool.CanBeUsedOn(entity, e as GameEntity), out distance);
        return target as GameEntity;
    }

    protected override void OnStartUsingTool()
    {
        // Hands the chosen target to the ability as soon as usage starts.
        tool.SetToolTarget(targetEntity);
    }
}

/*
 * 
 * Resurrect
 * 
 */

public class EnemyAITask_AoeResurrect : GameEntityAITask_UseToolOnTarget<EnemyAbility_AoeResurrect>
{
    public EnemyAITask_AoeResurrect(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.aoeResurrect;
    }

    public override string GetDescription()
    {
        return "Resurrecting the dead";
    }

    protected override GameEntity GetTarget()
    {
        // Find the closest downed enemy within range
        Entity closest = null;
        // The 3-unit limit doubles as the starting best distance, so candidates 3 or more away are
        // ignored. Example: valid candidates at 2.5 and 1.2 give the one at 1.2.
        var minDistance = 3f;
        var myPosition = (Vector2)entity.transform.position;
        foreach (var other in entity.currentRoom.entities)
        {
            // The ability's CanBeUsedOn decides which entities count as candidates.
            if (tool.CanBeUsedOn(entity, other as GameEntity))
            {
                var distance = Vector2.Distance(myPosition, other.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closest = other;
                }
            }
        }
        // Null when no candidate was strictly closer than 3.
        return (GameEntity)closest;
    }
}

/*
 * 
 * Radioactive Fart
 * 
 */

public class EnemyAITask_RadioactiveFart : GameEntityAITask_UseStaticTool<EnemyAbility_RadioactiveFart>
{
    public EnemyAITask_RadioactiveFart(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.radioactiveFart;
    }

    public override string GetDescription()
    {
        return "Farting";
    }

    /// <summary>
    /// Usable when any non-friendly entity in the room is within 1.2 × toolRange. Example:
    /// toolRange 2 lets an entity 2.3 away count.
    /// </summary>
    public override bool CanUseAbility()
    {
        var myPosition = (Vector2)entity.transform.position;

        // There's no exact target so we'll just look for anyone that we think we can hit
        foreach (var other in entity.currentRoom.entities)
        {
            if (!entity.IsFriendly(other))
            {
                if (Vector2.Distance(myPosition, other.transform.position) < 1.2f * tool.toolRange)
                    return true;
            }
        }

        return false;
    }
}

/*
 * 
 * Throw Children
 * 
 */

public class EnemyAITask_ThrowChildren : GameEntityAITask_UseStaticTool<EnemyAbility_ThrowChildren>
{
    public EnemyAITask_ThrowChildren(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.throwChildren;
    }

    public override string GetDescription()
    {
        return "Throwing children";
    }

    public override bool CanUseAbility()
    {
        // Usable only while the ability says it can spawn more children.
        return tool.canSpawnMoreChildren;
    }
}

/*
 * 
 * Detect Cloaked Dudes
 * 
 */

public class EnemyAITask_DetectCloakedDudes : GameEntityAITask_UseToolWhileFlying<EnemyAbility_DetectStealth>
{
    public EnemyAITask_DetectCloakedDudes(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.detectCloakedDudes;
    }

    public override string GetDescription()
    {
        return "Alerting";
    }

    protected override GameEntity GetTarget()
    {
        // Pick a random entity that the tool can be used on
        if (hoverEntity.currentRoom != null)
        {
            // Collects room entities the ability accepts for the tool user and returns one at
            // random, or null if there are none.
            var potentialTargets = toolUser.currentRoom.GetEntities(e =>
            {
                return tool.CanBeUsedOn(toolUser, e as GameEntity);
            }, true, true);
            if (potentialTargets.Count > 0)
            {
                return Extensions.Extensions.GetRandom(potentialTargets) as GameEntity;
            }
        }
        return null;
    }
}

/*
 * 
 * Dummy Taunt
 * 
 */

public class EnemyAITask_DummyTaunt : EntityAITask
{
    /// <summary>
    /// Minimum gap in Time.time seconds between two taunts.
    /// </summary>
    private const float tauntInterval = 1.5f;
    private GameEntity entity;
    private EnemyAbility_DummyTaunt taunt;
    /// <summary>
    /// Starts at 0, so the first Process taunts at once if game time is already at least 1.5.
    /// </summary>
    private float previousTaunt;


    public EnemyAITask_DummyTaunt(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.dummyTaunt;
        entity = (GameEntity)ai.entity;

        taunt = entity.GetToolUsage<EnemyAbility_DummyTaunt>();
        if (taunt == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription()
    {
        return "Taunting";
    }

    public override bool Process()
    {
        var time = Time.time;
        // Example: last taunt at 10.0 and Time.time 11.6 gives a gap of 1.6, which is ≥ 1.5, so it
        // taunts and records 11.6.
        if (time - previousTaunt >= tauntInterval)
        {
            taunt.Use(entity);
            previousTaunt = time;
        }
        // Always returns true, whether or not a taunt fired this frame.
        return true;
    }
}

/*
 * 
 * Teleport Any Target Away
 * 
 */

public class EnemyAITask_UseTeleportAbility : GameEntityAITask_UseStaticTool<EnemyAbility_TeleportAway>
{
    public EnemyAITask_UseTeleportAbility(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.useTeleportAbility;
    }

    public override string GetDescription()
    {
        return "Teleporting";
    }

    public override bool Process()
    {
        // After three or more failed attempts and once off cooldown, it teleports directly, then
        // flags the task for deletion and completes instead of retrying through the base.
        if (tool.failedAttempts > 2 && !tool.IsInCooldown())
        {
            tool.Use(entity);
            flaggedForDeletion = true;
            Complete();
            return true;
        }

        return base.Process();
    }
}

/*
 * 
 * Teleport To Owner
 * 
 */

public class EnemyAITask_TeleportToOwner : GameEntityAITask_UseStaticTool<EnemyAbility_TeleportToOwner>
{
    public EnemyAITask_TeleportToOwner(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.teleportToOwner;
        // Ignores idle timers so the teleport check keeps running.
        ignoreIdleTimers = true;
    }

    public override string GetDescription()
    {
        return "Teleporting";
    }

    public override bool CanUseAbility()
    {
        // Same-room case: the owner shares an elevator shaft with this entity. It teleports only
        // on a platform that is not full size and not moving, and only when the two stand on
        // different floors.
        if (entity.owner != null
            && entity.owner.currentRoom == entity.currentRoom
            && entity.currentRoom.IsElevator())
        {
            // Check if elevator floors are different, don't teleport too soon after
            var elevatorShaft = ((ElevatorShaft)entity.currentRoom);
            if (!elevatorShaft.fullSizePlatform && !elevatorShaft.IsPlatformMoving())
            {
                if (elevatorShaft.GetFloor(entity.owner.transform.position.y) != elevatorShaft.GetFloor(entity.transform.position.y))
                {
                    return true;
                }
            }
        }
        // Different-room case: teleports only when the doors from this room don't lead straight
        // into the owner's room, and the owner's room is not a moving elevator.
        return entity.owner != null && entity.owner.currentRoom != entity.currentRoom
            && entity.currentRoom.DoorsOpenToRoom(entity.owner.currentRoom) != entity.owner.currentRoom // Don't teleport too soon
            && (!entity.owner.currentRoom.IsElevator() || !((ElevatorShaft)entity.owner.currentRoom).IsPlatformMoving()); // Not an elevator or is stationary
    }
}

/*
 * 
 * Knockback
 * 
 */

public class EnemyAITask_AoeKnockback : GameEntityAITask_UseStaticTool<EnemyAbility_AoeKnockback>
{
    public EnemyAITask_AoeKnockback(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.aoeKnockback;
    }

    public override string GetDescription()
    {
        return "Charging";
    }

    /// <summary>
    /// Usable when any non-friendly entity in the room is within the unscaled toolRange.
    /// </summary>
    public override bool CanUseAbility()
    {
        var myPosition = (Vector2)entity.transform.position;

        // There's no exact target so we'll just look for anyone that we think we can hit
        foreach (var other in entity.currentRoom.entities)
        {
            if (!entity.IsFriendly(other))
            {
                if (Vector2.Distance(myPosition, other.transform.position) < tool.toolRange)
                    return true;
            }
        }

        return false;
    }
}

/*
 * 
 * Hug
 * 
 */

public class EnemyAITask_Hug : GameEntityAITask_UseToolOnTarget<EnemyAbility_Hug>
{
    public EnemyAITask_Hug(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.hug;
    }

    public override string GetDescription()
    {
        return "Hugging";
    }

    /// <summary>
    /// Aims for a spot beside the target, offset by the target's hitRadius on the side facing this
    /// entity.
    /// </summary>
    protected override void UpdateTargetPosition(Entity target, bool generateNewPath = false)
    {
        // Try to stand next to the target
        var targetPosition = target.transform.position;
        var position = myTransform.position;
        // A maximum distance of 0.05 makes the mover stop almost exactly on that spot.
        targetDistanceMin = hysteresis;
        targetDistanceMax = 0.05f;

        // Make sure to not use the floor offset of the target since we want to stand right on top
        entity.targetFloorOffset = target.floorOffset + 0.02f;

        // Example: target x=5, hitRadius 0.3, this entity at x=7 gives a goal x of 5.3. From x=3
        // the goal would be 4.7.
        if (targetPosition.x < position.x)
        {
            targetPosition.x += target.stats.hitRadius;
        }
        else
        {
            targetPosition.x -= target.stats.hitRadius;
        }

        SetTargetPosition(targetPosition, generateNewPath);
    }
}

/*
 * 
 * Interrupt Healing
 * 
 */

public class EnemyAITask_InterruptHeals : GameEntityAITask_UseToolOnTarget<EnemyAbility_InterruptHeals>
{
    public EnemyAITask_InterruptHeals(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.interruptHeals;
        // onlyUseInRange is set so the ability is used only within range.
        onlyUseInRange = true;
    }

    public override string GetDescription()
    {
        return "Interrupting healing";
    }

    protected override GameEntity GetTarget()
    {
        // Find the closest living enemy within range
        Entity closest = null;
        // The search limit is toolRange, so only targets strictly inside range can be picked. The
        // nearest valid one wins.
        var minDistance = tool.toolRange;
        var myPosition = (Vector2)entity.transform.position;
        foreach (var other in entity.currentRoom.entities)
        {
            if (tool.CanBeUsedOn(entity, other as GameEntity))
            {
                var distance = Vector2.Distance(myPosition, other.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closest = other;
                }
            }
        }
        return (GameEntity)closest;
    }
}

/*
 * 
 * Frontal Attack
 * 
 */

public abstract class EnemyAITask_ActivateFrontalAttack<Ability> : EntityAITask
    where Ability : EnemyAbilityHandler
{
    protected GameEntity entity;
    protected Ability ability;


    public EnemyAITask_ActivateFrontalAttack(EntityAI ai)
        : base(ai)
    {
        // Marked permanent, so it runs alongside other behaviour for as long as the entity has it.
        permanentTask = true;
        entity = (GameEntity)ai.entity;
        ability = entity.GetToolUsage<Ability>();
        if (ability == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription()
    {
        return "Hurting people";
    }

    /// <summary>
    /// Process returns false on every path. It only switches the ability on or off.
    /// </summary>
    public override bool Process()
    {
        // Check if there's a living target
        var target = (GameEntity)entity.target;
        if (target == null || target.dead)
        {
            ToggleAttack(false);
            return false;
        }

        var distance = Vector2.Distance(entity.transform.position, target.transform.position);
        // Example: toolRange 1, target 0.8 away, and CanUseAttack true switches the attack on. At
        // distance 1.2 it switches off.
        ToggleAttack(distance < ability.toolRange && CanUseAttack());
        return false;
    }

    public override void Destroy()
    {
        // After base cleanup, turns the attack off so it doesn't stay on once the task is gone.
        base.Destroy();

        // Stop attacking once the task ends
        ToggleAttack(false);
    }

    private void ToggleAttack(bool enabled)
    {
        // Calls SetMode only when the state actually changes. Mode 1 means on and 0 means off.
        if (enabled != ability.active)
        {
            ability.SetMode((byte)(enabled ? 1 : 0));
        }
    }

    /// <summary>
    /// Subclasses can override this to add conditions. By default it adds none.
    /// </summary>
    protected virtual bool CanUseAttack()
    {
        return true;
    }
}

/*
 * 
 * Saw Attack
 * 
 */

public class EnemyAITask_ActivateSaw : EnemyAITask_ActivateFrontalAttack<EnemyAbility_SawBlade>
{
    public EnemyAITask_ActivateSaw(EntityAI ai)
        : base(ai)
    {
        // Only sets the task type. The base class toggles the saw.
        taskType = EnemyAITask.activateSaw;
    }
}

/*
 * 
 * Spin Helicopter
 * 
 */

public class EnemyAITask_SpinHelicopter : GameEntityAITask_UseStaticTool<EnemyAbility_Helicopter>
{
    public EnemyAITask_SpinHelicopter(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.spinHelicopter;
    }

    /// <summary>
    /// Usable when a living, capable, non-friendly entity is within half of toolRange. Example:
    /// toolRange 4 needs someone closer than 2.
    /// </summary>
    public override bool CanUseAbility()
    {
        var myPosition = (Vector2)entity.transform.position;

        // There's no exact target so we'll just look for anyone that we think we can hit
        foreach (var other in entity.currentRoom.entities)
        {
            // Skip downed and friendly entities
            if (other.dead || other.incapacitated || entity.IsFriendly(other))
            {
                continue;
            }

            if (Vector2.Distance(myPosition, other.transform.position) < .5f * tool.toolRange)
                return true;
        }

        return false;
    }
}

/*
 * 
 * Fisting Machine
 * 
 */

public class EnemyAITask_FistVictim : GameEntityAITask_UseToolOnTarget<EnemyAbility_FistingMachine>
{
    public EnemyAITask_FistVictim(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.fistVictim;
    }

    public override string GetDescription()
    {
        return "Fisting";
    }

    protected override GameEntity GetTarget()
    {
        float distance;
        var target = entity.threat.GetMostThreateningEntityMatching(e => tool.CanBeUsedOn(entity, e as GameEntity), out distance);
        return target as GameEntity;
    }
}

/*
 * 
 * Disco Flash
 * 
 */

public class EnemyAITask_PrepareDiscoFlash : GameEntityAITask_UseStaticTool<EnemyAbility_DiscoFlash>
{
    /// <summary>
    /// Time since the last warning line. It accumulates only while someone is staring.
    /// </summary>
    private float timeSincePreviousWarning;
    /// <summary>
    /// Minimum gap between warning lines, counted in the same deltaTime units as the stare time.
    /// </summary>
    private float WarningInterval = 5;


    public EnemyAITask_PrepareDiscoFlash(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.prepareDiscoFlash;
        // Sets the disco ability to mode 1 for the life of this task. Destroy sets it back to 0.
        tool.SetMode(1);
        // Starting at the interval means the first frame someone stares already triggers a
        // warning.
        timeSincePreviousWarning = WarningInterval;
    }

    public override string GetDescription()
    {
        return "Flashing the disco ball";
    }

    public override bool CanUseAbility()
    {
        // The flash fires only once the ability reports enough accumulated stare time.
        return tool.HasBeenStaredEnough();
    }

    public override bool Process()
    {
        // Stare time builds up only while the ball is not being used, is off cooldown, and someone
        // is watching.
        if (!tool.beingUsed && !tool.IsInCooldown() && IsSomeoneWatchingMe())
        {
            var time = Time.time;
            var deltaTime = Time.deltaTime;
            tool.IncreaseStareTime(deltaTime);
            timeSincePreviousWarning += deltaTime;

            if (timeSincePreviousWarning >= WarningInterval)
            {
                // A random player entity in the room says the warning. The timer resets only if
                // one was found, so with nobody to speak the next frame tries again.
                var victim = entity.currentRoom.playerEntities.GetRandom() as GameEntity;
                if (victim != null)
                {
                    victim.SayLine("discoball_warning");
                    timeSincePreviousWarning = 0;
                }
            }
        }

        return base.Process();
    }

    /// <summary>
    /// Checks whether anyone is watching the ball. The predicate returns true for entities that are
    /// not watching, so negating the result asks whether at least one is watching.
    /// </summary>
    private bool IsSomeoneWatchingMe()
    {
        var myPosition = entity.transform.position;
        var enemyStare = entity.currentRoom.IsTrueForEachEntity(e =>
        {
            // Cast to GameEntity only for the blinded status check below.
            var other = e as GameEntity;

            // Don't count downed or friendly guys
            if (e.dead || e.incapacitated || e.isNPC || entity.IsFriendly(e))
            {
                return true;
            }

            // Don't count anyone that can't see the disco ball
            if (Vector2.Distance(myPosition, e.transform.position) > tool.toolRange
                || other.actualStatics.HasDebuffOfType(StatusEffectType.blinded)
                || e.IsFacingLeft() != e.IsToTheLeft(entity))
            {
                return true;
            }

            return false;
        }, true, true);
        return !enemyStare;
    }

    public override void Destroy()
    {
        base.Destroy();
        // After base cleanup, turns the ability back to mode 0, undoing the constructor.
        tool.SetMode(0);
    }
}

/*
 * 
 * Mouth Rockets
 * 
 */

public class EnemyAITask_FireRocketsFromMouth : GameEntityAITask_UseToolOnTarget<EnemyAbility_MouthRocket>
{
    public EnemyAITask_FireRocketsFromMouth(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.fireRocketsFromMouth;
    }

    public override string GetDescription()
    {
        return "Firing rockets";
    }

    protected override GameEntity GetTarget()
    {
        // Keeps the current target if the ability accepts it. Otherwise it takes the most
        // threatening acceptable entity.
        if (entity.target != null && tool.CanBeUsedOn(entity, (GameEntity)entity.target))
        {
            return (GameEntity)entity.target;
        }

        float distance;
        var target = entity.threat.GetMostThreateningEntityMatching(e => tool.CanBeUsedOn(entity, e as GameEntity), out distance);
        return target as GameEntity;
    }
}

public class EnemyAITask_SpamRocketsFromMouth : GameEntityAITask_UseToolOnTarget<EnemyAbility_MouthRocketSpam>
{
    public EnemyAITask_SpamRocketsFromMouth(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.spamRocketsFromMouth;
    }

    public override string GetDescription()
    {
        return "Spamming rockets";
    }

    protected override GameEntity GetTarget()
    {
        float distance;
        // Always takes the most threatening entity the ability accepts, ignoring the current
        // target.
        var target = entity.threat.GetMostThreateningEntityMatching(e => tool.CanBeUsedOn(entity, e as GameEntity), out distance);
        return target as GameEntity;
    }
}

/*
 * 
 * Spider Summoner
 * 
 */

public class EnemyAITask_SpawnSpiders : GameEntityAITask_UseToolOnTarget<EnemyAbility_SpawnSpiders>
{
    public EnemyAITask_SpawnSpiders(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.spawnSpiders;
    }

    public override string GetDescription()
    {
        return "Spawning spiders";
    }

    protected override GameEntity GetTarget()
    {
        // Returns no target once the ability says no more spiders can be spawned, which stops the
        // task choosing a target.
        if (!tool.CanSpawnMoreSpiders())
        {
            return null;
        }

        float distance;
        var target = entity.threat.GetMostThreateningEntityMatching(e => tool.CanBeUsedOn(entity, e as GameEntity), out distance);
        return target as GameEntity;
    }
}

/*
 * 
 * Scream
 * 
 */

public class EnemyAITask_Scream : GameEntityAITask_UseToolOnTarget<EnemyAbility_Scream>
{
    public EnemyAITask_Scream(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.scream;
    }

    public override string GetDescription()
    {
        return "Screaming";
    }

    protected override GameEntity GetTarget()
    {
        float distance;
        // Takes the most threatening entity on the threat list that the ability accepts.
        var target = entity.threat.GetMostThreateningEntityMatching(e => tool.CanBeUsedOn(entity, e as GameEntity), out distance);
        return target as GameEntity;
    }
}

/*
 * 
 * Spit Gross Poison
 * 
 */

public class EnemyAITask_SpitGreenShit : GameEntityAITask_UseToolOnTarget<EnemyAbility_GreenShit>
{
    public EnemyAITask_SpitGreenShit(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.spitGreenShit;
    }

    public override string GetDescription()
    {
        return "Spitting";
    }

    protected override GameEntity GetTarget()
    {
        float distance;
        // Takes the most threatening entity on the threat list that the ability accepts.
        var target = entity.threat.GetMostThreateningEntityMatching(e => tool.CanBeUsedOn(entity, e as GameEntity), out distance);
        return target as GameEntity;
    }
}

/*
 * 
 * Doc Spider
 * 
 */

public class EnemyAITask_ThrowMines : GameEntityAITask_UseToolOnTarget<EnemyAbility_ThrowMine>
{
    public EnemyAITask_ThrowMines(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.throwMines;
    }

    public override string GetDescription()
    {
        return "Throwing mines";
    }

    protected override GameEntity GetTarget()
    {
        // Uses the entity's current target only if CanUseToolOn accepts it, and returns null
        // otherwise.
        var target = (GameEntity)entity.target;
        if (CanUseToolOn(target))
        {
            return target;
        }
        return null;
    }
}

/*
 * 
 * Run And Taunt
 * 
 */

public class EnemyAITask_RunAndTaunt : EntityAITask_Move
{
    /// <summary>
    /// Distance to the target beyond which the entity stops running and just stands facing it.
    /// </summary>
    private const float TargetDistance = 1.5f;
    private GameEntity entity;
    private EnemyAbility_RunAndTaunt tauntAbility;


    // This handles both running away and taunting towards the same behaviour since running could not happen
    // because of other circumstances, which would cause a deadlock
    public EnemyAITask_RunAndTaunt(EntityAI ai)
        : base(ai, 0, 0)
    {
        taskType = EnemyAITask.runAndTaunt;
        entity = ai.entity as GameEntity;

        // Can only be used by entities with the taunt ability
        tauntAbility = entity.GetToolUsage<EnemyAbility_RunAndTaunt>();
        if (tauntAbility == null)
        {
            flaggedForDeletion = true;
        }
    }

    /// <summary>
    /// Checks in order each frame: halt if it can't act, continue a taunt in progress, start a
    /// taunt when possible, stand still if far away, and otherwise run.
    /// </summary>
    public override bool Process()
    {
        // Stop everything if the entity can't operate
        if (entity.GetState(Entity.State.incapacitated) || entity.incapacitated || entity.target == null)
        {
            // Being incapacitated or having no target halts both movement and any taunt.
            DoHaltCleanup();
            return false;
        }

        if (tauntAbility.beingUsed)
        {
            // Currently taunting, don't run
            var target = entity.target as GameEntity;
            entity.TurnTowards(target);
            // While the taunt is active, it is fired at the target whenever the ability is ready,
            // with the entity kept facing the target.
            if (tauntAbility.IsReadyToUse())
            {
                tauntAbility.Use(entity, target);
            }
            return true;
        }
        else if (!tauntAbility.IsInCooldown() && !entity.HasOtherActiveTools(tauntAbility) && entity.target != null)
        {
            // Found target, start taunting
            var target = entity.target as GameEntity;
            // Starts taunting when off cooldown and no other tool is active, and stops walking so
            // the two don't overlap.
            tauntAbility.StartUsing(entity, target);
            if (entity.walking)
            {
                StopMovement();
            }
            return true;
        }

        // Not taunting, check distance
        var distance = Vector2.Distance(entity.transform.position, entity.target.transform.position);
        // Runs only when the target is within 1.5. Example: at distance 2 the entity just turns
        // toward the target; at 1 it runs.
        if (distance > TargetDistance)
        {
            // Too far away, just face the target and stand still
            entity.TurnTowards(entity.target);
            if (entity.walking)
            {
                StopMovement();
            }
            return true;
        }

        // Run
        SetRunningTarget();
        return base.Process();
    }

    private void SetRunningTarget()
    {
        var newPosition = entity.transform.position;
        var target = (GameEntity)entity.target;
        var currentRoom = entity.currentRoom;
        // Runs away from the target, leftward when the entity is not to the target's left.
        var goingLeft = !entity.IsToTheLeft(target);
        var triedChangingDirection = false;
        // Aims for a point 2 units past the target's x in the running direction.
        var tryDistance = 2f;

        while (true)
        {
            var targetPosition = target.transform.position;
            targetPosition.x += goingLeft ? -tryDistance : tryDistance;

            // Do not allow moving to a room that we can't get into
            if (!currentRoom.IsInRoom(targetPosition))
            {
                // Find the boundary of the room
                var nextRoom = currentRoom.GetRoomAtDirection(goingLeft);
                // Moves through rooms connected by open doors until one contains the aim point or
                // no further room can be entered.
                while (nextRoom != null 
                    && currentRoom.DoorsOpenToRoom(nextRoom) == nextRoom 
                    && !nextRoom.IsInRoom(targetPosition))
                {
                    currentRoom = nextRoom;
                    nextRoom = currentRoom.GetRoomAtDirection(goingLeft);
                }

                // If we've hit a dead end where we can't get closer to the target, try another direction
                if (!triedChangingDirection && !currentRoom.IsInRoom(targetPosition))
                {
                    triedChangingDirection = true;
                    goingLeft = !goingLeft;
                    continue;
                }
            }

            // The goal sits at the wall of the last room reached, using the same wall offsets as
            // the goblin task, at the room's boundaries.y.
            targetPosition = new Vector3(currentRoom.boundaries.x, currentRoom.boundaries.y);
            targetPosition.x += goingLeft ? currentRoom.thicknessOfWalls : currentRoom.boundaries.width - currentRoom.thicknessOfWalls * 2;
            // A new path is requested only when the goal's x moves more than 0.25 from the current
            // target.
            SetTargetPosition(targetPosition, Mathf.Abs(targetPosition.x - this.target.x) > .25f);
            break;
        }
    }

    protected override EntityAITask ProcessComplete()
    {
        // A finished move never completes the task. Process sets a new running goal on later
        // frames.
        isNotReadyToComplete = true;
        return null;
    }

    public override void DoHaltCleanup()
    {
        // Stops any walking and ends an active taunt without finishing it.
        if (entity.walking)
        {
            StopMovement();
        }

        if (tauntAbility.beingUsed)
        {
            tauntAbility.StopUsing(entity, false);
        }
    }
}

/*
 * 
 * Egg Host
 * 
 */

public class EnemyAITask_EggHost : GameEntityAITask_UseGenericTool
{
    public EnemyAITask_EggHost(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.eggHost;
    }

    public override string GetDescription()
    {
        return "Hosting eggs";
    }

    protected override bool CanUseTool()
    {
        // Needs the egg-host ability to exist and to report it can spawn more enemies.
        return tool != null && ((EnemyAbility_EggHost)tool).CanSpawnMoreEnemies();
    }

    protected override ToolUsageHandler GetTool()
    {
        // Supplies the egg-host ability as the generic tool this task drives.
        return entity.GetToolUsage<EnemyAbility_EggHost>();
    }
}

/*
 * 
 *  Sleeeeeeeeep
 * 
 */

public class EnemyAITask_SleepWhileThePresidentFlies : EntityAITask
{
    private GameEntity entity;
    private EnemyAbility_SammySleep sleepAbility;


    public EnemyAITask_SleepWhileThePresidentFlies(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.sleepWhileThePresidentFlies;
        // Ignores idle timers and turns idle rotation off while asleep.
        ignoreIdleTimers = true;

        entity = (GameEntity)ai.entity;
        if (!entity.idleRotationDisabled)
        {
            entity.idleRotationDisabled = true;
        }

        var leader = LandingPartyHandler.instance.leader;
        if (leader != null)
        {
            // Faces the landing party leader at the start, if there is one.
            entity.TurnTowards(leader.transform.position);
        }

        sleepAbility = entity.GetToolUsage<EnemyAbility_SammySleep>();
        // The entity cannot be attacked and is invincible while this task lives. Destroy undoes
        // both.
        entity.canbeAttacked = false;
        entity.SetInvincible(true);
    }

    public override string GetDescription()
    {
        return "Sleeping";
    }

    public override bool Process()
    {
        // End once out of sleep
        if (!sleepAbility.asleep)
        {
            Complete();
            flaggedForDeletion = true;
        }

        return true;
    }

    public override void Destroy()
    {
        // Makes the entity attackable and vulnerable again when the task is destroyed.
        entity.canbeAttacked = true;
        entity.SetInvincible(false);
    }
}

/*
 * 
 * Anti Gravity Beam
 * 
 */

public class EnemyAITask_UseAntiGravityBeam : GameEntityAITask_UseToolOnTarget<EnemyAbility_AntiGravityBeam>
{
    public EnemyAITask_UseAntiGravityBeam(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.useAntiGravityBeam;
    }

    public override string GetDescription()
    {
        return "Levitating someone";
    }

    protected override GameEntity GetTarget()
    {
        // Picks a random entity in the room that CanUseToolOn accepts.
        var dudes = entity.currentRoom.GetEntities(e => CanUseToolOn(e as GameEntity), false, true);
        return dudes.GetRandom() as GameEntity;
    }

    public override bool Process()
    {
        var success = base.Process();
        if (usingTool)
        {
            // Keeps facing the levitated target for as long as the tool is in use after the base
            // step.
            entity.TurnTowards(targetEntity.transform.position);
        }
        return success;
    }
}

/*
 * 
 * Presidential Healing Beam
 * 
 */

public class EnemyAITask_UsePresidentialHealBeam : GameEntityAITask_UseToolOnTarget<EnemyAbility_PresidentialHealBeam>
{
    public EnemyAITask_UsePresidentialHealBeam(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.usePresidentialHealBeam;
    }

    public override string GetDescription()
    {
        return "Healing the President";
    }

    protected override GameEntity GetTarget()
    {
        // The target is the entity the room's random event registers under the ID "boss", and only
        // while it is alive.
        var dudes = entity.currentRoom.randomEvent.GetEntityByEventID("boss");
        if (!dudes.dead)
        {
            return dudes as GameEntity;
        }
        return null;
    }

    public override bool Process()
    {
        var success = base.Process();
        if (usingTool)
        {
            // Keeps facing the healed entity for as long as the beam is in use.
            entity.TurnTowards(targetEntity.transform.position);
        }
        return success;
    }
}

/*
 * 
 * AoE Fear
 * 
 */

public class EnemyAITask_UseAoeFear : GameEntityAITask_UseToolWhileFlying<EnemyAbility_AoeFear>
{
    public EnemyAITask_UseAoeFear(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.useAoeFear;
        // Not permanent, unlike the permanent flag the frontal attack base sets.
        permanentTask = false;
    }

    public override string GetDescription()
    {
        return "Causing fear";
    }
}

/*
 * 
 * Haunt Series
 * 
 */

public class EnemyAITask_FollowParentsTarget : DroneAITask_Follow
{
    /// <summary>
    /// Altitude, power and wobble are handed to the thruster on each SetThrusterParameters call.
    /// </summary>
    protected float altitude;
    protected float power;
    protected float wobbleMultiplier;


    public EnemyAITask_FollowParentsTarget(EntityAI ai)
        : base(ai, null)
    {
        taskType = EnemyAITask.followParentsTarget;
        thruster.TurnTowardsPosition(false);
        thruster.SetRotationParameters(0.25f, 1, 1);
        // The drone tries to stay between 0.25 and 0.75 from the target it follows.
        minDistance = .25f;
        maxDistance = .75f;
        ignoreIdleTimers = true;
        altitude = 1.25f;
        power = 0.15f;
        wobbleMultiplier = 0.5f;
    }

    public override string GetDescription()
    {
        return "Following parent's target";
    }

    public override bool Process()
    {
        // Does nothing and returns false while the owner has no target.
        if (drone.owner.target == null)
        {
            return false;
        }

        // Follows whatever the owner is currently targeting, updated every frame before the base
        // follow logic runs.
        targetEntity = drone.owner.target;
        return base.Process();
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(altitude);
        thruster.SetPower(power);
        // Keeps the drone from turning toward the followed position while flying.
        thruster.TurnTowardsPosition(false);
        thruster.SetWobbleMultiplier(wobbleMultiplier);
    }
}

/*
 * 
 * Chaotic Mass Tunneling
 * 
 */

public class EnemyAITask_UseChaoticMassTunneling : GameEntityAITask_UseToolWhileFlying<EnemyAbility_ChaoticMassTunneling>
{
    public EnemyAITask_UseChaoticMassTunneling(EntityAI ai)
        : base(ai)
    {
        taskType = EnemyAITask.useChaoticMassTunneling;
        // Not permanent, like the AoE fear task.
        permanentTask = false;
    }

    public override string GetDescription()
    {
        return "Teleporting";
    }
}
