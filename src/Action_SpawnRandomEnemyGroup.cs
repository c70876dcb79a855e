using System.Collections.Generic;
using Extensions;
using UnityEngine;

/// <summary>
/// Spawns one enemy group picked by tags from the event room's danger range, optionally centred on
/// the room's middle.
/// </summary>
public class Action_SpawnRandomEnemyGroup : Action_EnemySpawnParent
{
	private string[] tags;

	private bool centered;

	/// <summary>
	/// centerGroup shifts the whole group so its bounding box is centred on the spawn anchor; tags
	/// are passed to the group lookup.
	/// </summary>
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
		float num = 0f;
		float num2 = 0f;
		List<EnemyGroup> list = new List<EnemyGroup>();
		// The lookup window is the five danger points up to and including the room's danger level,
		// e.g. room danger 12 gives groups rated 7 to 12.
		List<EnemyGroup> list2 = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEnemyGroups(randomEvent.eventRoom.dangerLevel - 5f, randomEvent.eventRoom.dangerLevel, tags);
		if (list2 == null)
		{
			Debug.Log("No enemygroups found for danger range: " + (randomEvent.eventRoom.dangerLevel - 5f) + " - " + randomEvent.eventRoom.dangerLevel + "  | tags: " + tags + " roomID: " + randomEvent.eventRoom.roomID);
		}
		if (list2 != null && list2.Count > 0)
		{
			for (int i = 0; i < 150; i++)
			{
				EnemyGroup random = list2.GetRandom();
				// Maps generated at an initial danger level of 4 or less skip groups that contain
				// an elite at this event level.
				if (((GameMap)randomEvent.eventRoom.parentMap).mapTarget.mapGenerationInitialDangerLevel <= 4 && random.ContainsElite(randomEvent.eventLevel))
				{
					continue;
				}
				list.Add(random);
				break;
			}
		}
		if (list.Count == 0)
		{
			// The fallback spawns minions by the first tag, so tags must hold at least one entry
			// or this line throws.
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
		if (list.Count == 1)
		{
			enemyGroup = list[0];
		}
		// Sub-groups of the chosen group are spawned alongside it and take part in the same
		// centring and patrol setup.
		list.AddRange(MonoSingletonMultiScene<EnemyStatHandler>.instance.GetSubGroups(enemyGroup));
		if (centered)
		{
			// Min and max start at ±100000 so the first enemy offset always replaces them.
			float num3 = 100000f;
			float num4 = -100000f;
			float num5 = 100000f;
			float num6 = -100000f;
			foreach (EnemyGroup item in list)
			{
				foreach (EnemyGroup.EnemyData enemy in item.Enemies)
				{
					if (enemy.xOffset > num4)
					{
						num4 = enemy.xOffset;
					}
					if (enemy.xOffset < num3)
					{
						num3 = enemy.xOffset;
					}
					if (enemy.yOffset > num6)
					{
						num6 = enemy.yOffset;
					}
					if (enemy.yOffset < num5)
					{
						num5 = enemy.yOffset;
					}
				}
			}
			// The midpoint of the offset box, e.g. x offsets from -2 to 4 give num = 1, so the
			// spawned spread runs from -3 to 3.
			num = num3 + (num4 - num3) / 2f;
			num2 = num5 + (num6 - num5) / 2f;
		}
		List<GameEntity> list3 = new List<GameEntity>();
		foreach (EnemyGroup item2 in list)
		{
			foreach (EnemyGroup.EnemyData enemy2 in item2.Enemies)
			{
				Entity entity2 = null;
				if (!string.IsNullOrEmpty(enemy2.group))
				{
					EntityStats randomEntityStat = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetRandomEntityStat(enemy2.group, randomEvent.eventLevel);
					if (randomEntityStat != null)
					{
						// Every enemy is anchored to the room centre (0.5, 0.5), and the group
						// midpoint is subtracted so centring moves all members equally.
						entity2 = Enemy.Spawn(EntityModelManager.instance.GetModel(randomEntityStat.entityModelName), enemy2.aiProfile, randomEvent.eventRoom, new Vector2(0.5f, 0.5f), new Vector2(enemy2.xOffset, enemy2.yOffset) - new Vector2(num, num2), Singleton<SettingsManager>.instance.GetContentLevel());
					}
				}
				else
				{
					entity2 = Enemy.Spawn(EntityModelManager.instance.GetModel(enemy2.model), enemy2.aiProfile, randomEvent.eventRoom, new Vector2(0.5f, 0.5f), new Vector2(enemy2.xOffset, enemy2.yOffset) - new Vector2(num, num2), Singleton<SettingsManager>.instance.GetContentLevel());
				}
				if (entity2 != null)
				{
					AddSpawnedEnemy(entity2);
					Enemy enemy3 = entity2 as Enemy;
					if (enemy3 != null)
					{
						enemy3.spawnRoom = randomEvent.eventRoom;
					}
					randomEvent.entities.Add(entity2);
					if (entity2.stats.hint != null)
					{
						randomEvent.entityHints.Add(entity2.stats.hint);
					}
					list3.Add(entity2 as GameEntity);
				}
			}
		}
		// A patrol task goes only to the formation leader; the other members are expected to
		// follow through the formation.
		if (enemyGroup.Patrol)
		{
			FormationGroup formationGroup = new FormationGroup(list3);
			if (formationGroup.leader != null)
			{
				formationGroup.leader.ai.AddTask(new EnemyAITask_Patrol(formationGroup.leader.ai, formationGroup.leader.currentRoom), 5, false);
			}
			foreach (GameEntity item3 in list3)
			{
				if (!item3.SupportsWalking())
				{
					Debug.LogError(item3.name + " was added to a patrolling formation (" + enemyGroup.id + "), but the entity does not support walking!");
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
