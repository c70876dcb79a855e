using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;

/// <summary>
/// Queues the boss's abilities one after another with priority 10. Between two abilities it waits
/// for the previous one's execution and stationarity periods plus a fixed cooldown.
/// </summary>
public class BossAITask_UseAbilitiesInSequence : EntityAITask
{
    const float abilityCooldownTime = 2;    // A cooldown time that is added to the end of the executionPeriod of a Boss Ability

    Boss boss;
    BossAbilityHandler ability;
    bool usingAbility;
    bool turnTowardsTargetAfterUse;
    float ableToUseAbility;

    public BossAITask_UseAbilitiesInSequence(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossUseAbilities;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;
        // Starting at the current time makes the first pass take the ready branch, so the first
        // ability is queued at once and not after a cooldown.
        ableToUseAbility = Time.time;
    }

    public override string GetDescription()
    {
        return "Being a boss";
    }

    public override bool Process()
    {
        float t = Time.time;

        // Zero marks "just queued an ability". The next pass turns it into a real ready time, so
        // the wait counts from the frame after queueing. Example: executionPeriod 3 and
        // stationarityPeriod 1 give t + 2 + 3 + 1 = t + 6.
        if (ableToUseAbility == 0)
        {
            ableToUseAbility = t + abilityCooldownTime + (ability != null ? ability.executionPeriod + ability.stationarityPeriod : 0);
        }
        else if (t >= ableToUseAbility)
        {
            // The turn is done before the next ability is chosen, so the new ability starts facing
            // the target.
            if (turnTowardsTargetAfterUse && boss.target != null)
            {
                boss.TurnTowards(ai.entity.target);
                turnTowardsTargetAfterUse = false;
            }

            ability = boss.GetNextAbilityInSequence();
            if (ability != null)
            {
                boss.SetNextAbility(ability);
                var useAbilityTask = Utils.CreateAITask(ability.aiTask, boss.ai);
                boss.ai.AddTask(useAbilityTask, 10);
                // Resetting to zero is what sends the next Process call into the cooldown
                // calculation above, using the ability just chosen.
                ableToUseAbility = 0;

                // Only BossAITask_UseAbility carries a turnTowardsTarget flag. Any other task type
                // never turns the boss afterwards.
                turnTowardsTargetAfterUse = useAbilityTask is BossAITask_UseAbility ? ((BossAITask_UseAbility)useAbilityTask).turnTowardsTarget : false;
            }

            return true;
        }
        else
        {
            // This branch runs only while ableToUseAbility is a pending time, and that is set only
            // after an ability has been queued. So ability is non-null here unless the sequence
            // returned null on a later pass.
            if (ability.IsUsing() == false && boss.entityAnimator != null && boss.entityAnimator.IsIdling())
            {
                if (turnTowardsTargetAfterUse && boss.target != null)
                {
                    boss.TurnTowards(ai.entity.target);
                    turnTowardsTargetAfterUse = false;
                }
            }
        }

        return false;
    }
}

/// <summary>
/// Picks a random ability as soon as the previous one allows the next to start. Unlike the sequence
/// task, it adds no fixed cooldown.
/// </summary>
public class BossAITask_UseAbilitiesRandomly : EntityAITask
{
    Boss boss;
    BossAbilityHandler ability;
    bool usingAbility;
    bool turnTowardsTargetAfterUse;

    public BossAITask_UseAbilitiesRandomly(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossUseAbilitiesRandomly;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;
    }

    public override string GetDescription()
    {
        return "Being a boss";
    }

    public override bool Process()
    {
        // While the current ability blocks the next one, the only work done is turning toward the
        // target once the boss is idle. The false return leaves the task running without claiming
        // this frame.
        if(usingAbility && ability.CanProceedToNextAbility() == false)
        {
            if (ability.IsUsing() == false && boss.entityAnimator != null && boss.entityAnimator.IsIdling())
            {
                if (turnTowardsTargetAfterUse && boss.target != null)
                {
                    boss.TurnTowards(ai.entity.target);
                    turnTowardsTargetAfterUse = false;
                }
            }

            return false;
        }

        // Cleared before picking. If no random ability is available, the next pass picks again at
        // once rather than waiting.
        usingAbility = false;

        if (turnTowardsTargetAfterUse && boss.target != null)
        {
            boss.TurnTowards(ai.entity.target);
            turnTowardsTargetAfterUse = false;
        }

        ability = boss.GetRandomAbility();
        if (ability != null)
        {
            boss.SetNextAbility(ability);
            var useAbilityTask = Utils.CreateAITask(ability.aiTask, boss.ai);
            boss.ai.AddTask(useAbilityTask, 10);
            usingAbility = true;

            turnTowardsTargetAfterUse = useAbilityTask is BossAITask_UseAbility ? ((BossAITask_UseAbility)useAbilityTask).turnTowardsTarget : false;
        }

        return true;
    }
}

public class BossAITask_BuildUpShield : EntityAITask
{
    Boss boss;
    BossAbilityHandler shieldAbility;
    bool shieldActivated;
    float activationDone;

    public BossAITask_BuildUpShield(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossBuildUpShield;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;

        shieldAbility = boss.GetAbility(BossAbility.frontalShield);
        // A boss without a frontalShield ability drops the task, so Process never sees a null
        // shieldAbility.
        if(shieldAbility == null)
        {
            flaggedForDeletion = true;
            return;
        }
    }

    public override string GetDescription()
    {
        return "Activating shield";
    }

    public override bool Process()
    {
        if (shieldActivated == false)
        {
            float t = Time.time;

            // Zero means the shield has not been used yet. The ability is used only once, and
            // activation ends one executionPeriod later.
            if (activationDone == 0)
            {
                shieldAbility.Use(boss);
                activationDone = t + shieldAbility.executionPeriod;
            }

            if (t >= activationDone)
            {
                shieldActivated = true;
                activationDone = 0;
            }

            // Kept on every frame while the shield builds up, so idle rotation cannot turn the
            // shield away from its facing.
            boss.idleRotationDisabled = true;

            return true;
        }

        // After activation the task stops claiming frames but stays alive. That keeps the shield
        // effect until Destroy removes it.
        return false;
    }

    public override void Destroy()
    {
        base.Destroy();

        // The shield status effect is tied to this task's lifetime. Deleting the task strips the
        // shield.
        boss.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.bossShield);
    }
}

public class BossAITask_WalkForward : EntityAITask_Move
{
    public BossAITask_WalkForward(EntityAI ai) : base(ai,0,0)
    {
        taskType = BossAITask.bossWalkForward;
        ignoreIdleTimers = true;

        Vector3 forwardPos = ai.entity.transform.position;
        // Targets a point one unit ahead in the facing direction, so each task instance steps the
        // boss forward by one unit.
        forwardPos.x += ai.entity.IsFacingLeft() ? -1 : 1;
        SetTargetPosition(forwardPos);
    }

    public override string GetDescription()
    {
        return "Moving closer";
    }
}

public class BossAITask_ClawAttack : GameEntityAITask_UseToolOnTarget<BossAbility_MeleeClawAttack>
{
    public BossAITask_ClawAttack(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossClawAttack;
        ignoreAcceptableRange = true;
    }

    public override string GetDescription()
    {
        return "Attacking";
    }

    protected override GameEntity GetTarget()
    {
        Character target = null;
        float closestDistance = float.MaxValue;

        Vector3 myPos = entity.transform.position;

        // Only living, capable crew members standing in front of the boss are candidates. The
        // nearest of them by 2D distance wins.
        foreach (var ch in LandingPartyHandler.instance.crew)
        {
            if (!entity.IsInFront(ch))
                continue;

            if (ch.dead || ch.incapacitated)
                continue;

            float newDistance = Vector2.Distance(myPos, ch.transform.position);

            if (target == null || newDistance < closestDistance)
            {
                target = ch;
                closestDistance = newDistance;
            }
        }

        // If nobody qualifies in front, the attack falls back to the entity's current target,
        // which may be behind it or null.
        return target == null ? entity.target as GameEntity : target;
    }

    protected override void OnToolUsed()
    {
        base.OnToolUsed();
        // The task is flagged once the tool fires, so one claw attack is made per task instance.
        flaggedForDeletion = true;
    }

    protected override EntityAITask ProcessComplete()
    {
        base.ProcessComplete();

        // Cleared after the base completion so the task cannot be held open waiting for readiness.
        isNotReadyToComplete = false;

        return null;
    }
}

public class BossAITask_Suck : GameEntityAITask_UseToolOnTarget<BossAbility_Suction>
{
    public BossAITask_Suck(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossSuck;
        ignoreAcceptableRange = true;

        Boss boss = ai.entity as Boss;
        // A boss that may only move forward cannot back away by itself. If the target is inside
        // its suction range, it queues a backward move first. The threshold is 0.75 of toolRange,
        // matching the test in ShouldMoveBackwards.
        if(boss != null && boss.onlyMoveForward)
        {
            var t = GetTarget();
            if (t != null)
            {
                BossAITask_MoveBackwards.ShouldMoveBackwards(boss, t.transform.position, tool.toolRange);
            }
        }
    }

    public override string GetDescription()
    {
        return "Sucking";
    }

    protected override void OnToolUsed()
    {
        base.OnToolUsed();
        flaggedForDeletion = true;
    }

    protected override EntityAITask ProcessComplete()
    {
        base.ProcessComplete();

        isNotReadyToComplete = false;

        return null;
    }
}

public class BossAITask_SpawnTumors : BossAITask_UseAbility
{
    public BossAITask_SpawnTumors(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossSpawnTumors;

        Boss boss = ai.entity as Boss;

        if (boss != null)
        {
            var t = boss.target != null ? boss.target.transform.position : boss.transform.position;
            // Uses boss.nextAbility, so SetNextAbility must have been called before this task is
            // created, as the ability-choosing tasks do.
            BossAITask_MoveBackwards.ShouldMoveBackwards(boss, t, boss.nextAbility.toolRange);
        }
    }
}

public class BossAITask_MoveBackwards : EntityAITask_Move
{
    Boss boss;

    public BossAITask_MoveBackwards(EntityAI ai, Vector3 position) : base(ai, 0, 0)
    {
        boss = ai.entity as Boss;
        taskType = BossAITask.bossMoveBackwards;
        ignoreIdleTimers = true;

        if(boss == null)
        {
            flaggedForDeletion = true;
        }

        SetTargetPosition(position);
    }

    /// <summary>
    /// Always returns true so the backward move keeps the AI busy. Movement completion is left to
    /// the base move task.
    /// </summary>
    public override bool Process()
    {
        base.Process();
        return true;
    }

    /// <summary>
    /// Returns true and queues an idle of 1 second followed by a backward move, both at priority
    /// 10, but only for forward-only bosses. The target must be on the side the boss faces, within
    /// 0.75 of range, and the spot behind the boss must be outside the room.
    /// </summary>
    public static bool ShouldMoveBackwards(Boss boss, Vector3 target, float range)
    {
        if (boss.onlyMoveForward == false)
            return false;

        bool isFacingLeft = boss.IsFacingLeft();
        Vector3 myPosition = boss.transform.position;
        float distance = Mathf.Abs(target.x - myPosition.x);
        // Example: range 4 means only targets within 3 units on the facing side trigger the
        // retreat.
        if (boss.IsToTheLeft(target) != isFacingLeft || distance > 0.75f * range)
            return false;

        float backPosition = isFacingLeft ? myPosition.x - range - boss.stats.hitRadius : myPosition.x + range + boss.stats.hitRadius;
        Room room = boss.currentRoom;
        // If the point one range plus hitRadius behind the boss is still inside the room, no
        // retreat is queued.
        if (room.IsInRoom(new Vector3(backPosition, myPosition.y)))
            return false;

        // The retreat goal sits 0.8 of range from the target, on the far side from the facing
        // direction. With range 4 and facing left, that is target.x + 3.2. Y is set to zero.
        float taskPosition = isFacingLeft ? target.x + 0.8f * range : target.x - 0.8f * range;
        boss.ai.AddTask(new EntityAITask_Idle(boss.ai, 1), 10, false);
        boss.ai.AddTask(new BossAITask_MoveBackwards(boss.ai, new Vector3(taskPosition, 0)), 10, false);
        return true;
    }
}

public class BossAITask_SitInChair : EntityAITask
{
    public BossAITask_SitInChair(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossSitInChair;
    }

    public override string GetDescription()
    {
        return "Sitting";
    }

    public override bool Process()
    {
        Character leader = LandingPartyHandler.instance.leader;
        if(leader != null)
        {
            parentAI.entity.TurnTowards(leader.transform.position);
        }

        // Never completes by itself. It keeps facing the leader every frame until replaced.
        return true;
    }
}
public class BossAITask_StartHovering : EntityAITask_Hover
{
    public BossAITask_StartHovering(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossStartHover;
        // Lifting the floor offset before the thruster powers on gives the hover a starting
        // clearance.
        hoverEntity.floorOffset = 0.2f;      // To prepare for hovering
        thruster.SetAltitude(0.4f);
        // Aims one unit ahead in the facing direction so the takeoff drifts forward.
        thruster.SetTargetPosition(ai.entity.transform.position + new Vector3(hoverEntity.IsFacingLeft() ? -1 : 1, 0, 0));
        thruster.TogglePower(true);
    }

    public override bool Process()
    {
        bool shouldComplete = base.Process();

        Character leader = LandingPartyHandler.instance.leader;
        if (leader != null)
        {
            hoverEntity.TurnTowards(leader.transform.position);
        }

        return shouldComplete;
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(0.4f);
        thruster.SetPower(0.75f);
        // The boss faces the leader in Process, so the thruster must not turn it toward its
        // movement target.
        thruster.TurnTowardsPosition(false);
    }
}
public class BossAITask_ChairAttack : GameEntityAITask_UseToolWhileFlying<BossAbility_ChairLaser>
{
    public BossAITask_ChairAttack(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossChairAttack;
        thruster.TogglePower(true);
        hoverEntity.overrideDepth = false;
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(0.6f);
        thruster.SetPower(0.5f);
        thruster.TurnTowardsPosition(false);
    }

    public override string GetDescription()
    {
        return "Attacking";
    }
}
public class BossAITask_HoverAndTauntEverySoOften : EntityAITask_Hover
{
    Boss boss;
    BossAbilityHandler taunt;
    float moveToNextPosition;
    float tauntTimer;
    Vector3 targetPosition;
    float targetAltitude;

    public BossAITask_HoverAndTauntEverySoOften(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossHoverAndTaunt;
        thruster.TogglePower(true);
        boss = hoverEntity as Boss;
        if (boss == null)
        {
            flaggedForDeletion = true;
            return;
        }

        taunt = boss.GetAbility(BossAbility.taunt);
        if (taunt == null)
        {
            flaggedForDeletion = true;
            return;
        }

        GetNewRandomPositionInsideRoom();
    }

    public override string GetDescription()
    {
        return "Hovering";
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(targetAltitude);
        thruster.SetWobbleMultiplier(1);
    }

    public override bool Process()
    {
        base.Process();

        if (boss.usingTool)
        {
            // While a tool is in use, the next move is pushed at least one second past now, so a
            // reposition never interrupts an attack.
            moveToNextPosition = Mathf.Max(moveToNextPosition, Time.time + 1);
            return false;
        }

        float t = Time.time;

        if (t < tauntTimer)
        {
            if(boss.target != null)
            {
                boss.TurnTowards(boss.target);
            }
            return true;
        }

        if (t < moveToNextPosition)
            return false;

        thruster.SetTargetPosition(targetPosition);
        thruster.SetAltitude(targetAltitude);

        boss.TurnTowards(targetPosition);

        // When within 0.2 units horizontally, the boss stops over its current spot and taunts. It
        // faces its target for 2 seconds, then draws a new destination.
        if (Mathf.Abs(targetPosition.x - boss.transform.position.x) < 0.2f)
        {
            thruster.SetTargetPosition(boss.transform.position);
            taunt.Use(boss);
            tauntTimer = t + 2;
            GetNewRandomPositionInsideRoom();
        }

        return true;
    }

    void GetNewRandomPositionInsideRoom()
    {
        // Each destination is held for 15 to 20 seconds before the boss travels to it.
        moveToNextPosition = Time.time + Random.Range(15f, 20f);
        Room room = boss.currentRoom;
        float thicknessOfWalls = room.thicknessOfWalls;
        // X is kept two wall thicknesses in from the left boundary and three in from the right
        // one. Y is zero, because height comes from the 0.3 to 0.5 altitude.
        targetPosition = new Vector3(Random.Range(room.boundaries.x + 2 * thicknessOfWalls, room.boundaries.x + room.boundaries.width - 3 * thicknessOfWalls), 0);
        targetAltitude = Random.Range(0.3f, 0.5f);
    }
}

public class BossAITask_CrashLand : EntityAITask_Hover
{
    Boss boss;
    float killThrusterTimer;
    bool touchedFloorCollider;

    public BossAITask_CrashLand(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossCrashLand;

        boss = ai.entity as Boss;
        if(boss == null)
        {
            flaggedForDeletion = true;
            return;
        }

        thruster.SetTargetPosition(boss.transform.position);
        thruster.SetAltitude(0.5f);
        thruster.TogglePower(true);

        // The boss is invincible through the crash. BossAITask_RipShirt later clears this on the
        // boss it runs on.
        boss.SetInvincible(true);

        // For 1.8 seconds the thruster keeps the boss up. Floor touches before that are ignored,
        // so the landing counts only after power is cut.
        killThrusterTimer = Time.time + 1.8f;

        if (boss.entityAnimator != null)
        {
            boss.entityAnimator.ForceIdleState(true);
            boss.entityAnimator.TriggerSpecialAction((int)AnimationTrigger.special3);
        }

        // Only the host listens for the floor collider, so only the host starts the next stage. On
        // clients this task never calls BeginNextStage.
        if (!(NetworkManager.instance.isClient))
            boss.collisionEntity.OnTouchFloorCollider += OnTouchFloorCollider;
    }

    public override bool Process()
    {
        float t = Time.time;
        if (t >= killThrusterTimer)
        {
            if (thruster.activated)
                thruster.TogglePower(false);

            // The next stage starts only once both conditions hold: the timer has passed and a
            // floor touch was recorded afterwards.
            if (touchedFloorCollider)
                BeginNextStage();
        }

        return true;
    }

    void OnTouchFloorCollider(bool collision)
    {
        if (!collision)
            return;

        if (Time.time < killThrusterTimer)
            return;

        touchedFloorCollider = true;
    }

    void BeginNextStage()
    {
        // Loot and XP are turned off before Kill, so the first form's death gives no rewards. The
        // second form has them turned back on.
        boss.SetSpawnLootOnDeath(false);
        boss.SetRewardsXpOnDeath(false);
        // Relative health is read before Kill, so the second form starts at the first form's
        // remaining fraction.
        float health = boss.actualStatics.relativeHealth;
        boss.Kill(boss);
        // Re-enabled after Kill so the wreck keeps animating. This assumes entityAnimator exists
        // here, unlike the null check in the constructor.
        boss.entityAnimator.entityAnimator.enabled = true;
        MonoSingleton<ExplosionHandler>.instance.CreateExplosion(boss, boss.transform.position, ExplosionDamageSpot.feet, ExplosionType.explosionGround1, 0, 0, DamageType.physical, 2f, 0.075f, false, false, false);

        var newBoss = boss.currentRoom.randomEvent.GetEntityByEventID("boss2");
        var b = newBoss as Boss;
        if(b != null)
        {
            b.ActuallyActivate();
            b.floorOffset = boss.floorOffset;
            b.SetPosition(boss.transform.position, false);
            b.SetSpawnLootOnDeath(true);
            b.SetRewardsXpOnDeath(true);
            b.RemoveType(GameEntityType.subEntity);
            b.SetHealth(health);
            b.ai.AddTask(new EntityAITask_Idle(b.ai, 1.5f), 100, true);
            // The event ID moves to the new boss, so room event logic follows the second form.
            boss.spawnRoom.TransferEntityEventID(boss.eventID, b);
            b.SayLine("president_crash_chair");
            Room room = boss.currentRoom;
            // The closure captures room rather than boss, because boss refers to the dead first
            // form three seconds later.
            Utils.ExecuteAfter(() =>
            {
                var sammy = (GameEntity)room.randomEvent.GetEntityByEventID("sammy");
                if(sammy != null)
                {
                    EnemyAbility_SammySleep gutAbility = sammy.GetToolUsage<EnemyAbility_SammySleep>();
                    if (gutAbility != null)
                    {
                        gutAbility.Use(sammy);
                        sammy.ai.AddTask(new EntityAITask_Idle(sammy.ai, 3), 100, true);
                    }
                }
            }, 3);
        }
    }
}

public class BossAITask_RipShirt : EntityAITask_Idle
{
    GameEntity boss;

    public BossAITask_RipShirt(EntityAI ai) : base(ai, 4)
    {
        taskType = BossAITask.bossRipShirt;
        boss = ai.entity as GameEntity;
    }

    public override void OnActivate()
    {
        // Only the host uses the rip-shirt action.
        if (!NetworkManager.instance.isClient)
        {
            EntityAction_RipShirt ripShirt = boss.GetToolUsage<EntityAction_RipShirt>();
            if (ripShirt != null)
            {
                ripShirt.Use(boss);
            }
        }
    }

    protected override EntityAITask ProcessComplete()
    {
        // Invincibility ends when the 4-second idle completes. This pairs with SetInvincible(true)
        // in BossAITask_CrashLand.
        boss.SetInvincible(false);

        return null;
    }
}
public class BossAITask_PresidentialTaunts : EntityAITask
{
    Boss boss;

    float nextTauntTimer;

    public BossAITask_PresidentialTaunts(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossUsePresidentialWeapons;
        nextTauntTimer = Time.time + Random.Range(7f, 15f);

        boss = ai.entity as Boss;
        if (boss == null)
        {
            flaggedForDeletion = true;
            return;
        }
    }

    public override string GetDescription()
    {
        return "Taunting";
    }

    public override bool Process()
    {
        float t = Time.time;

        if (t >= nextTauntTimer)
        {
            // A null stage gives the normal taunt and the "rip_shirt" stage gives the shirtless
            // one. Any other stage stays silent, but the timer still reschedules.
            if (boss.stage == null)
            {
                boss.SayLine("presidential_taunt");
            }
            else if (boss.stage.name == "rip_shirt")
            {
                boss.SayLine("presidential_shirtless_taunt");
            }
            nextTauntTimer = t + UnityEngine.Random.Range(7f, 15f);
        }

        // Always returns false, so taunting runs alongside other tasks and never takes over the
        // frame.
        return false;
    }
}
public class BossAITask_FistTarget : GameEntityAITask_UseToolOnTarget<BossAbility_PresidentialFists>
{
    public BossAITask_FistTarget(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossFistAttack;
    }

    public override string GetDescription()
    {
        return "Attacking";
    }

    protected override GameEntity GetTarget()
    {
        // Picks a random valid threat target, not the most threatening one. GetRandom on an empty
        // list decides whether the target can be null.
        List<Entity> potentialTargets = 
            entity.threat.GetEntities(e => CanUseToolOn(e as GameEntity));

        return potentialTargets.GetRandom() as GameEntity;
    }

    public override bool Process()
    {
        bool shouldComplete = base.Process();

        if(usingTool)
        {
            if (targetEntity != null)
                entity.TurnTowards(targetEntity.transform.position);
        }

        return shouldComplete;
    }
}
public class BossAITask_SmashHeads : EntityAITask
{
    BossHydra boss;
    BossAbility_SmashHeads ability;

    bool abilityUsed;

    public BossAITask_SmashHeads(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossHydraSmashHeads;
        boss = ai.entity as BossHydra;

        // GetToolUsage is called before the null check, so a non-hydra entity would fail here
        // rather than be flagged.
        ability = boss.GetToolUsage<BossAbility_SmashHeads>();
        if(boss == null || ability == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription()
    {
        return "Smashing heads";
    }

    public override bool Process()
    {
        if(!abilityUsed)
        {
            ability.Use(boss);
            abilityUsed = true;
        }

        // Completes once the ability reports it has stopped smashing. That can happen on the same
        // frame as use if smashingHeads is not yet set.
        if(abilityUsed && !ability.smashingHeads)
        {
            Complete();
        }

        return true;
    }
}

public class BossAITask_SpitCorrosiveSmegma : EntityAITask
{
    BossHydra boss;
    BossAbility_CorrosiveSmegma ability;

    bool abilityUsed;
    float cooldownTimer;

    public BossAITask_SpitCorrosiveSmegma(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossHydraSpitSmegma;
        boss = ai.entity as BossHydra;

        ability = boss.GetToolUsage<BossAbility_CorrosiveSmegma>();
        if (boss == null || ability == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription()
    {
        return "Spitting";
    }

    public override bool Process()
    {
        float t = Time.time;
        // After each spit there is a 2-second wait that holds the frame. The task never completes
        // by itself.
        if (abilityUsed)
        {
            if (t > cooldownTimer)
            {
                abilityUsed = false;
                cooldownTimer = 0;
            }
            return true;
        }

        if (!abilityUsed)
        {
            var targetedEntity = FindEscapingEntity();

            if (targetedEntity != null)
            {
                ability.Use(boss, targetedEntity);
                abilityUsed = true;
                cooldownTimer = t + 2;  // 2 seconds cooldown
                return true;
            }
        }

        return false;
    }

    GameEntity FindEscapingEntity()
    {
        Vector3 myPosition = boss.transform.position;
        // Targets living entities more than 3.5 units away that are not already under the acid
        // debuff, choosing the most threatening of them. Without a match, Process returns false.
        System.Predicate<Entity> p = e => e.dead == false &&
                                   !((GameEntity)e).actualStatics.HasDebuffOfType(StatusEffectType.xenoacidicDischarge) &&
                                   Vector2.Distance(myPosition, e.transform.position) > 3.5f;
        float distance;
        return boss.threat.GetMostThreateningEntityMatching(p, out distance) as GameEntity;
    }
}

public class BossAITask_SpawnSomeEggs : EntityAITask
{
    const float cooldown = 1.5f;

    Boss boss;
    BossAbility_SpawnEggs ability;

    int spawnBatches;
    int numberOfBatchesSpawned;
    float cooldownTimer;
    bool abilityUsed;

    public BossAITask_SpawnSomeEggs(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossHydraSpawnEggs;
        boss = ai.entity as Boss;
        ability = boss.GetToolUsage<BossAbility_SpawnEggs>();
        // Random.Range with int bounds excludes the upper one, so 1 to 3 batches are made.
        spawnBatches = Random.Range(1, 4);
        numberOfBatchesSpawned = 0;
        if(boss == null || ability == null)
        {
            flaggedForDeletion = true;
            return;
        }
        // Tasks created while the egg cap is already reached are dropped at once.
        if(ability.GetSpawnedEggs() >= ability.maxEggs)
        {
            flaggedForDeletion = true;
            return;
        }
    }

    public override string GetDescription()
    {
        return "Spawning eggs";
    }

    public override bool Process()
    {
        float t = Time.time;
        if(abilityUsed)
        {
            if (t > cooldownTimer)
            {
                // Completion is checked only after the cooldown following the last batch. Three
                // batches therefore take about 4.5 seconds or more.
                if(numberOfBatchesSpawned >= spawnBatches)
                {
                    Complete();
                }

                abilityUsed = false;
                cooldownTimer = 0;
            }

            return true;
        }

        if(!abilityUsed)
        {
            // The cap is checked again before each batch, because eggs can reach it between
            // batches.
            if (ability.GetSpawnedEggs() >= ability.maxEggs)
            {
                Complete();
                return true;
            }

            ability.Use(boss);
            abilityUsed = true;
            numberOfBatchesSpawned++;
            cooldownTimer = t + cooldown;
        }

        return true;
    }
}
public class BossAITask_EntropyStartFight : EntityAITask
{
    Boss boss;
    float executionEnds;

    public BossAITask_EntropyStartFight(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossEntropyStartFight;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;
    }

    public override string GetDescription()
    {
        return "Being a boss";
    }

    public override bool Process()
    {
        float t = Time.time;
        if (executionEnds == 0)
        {
            BossAbilityHandler glitchAbility = boss.GetAbility(BossAbility.randomizeEntropyDebuffs);
            if (glitchAbility != null)
            {
                boss.SetNextAbility(glitchAbility);
                var useAbilityTask = Utils.CreateAITask(glitchAbility.aiTask, boss.ai);
                boss.ai.AddTask(useAbilityTask, 10);
            }

            // A zero executionEnds means not started. The glitch ability is queued once, then the
            // task holds for 5 seconds whether or not that ability exists.
            executionEnds = t + 5;
            return true;
        }
        else if(t < executionEnds)
        {
            return true;
        }

        Complete();
        return false;
    }
}

public class BossAITask_EntropyAbilitySequence : EntityAITask
{
    const float AbilityCooldownTime = 1f;    // A cooldown time that is added to the end of the executionPeriod of a Boss Ability

    Boss boss;
    BossAbilityHandler ability;
    BossAbilityHandler previousAbility;
    bool usingAbility;
    float ableToUseAbility;

    int previousAbilityStreak;

    public BossAITask_EntropyAbilitySequence(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossEntropyUseAbilitySequence;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;
        ableToUseAbility = Time.time;
    }

    public override string GetDescription()
    {
        return "Being a boss";
    }

    BossAbilityHandler GetNextAbility()
    {
        BossAbilityHandler nextAbility = null;

        // glitchFist is used every other time. After a glitchFist, a random ability is picked.
        if (previousAbility == null || previousAbility.ability != BossAbility.glitchFist)
        {
            nextAbility = boss.GetAbility(BossAbility.glitchFist);
        }
        else
        {
            // After a streak of 3, alwaysNewRandomAbility is set. That presumably keeps
            // GetRandomAbility from repeating, but this rests on Boss code, not on this task.
            if(previousAbilityStreak >= 3)
            {
                boss.alwaysNewRandomAbility = true;
                nextAbility = boss.GetRandomAbility();
            }
            else
            {
                boss.alwaysNewRandomAbility = false;
                nextAbility = boss.GetRandomAbility();
            }
        }

        return nextAbility;
    }

    public override bool Process()
    {
        float t = Time.time;

        // Uses the same zero-means-just-queued scheme as the sequence task, but with a one-second
        // cooldown.
        if (ableToUseAbility == 0)
        {
            ableToUseAbility = t + AbilityCooldownTime + (ability != null ? ability.executionPeriod + ability.stationarityPeriod : 0);
        }
        else if (t >= ableToUseAbility)
        {
            ability = GetNextAbility();
            if (ability != null)
            {
                boss.SetNextAbility(ability);
                var useAbilityTask = Utils.CreateAITask(ability.aiTask, boss.ai);
                boss.ai.AddTask(useAbilityTask, 10);
                ableToUseAbility = 0;
                // The streak counts back-to-back uses of the same handler. A change resets it to
                // 1.
                if (ability == previousAbility)
                {
                    previousAbilityStreak++;
                }
                else
                    previousAbilityStreak = 1;
                previousAbility = ability;
            }

            return true;
        }

        return false;
    }
}

public class BossAITask_ControlTurbulences : EntityAITask
{
    BossAbility_RagingTurbulences turbulenceAbility;

    public BossAITask_ControlTurbulences(EntityAI ai, BossAbility_RagingTurbulences turbulences) : base(ai)
    {
        taskType = BossAITask.bossEntropyStartFight;
        ignoreIdleTimers = true;
        turbulenceAbility = turbulences;
    }

    public override string GetDescription()
    {
        return "Controlling turbulences";
    }

    public override bool Process()
    {
        // Waits until no turbulences are active, then uses the ability once and completes.
        if (turbulenceAbility != null && !turbulenceAbility.hasActiveTurbulences)
        {
            turbulenceAbility.Use((GameEntity)ai.entity);
            turbulenceAbility = null;
            Complete();
        }
        return true;
    }
}

public class BossAITask_TentacleSlap : EntityAITask
{
    const float slapCooldown = 5f;

    Boss boss;
    Dictionary<GameEntity, float> slappedTargets;
    float nextCheck;

    public BossAITask_TentacleSlap(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossSlapTentacle;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;
        slappedTargets = new Dictionary<GameEntity, float>();
        // The first check is 5 seconds after creation, and later ones run every 0.5 seconds.
        nextCheck = Time.time + 5;
    }

    public override string GetDescription()
    {
        return "Being a boss";
    }

    public override bool Process()
    {
        float t = Time.time;
        if(t < nextCheck)
        {
            return false;
        }

        boss.currentRoom.ForEachEntity(TestEntityForTentacleSlap);
        nextCheck = t + 0.5f;

        return false;
    }

    void TestEntityForTentacleSlap(Entity ent)
    {
        // The cast is used without a null check, so every entity in the room is expected to be a
        // GameEntity.
        GameEntity e = ent as GameEntity;
        if (e.dead || e.disabled || e.isNPC || boss.IsFriendly(e))
            return;

        Vector3 myPosition = boss.transform.position;
        Vector3 entPosition = e.transform.position;

        // Only entities at least 1.65 units away are slapped. Close ones are left to other
        // attacks.
        if (Vector2.Distance(myPosition, entPosition) < 1.65f)
            return;

        float t = Time.time;

        // Each entity can be slapped at most once per 5 seconds. The cooldown is stamped when the
        // slap is scheduled, not when it lands.
        if (slappedTargets.ContainsKey(e))
        {
            if (t < slappedTargets[e])
            {
                return;
            }
            else
                slappedTargets[e] = t + slapCooldown;
        }
        else
            slappedTargets.Add(e, t + slapCooldown);

        // A random delay of 0 to 0.5 seconds staggers slaps that start in the same check. The
        // tentacle appears where the entity stood at check time.
        boss.StartCoroutine(SlapTentacleWithDelay(e, entPosition, Random.Range(0, slapCooldown/10)));
    }

    IEnumerator SlapTentacleWithDelay(GameEntity entity, Vector3 tentaclePosition, float delay)
    {
        yield return new WaitForSeconds(delay);

        var tentacle = Trap.Create("trap_tentacle", boss.stats.level, ItemQuality.legendary, tentaclePosition, boss, false) as TrapTentacle;

        if (tentacle != null)
        {
            tentacle.ThrowEntityTowards(entity, boss);
        }

        yield break;
    }
}

public class BossAITask_GetReadyForFight : EntityAITask_Idle
{
    public BossAITask_GetReadyForFight(EntityAI ai) : base(ai, 1f)
    {
        taskType = BossAITask.bossGetReadyForFight;
        ignoreIdleTimers = true;
        ((GameEntity)ai.entity).idleRotationDisabled = true;
    }

    public override string GetDescription()
    {
        return "Getting ready";
    }
}

public class BossAITask_GetEvenReadierForFight : EntityAITask_Idle
{
    public BossAITask_GetEvenReadierForFight(EntityAI ai) : base(ai, 5f)
    {
        taskType = BossAITask.bossGetEvenReadierForFight;
        ignoreIdleTimers = true;
        ((GameEntity)ai.entity).idleRotationDisabled = true;
    }

    public override string GetDescription()
    {
        return "Getting ready";
    }
}

public class BossAITask_RotateTeslaCoils : EntityAITask
{
    Boss boss;
    BossAbility_RotateTeslaCoils rotateAbility;

    public BossAITask_RotateTeslaCoils(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossRotateTeslaCoils;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;

        rotateAbility = boss.GetToolUsage<BossAbility_RotateTeslaCoils>();
    }

    public override string GetDescription()
    {
        return "Rotating tesla coils";
    }

    public override bool Process()
    {
        // Uses the ability whenever it is off cooldown. Returning false lets other tasks run
        // meanwhile.
        if(!rotateAbility.IsInCooldown())
        {
            rotateAbility.Use(boss);
        }

        return false;
    }
}
