/*
 * Spawns a random number of enemies into the owning event's room when the action fires, picking
 * each model by fixed type, by group at the event level, or fully at random. Each spawned entity
 * is registered with the spawner and the event, and its danger cost is taken from the room before
 * an optional effect and deactivation are applied. Clone rebuilds the action from its stored
 * settings and then copies shared state through CloneFrom.
 */
using System;
using UnityEngine;

public class Action_SpawnEnemies : Action_EnemySpawnParent
{
    private string enemyType;

    private string enemyGroup;

    private int minEnemies;

    private int maxEnemies;

    private string aiProfile;

    private bool aiOverride;

    private bool spawnFromCeiling;

    private bool SpawnOffScreen;

    private string spawnEffect;

    private bool disableEnemies;

    public Action_SpawnEnemies(string type, string group, int min, int max, string AIProfile, string AIGroup = null, bool overrideAiProfile = false, bool ceiling = false, bool SpawnOffScreen = false, string spawnEffect = null, bool disable = false)
    {
        // A max below min is raised to min, so the inclusive range drawn in Generate is never
        // inverted; min 3 and max 1 both become 3.
        max = ((min > max) ? min : max);
        this.enemyType = type;
        this.enemyGroup = group;
        this.minEnemies = min;
        this.maxEnemies = max;
        this.aiProfile = AIProfile;
        this.aiOverride = overrideAiProfile;
        this.spawnFromCeiling = ceiling;
        this.SpawnOffScreen = SpawnOffScreen;
        this.spawnEffect = spawnEffect;
        this.disableEnemies = disable;
    }

    public override void Generate()
    {
        if (!WillHappen())
        {
            return;
        }
        // Unity's integer Random.Range excludes its upper bound, so adding 1 makes maxEnemies
        // reachable; min 2 and max 4 give 2, 3 or 4 enemies.
        int enemyCount = global::UnityEngine.Random.Range(this.minEnemies, this.maxEnemies + 1);
        for (int i = 0; i < enemyCount; i++)
        {
            GameObject model;
            // A fixed type wins over a group. A null model skips only that iteration, so fewer
            // than enemyCount enemies can appear.
            if (this.enemyType != null)
            {
                model = EntityModelManager.instance.GetModel(this.enemyType);
            }
            else if (this.enemyGroup != null)
            {
                model = EntityModelManager.instance.GetRandomModel(this.enemyGroup, this.randomEvent.eventLevel);
            }
            else
            {
                model = EntityModelManager.instance.GetRandomModel();
            }
            if (!(model == null))
            {
                Entity entity = Enemy.Spawn(
                    model, 
                    MonoSingleton<EntityAIProfileManager>.instance.GetProfile(this.aiProfile, null), 
                    this.randomEvent.eventRoom, 
                    this.spawnFromCeiling, 
                    this.aiOverride, 
                    null, 
                    -1f, 
                    -1f, 
                    0f, 
                    0f, 
                    this.SpawnOffScreen
                );
                if (!(entity == null)) 
                {
                    this.AddSpawnedEnemy(entity);
                    this.randomEvent.entities.Add(entity);
                    if (entity.stats.hint != null)
                    {
                        this.randomEvent.entityHints.Add(entity.stats.hint);
                    }
                    // Only the room's danger level changes, lowered by this entity's cost; a room
                    // at 10 with a cost-3 enemy drops to 7, while event danger level and distance
                    // are passed back unchanged.
                    this.randomEvent.eventRoom.SetDangerLevel(this.randomEvent.eventRoom.dangerLevel - entity.stats.dangerCost, this.randomEvent.eventRoom.eventDangerLevel, this.randomEvent.eventRoom.distanceFromStartRoom);
                    if (this.spawnEffect != null)
                    {
                        GameObject effect = MonoSingleton<EffectContainer>.instance.SpawnEffect(this.spawnEffect, this.randomEvent.eventRoom);
                        if (effect != null)
                        {
                            // The effect is created in the room and then moved onto the entity, so
                            // it plays where the enemy appeared.
                            effect.transform.position = entity.transform.position;
                        }
                    }
                    if (this.disableEnemies)
                    {
                        GameEntity gameEntity = (GameEntity)entity;
                        gameEntity.ActuallyDeactivate();
                    }
                }
            }
        }
        // This walks every entity in the event list, including any already there before this call,
        // and gives each Enemy this event's room as spawnRoom.
        foreach (GameEntity gameEntity in this.randomEvent.entities)
        {
            Enemy enemy = gameEntity as Enemy;
            if (enemy != null)
            {
                enemy.spawnRoom = this.randomEvent.eventRoom;
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SpawnEnemies action_SpawnEnemies = new Action_SpawnEnemies(this.enemyType, this.enemyGroup, this.minEnemies, this.maxEnemies, this.aiProfile, null, this.aiOverride, this.spawnFromCeiling, this.SpawnOffScreen, this.spawnEffect, this.disableEnemies);
        action_SpawnEnemies.CloneFrom(this, myEvent);
        return action_SpawnEnemies;
    }
}
