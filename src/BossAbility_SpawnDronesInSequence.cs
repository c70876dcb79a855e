/*
 * A BossDroneHive ability that releases a batch of drones from the hive's spawn positions, with
 * the batch size set by crew count and boss health. The drone count is taken after dead or
 * disabled entries are pruned, so only live drones take up slots. Carrier drones bring a rider,
 * which is tracked in a second list and capped at half the crew. SetMode links the two tool modes
 * to the hive's special state 1 and exhausted flag, and the boss's death kills the drones that are
 * still alive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Extensions;

public class BossAbility_SpawnDronesInSequence : BossAbilityHandler
{
    public const byte ToolModeUnableToSpawn = 0;
    public const byte ToolModeSpawning = 1;

    private BossDroneHive droneHive;
    /// <summary>
    /// Drones spawned by this ability; entries are pruned only when GetSpawnedDrones counts them.
    /// </summary>
    private List<Entity> drones;
    /// <summary>
    /// Riders of spawned carrier drones, counted against GetMaxNumberOfDroppedEnemies.
    /// </summary>
    private List<Entity> droppedEnemies;

    public BossAbility_SpawnDronesInSequence(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.spawnDronesInSequence;
        hasTarget = false;
        castBarVisible = false;
        cooldownTime = 10.0f;
        stationaryTime = 5.0f;
        actionDescription = "Spawning drones";
        aiTaskIDs = new int[] { 727 };

        drones = new List<Entity>();
        droppedEnemies = new List<Entity>();

        droneHive = parentEntity as BossDroneHive;
        parentEntity.OnEntityDeath += OnBossDeath;

        toolModeList.Add(ToolModeUnableToSpawn);
        toolModeList.Add(ToolModeSpawning);
    }

    public override bool CanBeUsed(Boss user)
    {
        if (IsInCooldown()) { return false; }

        // Only spawn when we're below the maximum number of drones
        return GetSpawnedDrones() < GetMaxNumberOfDrones();
    }

    public int GetSpawnedDrones()
    {
        // Dead or disabled drones are dropped from the list here, so each count also cleans the
        // list.
        drones.RemoveAll(e => { return e.dead || e.disabled; });
        return drones.Count;
    }

    int GetMaxNumberOfDrones()
    {
        int x = 0;

        int crewCount = MonoSingleton<LandingPartyHandler>.instance.crew.Count;
        // Crew bonus: 7 or more crew add 2, 4 to 6 add 1, and fewer add nothing.
        if (crewCount >= 7) {
            x = 2;
        }
        else if (crewCount >= 4) {
            x = 1;
        }

        float relHeatlh = parentEntity.actualStatics.relativeHealth;
        // Lower boss health allows more drones. With 5 crew the cap is 3 at 0.66 or above, 4 from
        // 0.33, and 5 below that.
        if (relHeatlh >= 0.66f) {
            return 2 + x;
        }
        else if (relHeatlh >= 0.33f) {
            return 3 + x;
        }

        return 4 + x;
    }

    int GetDroppedEnemies()
    {
        droppedEnemies.RemoveAll(e => { return e.dead || e.disabled; });
        return droppedEnemies.Count;
    }

    int GetMaxNumberOfDroppedEnemies()
    {
        // Strict amount
        int crewCount = MonoSingleton<LandingPartyHandler>.instance.crew.Count;
        // Half the crew, rounded up, so 5 crew allow 3 riders and 4 crew allow 2.
        return Mathf.CeilToInt(0.5f * crewCount);
    }

    public override void SetMode(byte mode, bool isSynced = false)
    {
        base.SetMode(mode, isSynced);

        // Without an animator, neither the special state nor the exhausted flag changes.
        if (droneHive.entityAnimator != null) {
            switch (mode)
            {
                case ToolModeUnableToSpawn:
                    droneHive.entityAnimator.SetSpecialState(1, false);
                    droneHive.ToggleExhausted(false);
                    break;

                case ToolModeSpawning:
                    droneHive.entityAnimator.SetSpecialState(1, true);
                    droneHive.ToggleExhausted(true);
                    break;
            }
        }
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        if (droneHive != null) {
            // The coroutine runs on the NetworkManager instance rather than on the hive.
            MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(SpawnDronesInSequence(droneHive));
        }
    }

    IEnumerator SpawnDronesInSequence(BossDroneHive spawner)
    {
        if (spawner.entityAnimator != null) {
            parentEntity.entityAnimator.SetSpecialState(2, true);
        }

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            // Free slots are the cap minus the live drones, limited to the number of spawn
            // positions; zero or a negative value spawns nothing.
            int maxDrones = GetMaxNumberOfDrones() - GetSpawnedDrones();
            if (maxDrones > spawner.droneSpawnPositions.Length) {
                maxDrones = spawner.droneSpawnPositions.Length;
            }

            for (int i=0; i < maxDrones; ++i)
            {
                GameObject prefab = null;
                int counter = 100;
                // Up to 101 random picks are tried per slot. If every pick is a carrier while the
                // riders are at their cap, the slot stays empty.
                do {
                    prefab = spawner.GetRandomDronePrefab();
                    if (!CanSpawnDroneType(prefab)) {
                        prefab = null;
                    }
                } while (prefab == null && counter-- > 0);

                if (prefab != null) {
                    // Slot i uses spawn position i and passes a hover time of 1 + i, so drone 0
                    // gets 1.0 and drone 2 gets 3.0.
                    SpawnDrone(prefab, spawner.currentRoom, spawner.droneSpawnPositions[i].position, 1.0f + i*1.0f);
                }
            }
        }

        // Special state 2 stays on for 4 seconds on every peer, whether or not any drones spawned.
        yield return new WaitForSeconds(4.0f);

        if (spawner.entityAnimator != null) {
            parentEntity.entityAnimator.SetSpecialState(2, false);
        }
    }

    bool CanSpawnDroneType(GameObject prefab)
    {
        // Special print setup for the carrier drones
        ModelInfo model = prefab.GetComponent<ModelInfo>();
        // A carrier drone is allowed only while its riders are below the cap; every other prefab
        // passes.
        if (model != null && model.modelName == "pacifier_elite_drone_carrier") {
            return GetDroppedEnemies() < GetMaxNumberOfDroppedEnemies();
        }
        return true;
    }

    void SpawnDrone(GameObject prefab, Room room, Vector3 position, float hoverTime)
    {
        float ceiling, floor;
        float height = 0;
        room.FloorBoundaries(position.x, position.y, false, out ceiling, out floor);
        // The drone's floor offset is random, between 0.05 and half of floor minus ceiling as
        // reported by FloorBoundaries.
        height = floor - ceiling;

        float offset = UnityEngine.Random.Range(0.05f, 0.5f * height);
        
        GameEntity drone = SubEntity.SpawnSubEntity(prefab, room, position, null, true, false, true) as GameEntity;
        if (drone != null) {
            drone.floorOffset = offset;
            drones.Add(drone);

            // Each drone gets a DroneAITask_StayBehindHatch at priority 15, built with its room,
            // its spawn position and the hover time.
            drone.ai.AddTask(new DroneAITask_StayBehindHatch(drone.ai, room, position, hoverTime), 15, true);

            // Carrier drones have additional functionality
            if (drone.model.modelName == "pacifier_elite_drone_carrier") {
                MountableEntity mountable = drone.GetComponent<MountableEntity>();
                if (mountable != null && mountable.rider != null) {
                    // Riders count against the dropped-enemy cap and give neither XP nor loot when
                    // they are killed.
                    droppedEnemies.Add(mountable.rider);
                    mountable.rider.SetRewardsXpOnDeath(false);
                    mountable.rider.SetSpawnLootOnDeath(false);
                }
            }
        }
    }

    void OnBossDeath(Entity entity, Entity killer)
    {
        foreach (var drone in drones) {
            // Live drones are killed and credited to the boss's killer; dead entries still in the
            // list are skipped.
            if (!drone.dead) {
                drone.Kill(killer);
            }
        }
    }

}
