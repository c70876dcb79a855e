/*
 * Moves an entity to a safe spot away from elevator doors. The spot is picked once, on the first
 * Process call, and the base move task then walks there. A character with a jetpack instead hands
 * the spot to its thruster and ends the task at once.
 */
using UnityEngine;

public class GameEntityAITask_MoveAwayFromElevatorDoors : EntityAITask_Move
{
	private bool targetPositionSet;

	public GameEntityAITask_MoveAwayFromElevatorDoors(EntityAI ai)
		: base(ai)
	{
		taskType = GameEntityAITask.moveAwayFromElevatorDoors;
		ignoreIdleTimers = true;
	}

	public override string GetDescription()
	{
		return "Walking";
	}

	public override bool Process()
	{
		// The spot is computed only once; later calls just continue the base movement.
		if (!targetPositionSet)
		{
			FindSafePosition();
		}
		return base.Process();
	}

	public override void DoHaltCleanup()
	{
		flaggedForDeletion = true;
	}

	private void FindSafePosition()
	{
		GameEntity gameEntity = (GameEntity)ai.entity;
		Room room = gameEntity.currentRoom;
		if (!room.IsElevator())
		{
			Room closestConnectedRoom = room.GetClosestConnectedRoom(gameEntity.transform.position);
			if (closestConnectedRoom.IsElevator())
			{
				room = closestConnectedRoom;
			}
		}
		// A living leader other than this entity overrides the room choice, so the entity gathers
		// in the leader's room.
		if (gameEntity.formation.group != null && gameEntity.formation.group.leader != null && gameEntity.formation.group.leader != gameEntity && !gameEntity.formation.group.leader.dead)
		{
			room = gameEntity.formation.group.leader.currentRoom;
		}
		Vector2 safePosition = room.GetClosestSafePositionInsideRoom(gameEntity.transform.position, 1.5f);
		Character character = gameEntity as Character;
		if (character != null && character.hasJetpack)
		{
			character.thruster.SetTargetPosition(safePosition);
			flaggedForDeletion = true;
		}
		else
		{
			SetTargetPosition(safePosition);
		}
		targetPositionSet = true;
	}
}
