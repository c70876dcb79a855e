/*
 * Enemy ability that spawns a random tumor enemy from the caster and keeps a list of the tumors
 * still alive. CanSpawnMoreEnemies caps that list by the landing party's crew size. Spawning runs
 * only when not a network client, and a host also sends each spawn to clients. Two handlers keep
 * the list current: a death removes a tumor, and a merge swaps the merged tumor for the result.
 * The result is then watched the same way, so chains of merges stay tracked.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyAbility_TumorSpawner : EnemyAbilityHandler
{
    /// <summary>
    /// Live tumors from this ability, including merge results.
    /// </summary>
    private List<GameEntity> spawnedEnemies;
    private int maxSpawnedEnemies = 4;

    public EnemyAbility_TumorSpawner(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.cooldownTime = 0.1f;   // This cooldown is set extremely low because the cooldown is actually controlled by how quickly the enemy removes itself / dies / dissolves.
        this.executionTime = 0.7f;
        this.castBarVisible = false;
        this.stationaryTime = 1.5f;
        this.usageType = ToolUsage.enemy_tumor_spawner;

        this.aiTaskIDs = new int[] { EnemyAITask.spawnTumors };

        this.spawnedEnemies = new List<GameEntity>();
        int crewCount = MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount;
        // Same crew-size cap as the egg host: up to 4 crew gives 2, 5 or 6 crew gives 3, and more
        // gives 4.
        if (crewCount <= 4)
        {
            this.maxSpawnedEnemies = 2;
        }
        else
        {
            if (crewCount <= 6)
            {
                this.maxSpawnedEnemies = 3;
            }
            else
            {
                this.maxSpawnedEnemies = 4;
            }
        }
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);   // Special Action 1 - Tumor Spawner spawn
        }
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        this.StopUsing(caster, true);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // A null model skips the spawn.
            GameObject tumor = EntityModelManager.instance.GetRandomModel("glorious_tumor", 1);
            if (tumor != null)
            {
                this.SpawnTumor(caster, tumor);
            }
        }
    }

    /// <summary>
    /// True while the tracked tumors number fewer than the cap. Use does not consult this check.
    /// </summary>
    public bool CanSpawnMoreEnemies()
    {
        return this.spawnedEnemies.Count < this.maxSpawnedEnemies;
    }

    private void SpawnTumor(GameEntity spawner, GameObject tumorPrefab)
    {
        Room room = spawner.currentRoom;
        Vector3 position = spawner.weaponGripPoint.transform.position;
        float floorOffset = room.CalculateRandomFloorOffset(position);
        // Seed captured so a host can send it with the spawn message.
        int seed = UnityEngine.Random.seed;

        // Spawns 0.15 above the grip point.
        position.y += 0.15f;

        GameEntity tumor = Enemy.Spawn(tumorPrefab, null, room, position, floorOffset) as GameEntity;
        room.randomEvent.AddEntity(tumor);

        tumor.disabled = false;
        tumor.GetComponent<Rigidbody>().isKinematic = false;
        tumor.collisionEntity.ForceUpdate();

        tumor.AddType(GameEntityType.subEntity);
        this.spawnedEnemies.Add(tumor);
        tumor.OnEntityDeath += this.OnSubEntityDeath;

        Enemy enemyComp = tumor as Enemy;
        if (enemyComp != null)
        {
            enemyComp.spawnRoom = room;
        }

        EnemyMerger merger = tumor as EnemyMerger;
        if (merger != null)
        {
            // Mergers are watched so the list can follow a tumor into whatever it merges into.
            merger.OnMerge += this.OnEnemyMerge;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            ModelInfo info = tumor.GetComponent<ModelInfo>();
            HostSend.EntitySync.SpawnEnemy(info.modelName, tumor.id, position, floorOffset, seed, null);
        }

        room.RegisterThreatEntity(tumor);

        // Launches in a random horizontal direction between -1 and 1, unlike the egg host, which
        // follows facing. The upward part is between 0.2 and 1.13.
        Vector3 velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(0.2f, 1.13f), 0f);
        tumor.SetVelocity(velocity);
    }

    private void OnSubEntityDeath(Entity ent, Entity killer)
    {
        GameEntity ge = (GameEntity)ent;

        if (this.spawnedEnemies.Contains(ge))
        {
            this.spawnedEnemies.Remove(ge);
        }
    }

    /// <summary>
    /// Swaps a merged tumor for the merge result. Example: tumors A and B merge into C. If the
    /// handler fires for A, A is removed and C is added. If it then fires for B, B is removed and
    /// C, already present, is not added again, so the count goes from 2 to 1.
    /// </summary>
    private void OnEnemyMerge(GameEntity merger, GameEntity result)
    {
        if (this.spawnedEnemies.Contains(merger))
        {
            this.spawnedEnemies.Remove(merger);
        }

        // The Contains check keeps the result from being counted or subscribed twice when several
        // merges report it.
        if (result != null && !this.spawnedEnemies.Contains(result))
        {
            this.spawnedEnemies.Add(result);
            result.OnEntityDeath += this.OnSubEntityDeath;

            EnemyMerger resultMerger = result as EnemyMerger;
            if (resultMerger != null)
            {
                resultMerger.OnMerge += this.OnEnemyMerge;
            }
        }
    }
}
