using System;
using UnityEngine;

// Token: 0x020005E0 RID: 1504
public class GameEntityAITask_Shitting : EntityAITask
{
	// Token: 0x06002315 RID: 8981 RVA: 0x000E203B File Offset: 0x000E023B
	public GameEntityAITask_Shitting(EntityAI ai, Room room) : base(ai)
	{
		this.taskType = 201;
		this.ignoreIdleTimers = true;
		if (this.parentAI.entity.dead)
		{
			return;
		}
		// The setup runs only before game initialization finishes; after that the task does
		// nothing and the entity stays attackable.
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

	// Token: 0x06002316 RID: 8982 RVA: 0x000E207B File Offset: 0x000E027B
	public override string GetDescription()
	{
		return "Shitting";
	}

	// Token: 0x06002317 RID: 8983 RVA: 0x000E2084 File Offset: 0x000E0284
	private void FindUnoccupiedToilet(Room room)
	{
		foreach (RoomEventElement roomEventElement in room.elementList)
		{
			// Only the first toilet in the room is taken, whether or not it is occupied.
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
			// Drones get a small random offset, up to 0.1 sideways and 0.3 up, so that several do
			// not overlap exactly.
			position.x += UnityEngine.Random.Range(-0.1f, 0.1f);
			position.y += UnityEngine.Random.Range(0f, 0.3f);
		}
		gameEntity.SetPosition(position, true);
	}

	// Token: 0x06002318 RID: 8984 RVA: 0x000E217C File Offset: 0x000E037C
	public override bool Process()
	{
		if (MonoSingleton<LandingPartyHandler>.instance.landingPartyDead)
		{
			// Once the landing party is dead the task stops doing anything.
			return false;
		}
		if (this.toilet == null)
		{
			// If no room was given or no toilet found, the search is retried each frame in the
			// current room.
			Room currentRoom = this.parentAI.entity.currentRoom;
			if (currentRoom != null)
			{
				this.FindUnoccupiedToilet(currentRoom);
			}
		}
		return true;
	}

	// Token: 0x06002319 RID: 8985 RVA: 0x000E21BD File Offset: 0x000E03BD
	protected override EntityAITask ProcessComplete()
	{
		return base.ProcessComplete();
	}

	// Token: 0x0600231A RID: 8986 RVA: 0x000E21C5 File Offset: 0x000E03C5
	public override void DoHaltCleanup()
	{
		((GameEntity)this.parentAI.entity).canbeAttacked = true;
	}

	// Token: 0x0600231B RID: 8987 RVA: 0x000E21DD File Offset: 0x000E03DD
	public override void Destroy()
	{
		((GameEntity)this.parentAI.entity).canbeAttacked = true;
	}

	// Token: 0x04002247 RID: 8775
	private RoomEventToilet toilet;

	// Token: 0x04002248 RID: 8776
	private bool taskCompleted;
}
