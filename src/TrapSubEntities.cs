/*
 * When triggered on a non-client machine, plays a zero-damage explosion at the trap and spawns
 * GetSpawnedEntities copies of subentityPrefab owned by the trap's owner. It flings them with
 * random velocities, sets them to the trap's level, makes them and the room's living non-friendly
 * entities threats to each other, then destroys the trap. On a host each spawn is also sent to
 * clients.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrapSubEntities : Trap {
    public GameObject subentityPrefab;
    public ExplosionType explosionType;
    private Entity currentEntity;

    public override void Trigger(GameEntity entity, bool isSynced = false) {
        // Clients never run this, synced or not; they receive the spawns through the host's
        // SpawnEnemy messages.
        if (NetworkManager.instance.isClient) {
            return;
        }

        if (isTriggered) {
            return;
        }

        ExplosionHandler.instance.CreateExplosion(
            ownerEntity,
            myTransform.position,
            ExplosionDamageSpot.feet,
            explosionType,
            0,
            0,
            DamageType.physical,
            0,
            0,
            false,
            false,
            false
        );

        List<Entity> spawnedEntities = new List<Entity>();

        var amount = GetSpawnedEntities(trapLevel, trapQuality);
        var zMargin = 0.1f;
        // Entities start 0.1 left of the trap and step right by 0.2 / amount; with 5 they sit at
        // −0.1, −0.06, −0.02, +0.02 and +0.06 from the trap's x.
        var xSpawnPos = myTransform.position;
        xSpawnPos.x -= zMargin;
        for (int i = 0; i < amount; i++) {
            // Depth is random across the floor, keeping 0.13 clear of each side.
            var zPos = Random.Range(0.13f, (room.floorBoundaries.height - 0.13f));
            // Read before spawning, so the seed sent to clients is the one in effect for this
            // entity.
            var randomSeed = Random.seed;

            var spawnnedEntity = Enemy.Spawn(
                subentityPrefab,
                null,
                room,
                xSpawnPos,
                zPos
                ) as GameEntity;

            spawnnedEntity.owner = ownerEntity;
            spawnnedEntity.AddType(GameEntityType.subEntity);
            spawnnedEntity.rigidbody.isKinematic = false;
            spawnnedEntity.SetVelocity(new Vector3(Random.Range(-1f, 1f), Random.Range(0.2f, 0.5f), 0f));

            spawnedEntities.Add(spawnnedEntity);
            xSpawnPos.x += 2 * zMargin / amount;

            if (NetworkManager.instance.isHost) {
                var modelInfo = spawnnedEntity.GetComponent<ModelInfo>();
                HostSend.EntitySync.SpawnEnemy(modelInfo.modelName, spawnnedEntity.id, spawnnedEntity.transform.position, zPos, randomSeed, ownerEntity, NetEntity.SpawnFlags.none);
            }
        }
        foreach (Enemy spawnnedEntity in spawnedEntities) {

            spawnnedEntity.stats.level = trapLevel;
            spawnnedEntity.ScaleStats();
            spawnnedEntity.spawnRoom = room;
            spawnnedEntity.disabled = false;

            // ForEachEntity hands RegisterThreat only the visited entity, so the spawned one is
            // passed through this field.
            currentEntity = spawnnedEntity;
            room.ForEachEntity(RegisterThreat, true, true);
        }

        DestroySelf(false);
        isTriggered = true;
    }

    void RegisterThreat(Entity entity) {
        if (entity == currentEntity)
            return;

        // add every other entity currently in the room as a threat to the spawned entities,
        // and adds the spawned entities as threats to the other entities (may help if the entities were spawned under fire)
        if (entity.dead || (ownerEntity != null && ownerEntity.IsFriendly(entity)))
            return;

        entity.threat.AddEntity(currentEntity);
        currentEntity.threat.AddEntity(entity);
    }

    public static int GetSpawnedEntities(int level, ItemQuality quality) {
        return 5;
    }
}
