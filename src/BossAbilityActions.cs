/*
 * Boss ability actions: grabbing, chewing and spitting out a target, spawning helper creatures and
 * eggs, laser and fist attacks, taunts, head regeneration, head smashing, spitting and a shield.
 * Each class sets its timing and targeting fields in its constructor, and the BossAbilityHandler
 * base reads them. The suction ability looks up the stop-suction and chew abilities on the boss
 * once, when it is built. It then hands its victim to one of them, depending on whether the victim
 * reached the mouth. Physics, damage and spawning mostly run only when NetworkManager reports no
 * client role, while animation triggers run on every peer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;

/// Hydra head absorb ability action
public class BossAbility_Suction : BossAbilityHandler {

    /// <summary>
    /// Keeps the SuckLoop do-while running. Use clears it, and so does the cancel that runs when
    /// the boss dies.
    /// </summary>
    private bool isSucking;
    /// <summary>
    /// Set by SuckLoop once the victim is within 0.5 units of the mouth. It decides whether
    /// StopUsing releases the victim through StopSuction or Use hands it to ChewAndSpit.
    /// </summary>
    private bool isChewing;
    private Transform mouth;
    /// <summary>
    /// The current victim. It is stored so StopUsing, Use and the cancel path can reach it after
    /// the boss's target changes, and the cancel path resets it to null.
    /// </summary>
    private GameEntity suckedEntity;
    private BossAbility_StopSuction stopSuction;
    private BossAbility_ChewAndSpit chewAction;

    /// <summary>
    /// Grabs a single hostile, non-mechanical target within 3.5 units, with a 10 second cooldown
    /// and a 2 second execution window.
    /// </summary>
    public BossAbility_Suction( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.suction;
        hasTarget = true;
        range = 3.5f;
        executionTime = 2.0f;
        stationaryTime = 0.5f;
        cooldownTime = 10.0f;
        isInterrutable = false;
        castBarVisible = false;
        // Set necessary members
        Boss b = parent as Boss;
        // When the parent is not a Boss, the mouth transform and both linked abilities stay null.
        if (b != null) {
            // The first fire spawn point serves as the mouth that SuckLoop pulls the victim toward
            // and measures its distance from.
            mouth = b.fireSpawnPoints[0].transform;
            stopSuction = b.GetAbility(BossAbility.stopSuction) as BossAbility_StopSuction;
            chewAction = b.GetAbility(BossAbility.chewAndSpit) as BossAbility_ChewAndSpit;
        }
        aiTaskID = 706;
        actionDescription = "Sucking";
    }

    public override bool CanBeUsedOn( GameEntity user, GameEntity target ) {
        // Mechanical entities, dead or incapacitated targets and friendly targets cannot be
        // grabbed.
        return !target.dead && !target.incapacitated && !user.IsFriendly(target) && !target.IsType(GameEntityType.mechanical);
    }

    /// <summary>
    /// Runs on every peer so the animation plays everywhere. The physics coroutine starts only on a
    /// non-client, so only one side moves the victim.
    /// </summary>
    public override void StartUsing( GameEntity user ) {
        base.StartUsing(user);
        // Reset here because Use and StopUsing read this flag left over from any earlier grab.
        isChewing = false;
        // Trigger the sucking animation
        if (user.entityAnimator != null) {
            user.entityAnimator.ForceIdleState( true );
            user.entityAnimator.TriggerSpecialAction( 1 );
        }
        // Do the actual sucking on the server
        GameEntity target = user.target as GameEntity;
        if (target != null) {
            // StopUsing and CancelSuckIfNecessary both set this back to false.
            target.ignoreBulkheads = true;
            suckedEntity = target;
            if (!NetworkManager.instance.isClient) {
                user.StartCoroutine(SuckLoop(user, suckedEntity));
            }
        }
    }

    /// <summary>
    /// Use also calls this, passing true. When the victim already reached the mouth, isChewing is
    /// set and the spit-out through StopSuction is skipped, so ChewAndSpit can take over.
    /// </summary>
    public override void StopUsing( GameEntity user, bool usedTool = false ) {
        base.StopUsing(user, usedTool);
        // Start ignoring bulkheads again
        if (suckedEntity != null) {
            suckedEntity.ignoreBulkheads = false;
        }
        // If the boss is not about to chew us, then spit us out
        if (!isChewing && !NetworkManager.instance.isClient) {
            stopSuction.Use(parentEntity, suckedEntity);
        }
    }

    /// <summary>
    /// StopUsing runs first, while isChewing still holds its value, so the spit-out check sees
    /// whether chewing was reached. Clearing isSucking afterwards ends SuckLoop on its next
    /// fixed-update check.
    /// </summary>
    public override void Use( GameEntity user, GameEntity target ) {
        base.Use(user, target);
        StopUsing(user, true);
        isSucking = false;
        // If chewing, continue with the action (use base stop using beforehand to prevent the spitting)
        nextAbilityAllowed = Time.time + 3.5f; // Used with the effect and combine with chew prompt time
        // Only the non-client side starts the chew, which in turn runs the damage and spit
        // physics.
        if (isChewing && !NetworkManager.instance.isClient) {
            chewAction.Use(user, suckedEntity);
        }
    }

    /// <summary>
    /// Launches the victim toward the boss, then steers its velocity toward the mouth on every
    /// fixed update. Once the victim is within 0.5 units, the loop flags chewing and zeroes
    /// executionEnds.
    /// </summary>
    private IEnumerator SuckLoop( GameEntity entity, GameEntity target ) {
        // Set the target inside the mouth
        Vector3 entityPosition = target.transform.position;
        // The victim goes to depth -5 with overrideDepth set. StopSuction, KeepInMouth or the
        // cancel path clears overrideDepth again.
        entityPosition.z = -5.0f;
        target.overrideDepth = true;
        target.transform.position = entityPosition;
        // Impede the target to move
        target.SetState(Entity.State.incapacitated, true);
        // Launch the yucky guy towards the boss's tongue
        float launchAngle = Random.Range(40.0f, 60.0f);
        // Example: at 50 degrees the unit vector is about (0.643, 0.766). Scaled by 6 and with 0.6
        // added to y, this gives a velocity of about (3.86, 5.20), a hop up and across.
        Vector3 direction = new Vector3(Mathf.Cos(Mathf.Deg2Rad * launchAngle), Mathf.Sin(Mathf.Deg2Rad * launchAngle));
        // When the boss is left of the victim, x is negated, so the launch always heads toward the
        // boss.
        if (entity.transform.position.x < target.transform.position.x) {
            direction.x = -direction.x;
        }
        float actualMultiplier = 2.0f;
        direction *= 3.0f * actualMultiplier;
        direction.y += 0.3f * actualMultiplier;
        target.SetVelocity(direction);
        // Start the actual sucking
        isSucking = true;
        // The victim flies freely for 0.3 s before the pull takes over its velocity.
        yield return new WaitForSeconds(0.3f);
        if (CancelSuckIfNecessary()) {
            yield break;
        }
        do {
            if (CancelSuckIfNecessary()) {
                yield break;
            }
            // Calculate the direction
            Vector3 dir = mouth.position - target.transform.position;
            dir.z = 0.0f;
            float distance = dir.magnitude;
            float maxDistance = 2.0f;
            // Suction is higher when victim is closer
            float suckingPower = Mathf.Lerp(0.5f, 2.0f, Mathf.Clamp((maxDistance - distance) / maxDistance, 0.0f, 1.0f));
            dir.Normalize();
            // Beyond 1 unit the vertical part is dropped, so distant victims are dragged only
            // sideways. Because y is zeroed after normalising, that pull is slower than
            // suckingPower.
            if (distance > 0.5f * maxDistance) {
                dir.y = 0.0f;
            }
            // Apply a force in the mouth direction using the target velocity (so bullets don't get sucked in)
            if (!target.rigidbody.isKinematic) {
                target.rigidbody.velocity = suckingPower * dir;
            }
            // The 0.5 threshold here matches the chew condition that StopUsing and Use check
            // through isChewing.
            if (distance < 0.5f) {
                executionEnds = 0.0f;
                isChewing = true;
                suckedEntity = target;
            }
            // Wait one frame to continue doing stuff
            yield return new WaitForFixedUpdate();
        } while (isSucking);
        // Get back to normal (chewing will take care of it later for the animation)
        yield break;
    }

    /// <summary>
    /// Cleanup happens only when the owning boss is dead. It then clears both flags, undoes the
    /// bulkhead, depth and incapacitated changes on the victim, and returns true so the calling
    /// coroutine exits.
    /// </summary>
    private bool CancelSuckIfNecessary( bool bruteForceCancel = false ) {
        if (!parentEntity.dead || bruteForceCancel) {
            return false;
        }
        isSucking = false;
        isChewing = false;
        // Get back to normal
        if (suckedEntity != null) {
            suckedEntity.ignoreBulkheads = false;
            suckedEntity.overrideDepth = false;
            suckedEntity.SetState(Entity.State.incapacitated, false);
            suckedEntity = null;
        }
        return true;
    }
}

/// Hydra head spit target ability action
public class BossAbility_StopSuction : BossAbilityHandler {

    /// <summary>
    /// Has no timing fields of its own. Suction's StopUsing calls it directly on the non-client
    /// side.
    /// </summary>
    public BossAbility_StopSuction( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.stopSuction;
        hasTarget = true;
    }

    /// <summary>
    /// Releases a victim that was never chewed. It clears the depth override, gives the victim a
    /// random floor offset in its current room and lifts the incapacitated state. Suction's
    /// StopUsing has already restored ignoreBulkheads.
    /// </summary>
    public override void Use( GameEntity user, GameEntity target ) {
        base.Use(user, target);
        user.entityAnimator.TriggerSpecialAction(4);
        if (target != null) {
            // Stop sucking thingy
            target.overrideDepth = false;
            target.floorOffset = target.currentRoom.CalculateRandomFloorOffset(target.transform.position);
            target.SetState(Entity.State.incapacitated, false);
        }
    }
}

/// Hydra head chew and spit action
public class BossAbility_ChewAndSpit : BossAbilityHandler {

    /// <summary>
    /// Keeps KeepInMouth running. Chew clears it just before the spit, and the cancel path clears
    /// it when the boss dies.
    /// </summary>
    private bool isChewing;
    /// <summary>
    /// Kept only so CancelChewIfNecessary can free the victim if the boss dies mid-chew.
    /// </summary>
    private GameEntity suckedEntity;
    private Transform mouth;

    public BossAbility_ChewAndSpit( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.chewAndSpit;
        hasTarget = true;
        // Set necessary members
        Boss b = parent as Boss;
        // The same first fire spawn point that Suction uses as the mouth.
        mouth = b.fireSpawnPoints[0].transform;
    }

    public override bool CanBeUsedOn( GameEntity user, GameEntity target ) {
        return !target.dead && !user.IsFriendly(target);
    }

    /// <summary>
    /// Chew runs on every peer for animation and timing. KeepInMouth, which drives the victim's
    /// velocity, runs only on the non-client side.
    /// </summary>
    public override void Use( GameEntity user, GameEntity target ) {
        base.Use(user, target);
        // Set the exposed entity to be released if the hydra dies
        suckedEntity = target;
        target.ignoreBulkheads = true;
        isChewing = true;
        // Trigger the chewing animation
        user.entityAnimator.TriggerSpecialAction(2);
        user.StartCoroutine(Chew(user, target));
        if (!NetworkManager.instance.isClient) {
            user.StartCoroutine(KeepInMouth(target));
        }
    }

    /// <summary>
    /// Holds boss and victim on idle AI tasks, puts the victim in the mouth and bites three times.
    /// It then spits the victim out and releases it in stages. The full timeline is about 0.2 + 0.3
    /// + 0.9 + 0.2 + 0.75 + 0.25 = 2.6 s, with a cancel check before each stage.
    /// </summary>
    private IEnumerator Chew( GameEntity boss, GameEntity target ) {
        // Make the boss wait for a bit
        EntityAITask idle1 = new EntityAITask_Idle(boss.ai, 0.0f);
        // The boss stays on this idle task until it is removed after the spit.
        boss.ai.AddTask(idle1, 100, true);
        // Make the target wait for a bit
        EntityAITask idle2 = new EntityAITask_Idle(target.ai, 0.0f);
        target.ai.AddTask(idle2, 100, true);
        yield return new WaitForSeconds(0.2f);
        if (CancelChewIfNecessary()) {
            yield break;
        }
        // Put in mouth before chewing
        Vector3 position = mouth.position;
        position.z = -1.0f;
        // The victim is placed at the mouth position at depth -1.
        target.SetPosition(position, true);
        if (target.rigidbody != null) {
            // Made non-kinematic so the velocity that KeepInMouth and the spit set actually moves
            // the body.
            target.rigidbody.isKinematic = false;
        }
        // Chew for reals, we want the blood to happen after a certain amount of time
        yield return new WaitForSeconds(0.3f);
        for (int i = 0; i < 3; i++) {
            if (CancelChewIfNecessary()) {
                yield break;
            }
            // Each bite deals 40 times the boss level in physical damage. At level 5 that is 200
            // per bite and 600 over the three bites.
            target.OnDamage(boss, null, 40.0f * boss.stats.level, DamageType.physical);
            yield return new WaitForSeconds(0.3f);
        }
        // Wait before spitting
        yield return new WaitForSeconds(0.2f);
        if (CancelChewIfNecessary()) {
            yield break;
        }
        // Clearing the flag before the spit ends KeepInMouth, which then restores the victim's
        // depth and floor offset.
        isChewing = false;
        // Throw the poor guy adrift again
        if (!NetworkManager.instance.isClient) {
            float launchAngle = Random.Range(20.0f, 30.0f);
            // Example: at 30 degrees the velocity is 7.5 * (0.866, 0.5), about (6.50, 3.75). It is
            // mirrored on x when the boss faces left, so the victim is spat out in front of the
            // boss.
            Vector3 direction = new Vector3(Mathf.Cos(Mathf.Deg2Rad * launchAngle), Mathf.Sin(Mathf.Deg2Rad * launchAngle));
            if (boss.IsFacingLeft()) {
                direction.x = -direction.x;
            }
            // Spit
            if (!target.rigidbody.isKinematic) {
                // Directly in front of the creature, makes a cleaner spit
                target.rigidbody.velocity = 7.5f * direction;
            }
        }
        // Stop idle
        boss.ai.RemoveTask(idle1);
        // Both idle tasks are removed only after the spit, so neither AI acts while the victim is
        // in the mouth.
        target.ai.RemoveTask(idle2);
        yield return new WaitForSeconds(0.75f);
        // The victim regains control 0.75 s after the spit, and bulkheads apply to it again 0.25 s
        // after that.
        target.SetState(Entity.State.incapacitated, false);
        yield return new WaitForSeconds(0.25f);
        target.ignoreBulkheads = false;
        yield break;
    }

    /// <summary>
    /// Steers the victim toward the mouth at a constant 2.5 units per second, once per frame, until
    /// chewing ends. It then restores the victim's depth, floor offset and collision state.
    /// </summary>
    private IEnumerator KeepInMouth( GameEntity target ) {
        do {
            if (CancelChewIfNecessary()) {
                yield break;
            }
            // Calculate the direction
            Vector3 dir = mouth.position - target.transform.position;
            dir.z = 0.0f;
            dir.Normalize();
            // isChewing is checked again here because Chew can clear it between frames.
            if (!target.rigidbody.isKinematic && isChewing) {
                target.rigidbody.velocity = 2.5f * dir;
            }
            yield return null;
        } while (isChewing);
        // Stop ignoring bulkheads
        Vector3 position = target.transform.position;
        target.overrideDepth = false;
        target.floorOffset = target.currentRoom.CalculateRandomFloorOffset(position);
        target.collisionEntity.ForceUpdate();
        yield break;
    }

    /// <summary>
    /// Acts only when the boss is dead. Compared with the suction cancel, it also clears every AI
    /// task on the victim, re-rolls the victim's floor offset and forces a collision update.
    /// </summary>
    private bool CancelChewIfNecessary() {
        if (!parentEntity.dead) {
            return false;
        }
        isChewing = false;
        if (suckedEntity != null) {
            suckedEntity.ai.RemoveAllTasks();
            suckedEntity.ignoreBulkheads = false;
            suckedEntity.overrideDepth = false;
            suckedEntity.SetState(Entity.State.incapacitated, false);
            suckedEntity.floorOffset = suckedEntity.currentRoom.CalculateRandomFloorOffset(suckedEntity.transform.position);
            suckedEntity.collisionEntity.ForceUpdate();
            suckedEntity = null;
        }
        return true;
    }
}

/// Base class for abilities that spawn sub-entities
public abstract class BossAbility_SpawnSubEntities : BossAbilityHandler {
    /// <summary>
    /// A transform set by each subclass from one of the boss's fire spawn points.
    /// </summary>
    protected Transform spawnPoint;
    protected GameObject subEntityPrefab;
    /// <summary>
    /// Recomputed on every CanBeUsed call from the current crew size, so Use compares against the
    /// last value computed there.
    /// </summary>
    protected int maxNumberOfEnemies;
    /// <summary>
    /// Live spawns. Death and merge events keep it current between the prunes in CanBeUsed.
    /// </summary>
    protected List<GameEntity> spawnedEnemies;
    /// <summary>
    /// The special-action index that StartUsing triggers. Each subclass sets its own.
    /// </summary>
    protected int animationTrigger;

    /// <summary>
    /// Each use fires three charges 0.3 s apart and then a 20 second cooldown starts.
    /// </summary>
    public BossAbility_SpawnSubEntities( GameEntity parent ) : base ( parent ) {
        hasTarget = false;
        range = 3.5f;
        executionTime = 0.2f;
        warmupCycle = 0.0f;
        chargeInterval = 0.3f;
        stationaryTime = 1.5f;
        cooldownTime = 20.0f;
        isInterrutable = false;
        castBarVisible = false;
        charges = 3;
        spawnedEnemies = new List<GameEntity>();
        aiTaskID = 700;
    }

    /// <summary>
    /// Drops dead or disabled spawns, then caps live spawns by crew size. Fewer than 4 crew allows
    /// 2, 4 or 5 allows 3, and 6 or more allows 4. For example, with 5 crew and 3 live spawns the
    /// ability is refused.
    /// </summary>
    public override bool CanBeUsed( Boss user ) {
        int crewMemberCount = MonoSingleton<LandingPartyHandler>.instance.crew.Count;
        spawnedEnemies.RemoveAll(e => e.disabled || e.dead);
        // Depending on how many crew members a player has with them, adapt the total number of spawns
        if (crewMemberCount < 4) {
            maxNumberOfEnemies = 2;
        } else if (crewMemberCount < 6) {
            maxNumberOfEnemies = 3;
        } else {
            maxNumberOfEnemies = 4;
        }
        return spawnedEnemies.Count < maxNumberOfEnemies;
    }

    public override void StartUsing( GameEntity user ) {
        base.StartUsing(user);
        if (user.entityAnimator != null) {
            user.entityAnimator.ForceIdleState( true );
            user.entityAnimator.TriggerSpecialAction(animationTrigger);
        }
    }

    public override void Use( GameEntity user ) {
        base.Use(user);
        // The cap is checked again per charge, so a charge that would go over the limit spawns
        // nothing but still uses up its charge.
        if (subEntityPrefab != null && !NetworkManager.instance.isClient && spawnedEnemies.Count < maxNumberOfEnemies) {
            SpawnSubEntity(user, subEntityPrefab, spawnPoint.transform.position);
        }
        StopUsing(user);
        warmupCycleEnds = Time.time + chargeInterval;
        // Example: after the first and second charges the next warmup is 0.3 s away. The third
        // resets the counter and sets the cooldown to 20 s from now.
        if ((++chargesUsed) >= charges) {
            chargesUsed = 0;
            cooldownEnds = Time.time + cooldownTime;
        }
    }

    /// <summary>
    /// Launches the new creature from 0.15 above the boss's weapon grip point. Loot, XP and aggro
    /// dropping are switched off for it, its death and merge events are hooked up, and it is added
    /// to the live list.
    /// </summary>
    private void SpawnSubEntity( GameEntity spawner, GameObject prefab, Vector3 spawnPosition ) {
        Room room = spawner.currentRoom;
        // Set the floor offset that doesn't make the new thing fall into bottomless pits
        float floorOffset = Random.Range(0.1f, room.floorBoundaries.height - 0.13f);
        // Set what is going to be the launch position
        Vector3 launchPosition = spawner.weaponGripPoint.transform.position;
        launchPosition.y += 0.15f;
        GameEntity enemy = SubEntity.SpawnSubEntity(prefab, room, launchPosition) as GameEntity;
        enemy.SetSpawnLootOnDeath(false);
        enemy.SetRewardsXpOnDeath(false);
        enemy.threat.SetAllowedToDropAggro(false);
        // Launch it!
        float launchAngle = Random.Range(60.0f, 75.0f);
        // Example: at 60 degrees, with a speed of 4.5, the velocity is about (2.25, 3.90),
        // mirrored on x when the boss faces left.
        Vector3 direction = new Vector3((spawner.IsFacingLeft()? -1.0f : 1.0f) * Mathf.Cos(Mathf.Deg2Rad * launchAngle), Mathf.Sin(Mathf.Deg2Rad * launchAngle));
        enemy.ignoreBulkheads = true;
        enemy.SetVelocity(4.5f * direction);
        // Without these handlers, dead or merged spawns would count against the cap until the next
        // CanBeUsed prune.
        enemy.OnEntityDeath += OnEntityDeath;
        EnemyMerger merger = enemy as EnemyMerger;
        if (merger != null) {
            merger.OnMerge += OnMerge;
        }
        spawnedEnemies.Add(enemy);
        PostSpawnStuff(enemy);
    }

    protected virtual void PostSpawnStuff( Entity enemy ) {}

    /// <summary>
    /// Contains guards against entities that are not tracked here.
    /// </summary>
    protected virtual void OnEntityDeath( Entity e, Entity killer ) {
        GameEntity enemy = e as GameEntity;
        if (spawnedEnemies.Contains(enemy)) {
            spawnedEnemies.Remove(enemy);
        }
    }

    /// <summary>
    /// A merged spawn is swapped for the merge result, and the result is added only once, so each
    /// merge ends with the result counted once.
    /// </summary>
    private void OnMerge( GameEntity entity, GameEntity result ) {
        if (spawnedEnemies.Contains(entity)) {
            spawnedEnemies.Remove(entity);
        }
        if (!spawnedEnemies.Contains(result)) {
            spawnedEnemies.Add(result);
        }
    }
}

/// Cowboy tumors spawn ability action
public class BossAbility_SpawnTumors : BossAbility_SpawnSubEntities {

    /// <summary>
    /// Needs the boss at two thirds of its health or less.
    /// </summary>
    public BossAbility_SpawnTumors( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.spawnTumors;
        actionDescription = "Spawning tumors";
        // Set necessary members
        Boss b = parent as Boss;
        spawnPoint = b != null? b.fireSpawnPoints[1].transform : b.transform;
        subEntityPrefab = EntityModelManager.instance.GetModel("glorious_tumor1");
        animationTrigger = 3;
        // Stationary time shrinks with the setting level. At level 3 or below it is 6. At level 4
        // it is 6 - 6 * 1 / 5 = 4.8, at level 5 it is 3.6, and at level 8 it reaches 0.
        stationaryTime = 6.0f - (6.0f * (Mathf.Max(0, (int)Singleton<SettingsManager>.instance.actualASSLevel - 3.0f)) / 5.0f);
    }

    public override bool CanBeUsed( Boss user ) {
        // Above 66% relative health this ability is refused, whatever the cap allows.
        if (parentEntity.actualStatics.relativeHealth > 0.66f) {
            return false;
        }
        if (IsInCooldown()) {
            return false;
        }
        return base.CanBeUsed (user);
    }

    /// <summary>
    /// Snaps the tumor to the second fire spawn point without changing its launch velocity, and
    /// re-enables bulkheads for it after one second.
    /// </summary>
    protected override void PostSpawnStuff( Entity enemy ) {
        GameEntity gEnemy = enemy as GameEntity;
        Boss b = parent as Boss;
        Vector3 position = b.fireSpawnPoints[1].transform.position;
        gEnemy.SetPosition(position, false);
        enemy.StartCoroutine(StopIgnoringBulkheads(enemy));
    }

    private IEnumerator StopIgnoringBulkheads( Entity enemy ) {
        yield return new WaitForSeconds(1.0f);
        enemy.ignoreBulkheads = false;
        yield break;
    }
}

/// Cowboy flies spawn ability action
public class BossAbility_SpawnTumorFlies : BossAbility_SpawnSubEntities {

    /// <summary>
    /// Needs the boss at one third of its health or less. The stationary time follows the same
    /// level formula as the tumor spawner.
    /// </summary>
    public BossAbility_SpawnTumorFlies( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.spawnTumorFlies;
        actionDescription = "Spawning tumor flies";
        // Set necessary members
        Boss b = parent as Boss;
        spawnPoint = b != null? b.fireSpawnPoints[2].transform : b.transform;
        subEntityPrefab = EntityModelManager.instance.GetModel("glorious_tumor_fly");
        animationTrigger = 5;
        stationaryTime = 6.0f - (6.0f * (Mathf.Max(0, (int)Singleton<SettingsManager>.instance.actualASSLevel - 3.0f)) / 5.0f);
    }

    public override bool CanBeUsed( Boss user ) {
        if (parentEntity.actualStatics.relativeHealth > 0.33f) {
            return false;
        }
        if (IsInCooldown()) {
            return false;
        }
        return base.CanBeUsed (user);
    }

    /// <summary>
    /// Places the fly at the third fire spawn point at depth -5, with a floor offset between 20%
    /// and 80% of the floor span there.
    /// </summary>
    protected override void PostSpawnStuff( Entity enemy ) {
        GameEntity gEnemy = enemy as GameEntity;
        // Set height (end up getting the same floor offset as the spawner)
        Boss b = parent as Boss;
        Vector3 position = b.fireSpawnPoints[2].transform.position;
        float floorMinY, floorMaxY;
        // The false argument is the same flag that SpawnSomeEggs passes as onPlatform.
        gEnemy.currentRoom.FloorBoundaries(position.x, position.y, false, out floorMinY, out floorMaxY);
        position.z = -5.0f;
        gEnemy.SetPosition(position, true);
        float floorOffset = Random.Range(0.2f, 0.8f) * (floorMaxY - floorMinY);
        gEnemy.floorOffset = floorOffset;
        gEnemy.targetFloorOffset = floorOffset;
    }

    /// <summary>
    /// Runs the base list removal first. It then clears the depth override and gives the dead fly a
    /// new random floor offset of 20% to 80% of the floor span where it died.
    /// </summary>
    protected override void OnEntityDeath( Entity e, Entity killer ) {
        base.OnEntityDeath(e, killer);
        GameEntity enemy = e as GameEntity;
        Vector3 position = enemy.transform.position;
        float floorMinY, floorMaxY;
        enemy.currentRoom.FloorBoundaries(position.x, position.y, false, out floorMinY, out floorMaxY);
        float floorOffset = Random.Range(0.2f, 0.8f) * (floorMaxY - floorMinY);
        enemy.overrideDepth = false;
        enemy.floorOffset = floorOffset;
        enemy.targetFloorOffset = floorOffset;
    }

}

/// Cowboy laser ability action
public class BossAbility_ChairLaser : BossAbilityHandler {

    /// <summary>
    /// The earliest time the next hit reaction may play. Each reaction pushes it 4 seconds ahead.
    /// </summary>
    private float nextAllowedHit;

    /// <summary>
    /// Fires two shots 0.2 s apart after a 0.78 s warmup. It also subscribes to the boss's damage
    /// event so hits on the boss can trigger a reaction animation.
    /// </summary>
    public BossAbility_ChairLaser( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.chairLaser;
        hasTarget = true;
        range = 2.5f;
        executionTime = 0.0f;
        warmupCycle = 0.78f;
        chargeInterval = 0.2f;
        stationaryTime = 2.0f;
        cooldownTime = 5.0f;
        isInterrutable = false;
        castBarVisible = false;
        charges = 2;
        aiTaskIDs = new int[] { 711 };
        actionDescription = "Attacking";
        parent.OnEntityDamage += OnEntityHit;
    }

    public override bool CanBeUsedOn( GameEntity user, GameEntity target ) {
        return !target.dead && !user.IsFriendly(target);
    }

    public override void WarmUp( GameEntity user ) {
        base.WarmUp(user);
        user.entityAnimator.ForceIdleState( true );
        user.entityAnimator.TriggerAttack();

    }

    public override void Use( GameEntity user, GameEntity target ) {
        base.Use(user, target);
        Vector3 shootOrigin = user.transform.position;
        // Set the origin depending on whether you shot from the first or second barrel
        Boss b = user as Boss;
        if (b != null) {
            // chargesUsed is read before the increment below, so the first shot comes from fire
            // spawn point 0 and the second from fire spawn point 1.
            shootOrigin = chargesUsed == 0? b.fireSpawnPoints[0].transform.position : b.fireSpawnPoints[1].transform.position;
        }
        if (!NetworkManager.instance.isClient) {
            // Spawn the weapon projectile in a non-network game or in the server/host during a network game
            Projectile projectile = Projectile.SpawnWeaponProjectile(user, user.weapon, shootOrigin);
            projectile.FireProjectile(user, target, user.weapon, 0.0f);
        }
        // Play sound
        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.president_chair_cannon_shot);
        StopUsing(user);
        warmupCycleEnds = Time.time + chargeInterval;
        if ((++chargesUsed) >= charges) {
            chargesUsed = 0;
            // After both shots, the cooldown is a random 3 to 5 seconds rather than cooldownTime.
            cooldownEnds = Time.time + Random.Range(3.0f, 5.0f);
        }
    }

    /// <summary>
    /// Reacts only while the boss is alive and in the aggro AI state. A reaction plays only if the
    /// animator is idling and at least 4 s have passed since the last one.
    /// </summary>
    private void OnEntityHit( Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage ) {
        if (parentEntity.ai.state != EntityAI.State.aggro || parentEntity.dead) {
            return;
        }
        if (parentEntity.entityAnimator != null) {
            float t = Time.time;
            // Show a single "taunt" action if the boss just got hurt
            if (t >= nextAllowedHit && parentEntity.entityAnimator.IsIdling()) {
                nextAllowedHit = t + 4.0f;
                parentEntity.entityAnimator.TriggerSpecialAction(2);
            }
        }
    }
}

/// Cowboy taunt ability action
public class BossAbility_Taunt : BossAbilityHandler {

    public BossAbility_Taunt( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.taunt;
        hasTarget = false;
        actionDescription = "Taunting";
    }

    /// <summary>
    /// Plays the taunt voice line on every call, and plays the special action only when an animator
    /// exists.
    /// </summary>
    public override void Use( GameEntity user ) {
        base.Use(user);
        user.SayLine("boss_taunt");
        if (user.entityAnimator != null) {
            user.entityAnimator.ForceIdleState( true );
            user.entityAnimator.TriggerSpecialAction(1);
        }
    }
}

/// Presidential fists ability action
public class BossAbility_PresidentialFists : BossAbilityHandler {

    /// <summary>
    /// A melee attack of two punches 0.65 s apart, after a 1.35 s warmup.
    /// </summary>
    public BossAbility_PresidentialFists( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.presidentialFists;
        hasTarget = true;
        range = 0.3f;
        executionTime = 0.0f;
        warmupCycle = 1.35f;
        chargeInterval = 0.65f;
        stationaryTime = 1.0f;
        cooldownTime = 1.0f;
        isInterrutable = false;
        castBarVisible = false;
        charges = 2;
        actionDescription = "Attacking";
    }

    public override bool CanBeUsedOn( GameEntity user, GameEntity target ) {
        return !target.dead && !user.IsFriendly(target);
    }

    public override void WarmUp( GameEntity user ) {
        base.WarmUp(user);
        // Forces the named idle2 state before the attack trigger, unlike the other abilities,
        // which call ForceIdleState.
        user.entityAnimator.ForceState("idle2");
        user.entityAnimator.TriggerAttack();
    }

    public override void Use( GameEntity user, GameEntity target ) {
        base.Use(user, target);
        // The 2D distance ignores depth, and the 1.1 factor allows some leeway beyond the
        // ability's reach. Damage is 50 times the boss level, so 200 at level 4, followed by a
        // knockback of 0.9.
        if (Vector2.Distance(user.transform.position, target.transform.position) < 1.1f * toolRange) {
            float baseDamage = 50.0f * user.stats.level;
            target.OnDamage(user, null, baseDamage, DamageType.physical);
            target.OnMeleeKnockback(user, null, 0.9f);
        }
        StopUsing(user);
        warmupCycleEnds = Time.time + chargeInterval;
        if ((++chargesUsed) >= charges) {
            chargesUsed = 0;
            cooldownEnds = Time.time + cooldownTime;
        }
    }
}

/// Hydra head regeneration ability action
public class BossAbility_RegenerateHead : BossAbilityHandler {

    public BossAbility_RegenerateHead( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.regenerateHead;
        hasTarget = true;
        actionDescription = "Regenerating head";
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        // Only dead hydra heads friendly to the user qualify.
        return target.dead && user.IsFriendly(target)  && target is BossHydraHead;
    }

    public override void Use( GameEntity user, GameEntity target ) {
        BossHydra hydra = user as BossHydra;
        BossHydraHead head = target as BossHydraHead;
        base.Use(user, target);
        // If either cast fails, no regeneration happens, although base.Use has already run.
        if (hydra != null && head != null) {
            hydra.RegenerateHead(head);
        }
    }
}

/// Hydra head smashing ability action
public class BossAbility_SmashHeads : BossAbilityHandler {

    private bool isSmashingHeads;
    /// <summary>
    /// Holds the seconds each head spends on the ground. At level 3 it is 6, at level 6 it is 5,
    /// and at level 0 it is 7.
    /// </summary>
    private float headOnGroundTime;
    /// <summary>
    /// Holds the seconds of pause after the last head is back up. At level 3 it is 0.5, at level 5
    /// it is 0, and above level 5 it goes negative, which shortens the final wait.
    /// </summary>
    private float idleTimeAfterHeadSmash;

    public BossAbility_SmashHeads( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.smashHeads;
        hasTarget = false;
        executionTime = 0.0f;
        isInterrutable = false;
        castBarVisible = false;
        actionDescription = "Smashing heads";
        aiTaskID = 717;
        headOnGroundTime = 6.0f - (1.0f/3.0f) * ((int)Singleton<SettingsManager>.instance.actualASSLevel - 3.0f);
        idleTimeAfterHeadSmash = 0.5f - 0.25f * ((int)Singleton<SettingsManager>.instance.actualASSLevel - 3.0f);
    }

    /// <summary>
    /// Exposes whether a smash sequence is still running. It stays true until the final wait in
    /// SmashHeadsInSequence ends.
    /// </summary>
    public bool smashingHeads {
        get{ return isSmashingHeads; }
    }

    public override void Use( GameEntity user ) {
        base.Use(user);
        BossHydra hydra = user as BossHydra;
        // Get head sequence
        List<HydraHead> sequence = new List<HydraHead>();
        // Relies on HydraHead values running contiguously from left to right.
        for (HydraHead head = HydraHead.left; head <= HydraHead.right; head++) {
            sequence.Add(head);
        }
        // Shuffle comes from the Extensions namespace and randomises the order in which the heads
        // are smashed.
        sequence.Shuffle();
        // Smash!
        isSmashingHeads = true;
        hydra.StartCoroutine(SmashHeadsInSequence(hydra, sequence));
    }

    /// <summary>
    /// Smashes each living head in turn, 1.5 s apart, and skips missing or dead heads without
    /// waiting. Because 1.5 s have already passed after the last smash, the final wait covers the
    /// rest of that head's ground time plus the idle time. At level 3 the flag clears 1.5 + 5 = 6.5
    /// s after the last smash.
    /// </summary>
    private IEnumerator SmashHeadsInSequence( BossHydra boss, List<HydraHead> sequence ) {
        for (int i = 0; i < sequence.Count; i++) {
            BossHydraHead head = boss.GetHead(sequence[i]);
            if (head == null || head.dead) {
                continue;
            }
            boss.SmashHead(head, headOnGroundTime);
            yield return new WaitForSeconds(1.5f);
        }
        yield return new WaitForSeconds(headOnGroundTime-1.5f + idleTimeAfterHeadSmash);
        isSmashingHeads = false;
        yield break;
    }
}

/// <summary>
/// Has one of the hydra's heads on the target's side spit at a distant enemy that does not already
/// carry the discharge debuff.
/// </summary>
public class BossAbility_CorrosiveSmegma : BossAbilityHandler {

    public BossAbility_CorrosiveSmegma( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.corrosiveSmegma;
        hasTarget = true;
        actionDescription = "Spitting";
    }

    public override bool CanBeUsedOn( GameEntity user, GameEntity target ) {
        // Can only use on valid targets that are not too close and are not poisoned by smegma already
        return !target.dead && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.xenoacidicDischarge)
            && Vector2.Distance(target.transform.position, user.transform.position) > 3.5f;
    }

    public override void Use( GameEntity user, GameEntity target ) {
        // The user is cast to BossHydra before base.Use, and that cast result is used without a
        // check for the head choice and the spit.
        BossHydra hydra = user as BossHydra;
        base.Use(user, target);
        // Choose the nearest sides to spit from
        HydraHead selectedHead;
        // Targets on the left get the left or left-middle head, and others get the right-middle or
        // right head, each with an even chance.
        if (hydra.IsToTheLeft(target)) {
            selectedHead = Utils.FlipCoin(0.5f)? HydraHead.left : HydraHead.leftMiddle;
        } else {
            selectedHead = Utils.FlipCoin(0.5f)? HydraHead.rightMiddle : HydraHead.right;
        }
        // Spit!
        hydra.Spit(hydra.GetHead(selectedHead), target);
    }
}

/// Spawn eggs ability action
public class BossAbility_SpawnEggs : BossAbilityHandler {

    /// <summary>
    /// Starts at 1 but is always replaced in the constructor.
    /// </summary>
    private int maxSpawnedEggs = 1;
    private List<Entity> eggs;

    public BossAbility_SpawnEggs( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.spawnEggs;
        hasTarget = false;
        aiTaskID = 719;
        actionDescription = "Spawning eggs";
        eggs = new List<Entity>();
        // Max eggs dependent on crew size
        int crewMemberCount = MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount;
        if (crewMemberCount <= 4) {
            maxSpawnedEggs = 2;
        } else if (crewMemberCount <= 6) {
            maxSpawnedEggs = 3;
        } else {
            maxSpawnedEggs = 4;
        }
        // Stationary time somewhat dependant on ASS level
        stationaryTime = -(1.5f + 0.25f * ((int)Singleton<SettingsManager>.instance.actualASSLevel - 3.0f));
    }

    public int maxEggs{
        get { return maxSpawnedEggs; }
    }

    /// <summary>
    /// Removes dead eggs before counting, so the count reflects only living eggs.
    /// </summary>
    public int GetSpawnedEggs() {
        eggs.RemoveAll( e => e.dead );
        return eggs.Count;
    }

    public override void Use( GameEntity user ) {
        base.Use(user);
        user.entityAnimator.TriggerSpecialAction(1);
        GameObject model = EntityModelManager.instance.GetModel("glorious_muna");
        if (model != null && !NetworkManager.instance.isClient) {
            // The animation plays on every peer, but eggs spawn only on the non-client side and
            // only if the egg model was found.
            user.StartCoroutine(SpawnSomeEggs(user, model));
        }
    }

    private IEnumerator SpawnSomeEggs( GameEntity spawner, GameObject eggPrefab ) {
        yield return new WaitForSeconds(0.2f);
        Room room = spawner.currentRoom;
        // Spawns at most two eggs per use and never more than the remaining room. For example,
        // with a cap of 3 and 2 living eggs it spawns 1. At or above the cap the count is zero or
        // negative and the loop does not run.
        int eggCount = Mathf.Min(2, maxSpawnedEggs - GetSpawnedEggs());
        // Calculate the spawning coordinates relative to the spawner entity and the room
        for (int i = 0; i < eggCount; i++) {
            float spawnX = spawner.transform.position.x + Random.Range(-1.0f, 1.0f);
            float spawnY = spawner.transform.position.y;
            float floorMinY, floorMaxY;
            // Example: with a floor span of 1.0 and a roll of 0.3, the egg sits 0.3 above the
            // floor height at a random x within 1 unit of the spawner.
            room.FloorBoundaries(spawnX, spawnY, spawner.onPlatform, out floorMinY, out floorMaxY);
            float floorOffset = Random.Range(0.1f, 0.5f) * (floorMaxY - floorMinY);
            Vector3 spawnPos = new Vector3(spawnX, room.FloorHeight(spawnX, spawnY, spawner.onPlatform)+floorOffset, 0.0f);
            // Spawn
            Entity egg = SubEntity.SpawnSubEntity(eggPrefab, room, spawnPos);
            if (egg != null) {
                // The position is set again after spawning, and the floor offset is stored so the
                // egg keeps the height it was spawned at.
                egg.transform.position = spawnPos;
                egg.floorOffset = floorOffset;
                eggs.Add(egg);
            }
        }
        yield break;
    }
}

/// Ultra DNA shield ability action
public class BossAbility_FrontalShield : BossAbilityHandler {

    /// <summary>
    /// Adds a boss shield status effect to the user itself and plays special action 3. The
    /// execution window is 5 seconds.
    /// </summary>
    public BossAbility_FrontalShield( GameEntity parent ) : base ( parent ) {
        bossAbility = BossAbility.frontalShield;
        hasTarget = false;
        executionTime = 5.0f;
        actionDescription = "Activating shield";
    }

    public override void Use( GameEntity user ) {
        base.Use(user);
        user.actualStatics.AddNewStatusEffect(new SE_BossShield(user, user));
        user.entityAnimator.TriggerSpecialAction(3);
    }
}
