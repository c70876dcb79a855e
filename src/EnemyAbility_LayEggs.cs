/*
 * Enemy ability that lays an egg in a dead body. CanBeUsedOn accepts only undissolved, non-decoy
 * corpses that are not already hosting eggs, and only while fewer than MaxEggs eggs from this
 * ability are alive. Use starts the SpawnEgg coroutine on the corpse when not a network client.
 * The coroutine marks the corpse as hosting, waits 2 to 4 seconds, spawns the egg inside the floor
 * band, tracks it and clears the mark. OnEggDeath drops each egg from the list, which frees room
 * for another. StartUsing and StopUsing switch special state 1 on and off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyAbility_LayEggs : EnemyAbilityHandler
{
    /// <summary>
    /// Limit on live eggs counted in spawnedEggs, checked in CanBeUsedOn.
    /// </summary>
    private const int MaxEggs = 2;
    private List<GameEntity> spawnedEggs;

    public EnemyAbility_LayEggs(GameEntity parent) : base(parent)
    {
        this.range = 0.05f;
        this.hasTarget = true;
        this.cooldownTime = 15f;
        this.executionTime = 5f;
        this.castBarVisible = false;
        this.stationaryTime = 1f;
        this.usageType = ToolUsage.enemy_lay_eggs;

        this.aiTaskIDs = new int[] { EnemyAITask.layEggs };

        this.spawnedEggs = new List<GameEntity>();
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Only corpses qualify: target.dead must be true, unlike the living-target checks of the
        // other abilities here.
        return (target.dead && !target.dissolved && !target.IsType(GameEntityType.decoy)
                && !target.isHostingEggs && this.spawnedEggs.Count < MaxEggs);
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.SetSpecialState(1, true);
        }
    }

    public override void StopUsing(GameEntity caster, bool usedTool)
    {
        base.StopUsing(caster, usedTool);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.SetSpecialState(1, false);
        }
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        GameObject eggPrefab = EntityModelManager.instance.GetModel("glorious_muna");
        if (eggPrefab != null && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // The coroutine runs on the target, so Unity stops it if the target's object is
            // destroyed or deactivated before the egg spawns.
            target.StartCoroutine(this.SpawnEgg(caster, target, eggPrefab));
        }

        this.StopUsing(caster, true);
    }

    private IEnumerator SpawnEgg(GameEntity layer, GameEntity target, GameObject eggPrefab)
    {
        // Prevent other enemies from using an entity that is actively spawning an egg.
        target.isHostingEggs = true;

        // Random delay of 2 to 4 seconds before the egg appears.
        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));

        Room room = target.currentRoom;
        float floorOffset = target.floorOffset;
        UnityEngine.Vector3 position = target.transform.position;
        // Seed captured for the host's spawn message below.
        int seed = UnityEngine.Random.seed;

        // Adjust the egg spawn position / floor offset
        float minY, maxY;
        room.FloorBoundaries(position.x, position.y, false, out minY, out maxY);

        // Nudges the point up 0.01, then keeps it 0.025 inside the floor band; the floor offset is
        // recomputed from the result. Example: with minY 0.2, maxY 0.6 and y 0.19, the nudge gives
        // 0.20, which is clamped to 0.225.
        position.y += 0.01f;
        position.y = Mathf.Clamp(position.y, minY + 0.025f, maxY - 0.025f);
        floorOffset = room.CalculateFloorOffset(position.x, position.y, false);

        GameEntity egg = Enemy.Spawn(eggPrefab, null, room, position, floorOffset) as GameEntity;
        room.randomEvent.AddEntity(egg);

        egg.disabled = false;
        egg.GetComponent<Rigidbody>().isKinematic = false;
        egg.collisionEntity.ForceUpdate();

        egg.AddType(GameEntityType.subEntity);
        egg.OnEntityDeath += this.OnEggDeath;
        // Tracked so the MaxEggs check counts it until OnEggDeath removes it.
        this.spawnedEggs.Add(egg);

        Enemy enemyComp = egg as Enemy;
        if (enemyComp != null)
        {
            enemyComp.spawnRoom = room;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            ModelInfo info = egg.GetComponent<ModelInfo>();
            HostSend.EntitySync.SpawnEnemy(info.modelName, egg.id, position, floorOffset, seed, null);
        }

        room.RegisterThreatEntity(egg);
        // Cleared only after the egg exists, so the corpse stays reserved for the whole delay.
        target.isHostingEggs = false;
        yield return null;
    }

    private void OnEggDeath(Entity enemy, Entity killer)
    {
        GameEntity ge = (GameEntity)enemy;

        if (this.spawnedEggs.Contains(ge))
        {
            this.spawnedEggs.Remove(ge);
        }
    }
}
