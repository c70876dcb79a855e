/*
 * Song that damages hostile entities around the singer twice per second. CanBeUsed blocks the song
 * when a friendly entity is near. StartUsing plays special action 3 and resets the tick clock.
 * ProcessDamage applies one tick whenever 0.5 seconds have passed since the last one.
 */
using Extensions;
using UnityEngine;

public class EnemyAbility_SongAoeDamage : EnemyAbilityHandler
{
	private const float ticksPerSecond = 2f;

	private float previousTick;

	private float tickAmount;

	public EnemyAbility_SongAoeDamage(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		range = 1f;
		cooldownTime = 4f;
		executionTime = 6f;
		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_song_aoe_damage;
		aiTaskIDs = new int[1] { EnemyAITask.singAoeDamageSong };
		// Fixed per tick from the singer's level at construction: level 3 gives 15 per tick, or 30
		// per second.
		tickAmount = 5f * parent.stats.level;
	}

	public override bool CanBeUsed()
	{
		return !IsSomeoneFriendlyWithinRange();
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction(3);
		}
		previousTick = Time.time;
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, usedTool: true);
	}

	private bool CanUseSomeOtherAbility()
	{
		foreach (ToolUsageHandler tool in parentEntity.toolList)
		{
			if (tool != this && tool.CanBeUsed() && !tool.IsInCooldown() && !tool.ShouldStayStationary())
			{
				return true;
			}
		}
		return false;
	}

	private bool IsSomeoneFriendlyWithinRange()
	{
		Vector3 position = parentEntity.transform.position;
		// The predicate accepts the singer itself, hostiles, and anything at least range away.
		// Negating the result makes any other friendly closer than range block the song.
		return !parentEntity.currentRoom.IsTrueForEachEntity((Entity e) => e == parentEntity || !parentEntity.IsFriendly(e) || Vector2.Distance(e.transform.position, position) >= range, true, true);
	}

	public void ProcessDamage()
	{
		float time = Time.time;
		if (time - previousTick >= 0.5f)
		{
			previousTick = time;
			Vector3 position = parentEntity.transform.position;
			parentEntity.currentRoom.ForEachEntity(delegate(Entity e)
			{
				GameEntity gameEntity = (GameEntity)e;
				// Only dead and friendly entities are skipped, so incapacitated hostiles within
				// range still take damage.
				if (!gameEntity.dead && !parentEntity.IsFriendly(gameEntity) && Vector2.Distance(gameEntity.transform.position, position) < range)
				{
					gameEntity.OnDamage(parentEntity, null, tickAmount, DamageType.physical);
				}
			}, true, true);
		}
	}
}
