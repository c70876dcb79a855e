/*
 * Enemy ability that drops a fire bomb from the weapon grip point and, when the bomb explodes,
 * places a fire trap on the floor beneath it. StartUsing plays special action 1. Use ends usage,
 * turns toward the user's current target, spawns the projectile and subscribes the trap placement
 * to its OnExplode event.
 */
using UnityEngine;

public class EnemyAbility_FireBomb : EnemyAbilityHandler
{
	public EnemyAbility_FireBomb(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		cooldownTime = 15f;
		executionTime = 0.25f;
		stationaryTime = 1.5f;
		range = 0.15f;
		usageType = ToolUsage.enemy_fire_bomb;
		aiTaskIDs = new int[1] { EnemyAITask.dropFireBombs };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		if (!target.dead && !target.incapacitated)
		{
			return !user.IsFriendly(target);
		}
		return false;
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(1);
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
		user.TurnTowards(user.target.transform.position);
		Projectile projectile = Projectile.Spawn(user, ProjectileModel.fireBomb, user.weaponGripPoint.transform.position);
		if (!(projectile != null))
		{
			return;
		}
		projectile.DropBomb(user, 0f);
		projectile.OnExplode += delegate
		{
			Vector3 firePosition = projectile.transform.position;
			firePosition.y += -0.05f;
			Room room = MonoSingleton<IMap>.instance.GetRoom(firePosition);
			if (room != null)
			{
				room.FloorBoundaries(firePosition.x, firePosition.y, false, out var minY, out var maxY);
				// The trap is placed only if the point, 0.05 below the blast, is no more than 0.2
				// above the floor's maxY. With maxY 1.0, a point at 1.15 is kept and clamped to
				// 0.9, while 1.25 is dropped.
				if (firePosition.y < maxY + 0.2f)
				{
					firePosition.y = Mathf.Clamp(firePosition.y, minY + 0.025f, maxY - 0.1f);
					firePosition.z = room.decalZ;
					TrapFire trapFire = Trap.Create("trap_fire", parentEntity.stats.level, ItemQuality.common, firePosition, parentEntity) as TrapFire;
				}
			}
		};
	}
}
