/*
 * Song that heals friendly entities around the singer once per second. CanBeUsed looks for a
 * living friendly below 99% relative health within range. StartUsing plays special action 1 and
 * resets the tick clock. ProcessHeal heals at most once per call, and only after a full second has
 * passed.
 */
using Extensions;
using UnityEngine;

public class EnemyAbility_SongAoeHeal : EnemyAbilityHandler
{
	private const float ticksPerSecond = 1f;

	private float previousTick;

	private float tickAmount;

	public EnemyAbility_SongAoeHeal(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		range = 1f;
		cooldownTime = 10f;
		executionTime = 6f;
		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_song_aoe_heal;
		aiTaskIDs = new int[1] { EnemyAITask.singAoeHealSong };
		tickAmount = 5f * parent.stats.level;
	}

	public override bool CanBeUsed()
	{
		return IsSomeoneHealableWithinRange();
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction(1);
		}
		previousTick = Time.time;
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, usedTool: true);
	}

	private bool IsSomeoneHealableWithinRange()
	{
		Vector3 position = parentEntity.transform.position;
		return !parentEntity.currentRoom.IsTrueForEachEntity(delegate(Entity e)
		{
			GameEntity gameEntity = (GameEntity)e;
			// Starting needs health below 0.99, but ticks heal anything below 1.0, so an ally at
			// 0.995 is topped up only while the song is already running.
			return gameEntity.dead || !parentEntity.IsFriendly(gameEntity) || gameEntity.actualStatics.relativeHealth >= 0.99f || Vector2.Distance(gameEntity.transform.position, position) >= range;
		}, true, true);
	}

	public void ProcessHeal()
	{
		float time = Time.time;
		if (time - previousTick < 1f)
		{
			return;
		}
		previousTick = time;
		Vector3 position = parentEntity.transform.position;
		parentEntity.currentRoom.ForEachEntity(delegate(Entity e)
		{
			GameEntity gameEntity = (GameEntity)e;
			if (!gameEntity.dead && parentEntity.IsFriendly(gameEntity) && gameEntity.actualStatics.relativeHealth < 1f && Vector2.Distance(gameEntity.transform.position, position) < range)
			{
				// Other friendlies that have their own AoE heal are skipped; the return exits only
				// this entity's callback, not the loop.
				if (gameEntity != parentEntity && gameEntity.HasAoeHealAbilities())
				{
					return;
				}
				// Each heal replaces tickAmount with the smaller of the level-and-crew cap and
				// 6.66% of the entity's max health: 300 max health gives 19.98 unless the cap is
				// lower.
				tickAmount = Mathf.Min(Entity.MaxHealingAmount(parent.stats.level, MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount), 0.0666f * gameEntity.actualStatics.TotalMaxHealth());
				gameEntity.OnHeal(parentEntity, tickAmount);
			}
		}, true, true);
	}
}
