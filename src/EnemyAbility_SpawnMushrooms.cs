/*
 * Summoning ability that spawns one mushroom minion per use and keeps at most three alive.
 * spawnedEnemies holds the live summons: Use adds each new one and subscribes OnMushroomDeath,
 * which removes it again. CanBeUsed stays false while the list holds three. The animation plays on
 * every peer, but only the host spawns.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyAbility_SpawnMushrooms : EnemyAbilityHandler
{
	private const int MaxEnemies = 3;

	private List<GameEntity> spawnedEnemies;

	public EnemyAbility_SpawnMushrooms(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		cooldownTime = 12f;
		executionTime = 1f;
		stationaryTime = 1f;
		castBarVisible = false;
		range = 0.15f;
		usageType = ToolUsage.enemy_spawn_worms;
		aiTaskIDs = new int[2] { EnemyAITask.spawnMushrooms, EnemyAITask.spawnMushroomsMounted };
		spawnedEnemies = new List<GameEntity>();
	}

	public override bool CanBeUsed()
	{
		return spawnedEnemies.Count < 3;
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, usedTool: true);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAttack();
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		string modelName = "trychfilian_mushroom_minion";
		bool isDreamshroom = false;
		// When the coin flip succeeds, a dreamshroom is spawned instead and set onto the floor
		// under the grip point with a random floor offset. The regular minion appears at the grip
		// point, or at the user when there is no grip point.
		if (Utils.FlipCoin(0.5f))
		{
			modelName = "trychfilian_dreamshroom";
			isDreamshroom = true;
		}
		GameObject model = EntityModelManager.instance.GetModel(modelName);
		// If the model is not found, nothing spawns and no slot is used.
		if (model != null)
		{
			Vector3 position = ((user.weaponGripPoint != null) ? user.weaponGripPoint.transform.position : user.transform.position);
			if (isDreamshroom)
			{
				Room currentRoom = user.currentRoom;
				position.y = currentRoom.FloorHeight(position.x, position.y) + currentRoom.CalculateRandomFloorOffset(position);
			}
			GameEntity gameEntity = SubEntity.SpawnSubEntity(model, user.currentRoom, position) as GameEntity;
			gameEntity.triggerSpawnAnimation = true;
			gameEntity.spawnEffectPrefab = MonoSingleton<EffectContainer>.instance.mushroomSpawnEffect;
			gameEntity.OnEntityDeath += OnMushroomDeath;
			spawnedEnemies.Add(gameEntity);
		}
	}

	private void OnMushroomDeath(Entity e, Entity killer)
	{
		GameEntity mushroom = (GameEntity)e;
		if (spawnedEnemies.Contains(mushroom))
		{
			spawnedEnemies.Remove(mushroom);
		}
	}
}
