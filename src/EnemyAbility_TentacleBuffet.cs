/*
 * Static area knockback. CanBeUsed checks only landing-party crew, by horizontal distance. Use
 * throws back every living, non-incapacitated hostile in the room whose horizontal distance is
 * under range, and cancels any tool use or reload in progress. Special action 3 is triggered in
 * both StartUsing and Use, and only the host applies the knockback.
 */
using Extensions;
using UnityEngine;

public class EnemyAbility_TentacleBuffet : EnemyAbilityHandler
{
	public EnemyAbility_TentacleBuffet(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		isStaticTool = true;
		range = 1.25f;
		cooldownTime = 8f;
		executionTime = 0.5f;
		stationaryTime = 1.5f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_tentacle_buffet;
		aiTaskIDs = new int[1] { EnemyAITask.tentacleBuffet };
	}

	public override bool CanBeUsed()
	{
		return IsSomeoneWithinRange();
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
		if (user.entityAnimator != null)
		{
			user.entityAnimator.TriggerSpecialAction(3);
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		Vector3 origin = user.transform.position;
		user.currentRoom.ForEachEntity(delegate(Entity e)
		{
			GameEntity gameEntity = (GameEntity)e;
			if (!gameEntity.dead && !gameEntity.incapacitated && !user.IsFriendly(gameEntity))
			{
				// Only the x distance counts, so height differences within the room do not limit
				// the reach.
				float distance = Mathf.Abs(origin.x - gameEntity.transform.position.x);
				if (!(distance >= range))
				{
					// The sign comes from IsToTheLeft, and the push weakens with distance: at 0.5
					// with range 1.25, t is 0.4 and the horizontal speed is 3 × 0.6 = 1.8. The
					// upward speed is always 1.5.
					Vector3 velocity = new Vector3((user.IsToTheLeft(gameEntity) ? (-1f) : 1f) * Mathf.Lerp(3f, 0f, distance / range), 1.5f);
					gameEntity.SetVelocity(velocity);
					if (gameEntity.usingTool)
					{
						gameEntity.toolBeingUsed.Interrupt(gameEntity);
					}
					if (gameEntity.weapon != null && gameEntity.weapon.reloading)
					{
						gameEntity.weapon.InterruptReload();
					}
					if (gameEntity.secondaryWeapon != null && gameEntity.secondaryWeapon.reloading)
					{
						gameEntity.secondaryWeapon.InterruptReload();
					}
				}
			}
		}, true, true);
	}

	private bool IsSomeoneWithinRange()
	{
		Vector3 position = parentEntity.transform.position;
		foreach (Character crewMember in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			if (!crewMember.dead && !crewMember.incapacitated && Mathf.Abs(position.x - crewMember.transform.position.x) < range)
			{
				return true;
			}
		}
		return false;
	}
}
