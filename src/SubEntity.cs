/*
 * Spawns child enemies when this object's Entity dies. Start subscribes to the Entity's
 * OnEntityDeath event. OnDeath records the killed entity, sets a flag and asks the spawn room's
 * random event to wait another frame. The next Update then spawns minEntities to maxEntities
 * copies of subEntityPrefab at the death point, each with a random velocity and no loot drop. The
 * static SpawnSubEntity does the placement, spawn, event and threat registration, host sync,
 * ability setup and physics activation for each child.
 */
using UnityEngine;
using System;

public class SubEntity : MonoBehaviour
{
    public int minEntities = 1, maxEntities = 3;
    public GameObject subEntityPrefab;

    private bool spawnSubEntities;
    private Entity killedEntity;

    private void Start()
    {
        Entity entity = GetComponent<Entity>();
        if(entity != null)
        {
            // Without an Entity on this object there is nothing to subscribe to, so no
            // sub-entities are ever spawned.
            entity.OnEntityDeath += OnDeath;
        }
    }

    private void Update()
    {
        if(spawnSubEntities)
        {
            SpawnSubEntities();
            spawnSubEntities = false;
        }
    }

    private void OnDeath(Entity entity, Entity killer)
    {
        killedEntity = entity;
        // Spawning is deferred to the next Update instead of running inside the death callback.
        spawnSubEntities = true;
        ((Enemy)entity).spawnRoom.randomEvent.WaitAnotherFrame();
    }

    private void SpawnSubEntities()
    {
        // Clients do not spawn; the host announces each spawn through HostSend in SpawnSubEntity.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) return;
        if (subEntityPrefab == null) return;

        // Integer Random.Range excludes its upper bound, so the +1 makes maxEntities reachable.
        // The defaults give 1 to 3 children.
        int count = UnityEngine.Random.Range(minEntities, maxEntities + 1);
        Room room = ((Enemy)killedEntity).spawnRoom;
        for(int i = 0; i < count; ++i)
        {
            var entity = SpawnSubEntity(subEntityPrefab, room, killedEntity.transform.position, null, true, true, true) as GameEntity;
            // x is between -1 and 1 and y between 0.2 and 1.13, so children burst outward and
            // upward.
            Vector3 vel = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0.2f, 1.13f), 0f);
            entity.SetVelocity(vel);
            entity.SetSpawnLootOnDeath(false);
        }
    }

    public static Entity SpawnSubEntity(GameObject prefab, Room room, Vector3 position, GameEntity owner = null, bool randomOffset = true, bool alwaysAddToEvent = false, bool registerAsThreat = true)
    {
        float posOffset = 0;
        // Without random offset, posOffset is the height of position above the floor. With it,
        // posOffset is a random height 0.13 inside the floor boundaries, x is jittered by ±0.3,
        // and y is put on the floor plus that offset. For example, a boundary height of 1 gives an
        // offset between 0.13 and 0.87.
        if(!randomOffset)
        {
            posOffset = (position.y - room.FloorHeight(position.x, position.y, false));
        }
        else
        {
            posOffset = UnityEngine.Random.Range(.13f, (room.floorBoundaries.height - .13f));
            position.x += UnityEngine.Random.Range(-.3f, .3f);
            position.y = room.FloorHeight(position.x, position.y, false) + posOffset;
        }

        // The seed is read before Enemy.Spawn consumes random numbers and is sent along in the
        // host sync message.
        int seed = UnityEngine.Random.seed;
        var entity = Enemy.Spawn(prefab, null, room, position, posOffset, weaponCondition: null) as GameEntity;
        entity.owner = owner;
        entity.AddType(GameEntityType.subEntity);

        // The entity joins the room's random event when forced to, or when its owner is neither a
        // player nor owned by one.
        if(alwaysAddToEvent || (owner != null && !owner.IsPlayerOrOwnedByPlayer()))
            room.randomEvent.AddEntity(entity);

        if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            var modelInfo = entity.GetComponent<ModelInfo>();
            HostSend.EntitySync.SpawnEnemy(modelInfo.modelName, entity.id, position, posOffset, seed, owner);
        }

        if(entity.stats.abilities.Length != 0)
        {
            foreach(var i in entity.stats.abilities)
            {
                var ability = EnemyAbilityHandler.Create(i, entity);
                if (ability == null) continue;
                entity.AddToolUsage(ability);
            }
        }

        var enemy = entity as Enemy;
        // Setting spawnRoom matters when the child has its own SubEntity, because OnDeath and
        // SpawnSubEntities read spawnRoom through an Enemy cast.
        if (enemy != null)
            enemy.spawnRoom = room;
        // The entity is enabled and made non-kinematic, and its collision and room are refreshed
        // before it is registered as a threat.
        entity.disabled = false;
        entity.rigidbody.isKinematic = false;
        entity.collisionEntity.ForceUpdate();
        entity.ForceRoomUpdate();
        if(registerAsThreat)
            room.RegisterThreatEntity(entity);
        return entity;
    }
}
