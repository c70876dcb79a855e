/*
 * Base for event actions that spawn enemies. Subclasses record each spawned entity through
 * AddSpawnedEnemy, which also records the rider of a mounted enemy, and Cleanup destroys
 * everything recorded. The constructor marks the action to be ignored once completed.
 * SpawnLootHoarderIfPossible makes a small random roll to add a loot hoarder to the event room, at
 * most once per map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public abstract class Action_EnemySpawnParent : EventAction
{
	private List<Entity> spawnedEntities;

	public Action_EnemySpawnParent()
	{
		ignoreWhenCompleted = true;
		spawnedEntities = new List<Entity>();
	}

	/// <summary>
	/// The wrapper reads the live list, so entities added later still show through it.
	/// </summary>
	public ReadOnlyCollection<Entity> entities { get { return spawnedEntities.AsReadOnly(); } }

	protected void AddSpawnedEnemy(Entity enemy)
	{
		// Duplicates are skipped, so a rider is added only with the first registration of its
		// mount.
		if (!spawnedEntities.Contains(enemy))
		{
			spawnedEntities.Add(enemy);

			MountableEntity enemyMount = enemy.GetComponent<MountableEntity>();
			if (enemyMount != null && enemyMount.rider != null)
			{
				spawnedEntities.Add(enemyMount.rider);
			}
		}
	}

	public override void Cleanup()
	{
		foreach (Entity e in spawnedEntities)
		{
			// Every recorded entity must be a GameEntity, or this cast throws
			// InvalidCastException.
			GameEntity ge = (GameEntity)e;
			ge.DestroyImmediately();
		}
	}

	protected void SpawnLootHoarderIfPossible()
	{
		GameMap parentMap = (GameMap)randomEvent.eventRoom.parentMap;
		//Random spawn possibility for lootboss	
		if (!parentMap.lootHoarderSpawned && UnityEngine.Random.Range(0.0f, 1.0f) < 0.015f) //1.5% chance to spawn
		{
			GameObject enemyObject = EntityModelManager.instance.GetModel("loot_hoarder");
			if (enemyObject == null)
			{
				return;
			}

			GameEntity newEnemy = Enemy.Spawn(enemyObject, null, randomEvent.eventRoom) as GameEntity;
			if (newEnemy != null)
			{
				parentMap.SetLootHoarderSpawned();
				newEnemy.AddType(GameEntityType.lootHoarder);
			}
		}
	}
}
