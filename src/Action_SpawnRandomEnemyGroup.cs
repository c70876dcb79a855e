/*
 * At generation this picks one enemy group whose danger fits a five-point window ending at the
 * room's danger level and matches the tags. It spawns every member of that group and of its
 * subgroups, anchored at the room's middle and spread out by each member's offset. The spawned
 * enemies are registered with the event and, if the group patrols, formed up with a patrol leader.
 * If no group is found, the action hands off to an Action_SpawnEntities. That fallback uses the
 * first tag as its group and the "enemy_minion" profile, and its result is returned early.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class Action_SpawnRandomEnemyGroup : Action_EnemySpawnParent
{
	private string[] tags;

	private bool centered;

	public Action_SpawnRandomEnemyGroup(bool centerGroup = false, params string[] tags)
	{
		this.tags = tags;
		centered = centerGroup;
	}

	public override void Generate()
	{
		if (!WillHappen())
		{
			return;
		}
		float centerX = 0f;
		float centerY = 0f;
		List<EnemyGroup> groups = new List<EnemyGroup>();
		List<EnemyGroup> candidates = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEnemyGroups(randomEvent.eventRoom.dangerLevel - 5f, randomEvent.eventRoom.dangerLevel, tags);
		if (candidates == null)
		{
			Debug.Log("No enemygroups found for danger range: " + (randomEvent.eventRoom.dangerLevel - 5f) + " - " + randomEvent.eventRoom.dangerLevel + "  | tags: " + tags + " roomID: " + randomEvent.eventRoom.roomID);
		}
		if (candidates != null && candidates.Count > 0)
		{
			// The loop makes up to 150 random draws. When the map started at danger level 4 or
			// lower, groups that contain an elite at the event level are rejected. If every draw
			// is rejected, groups stays empty and the fallback runs.
			for (int i = 0; i < 150; i++)
			{
				EnemyGroup candidate = candidates.GetRandom();
				if (((GameMap)randomEvent.eventRoom.parentMap).mapTarget.mapGenerationInitialDangerLevel <= 4 && candidate.ContainsElite(randomEvent.eventLevel))
				{
					continue;
				}
				groups.Add(candidate);
				break;
			}
		}
		if (groups.Count == 0)
		{
			Action_SpawnEntities action_SpawnEntities = new Action_SpawnEntities(null, tags[0], 0f, 0f, 0f, 0f, null, null, 0, 0, 0, null, "enemy_minion", false, null, null, RoomHatch.Type.numTypes, false, false, false, true);
			action_SpawnEntities.SetRandomEvent(randomEvent);
			action_SpawnEntities.Generate();
			foreach (Entity entity in action_SpawnEntities.entities)
			{
				AddSpawnedEnemy(entity);
			}
			return;
		}
		EnemyGroup enemyGroup = null;
		// At this point groups holds exactly one entry, so enemyGroup is that group; subgroups are
		// appended after it.
		if (groups.Count == 1)
		{
			enemyGroup = groups[0];
		}
		groups.AddRange(MonoSingletonMultiScene<EnemyStatHandler>.instance.GetSubGroups(enemyGroup));
		if (centered)
		{
			// These start at opposite extremes so that the first offset seen sets both bounds.
			float minX = 100000f;
			float maxX = -100000f;
			float minY = 100000f;
			float maxY = -100000f;
			foreach (EnemyGroup group in groups)
			{
				foreach (EnemyGroup.EnemyData enemy in group.Enemies)
				{
					if (enemy.xOffset > maxX)
					{
						maxX = enemy.xOffset;
					}
					if (enemy.xOffset < minX)
					{
						minX = enemy.xOffset;
					}
					if (enemy.yOffset > maxY)
					{
						maxY = enemy.yOffset;
					}
					if (enemy.yOffset < minY)
					{
						minY = enemy.yOffset;
					}
				}
			}
			// The midpoint of the offset box, e.g. x offsets from -2 to 4 give centerX = 1, so the
			// spawned spread runs from -3 to 3.
			centerX = minX + (maxX - minX) / 2f;
			centerY = minY + (maxY - minY) / 2f;
		}
		List<GameEntity> spawnedEntities = new List<GameEntity>();
		foreach (EnemyGroup group in groups)
		{
			foreach (EnemyGroup.EnemyData enemy in group.Enemies)
			{
				Entity entity = null;
				if (!string.IsNullOrEmpty(enemy.group))
				{
					// A member given as a group is resolved to a random entity of that group at
					// the event level; a null result skips the member.
					EntityStats randomEntityStat = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetRandomEntityStat(enemy.group, randomEvent.eventLevel);
					if (randomEntityStat != null)
					{
						// Without centering, centerX and centerY stay 0, so the raw offsets are
						// used.
						entity = Enemy.Spawn(EntityModelManager.instance.GetModel(randomEntityStat.entityModelName), enemy.aiProfile, randomEvent.eventRoom, new Vector2(0.5f, 0.5f), new Vector2(enemy.xOffset, enemy.yOffset) - new Vector2(centerX, centerY), Singleton<SettingsManager>.instance.GetContentLevel());
					}
				}
				else
				{
					entity = Enemy.Spawn(EntityModelManager.instance.GetModel(enemy.model), enemy.aiProfile, randomEvent.eventRoom, new Vector2(0.5f, 0.5f), new Vector2(enemy.xOffset, enemy.yOffset) - new Vector2(centerX, centerY), Singleton<SettingsManager>.instance.GetContentLevel());
				}
				if (entity != null)
				{
					AddSpawnedEnemy(entity);
					Enemy spawnedEnemy = entity as Enemy;
					if (spawnedEnemy != null)
					{
						spawnedEnemy.spawnRoom = randomEvent.eventRoom;
					}
					randomEvent.entities.Add(entity);
					if (entity.stats.hint != null)
					{
						randomEvent.entityHints.Add(entity.stats.hint);
					}
					spawnedEntities.Add(entity as GameEntity);
				}
			}
		}
		// The patrol flag is read from the main group only. Members that cannot walk are logged
		// but stay in the formation.
		if (enemyGroup.Patrol)
		{
			FormationGroup formationGroup = new FormationGroup(spawnedEntities);
			if (formationGroup.leader != null)
			{
				// Only the formation leader gets the patrol task, at priority 5.
				formationGroup.leader.ai.AddTask(new EnemyAITask_Patrol(formationGroup.leader.ai, formationGroup.leader.currentRoom), 5, false);
			}
			foreach (GameEntity member in spawnedEntities)
			{
				if (!member.SupportsWalking())
				{
					Debug.LogError(member.name + " was added to a patrolling formation (" + enemyGroup.id + "), but the entity does not support walking!");
				}
			}
		}
		SpawnLootHoarderIfPossible();
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SpawnRandomEnemyGroup action_SpawnRandomEnemyGroup = new Action_SpawnRandomEnemyGroup(centered, tags);
		action_SpawnRandomEnemyGroup.CloneFrom(this, myEvent);
		return action_SpawnRandomEnemyGroup;
	}
}
