/*
 * A blocking idle task that keeps an entity facing the centre of its current room. Idle rotation
 * is disabled while it runs and re-enabled on halt or destroy.
 */
using UnityEngine;

public class GameEntityAITask_NPCFaceRoomCentre : EntityAITask
{
	private GameEntity entity;

	public GameEntityAITask_NPCFaceRoomCentre(EntityAI ai) : base(ai)
	{
		this.taskType = GameEntityAITask.npcFaceRoomCentre;
		this.entity = (GameEntity)ai.entity;
		this.blocking = true;
		this.ignoreIdleTimers = true;
		this.entity.idleRotationDisabled = true;
	}

	public override string GetDescription()
	{
		return "Idle";
	}

	public override bool Process()
	{
		// Idle rotation is disabled again on every call in case something else turned it back on.
		if (!this.entity.idleRotationDisabled)
		{
			this.entity.idleRotationDisabled = true;
		}
		Room currentRoom = this.entity.currentRoom;
		if (currentRoom != null)
		{
			// TurnTowards gets true when the entity is right of the room's midpoint. For example,
			// with boundaries at x 0 and width 10, an entity at 6 gets true.
			this.entity.TurnTowards(this.entity.transform.position.x > currentRoom.boundaries.x + currentRoom.boundaries.width / 2f);
		}
		return true;
	}

	public override void DoHaltCleanup()
	{
		this.entity.idleRotationDisabled = false;
		base.DoHaltCleanup();
	}

	public override void Destroy()
	{
		this.entity.idleRotationDisabled = false;
		base.Destroy();
	}
}
