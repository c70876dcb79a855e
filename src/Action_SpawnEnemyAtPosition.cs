/*
 * Spawns one enemy into the event room, either at a given floor position plus offset or at the
 * default placement. Model choice, registration with the spawner and event, identifier naming and
 * the danger deduction run in the same order as the single-enemy action, after which attack,
 * threat and deactivation flags are applied. The constructor normalises the position so ceiling
 * spawns never keep a floor Y, and Clone feeds those stored values back through it.
 */
using UnityEngine;

public class Action_SpawnEnemyAtPosition : Action_EnemySpawnParent
{
    private string enemyType;

    private string enemyGroup;

    private string enemyIdentifier;

    private string aiProfile;

    private bool aiOverride;

    private bool spawnFromCeiling;

    private float FloorPositionX;

    private float FloorPositionY;

    private float dx;

    private float dy;

    private bool attacksOnlyProvoked;

    private bool dontRegisterAsThreat;

    private bool disableOnStart;

    public Action_SpawnEnemyAtPosition(string type, string group, string identifier, string AIProfile, string AIGroup = null, bool overrideAiProfile = false, bool ceiling = false, float FloorPositionX = -1f, float FloorPositionY = -1f, float xOffset = 0f, float yOffset = 0f, bool attakcsOnlyWhenProvoked = false, bool dontRegisterThreat = false, bool disableOnStart = false)
    {
        this.enemyType = type;
        this.enemyGroup = group;
        this.enemyIdentifier = identifier;
        this.aiProfile = AIProfile;
        this.aiOverride = overrideAiProfile;
        this.spawnFromCeiling = ceiling;
        this.attacksOnlyProvoked = attakcsOnlyWhenProvoked;
        this.dontRegisterAsThreat = dontRegisterThreat;
        this.FloorPositionX = FloorPositionX;
        // Ceiling spawns force FloorPositionY to -1; a negative Y together with a negative X makes
        // Generate use the default placement.
        if (!this.spawnFromCeiling)
        {
            this.FloorPositionY = FloorPositionY;
        }
        else
        {
            this.FloorPositionY = -1f;
        }
        // Offsets are kept only when at least one is non-zero, otherwise dx and dy stay 0; for a
        // ceiling spawn dy becomes -1 instead, so offsets (2, 3) store dx 2 and dy -1.
        if (xOffset != 0f || yOffset != 0f)
        {
            this.dx = xOffset;
            if (!this.spawnFromCeiling)
            {
                this.dy = yOffset;
            }
            else
            {
                this.dy = -1f;
            }
        }
        this.disableOnStart = disableOnStart;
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
        EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(this.aiProfile, null);
        Entity entity = null;
        // Either coordinate being non-negative selects the positioned overload, so (-1, 0.5) still
        // passes X -1 through; only both negative falls back to default placement.
        if (this.FloorPositionX >= 0f || this.FloorPositionY >= 0f)
        {
            entity = Enemy.Spawn(model, profile, this.randomEvent.eventRoom, this.spawnFromCeiling, this.aiOverride, null, this.FloorPositionX, this.FloorPositionY, this.dx, this.dy);
        }
        else
        {
            entity = Enemy.Spawn(model, profile, this.randomEvent.eventRoom, this.spawnFromCeiling, this.aiOverride);
        }
        if (entity != null)
        {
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
            if (this.enemyIdentifier != null)
            {
                entity.eventID = this.enemyIdentifier;
                if (!this.randomEvent.namedEntities.ContainsKey(this.enemyIdentifier))
                {
                    this.randomEvent.namedEntities.Add(this.enemyIdentifier, entity);
                }
            }
            this.randomEvent.eventRoom.SetDangerLevel(this.randomEvent.eventRoom.dangerLevel - entity.stats.dangerCost, this.randomEvent.eventRoom.eventDangerLevel, this.randomEvent.eventRoom.distanceFromStartRoom);
            entity.attacksOnlyWhenProvoked = this.attacksOnlyProvoked;
            // The threat flag is ORed, so a prefab that already skips threat registration keeps
            // doing so, while attacksOnlyWhenProvoked is overwritten outright.
            entity.dontRegisterAsThreat = (entity.dontRegisterAsThreat || this.dontRegisterAsThreat);
            if (this.disableOnStart)
            {
                // Deactivation comes last, after the entity is registered with the event and
                // counted against the room.
                GameEntity gameEntity = (GameEntity)entity;
                gameEntity.ActuallyDeactivate();
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SpawnEnemyAtPosition action_SpawnEnemyAtPosition = new Action_SpawnEnemyAtPosition(this.enemyType, this.enemyGroup, this.enemyIdentifier, this.aiProfile, null, this.aiOverride, this.spawnFromCeiling, this.FloorPositionX, this.FloorPositionY, this.dx, this.dy, this.attacksOnlyProvoked, this.dontRegisterAsThreat, this.disableOnStart);
        action_SpawnEnemyAtPosition.CloneFrom(this, myEvent);
        return action_SpawnEnemyAtPosition;
    }
}
