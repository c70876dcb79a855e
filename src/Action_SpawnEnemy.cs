/*
 * Spawns a single enemy into the event room, choosing the model by fixed type, by group at the
 * event level, or at random, and does nothing if no model is found. The spawned entity gets the
 * provoked-only attack flag, is registered with the spawner and event, may be stored under an
 * identifier in the event's named entities, and its danger cost is subtracted from the room. Clone
 * passes the stored settings back to the constructor and copies shared state with CloneFrom.
 */
using UnityEngine;

public class Action_SpawnEnemy : Action_EnemySpawnParent
{
    private string enemyType;

    private string enemyGroup;

    private string enemyIdentifier;

    private string aiProfile;

    private bool aiOverride;

    private bool spawnFromCeiling;

    private bool attacksOnlyProvoked;

    public Action_SpawnEnemy(string type, string group, string identifier, string AIProfile, string AIGroup = null, bool overrideAiProfile = false, bool ceiling = false, bool attakcsOnlyWhenProvoked = false)
    {
        this.enemyType = type;
        this.enemyGroup = group;
        this.enemyIdentifier = identifier;
        this.aiProfile = AIProfile;
        this.aiOverride = overrideAiProfile;
        this.spawnFromCeiling = ceiling;
        this.attacksOnlyProvoked = attakcsOnlyWhenProvoked; 
    }

    public override void Generate()
    {
        if (!WillHappen())
        {
            return;
        }
        GameObject model;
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
        if (model == null)
        {
            return;
        }
        Entity entity = Enemy.Spawn(model, MonoSingleton<EntityAIProfileManager>.instance.GetProfile(this.aiProfile, null), this.randomEvent.eventRoom, this.spawnFromCeiling, this.aiOverride);
        if (entity != null)
        {
            entity.attacksOnlyWhenProvoked = attacksOnlyProvoked;
            this.AddSpawnedEnemy(entity);
            Enemy enemy = entity as Enemy;
            if (enemy != null)
            {
                enemy.spawnRoom = this.randomEvent.eventRoom;
            }
            this.randomEvent.entities.Add(entity);
            if (entity.stats.hint != null)
            {
                this.randomEvent.entityHints.Add(entity.stats.hint);
            }
            // With an identifier the entity's eventID is always set, but only the first entity
            // registered under that key stays in namedEntities; the ContainsKey check keeps Add
            // from throwing on a repeated key.
            if (this.enemyIdentifier != null)
            {
                entity.eventID = this.enemyIdentifier;
                if (!this.randomEvent.namedEntities.ContainsKey(this.enemyIdentifier))
                {
                    this.randomEvent.namedEntities.Add(this.enemyIdentifier, entity);
                }
            }
            // Only the room's danger level is lowered; event danger level and distance from the
            // start room are passed back unchanged.
            this.randomEvent.eventRoom.SetDangerLevel(this.randomEvent.eventRoom.dangerLevel - entity.stats.dangerCost, this.randomEvent.eventRoom.eventDangerLevel, this.randomEvent.eventRoom.distanceFromStartRoom);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        // AIGroup is passed as null because the constructor does not store it.
        Action_SpawnEnemy action_SpawnEnemy = new Action_SpawnEnemy(this.enemyType, this.enemyGroup, this.enemyIdentifier, this.aiProfile, null, this.aiOverride, this.spawnFromCeiling, this.attacksOnlyProvoked);
        action_SpawnEnemy.CloneFrom(this, myEvent);
        return action_SpawnEnemy;
    }
}
