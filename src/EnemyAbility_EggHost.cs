/*
 * Enemy ability that spawns a minion from the caster, picking one of two models with a coin flip.
 * Spawned minions are kept in spawnedEnemies and removed by a death handler, so
 * CanSpawnMoreEnemies can cap the live count. The cap comes from the landing party's crew size.
 * SpawnThing runs only when not a network client, and a host also sends each spawn to clients.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyAbility_EggHost : EnemyAbilityHandler
{
    /// <summary>
    /// Live minions from this ability. They are added in SpawnThing and removed in
    /// OnSubEntityDeath.
    /// </summary>
    private List<GameEntity> spawnedEnemies;
    private int maxSpawnedEnemies = 4;

    public EnemyAbility_EggHost(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.cooldownTime = 10f;
        this.executionTime = 0.5f;
        this.castBarVisible = false;
        this.stationaryTime = 0.5f;
        this.usageType = ToolUsage.enemy_egg_host;

        this.aiTaskIDs = new int[] { EnemyAITask.eggHost };

        this.spawnedEnemies = new List<GameEntity>();
        int crewCount = MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount;
        // Sets the cap by crew size, which always replaces the initial 4. Up to 4 crew gives 2, 5
        // or 6 crew gives 3, and 7 or more gives 4. For example, 5 crew allows 3 live minions.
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
            caster.entityAnimator.TriggerSpecialAction(1);   // Special Action 1 - Egg Host Spawn
        }
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        // The model is looked up on every peer, but only a non-client spawns it.
        GameObject spawnedEnemy = EntityModelManager.instance.GetModel(Utils.FlipCoin(0.5f) ? "glorious_gnawer" : "glorious_boot_licker");
        if (spawnedEnemy != null && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            this.SpawnThing(caster, spawnedEnemy);
        }

        this.StopUsing(caster, true);
    }

    /// <summary>
    /// True while fewer live minions exist than the crew-based cap. Use does not consult this
    /// check.
    /// </summary>
    public bool CanSpawnMoreEnemies()
    {
        return this.spawnedEnemies.Count < this.maxSpawnedEnemies;
    }

    private void SpawnThing(GameEntity spawner, GameObject thingPrefab)
    {
        Room room = spawner.currentRoom;
        Vector3 position = spawner.weaponGripPoint.transform.position;
        float floorOffset = room.CalculateRandomFloorOffset(position);
        // The current random seed is captured before spawning so that a host can send it with the
        // spawn message.
        int seed = UnityEngine.Random.seed;

        // Spawns slightly above the grip point; a grip at y = 1.00 spawns at 1.15.
        position.y += 0.15f;

        GameEntity thing = Enemy.Spawn(thingPrefab, null, room, position, floorOffset) as GameEntity;
        room.randomEvent.AddEntity(thing);

        // The new entity is enabled and made non-kinematic so it can move under physics, and its
        // collision data is refreshed at the spawn point.
        thing.disabled = false;
        thing.GetComponent<Rigidbody>().isKinematic = false;
        thing.collisionEntity.ForceUpdate();

        thing.AddType(GameEntityType.subEntity);
        this.spawnedEnemies.Add(thing);
        // Without this handler, a dead minion would stay counted against the cap.
        thing.OnEntityDeath += this.OnSubEntityDeath;

        Enemy enemyComp = thing as Enemy;
        if (enemyComp != null)
        {
            enemyComp.spawnRoom = room;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            ModelInfo info = thing.GetComponent<ModelInfo>();
            HostSend.EntitySync.SpawnEnemy(info.modelName, thing.id, position, floorOffset, seed, null);
        }

        room.RegisterThreatEntity(thing);

        // Launches toward the side the caster faces, with a random upward part between 0.2 and
        // 1.13.
        Vector3 velocity = new Vector3((spawner.IsFacingLeft()) ? -1f : 1f, Random.Range(0.2f, 1.13f), 0f);
        thing.SetVelocity(velocity);
    }

    private void OnSubEntityDeath(Entity ent, Entity killer)
    {
        GameEntity ge = (GameEntity)ent;

        if (this.spawnedEnemies.Contains(ge))
        {
            this.spawnedEnemies.Remove(ge);
        }
    }
}
