/*
 * Spawns entities or NPCs for an event in one of two modes: a set number of a named model or group
 * model, or, when there is neither a model nor a count, random enemies from a group until the
 * room's danger budget is used up. Placeholder group names are first resolved to the quest's or
 * the room type's enemy group. Every spawn goes through OnEntitySpawned, which registers it with
 * the event and spawner and applies effects, identifiers, names and behaviour flags; the budget
 * mode also gives some enemies random modifiers and balances how many of each danger tier appear.
 */
using UnityEngine;

public class Action_SpawnEntities : Action_EnemySpawnParent
{
    private string model;
    private string modelGroup;
    private float floorX;
    private float floorY;
    private float xOffset;
    private float yOffset;
    private string id;
    private string idGroup;
    private int minCount;
    private int maxCount;
    /// <summary>
    /// A non-zero count overrides the min/max range, and only a count of exactly 1 lets id name the
    /// entity.
    /// </summary>
    private int count;
    private string aiProfile;
    private string aiGroup;
    private bool npc;
    private string spawnEffect;
    private string name;
    private RoomHatch.Type hatchType;
    private bool attacksOnlyWhenProvoked;
    private bool dontRegisterAsThreat;
    private bool disableOnStart;
    private bool targetableBeforeTrigger;

    public Action_SpawnEntities(string model, string modelGroup, float floorX, float floorY, float xOffset, float yOffset, string id, string idGroup, int minCount, int maxCount, int count, string aiProfile, string aiGroup, bool npc, string name, string spawnEffect, RoomHatch.Type hatchType, bool attacksOnlyWhenProvoked, bool dontRegisterAsThreat, bool disableOnStart, bool targetableBeforeTrigger)
    {
        this.model = model;
        this.modelGroup = modelGroup;
        this.floorX = floorX;
        this.floorY = floorY;
        this.xOffset = xOffset;
        this.yOffset = yOffset;
        this.id = id;
        this.idGroup = idGroup;
        this.minCount = minCount;
        // Max is raised to min when smaller, so the inclusive range drawn in Generate is never
        // inverted.
        this.maxCount = Mathf.Max(minCount, maxCount);
        this.count = count;
        this.aiProfile = aiProfile;
        this.aiGroup = aiGroup;
        this.npc = npc;
        this.name = name;
        this.spawnEffect = spawnEffect;
        this.hatchType = hatchType;
        this.attacksOnlyWhenProvoked = attacksOnlyWhenProvoked;
        this.dontRegisterAsThreat = dontRegisterAsThreat;
        this.disableOnStart = disableOnStart;
        this.targetableBeforeTrigger = targetableBeforeTrigger;
    }

    public override void Generate()
    {
        if (!this.WillHappen())
        {
            return;
        }

        // A fixed count wins; with count 0 and a range such as 2 and 5, the count is drawn from 2
        // to 5 inclusive, and with all three at 0 it stays 0.
        int entityCount = this.count;
        if (this.count == 0)
        {
            if (this.minCount != 0 || this.maxCount != 0)
            {
                entityCount = UnityEngine.Random.Range(this.minCount, this.maxCount + 1);
            }
        }
        if (!string.IsNullOrEmpty(this.modelGroup))
        {
            // Both placeholder names are replaced in the field itself, so a Clone made after
            // Generate carries the resolved group; questEnemyGroup stays unchanged unless the
            // event has a map quest.
            if (this.modelGroup == "questEnemyGroup")
            {
                if (this.randomEvent.quest != null && this.randomEvent.quest.mapQuest)
                {
                    this.modelGroup = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest.enemyGroup;
                }
            }
            else if (this.modelGroup == "roomEnemyGroup")
            {
                // numTypes stands in as the zone type when the current map is not an OutsideMap.
                OutsideZoneType zoneType = OutsideZoneType.numTypes;
                OutsideMap outsideMap = MonoSingleton<IMap>.instance as OutsideMap;
                if (outsideMap != null) {
                    zoneType = outsideMap.zoneType;
                }
                this.modelGroup =
                    Utils.GetEnemyGroupForRoomType(
                        zoneType, randomEvent.eventRoom.insideRoomType
                    );
            }
        }

        // A model name or non-zero count selects fixed spawning, so a model with count 0 loops
        // zero times and spawns nothing; budget spawning needs no model, count 0 and a group, and
        // with none of these nothing happens.
        if (!string.IsNullOrEmpty(this.model) || entityCount != 0)
        {
            this.SpawnEntities(entityCount);
        }
        else if (!string.IsNullOrEmpty(this.modelGroup) && entityCount == 0)
        {
            this.SpawnRandomEnemies();
        }
    }

    /// <summary>
    /// Each iteration resolves its prefab anew, so a model group can yield a different model each
    /// time; a failed lookup logs an error and moves on without retrying.
    /// </summary>
    private void SpawnEntities(int entityCount)
    {
        int i = 0;
        while (i < entityCount)
        {
            GameObject prefab = null;
            // The crewmember key uses the NPC character prefab instead of a model lookup.
            if (this.model == "crewmember")
            {
                prefab = EntityModelManager.instance.npcCharacterPrefab;
            }
            else if (!string.IsNullOrEmpty(this.model))
            {
                prefab = EntityModelManager.instance.GetModel(this.model);
            }
            else if (!string.IsNullOrEmpty(this.modelGroup))
            {
                prefab = EntityModelManager.instance.GetRandomModel(this.modelGroup, this.randomEvent.eventLevel);
            }
            if (prefab == null)
            {
                string extraText = ", no model or model group defined";
                if (!string.IsNullOrEmpty(this.model))
                {
                    extraText = ", model: " + this.model;
                }
                else if (!string.IsNullOrEmpty(this.modelGroup))
                {
                    extraText = ", model group: " + this.modelGroup;
                }
                Debug.LogError("[Action_SpawnEntities] Unable to spawn an entity, no valid model was found! Room: " + this.randomEvent.eventRoom + ", event: " + this.randomEvent.eventData.name + extraText);
            }
            else
            {
                GameEntity gameEntity;
                if (this.npc)
                {
                    gameEntity = GameEntity.SpawnNPC(prefab, this.GetAIProfile(), this.randomEvent.eventRoom, this.name, this.floorX, this.floorY, this.xOffset, this.yOffset);
                } 
                else 
                {
                    gameEntity = Enemy.Spawn(prefab, this.GetAIProfile(), this.randomEvent.eventRoom, false, false, null, this.floorX, this.floorY, this.xOffset, this.yOffset) as GameEntity;
                }

                if (gameEntity != null)
                {
                    this.OnEntitySpawned(gameEntity);
                    // Only non-NPC spawns lower the room's danger level.
                    if (!this.npc)
                    {
                        this.randomEvent.eventRoom.SetDangerLevel(this.randomEvent.eventRoom.dangerLevel - gameEntity.stats.dangerCost, this.randomEvent.eventRoom.eventDangerLevel, this.randomEvent.eventRoom.distanceFromStartRoom);
                    }
                }
            }
            i++;
        }
    }

    /// <summary>
    /// Spends the room's danger level as a local budget without lowering the stored value: each
    /// pick costs its dangerCost plus twice that per modifier, so a cost-4 enemy with 2 modifiers
    /// costs 4 + 16 = 20. A pick that would bring the budget to zero or below is refunded and
    /// skipped, so the loop ends when no stat is found or after 150 attempts in a row without an
    /// Enemy spawn.
    /// </summary>
    private void SpawnRandomEnemies()
    {
        float remainingDanger = this.randomEvent.eventRoom.dangerLevel;
        GameMap gameMap = this.randomEvent.eventRoom.parentMap as GameMap;
        int[] spawnedPerTier = new int[3];
        // The map's special-enemy counter advances once per call, before any pick.
        gameMap.SpecialEnemyCounterPlusPlus();
        int attempts = 0;
        do
        {
            attempts++;
            EntityStats randomEntityStat = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetRandomEntityStat(this.modelGroup, this.randomEvent.eventLevel);
            if (randomEntityStat == null)
            {
                break;
            }

            int modifierCount = 0;
            // On maps with initial danger above 4 and a special enemy available, a 50% roll,
            // followed by a 2% roll if the room already holds a champion, grants 1 to 3 modifiers,
            // since Range excludes 4.
            if (gameMap.specialEnemyAvailable && gameMap.mapTarget.mapGenerationInitialDangerLevel > 4 && UnityEngine.Random.Range(0, 100) < 50)
            {
                if (!this.randomEvent.eventRoom.roomHasAlreadyChampionInIt || UnityEngine.Random.Range(0, 100) < 2)
                {
                    modifierCount = UnityEngine.Random.Range(1, 4);
                }
            }

            GameObject enemyModel = EntityModelManager.instance.GetModel(randomEntityStat.entityModelName);
            if (enemyModel == null)
            {
                continue;
            }

            // Models that cannot be champions are charged their base cost only.
            if (!enemyModel.GetComponent<GameEntity>().CanBeChampion())
            {
                modifierCount = 0;
            }

            float cost = randomEntityStat.dangerCost + randomEntityStat.dangerCost * modifierCount * 2f;
            remainingDanger -= cost;
            if (remainingDanger <= 0f)
            {
                remainingDanger += cost;
                continue;
            }

            Enemy enemyPrefab = enemyModel.GetComponent<Enemy>();
            // On maps with initial danger 4 or less, elite enemies are refunded and skipped.
            if (gameMap.mapTarget.mapGenerationInitialDangerLevel <= 4 && enemyPrefab != null && enemyPrefab.enemyQuality == EnemyQuality.elite)
            {
                remainingDanger += cost;
                continue;
            }

            EntityStats entityStats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(randomEntityStat.entityModelName);
            // Tier balancing: for the first 124 attempts since the last spawn, and while any tier
            // has fewer than 5 spawns, a pick whose tier already has more than 5 is refused; tier
            // counts {6, 2, 0} refuse another tier-0 enemy, while {6, 5, 5} let it through.
            if (attempts < 125
                && (spawnedPerTier[0] < 5 || spawnedPerTier[1] < 5 || spawnedPerTier[2] < 5)
                && entityStats != null
                && spawnedPerTier[this.GetDangerTier(entityStats.dangerCost)] > 5)
            {
                remainingDanger += cost;
                continue;
            }

            // Budget spawns use the default placement, with no floor position or offset.
            GameEntity gameEntity = Enemy.Spawn(enemyModel, this.GetAIProfile(), this.randomEvent.eventRoom, false, false) as GameEntity;
            if (gameEntity != null)
            {
                this.OnEntitySpawned(gameEntity);
            }
            // A spawn that is not an Enemy skips the modifiers and tier tally, and leaves the
            // attempt counter running.
            Enemy enemy = gameEntity as Enemy;
            if (enemy == null)
            {
                continue;
            }

            if (modifierCount > 0)
            {
                int modifierAttempts = 0;
                for (int i = 0; i < modifierCount; i++)
                {
                    EnemyModifier enemyModifier = null;
                    // Up to 50 draws in total for this enemy, shared across all its modifiers, are
                    // spent avoiding one it already has; after that each draw is taken as it
                    // comes, and a null draw is skipped.
                    do
                    {
                        modifierAttempts++;
                        enemyModifier = EnemyModifierHandler.instance.GetRandomModifier();
                    }
                    while (enemy.modifiers.Contains(enemyModifier) && modifierAttempts < 50);
                    if (enemyModifier != null)
                    {
                        enemy.AddModifier(enemyModifier);
                    }
                }
                // Only an enemy that actually received a modifier marks the room, which moves
                // later picks onto the extra 2% roll.
                if (enemy.modifiers.Count > 0)
                {
                    this.randomEvent.eventRoom.roomHasAlreadyChampionInIt = true;
                }
            }
            // The tally uses the spawned enemy's base stats, and a successful spawn resets the
            // attempt counter to 0.
            spawnedPerTier[this.GetDangerTier(enemy.actualStatics.baseStats.dangerCost)]++;
            attempts = 0;
        }
        while (remainingDanger > 0f && attempts < 150);
        // This runs once the loop ends, whichever way it ended.
        this.SpawnLootHoarderIfPossible();
    }

    /// <summary>
    /// Costs up to 6 are tier 0, above 6 up to 9 tier 1, and above 9 tier 2; 9 gives 1 and 9.5
    /// gives 2.
    /// </summary>
    private int GetDangerTier(float dangerCost)
    {
        if (dangerCost <= 6f)
        {
            return 0;
        }
        if (dangerCost <= 9f)
        {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// A named profile wins over a group, and the manager's default AI is used when both are empty.
    /// </summary>
    private EntityAIProfile GetAIProfile()
    {
        if (!string.IsNullOrEmpty(this.aiProfile))
        {
            return MonoSingleton<EntityAIProfileManager>.instance.GetProfile(this.aiProfile, null);
        }
        if (!string.IsNullOrEmpty(this.aiGroup))
        {
            return MonoSingleton<EntityAIProfileManager>.instance.GetProfileByGroup(this.aiGroup, null);
        }
        return MonoSingleton<EntityAIProfileManager>.instance.defaultAI;
    }

    /// <summary>
    /// NPCs stay out of the event's entity list but still get hints, spawner registration and every
    /// flag below.
    /// </summary>
    private void OnEntitySpawned(GameEntity entity)
    {
        if (!this.npc)
        {
            this.randomEvent.entities.Add((Entity)entity);
        }
        if (entity.stats.hint != null)
        {
            this.randomEvent.entityHints.Add(entity.stats.hint);
        }
        this.AddSpawnedEnemy(entity);
        Enemy enemy = entity as Enemy;
        if (enemy != null)
        {
            enemy.spawnRoom = this.randomEvent.eventRoom;
        }
        if (!string.IsNullOrEmpty(this.spawnEffect))
        {
            // fadeIn is handled in code: the entity starts fully transparent with the stealth
            // effect applied, and an idle task is queued except on a network client. Any other
            // name is looked up as a prefab and stored on the entity.
            if (this.spawnEffect == "fadeIn")
            {
                entity.tintEntity.SetAlpha(0f);
                entity.tintEntity.ApplyStealthEffect(false, false);
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    entity.ai.AddTask(new EntityAITask_Idle(entity.ai, 1f), 100, true);
                }
            }
            else
            {
                entity.spawnEffectPrefab = MonoSingleton<EffectContainer>.instance.GetPrefab(this.spawnEffect);
            }
        }
        // An id applies only when count is exactly 1, so range-drawn spawns never get one, and the
        // first entity under an id keeps the map entry.
        if (this.count == 1 && !string.IsNullOrEmpty(this.id))
        {
            entity.eventID = this.id;
            if (!this.randomEvent.namedEntities.ContainsKey(this.id))
            {
                this.randomEvent.namedEntities.Add(this.id, (Entity)entity);
            }
        }
        if (!string.IsNullOrEmpty(this.idGroup))
        {
            // idGroup holds several group ids separated by '|', so "a|b" adds groups a and b.
            string[] groups = this.idGroup.Split('|');
            foreach (string group in groups)
            {
                entity.AddEventIDGroup(group);
            }
        }
        if (!string.IsNullOrEmpty(this.name))
        {
            entity.stats.SetName(this.name);
        }
        entity.attacksOnlyWhenProvoked = this.attacksOnlyWhenProvoked;
        entity.dontRegisterAsThreat = entity.dontRegisterAsThreat || this.dontRegisterAsThreat;
        if (this.disableOnStart)
        {
            entity.ActuallyDeactivate();
        }
        // Only a false flag calls SetTargetableBeforeEventTrigger; true leaves the entity's own
        // setting.
        if (!this.targetableBeforeTrigger)
        {
            entity.SetTargetableBeforeEventTrigger(false);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SpawnEntities action_SpawnEntities = new Action_SpawnEntities(
            this.model, 
            this.modelGroup, 
            this.floorX, 
            this.floorY, 
            this.xOffset, 
            this.yOffset, 
            this.id, 
            this.idGroup, 
            this.minCount, 
            this.maxCount, 
            this.count, 
            this.aiProfile, 
            this.aiGroup, 
            this.npc, 
            this.name, 
            this.spawnEffect, 
            this.hatchType, 
            this.attacksOnlyWhenProvoked, 
            this.dontRegisterAsThreat, 
            this.disableOnStart, 
            this.targetableBeforeTrigger
        );
        action_SpawnEntities.CloneFrom(this, myEvent);
        return action_SpawnEntities;
    }
}
