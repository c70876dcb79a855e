/*
 * Places enemies behind free hatches of one type in the event room. RoomMeetsRequirements screens
 * candidate rooms, Generate rolls how many enemies to spawn, and PostGenerate spawns them, each
 * into its own hatch. Each spawned enemy joins the event's entities and lowers the room's danger
 * level by its cost. It is then marked as the hatch's occupant and given a task to stay behind the
 * hatch. A maximum of zero means "fill every free hatch".
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class Action_SpawnEnemiesIntoHatches : EventAction
{
	private string enemyType;

	private string enemyGroup;

	private int minEnemies;

	private int maxEnemies;

	private string aiProfile;

	private RoomHatch.Type hatchType;

	private int enemyCountToBeSpawned;

	private string idGroup;

	public Action_SpawnEnemiesIntoHatches(string type, string group, int min, int max, RoomHatch.Type typeOfHatch, string AIProfile, string idGroup)
	{
		// A maximum below the minimum is raised to it; for example, min 3 and max 1 both become 3.
		max = ((min <= max) ? max : min);
		enemyType = type;
		enemyGroup = group;
		minEnemies = min;
		maxEnemies = max;
		hatchType = typeOfHatch;
		aiProfile = AIProfile;
		this.idGroup = idGroup;
		ignoreWhenCompleted = true;
	}

	public override bool RoomMeetsRequirements(Room room)
	{
		if (!room.instantiated)
		{
			// Rooms that are not yet instantiated pass without any hatch count being checked.
			return true;
		}
		int unoccupiedHatchCount = room.hatches.GetUnoccupiedHatchCount(hatchType);
		if (maxEnemies == 0)
		{
			// With a maximum of zero, one free hatch is enough; otherwise the room needs as many
			// free hatches as the maximum, so max 4 needs 4.
			return unoccupiedHatchCount != 0;
		}
		return maxEnemies <= unoccupiedHatchCount;
	}

	public override void Generate()
	{
		if (!WillHappen())
		{
			return;
		}
		if (maxEnemies != 0)
		{
			// Random.Range with ints excludes its upper bound, hence the +1; min 2 and max 4 can
			// give 2, 3 or 4.
			enemyCountToBeSpawned = UnityEngine.Random.Range(minEnemies, maxEnemies + 1);
		}
	}

	public override void PostGenerate()
	{
		if (!happened)
		{
			return;
		}
		Room eventRoom = randomEvent.eventRoom;
		// Only hatches that are both unoccupied and not destroyed are used.
		List<RoomHatch> hatches = eventRoom.hatches.GetHatches(hatchType, (RoomHatch x) => !x.IsOccupied() && !x.destroyed);
		if ((maxEnemies == 0 && enemyCountToBeSpawned == 0) || enemyCountToBeSpawned > hatches.Count)
		{
			// A zero maximum fills every hatch, and a roll larger than the hatch count is cut
			// down; for example, rolling 5 with 3 free hatches spawns 3.
			enemyCountToBeSpawned = hatches.Count;
		}
		if (enemyCountToBeSpawned > hatches.Count)
		{
			Debug.LogError("Action_SpawnEnemiesIntoHatches: Not enough hatches to spawn " + enemyCountToBeSpawned + " enemies! Event: " + randomEvent.eventData.name + ", room: " + eventRoom.name);
			return;
		}
		bool eliteSpawned = false;
		for (int i = 0; i < enemyCountToBeSpawned; i++)
		{
			GameObject model = null;
			// A fixed enemy type wins over a group; with neither, any random model is used.
			if (enemyType != null)
			{
				model = EntityModelManager.instance.GetModel(enemyType);
			}
			else if (enemyGroup != null)
			{
				List<ModelInfo> eliteModels = new List<ModelInfo>();
				// Only the first hatch whose elite pick succeeds gets an elite; after that, eliteSpawned
				// keeps later hatches on the normal group pick.
				if (!eliteSpawned && hatches[i].validElitePrefabs.Length != 0)
				{
					for (int j = 0; j < hatches[i].validElitePrefabs.Length; j++)
					{
						GameObject elitePrefab = hatches[i].validElitePrefabs[j];
						ModelInfo modelInfo = elitePrefab.GetComponent<ModelInfo>();
						if (modelInfo != null)
						{
							EntityStats entityStats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(modelInfo.modelName);
							// An elite qualifies only if its minimum level is at most the event
							// level and its danger cost fits the room's current danger level,
							// which drops as earlier enemies spawn.
							if (entityStats.minLevel <= randomEvent.eventLevel && entityStats.dangerCost <= randomEvent.eventRoom.dangerLevel)
							{
								eliteModels.Add(modelInfo);
							}
						}
					}
				}
				if (eliteModels.Count != 0)
				{
					model = EntityModelManager.instance.GetModel(eliteModels.GetRandom().modelName);
				}
				if (model != null)
				{
					eliteSpawned = true;
				}
				else
				{
					model = EntityModelManager.instance.GetRandomModel(enemyGroup, randomEvent.eventLevel);
				}
			}
			else
			{
				model = EntityModelManager.instance.GetRandomModel();
			}
			if (model == null)
			{
				// The index i also selects the hatch, so a missing model leaves that hatch empty
				// and the action spawns one fewer enemy.
				continue;
			}
			EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(aiProfile);
			Vector3 position = hatches[i].enemySpawnPoint.position;
			GameEntity gameEntity = Enemy.Spawn(model, profile, eventRoom, position) as GameEntity;
			if (!(gameEntity != null))
			{
				continue;
			}
			randomEvent.entities.Add(gameEntity);
			if (gameEntity.stats.hint != null)
			{
				randomEvent.entityHints.Add(gameEntity.stats.hint);
			}
			// The cost is subtracted from the room's current danger; for example, danger 10 minus
			// cost 3 gives 7 for the remaining elite checks.
			randomEvent.eventRoom.SetDangerLevel(randomEvent.eventRoom.dangerLevel - gameEntity.stats.dangerCost, randomEvent.eventRoom.eventDangerLevel, randomEvent.eventRoom.distanceFromStartRoom);
			Enemy enemy = gameEntity as Enemy;
			if (enemy != null)
			{
				enemy.spawnRoom = eventRoom;
			}
			gameEntity.SetPosition(position, true);
			hatches[i].AddOccupant(gameEntity);
			gameEntity.ai.RefreshState();
			// The stay-behind-hatch task is added with priority 10.
			gameEntity.ai.AddTask(new GameEntityAITask_StayBehindHatch(gameEntity.ai), 10, false);
			if (!string.IsNullOrEmpty(idGroup))
			{
				gameEntity.AddEventIDGroup(idGroup);
			}
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SpawnEnemiesIntoHatches action_SpawnEnemiesIntoHatches = new Action_SpawnEnemiesIntoHatches(enemyType, enemyGroup, minEnemies, maxEnemies, hatchType, aiProfile, idGroup);
		action_SpawnEnemiesIntoHatches.CloneFrom(this, myEvent);
		return action_SpawnEnemiesIntoHatches;
	}
}
