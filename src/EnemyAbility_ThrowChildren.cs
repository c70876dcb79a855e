/*
 * Spawns a sub-entity from a named model above the user and throws it forward; only the non-client
 * side spawns. Living children are tracked in a list that death events shrink, and
 * canSpawnMoreChildren reports whether fewer than three remain.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyAbility_ThrowChildren : EnemyAbilityHandler
{
	private List<Entity> spawnedEntities;

	private const int MaxChildren = 3;

	public EnemyAbility_ThrowChildren(GameEntity parent) : base(parent)
	{
		hasTarget = false;
		cooldownTime = 5.0f;
		executionTime = 0.7f;
		stationaryTime = 1.0f;

		castBarVisible = false;
		isInterrutable = false;

		usageType = ToolUsage.enemy_throw_children;
		spawnedEntities = new List<Entity>();
		aiTaskIDs = new int [] { EnemyAITask.throwChildren };
	}

	public bool canSpawnMoreChildren
	{
		get { return spawnedEntities.Count < MaxChildren; }
	}

	public override void StartUsing (GameEntity user)
	{
		base.StartUsing (user);

		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAttack();
		}
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, true);
		
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }

		GameObject model = EntityModelManager.instance.GetModel("forest_spiky");
		if (model != null)
		{
			Entity child = SubEntity.SpawnSubEntity(model, user.currentRoom, user.transform.position + new Vector3(0f, 0.3f, 0f), null, true, false, true);
			if (child != null)
			{
				// The death handler removes the child from the list, which frees a slot in
				// canSpawnMoreChildren.
				child.OnEntityDeath += OnSubEntityDeath;
				spawnedEntities.Add(child);

				// The child spawns 0.3 above the user and is launched at 0.7 horizontally toward
				// the user's facing side and 1 upward.
				Vector3 velo = new Vector3( user.IsFacingLeft() ? -0.7f : 0.7f, 1f, 0f);
				child.SetVelocity(velo);
			}
		}
	}

	private void OnSubEntityDeath (Entity entity, Entity killer)
	{
		if (spawnedEntities.Contains(entity))
		{
			spawnedEntities.Remove(entity);
		}
	}
}
