/*
 * Channelled corrosion attack. StartUsing holds animator special state 1 and arms the tick timer,
 * StopUsing releases the state, and ProcessPuke deals the damage in ticks. Each ProcessPuke call
 * deals at most one tick, and ticks are spaced 0.25 seconds apart.
 */
using UnityEngine;

public class EnemyAbility_MushroomPuke : EnemyAbilityHandler
{
	private const float TicksPerSecond = 4f;

	private float nextTick;

	private float tickDamage;

	public EnemyAbility_MushroomPuke(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		range = 0.75f;
		cooldownTime = 3f;
		executionTime = 4f;
		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_mushroom_puke;
		aiTaskIDs = new int[1] { EnemyAITask.mushroomPuke };
		// Damage per tick is fixed at construction from the parent's level: level 4 gives 20 per
		// tick, or 80 per second.
		tickDamage = 5f * parentEntity.stats.level;
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		if (!target.dead && !target.incapacitated)
		{
			return !user.IsFriendly(target);
		}
		return false;
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		// The first tick waits 1.25 seconds, one second longer than the normal 0.25 spacing.
		nextTick = Time.time + 0.25f + 1f;
		if (user.entityAnimator != null)
		{
			user.entityAnimator.SetSpecialState(1, true);
		}
	}

	public override void StopUsing(GameEntity user, bool usedTool = false)
	{
		base.StopUsing(user, usedTool);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.SetSpecialState(1, false);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
	}

	public void ProcessPuke()
	{
		float time = Time.time;
		if (!(time < nextTick))
		{
			nextTick = time + 0.25f;
			Vector3 position = parentEntity.transform.position;
			parentEntity.currentRoom.ForEachEntity(delegate(Entity e)
			{
				GameEntity gameEntity = (GameEntity)e;
				// Hits living, grounded, non-incapacitated hostiles in front of the parent that
				// are closer than range plus the parent's hit radius; with a hit radius of 0.25
				// the reach is 0.75 + 0.25 = 1.0.
				if (!gameEntity.dead && !gameEntity.incapacitated && !gameEntity.inAir && !parentEntity.IsFriendly(gameEntity) && parentEntity.IsInFront(gameEntity) && Vector2.Distance(position, gameEntity.transform.position) < range + parentEntity.stats.hitRadius)
				{
					gameEntity.OnDamage(parentEntity, null, tickDamage, DamageType.corrosion);
				}
			}, true, true);
		}
	}
}
