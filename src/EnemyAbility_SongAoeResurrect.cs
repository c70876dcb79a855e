/*
 * Song that revives dead friendly entities near the singer with 40% of their max health after a
 * one second non-interruptible cast. CanBeUsedOn allows the start when there is one eligible
 * corpse. Use, on the host only, then revives every entity in the room that passes the same check
 * and lies within 1.2 of the singer.
 */
using Extensions;
using UnityEngine;

public class EnemyAbility_SongAoeResurrect : EnemyAbilityHandler
{
	public EnemyAbility_SongAoeResurrect(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		range = 1.2f;
		cooldownTime = 15f;
		executionTime = 1f;
		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_song_aoe_resurrect;
		aiTaskIDs = new int[1] { EnemyAITask.singAoeResurrectSong };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Disabled corpses are excluded, as are those that can resurrect others themselves.
		if (target.dead && !target.disabled && user.IsFriendly(target) && !target.HasResurrectingAbilities())
		{
			return target.CanBeRevived();
		}
		return false;
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction(2);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		Vector3 position = user.transform.position;
		user.currentRoom.ForEachEntity(delegate(Entity e)
		{
			GameEntity gameEntity = (GameEntity)e;
			if (CanBeUsedOn(user, gameEntity) && Vector2.Distance(position, gameEntity.transform.position) < range)
			{
				// A corpse with 500 max health returns with 200.
				gameEntity.Revive(user, 0.4f * gameEntity.actualStatics.TotalMaxHealth());
			}
		}, true, true);
	}
}
