/*
 * Spawns a predefined enemy group, plus its subgroups, around one floor position in the event
 * room. The group is taken by name when the stat handler knows it, otherwise picked at random from
 * groups matching the tags; each member spawns from its own model or from a random model of its
 * member group at the event level, with its own AI profile and offset from the shared position.
 * Spawned entities are registered with the spawner and event, but no danger cost is subtracted
 * from the room.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class Action_SpawnEnemyGroup : Action_EnemySpawnParent
{
    private string groupName;

    private float FloorPositionX;

    private float FloorPositionY;

    private string[] tags;

    /// <summary>
    /// tags are consulted only when groupName is null or not a known group.
    /// </summary>
    public Action_SpawnEnemyGroup(string groupName, float FloorPositionX, float FloorPositionY, params string[] tags)
    {
        this.groupName = groupName;
        this.FloorPositionX = FloorPositionX;
        this.FloorPositionY = FloorPositionY;
        this.tags = tags;
    }

    public override void Generate()
    {
        if (!WillHappen())
        {
            return;
        }
        List<EnemyGroup> groups = new List<EnemyGroup>();
        // A null or unknown name falls back to the tag search; if that finds nothing, groups stays
        // empty and the action ends without spawning.
        if (this.groupName == null || !MonoSingletonMultiScene<EnemyStatHandler>.instance.enemyGroups.ContainsKey(this.groupName))
		{
			List<EnemyGroup> enemyGroups = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEnemyGroups(this.tags);
			if (enemyGroups != null && enemyGroups.Count > 0)
			{
				groups.Add(enemyGroups.GetRandom(false));
			}
		}
		else
		{
			groups.Add(MonoSingletonMultiScene<EnemyStatHandler>.instance.enemyGroups[this.groupName]);
		}
		if (groups.Count == 0)
		{
			return;
		}
		EnemyGroup parentObject = null;
		// Only a single chosen group is passed as parent for subgroup lookup; groups holds at most
		// one entry here, so this is always set.
		if (groups.Count == 1)
		{
			parentObject = groups[0];
		}
		// Subgroups are appended after the chosen group, so the main group's members spawn first.
		groups.AddRange(MonoSingletonMultiScene<EnemyStatHandler>.instance.GetSubGroups(parentObject));
        foreach (EnemyGroup enemyGroup in groups)
        {
            foreach (EnemyGroup.EnemyData enemyData in enemyGroup.Enemies)
            {
                Entity entity = null;
                // A member with a group name spawns a random entity of that group at the event
                // level and is skipped if no stat is found; otherwise the member's fixed model is
                // used.
                if (!string.IsNullOrEmpty(enemyData.group))
                {
                    EntityStats randomEntityStat = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetRandomEntityStat(enemyData.group, this.randomEvent.eventLevel);
                    if (randomEntityStat != null)
                    {
                        entity = Enemy.Spawn(
                            EntityModelManager.instance.GetModel(randomEntityStat.entityModelName), 
                            enemyData.aiProfile, 
                            this.randomEvent.eventRoom, 
                            new Vector2(this.FloorPositionX, this.FloorPositionY), 
                            new Vector2(enemyData.xOffset, enemyData.yOffset), 
                            Singleton<SettingsManager>.instance.GetContentLevel()
                        );
                    }
                }
                else
                {
                    entity = Enemy.Spawn(
                        EntityModelManager.instance.GetModel(enemyData.model), 
                        enemyData.aiProfile, 
                        this.randomEvent.eventRoom, 
                        new Vector2(this.FloorPositionX, this.FloorPositionY), 
                        new Vector2(enemyData.xOffset, enemyData.yOffset), 
                        Singleton<SettingsManager>.instance.GetContentLevel()
                    );
                }
                // A failed spawn only skips that member; the remaining members and subgroups still
                // spawn.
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
                }
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SpawnEnemyGroup action_SpawnEnemyGroup = new Action_SpawnEnemyGroup(this.groupName, this.FloorPositionX, this.FloorPositionY, this.tags);
        action_SpawnEnemyGroup.CloneFrom(this, myEvent);
        return action_SpawnEnemyGroup;
    }
}
