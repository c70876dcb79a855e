using UnityEngine;

/// <summary>
/// Steps a character down from the elevator platform to a floor spot.
/// </summary>
public class CharacterAITask_MoveFromPlatform : EntityAITask
{
	private Character character;

	private Vector3 targetPosition;

	private float targetFloorHeight;

	public override bool active
	{
		get
		{
			return character.walking;
		}
	}	

	public CharacterAITask_MoveFromPlatform(EntityAI ai)
		: base(ai)
	{
		taskType = 114;
		ignoreIdleTimers = true;
		isPlayerTask = false;
		character = (Character)ai.entity;
		character.formation.updating = !character.formation.broken;
		character.reachedTargetPosition = false;
		ElevatorShaft elevatorShaft = character.currentRoom as ElevatorShaft;
		// Outside an elevator shaft there is nothing to step off, so the task deletes itself.
		if (elevatorShaft == null)
		{
			flaggedForDeletion = true;
			return;
		}
		targetFloorHeight = elevatorShaft.GetFloorHeight(elevatorShaft.elevatorPlatform.level);
		// The formation offset is used when set. Otherwise the depth is random, between 10% and
		// 70% of the floor height.
		float num = ((character.formation.formationOffset != 0f) ? character.formation.formationOffset : (UnityEngine.Random.Range(0.1f, 0.7f) * elevatorShaft.floorBoundaries.height));
		targetPosition = character.transform.position;
		targetPosition.y = targetFloorHeight + num;
	}

	public override string GetDescription()
	{
		return "Stepping down from platform";
	}

	public override bool Process()
	{
		Vector3 position = character.transform.position;
		// Descending, so reaching or passing below the target y ends the step.
		if (Vector2.Distance(position, targetPosition) < 0.025f || position.y <= targetPosition.y)
		{
			character.ToggleWalkState(walking: false, character.walkingLeft);
			Complete();
			position.y = targetPosition.y;
			character.transform.position = position;
			character.floorOffset = position.y - character.currentRoom.FloorHeight(position.x, position.y);
		}
		else
		{
			character.ToggleWalkState(walking: true, character.walkingLeft);
			// The 0.075 factor slows the step-down compared with normal walking speed.
			float num = Time.deltaTime * character.GetMovementSpeed() * 0.075f;
			Vector2 vector = targetPosition - position;
			vector.Normalize();
			vector *= num;
			Vector3 vector2 = new Vector3(position.x + vector.x, position.y + vector.y, position.z);
			character.floorOffset = vector2.y - targetFloorHeight;
			vector2.z = character.currentRoom.CalculateZFromFloorOffset(vector2.x, character.floorOffset, targetFloorHeight + character.currentRoom.floorBoundaries.height < vector2.y);
			character.transform.position = vector2;
			if (character.currentRoom.IsElevator() && character.specialPlatform != null)
			{
				ElevatorShaft elevatorShaft = (ElevatorShaft)character.currentRoom;
				// A jetpack user who leaves the special platform finishes here and takes a random
				// floor offset.
				if (!elevatorShaft.IsOnSpecialPlatform(vector2))
				{
					elevatorShaft.elevatorPlatform.RemoveEntityFromPlatform(character);
					if (character.hasJetpack)
					{
						character.floorOffset = character.currentRoom.CalculateRandomFloorOffset(vector2);
						character.ToggleWalkState(walking: false, character.walkingLeft);
						Complete();
					}
				}
			}
		}
		return true;
	}

	protected override EntityAITask ProcessComplete()
	{
		if (character.currentRoom.IsElevator() && character.specialPlatform != null)
		{
			((ElevatorShaft)character.currentRoom).elevatorPlatform.RemoveEntityFromPlatform(character);
			if (character.hasJetpack)
			{
				character.thruster.TogglePower(enabled: true);
				character.ToggleWalkState(walking: false, character.walkingLeft);
			}
		}
		return null;
	}
}
