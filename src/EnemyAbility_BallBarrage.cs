/*
 * Charge-and-burst behaviour for a ball enemy whose tool mode (0 to 3) counts stored bullets.
 * ChargeBullets raises the mode by one each time 5 seconds have passed since its first call or the
 * last change, and kills the parent when that happens at mode 3. SetMode plays the matching
 * special action for modes 1 to 3 and none for mode 0. When the parent dies holding at least one
 * bullet, a coroutine fires that many bubble bullets at the nearest hostile targets, and each
 * bullet's hit explodes on the host only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class EnemyAbility_BallBarrage : EnemyAbilityHandler
{
	private const byte ToolMode0Bullets = 0;

	private const byte ToolMode1Bullet = 1;

	private const byte ToolMode2Bullets = 2;

	private const byte ToolMode3Bullets = 3;

	private const float StateChangeInterval = 5f;

	private float nextStateChange;

	private bool hasStartedCharging;

	public EnemyAbility_BallBarrage(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		executionTime = 0f;
		stationaryTime = 0f;
		cooldownTime = 0f;
		castBarVisible = false;
		isInterrutable = false;
		range = 5f;
		usageType = ToolUsage.enemy_ball_barrage;
		parent.OnEntityDeath += OnBallDeath;
		toolModeList.Add(0);
		toolModeList.Add(1);
		toolModeList.Add(2);
		toolModeList.Add(3);
	}

	public void ChargeBullets()
	{
		float time = Time.time;
		// The first call starts the clock, so mode 1 arrives no sooner than 5 seconds later.
		if (!hasStartedCharging)
		{
			hasStartedCharging = true;
			nextStateChange = time + 5f;
		}
		if (time > nextStateChange)
		{
			if (toolMode == 0)
			{
				SetMode(1);
			}
			else if (toolMode == 1)
			{
				SetMode(2);
			}
			else if (toolMode == 2)
			{
				SetMode(3);
			}
			else if (toolMode == 3)
			{
				// At mode 3 the next step kills the parent itself, which raises OnBallDeath and so
				// releases a three-shot barrage.
				parentEntity.Kill(parentEntity);
			}
			nextStateChange = time + 5f;
		}
	}

	public override void SetMode(byte mode, bool isSynced = false)
	{
		base.SetMode(mode, isSynced);
		if (!(parentEntity.entityAnimator == null))
		{
			switch (mode)
			{
			case 1:
				parentEntity.entityAnimator.TriggerSpecialAction(1);
				break;
			case 2:
				parentEntity.entityAnimator.TriggerSpecialAction(2);
				break;
			case 3:
				parentEntity.entityAnimator.TriggerSpecialAction(3);
				break;
			}
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
		// Fires a bubble bullet from mid-height of the user to mid-height of the target; its hit
		// callback explodes at the target's mid-height for level × 100 radiation damage, so level
		// 2 gives 200.
		UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.bubbleBulletPrefab, user.transform.position, Quaternion.identity).GetComponent<SimpleBulletTweener>().SetupBullet(user, new Vector3(0f, user.entityHeight / 2f, 0f), target, new Vector3(0f, target.entityHeight / 2f, 0f), 8f, delegate(GameEntity c, GameEntity t)
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				MonoSingleton<ExplosionHandler>.instance.CreateExplosion(c, t.transform.position + new Vector3(0f, t.entityHeight / 2f, 0f), ExplosionDamageSpot.feet, ExplosionType.explosionBlue, c.actualStatics.baseStats.level * 100f, 0.65f, DamageType.radiation, 1.5f, 0.075f, false, false, false);
			}
		});
	}

	private void OnBallDeath(Entity ent, Entity killer)
	{
		GameEntity gameEntity = (GameEntity)ent;
		// Only the parent's own death counts, and mode 0 means no stored bullets, so nothing is
		// fired.
		if (!(gameEntity != parentEntity) && toolMode != 0)
		{
			// The coroutine is hosted by the GameManager singleton rather than the dying entity,
			// so its lifetime does not depend on that entity's object.
			MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(ReleaseBulletBarrage());
		}
	}

	private IEnumerator ReleaseBulletBarrage()
	{
		// Targets are living, non-incapacitated, non-NPC and non-friendly entities in the room
		// and the rooms behind its open doors.
		List<Entity> targets = parentEntity.currentRoom.GetEntities((Entity e) => e != parentEntity && !e.isNPC && !e.dead && !e.incapacitated && !parentEntity.IsFriendly(e), true);
		if (targets.Count == 0)
		{
			yield break;
		}
		Vector3 origin = parentEntity.transform.position;
		targets.Sort(delegate(Entity e1, Entity e2)
		{
			float distance1 = Vector2.Distance(e1.transform.position, origin);
			float distance2 = Vector2.Distance(e2.transform.position, origin);
			return distance1.CompareTo(distance2);
		});
		List<Entity> targetList = targets.Clone();
		int shot = 0;
		// The shot count equals the mode read when the coroutine starts. Targets are taken nearest
		// first, and the list refills once used up: at mode 3 with targets A (nearer) and B, shots
		// go to A, B, A, 0.25 seconds apart.
		int shotCount = toolMode;
		while (shot < shotCount)
		{
			if (targetList.Count == 0)
			{
				targetList = targets.Clone();
			}
			Use(parentEntity, (GameEntity)targetList[0]);
			targetList.RemoveAt(0);
			yield return new WaitForSeconds(0.25f);
			shot++;
		}
	}
}
