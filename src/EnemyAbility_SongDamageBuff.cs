/*
 * Song that gives nearby friendly entities a damage amplification status effect. CanBeUsed
 * requires another living friendly within range, and StartUsing plays special action 3.
 * ProcessDamageBuff hands out the effect on each call without a timer of its own.
 */
using Extensions;
using UnityEngine;

public class EnemyAbility_SongDamageBuff : EnemyAbilityHandler
{
	public EnemyAbility_SongDamageBuff(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		range = 1f;
		cooldownTime = 15f;
		executionTime = 6f;
		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_song_damage_buff;
		aiTaskIDs = new int[1] { EnemyAITask.singDamageBuffSong };
	}

	public override bool CanBeUsed()
	{
		return IsSomeoneFriendlyWithinRange();
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction(3);
		}
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, usedTool: true);
	}

	private bool IsSomeoneFriendlyWithinRange()
	{
		Vector3 position = parentEntity.transform.position;
		// Unlike the damage song's check, dead friendlies here do not count toward letting the
		// song start.
		return !parentEntity.currentRoom.IsTrueForEachEntity((Entity e) => e == parentEntity || e.dead || !parentEntity.IsFriendly(e) || Vector2.Distance(e.transform.position, position) >= range, true, true);
	}

	public void ProcessDamageBuff()
	{
		Vector3 position = parentEntity.transform.position;
		parentEntity.currentRoom.ForEachEntity(delegate(Entity e)
		{
			GameEntity gameEntity = (GameEntity)e;
			// Entities that already carry a damage amplification effect are skipped, so repeated
			// calls do not stack effects.
			if (!gameEntity.dead && parentEntity.IsFriendly(gameEntity) && !gameEntity.actualStatics.HasDebuffOfType(StatusEffectType.damageAmplification) && Vector2.Distance(gameEntity.transform.position, position) < range)
			{
				gameEntity.actualStatics.AddNewStatusEffect(new SE_DamageAmplification(gameEntity, parentEntity, range));
			}
		}, true, true);
	}
}
