/*
 * The enemy spawns bubble sub-entities, picked at random from two models, and tracks them so that
 * no more than MaxBalls are alive at once. CanBeUsed requires fewer than MaxBalls tracked balls
 * and the post-death delay to have passed. Use spawns a ball on non-client instances only.
 * SpawnBall registers the ball with the room, marks it as a sub-entity that gives no XP or loot,
 * and on the host sends a spawn message. When a ball dies it is removed from the list and a
 * three-second wait begins; when the parent dies, every tracked ball is killed.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class EnemyAbility_SpawnBalls : EnemyAbilityHandler
{
    private const int MaxBalls = 1;
    private List<GameEntity> spawnedBalls;
    /// <summary>
    /// This is the time before which no new ball may spawn. It starts at zero, so it does not delay
    /// the first spawn.
    /// </summary>
    private float ableToSpawnBalls;

    public EnemyAbility_SpawnBalls(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.isStaticTool = true;
        this.cooldownTime = 8.0f;
        this.executionTime = 0.75f;
        this.stationaryTime = 0.5f;
        this.usageType = ToolUsage.enemy_spawn_balls;
        aiTaskIDs = new int[] { EnemyAITask.spawnBalls };

        spawnedBalls = new List<GameEntity>();
        parentEntity.OnEntityDeath += OnParentDeath;
    }

    public override bool CanBeUsed()
    {
        return (spawnedBalls.Count < MaxBalls && Time.time > ableToSpawnBalls);
    }

    public override void StartUsing(GameEntity caster)
	{
        base.StartUsing(caster);
        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(MutantAnimatorState.special_attack1);
        }
    }
	
    public override void Use(GameEntity caster)
	{
        base.Use(caster);

        StopUsing(caster, true);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }

        GameObject ballPrefab = EntityModelManager.instance.GetModel(Utils.FlipCoin() ? "bubble_debuff" : "bubble_bullet");
        if (ballPrefab != null)
        {
            SpawnBall(caster, ballPrefab);
        }
    }

    private void SpawnBall(GameEntity spawner, GameObject ballPrefab)
    {
        Room room = spawner.currentRoom;
        Vector3 position = spawner.weaponGripPoint.transform.position;
        float floorOffset = room.CalculateRandomFloorOffset(position);

        // The current random seed is captured before spawning and is sent with the host's spawn
        // message.
        int randomSeed = UnityEngine.Random.seed;

        // The ball appears 0.15 units above the grip point.
        position.y += 0.15f;

        GameEntity sub = Enemy.Spawn(ballPrefab, null, room, position, floorOffset, false) as GameEntity;

        room.randomEvent.AddEntity(sub);
        // The ball is enabled, driven by physics, owned by the spawner and excluded from XP and
        // loot rewards.
        sub.disabled = false;
        sub.rigidbody.isKinematic = false;
        sub.owner = spawner;
        sub.collisionEntity.ForceUpdate();
        sub.AddType(GameEntityType.subEntity);
        sub.SetRewardsXpOnDeath(false);
        sub.SetSpawnLootOnDeath(false);

        spawnedBalls.Add(sub);
        sub.OnEntityDeath += OnSubEntityDeath;

        Enemy enemy = sub as Enemy;
        if (enemy != null)
        {
            enemy.spawnRoom = room;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            ModelInfo modelInfo = sub.GetComponent<ModelInfo>();
            HostSend.EntitySync.SpawnEnemy(modelInfo.modelName, sub.id, position, floorOffset, randomSeed, spawner);
        }

        room.RegisterThreatEntity(sub);
    }

    private void OnSubEntityDeath(Entity ent, Entity killer)
    {
        GameEntity sub = (GameEntity)ent;
        // The Contains check ignores deaths of entities that are not tracked, such as one already
        // removed.
        if (spawnedBalls.Contains(sub))
        {
            spawnedBalls.Remove(sub);
            // Example: if a ball dies at time 40, CanBeUsed stays false until after 43.
            ableToSpawnBalls = Time.time + 3.0f;

            sub.Deactivate(1.0f);
        }
    }

    private void OnParentDeath(Entity ent, Entity killer)
    {
        // The loop runs over a copy, so any removal made by OnSubEntityDeath during a Kill does
        // not disturb it.
        List<GameEntity> clone = spawnedBalls.Clone();
        foreach(GameEntity entity in clone)
        {
            entity.Kill(entity);
        }
    }
}
