/*
 * Parks an entity at a room's toilet and keeps it unattackable while the task runs. The
 * constructor does nothing more if the entity is dead or game initialization has finished.
 * Otherwise it claims a toilet in the given room and moves the entity to that toilet's spawn
 * point. Process retries the search in the current room each tick until a toilet is found, and
 * fails once the landing party is dead. Halting or destroying the task makes the entity attackable
 * again.
 */
using System;
using UnityEngine;

public class GameEntityAITask_Shitting : EntityAITask
{
	public GameEntityAITask_Shitting(EntityAI ai, Room room) : base(ai)
	{
		this.taskType = GameEntityAITask.shitting;
		this.ignoreIdleTimers = true;
		if (this.parentAI.entity.dead)
		{
			return;
		}
		if (MonoSingleton<InitGame>.instance.gameInitialized)
		{
			return;
		}
		if (room != null)
		{
			this.FindUnoccupiedToilet(room);
		}
		((GameEntity)ai.entity).canbeAttacked = false;
	}

	public override string GetDescription()
	{
		return "Shitting";
	}

	private void FindUnoccupiedToilet(Room room)
	{
		// The match is on exact runtime type, so subclasses of RoomEventToilet are skipped, and
		// the first match is taken.
		foreach (RoomEventElement roomEventElement in room.elementList)
		{
			if (roomEventElement.GetType() == typeof(RoomEventToilet))
			{
				this.toilet = (RoomEventToilet)roomEventElement;
				break;
			}
		}
		if (this.toilet == null)
		{
			return;
		}
		this.toilet.occupyingEntities.Add(this.parentAI.entity);
		Vector3 position = this.toilet.enemySpawnPoint.transform.position;
		GameEntity gameEntity = (GameEntity)this.parentAI.entity;
		if (gameEntity.IsType(GameEntityType.drone))
		{
			// Drones get a random offset of up to 0.1 either way sideways and 0 to 0.3 upward from
			// the spawn point.
			position.x += UnityEngine.Random.Range(-0.1f, 0.1f);
			position.y += UnityEngine.Random.Range(0f, 0.3f);
		}
		gameEntity.SetPosition(position, true);
	}

	public override bool Process()
	{
		if (MonoSingleton<LandingPartyHandler>.instance.landingPartyDead)
		{
			return false;
		}
		if (this.toilet == null)
		{
			Room currentRoom = this.parentAI.entity.currentRoom;
			if (currentRoom != null)
			{
				this.FindUnoccupiedToilet(currentRoom);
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
		((GameEntity)this.parentAI.entity).canbeAttacked = true;
	}

	public override void Destroy()
	{
		((GameEntity)this.parentAI.entity).canbeAttacked = true;
	}

	private RoomEventToilet toilet;

	private bool taskCompleted;
}
