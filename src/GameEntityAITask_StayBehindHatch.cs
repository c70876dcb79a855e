/*
 * Hides an entity inside a hatch and keeps it unattackable and invincible until the task is halted
 * or destroyed. Drones get a thruster, are placed at the hatch spawn point with small random
 * jitter, and hover at an altitude measured from the floor below; other entities stay where they
 * are. While the task runs, a drone's thruster is cut when it is incapacitated and restored once
 * it recovers.
 */
using UnityEngine;

public class GameEntityAITask_StayBehindHatch : EntityAITask
{
	private GameEntity entity;
	private bool isFlyingEntity;
	private Thruster thruster;

	private bool thrusterIsDisabled;

	public GameEntityAITask_StayBehindHatch(EntityAI ai)
		: base(ai)
	{
		taskType = GameEntityAITask.stayBehindHatch;
		ignoreIdleTimers = true;
		entity = (GameEntity)ai.entity;
		entity.canbeAttacked = false;
		entity.SetInvincible(true);
		isFlyingEntity = entity.IsType(GameEntityType.drone);
		thrusterIsDisabled = true;
		if (isFlyingEntity)
		{
			thruster = Thruster.Attach(entity);
		}
		OccupyHatch();
	}

	public override string GetDescription()
	{
		return "Hiding";
	}

	private void OccupyHatch()
	{
		Vector3 hidePosition = entity.occupiedHatch.enemySpawnPoint.transform.position;
		if (isFlyingEntity)
		{
			hidePosition.x += UnityEngine.Random.Range(-0.1f, 0.1f);
			hidePosition.y += UnityEngine.Random.Range(0f, 0.3f);
			entity.SetPosition(hidePosition);
			if (isFlyingEntity)
			{
				Room room = entity.occupiedHatch.room ?? MonoSingleton<IMap>.instance.GetRoom(hidePosition);
				float floorMinY;
				float floorMaxY;
				room.FloorBoundaries(hidePosition.x, hidePosition.y, isOnPlatform: false, out floorMinY, out floorMaxY);
				entity.floorOffset = 0f;
				thruster.SetTargetPosition(hidePosition);
				// Altitude is taken from the floor top: a spawn point at y 3.0 over a floor top of
				// 2.0 gives 1.4 to 1.5.
				thruster.SetAltitude(entity.occupiedHatch.enemySpawnPoint.transform.position.y - floorMaxY + UnityEngine.Random.Range(0.4f, 0.5f));
			}
		}
	}

	public override bool Process()
	{
		if (isFlyingEntity)
		{
			if (entity.GetState(Entity.State.incapacitated) || entity.incapacitated)
			{
				// A tractor-beam debuff keeps the thruster running even while incapacitated.
				if (thruster.activated && !entity.actualStatics.HasDebuffOfType(StatusEffectType.tractorBeam))
				{
					thruster.TogglePower(enabled: false);
				}
				thrusterIsDisabled = true;
				return true;
			}
			if (!thruster.activated)
			{
				// The flag starts true, so power also comes on during the first pass, not only
				// after this task cut it.
				if (thrusterIsDisabled)
				{
					thruster.TogglePower(enabled: true);
				}
				thrusterIsDisabled = false;
			}
		}
		return true;
	}

	protected override EntityAITask ProcessComplete()
	{
		return base.ProcessComplete();
	}

	public override void DoHaltCleanup()
	{
		entity.canbeAttacked = true;
		entity.SetInvincible(invincible: false);
	}

	public override void Destroy()
	{
		entity.canbeAttacked = true;
		entity.SetInvincible(invincible: false);
	}
}
