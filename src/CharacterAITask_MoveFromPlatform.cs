/*
 * Walks a character off an elevator platform straight down to a spot on the shaft floor, moving a
 * little each frame until it reaches the target height. The constructor fixes the target: the
 * floor height of the platform's current level plus a depth. If the character is not in an
 * elevator shaft, the task deletes itself. Process moves the character and removes it from the
 * platform once it leaves the platform area. Jetpack wearers finish at that moment, and
 * ProcessComplete powers their thruster back on.
 */
using UnityEngine;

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
		taskType = CharacterAITask.moveFromPlatform;
		ignoreIdleTimers = true;
		isPlayerTask = false;
		character = (Character)ai.entity;
		character.formation.updating = !character.formation.broken;
		character.reachedTargetPosition = false;
		ElevatorShaft elevatorShaft = character.currentRoom as ElevatorShaft;
		if (elevatorShaft == null)
		{
			flaggedForDeletion = true;
			return;
		}
		targetFloorHeight = elevatorShaft.GetFloorHeight(elevatorShaft.elevatorPlatform.level);
		// A nonzero formation offset keeps a formation member at its assigned depth. Otherwise the
		// depth is a random 10–70% of the floor height, e.g. 0.4 × 1.0 gives 0.4 above the floor.
		float depth = ((character.formation.formationOffset != 0f) ? character.formation.formationOffset : (UnityEngine.Random.Range(0.1f, 0.7f) * elevatorShaft.floorBoundaries.height));
		// Only y is replaced, so the character moves straight down from its current x.
		targetPosition = character.transform.position;
		targetPosition.y = targetFloorHeight + depth;
	}

	public override string GetDescription()
	{
		return "Stepping down from platform";
	}

	public override bool Process()
	{
		Vector3 position = character.transform.position;
		// The second test catches the case where one frame's step carries the character past the
		// target height.
		if (Vector2.Distance(position, targetPosition) < 0.025f || position.y <= targetPosition.y)
		{
			character.ToggleWalkState(walking: false, character.walkingLeft);
			Complete();
			// Snaps y exactly onto the target and recomputes floorOffset against the room's own
			// floor height at that point.
			position.y = targetPosition.y;
			character.transform.position = position;
			character.floorOffset = position.y - character.currentRoom.FloorHeight(position.x, position.y);
		}
		else
		{
			character.ToggleWalkState(walking: true, character.walkingLeft);
			// World speed is the character's movement speed scaled by 0.075 and frame time.
			float step = Time.deltaTime * character.GetMovementSpeed() * 0.075f;
			Vector2 offset = targetPosition - position;
			offset.Normalize();
			offset *= step;
			Vector3 newPosition = new Vector3(position.x + offset.x, position.y + offset.y, position.z);
			character.floorOffset = newPosition.y - targetFloorHeight;
			// The last argument is true while the character is still above the top of the target
			// floor's band (floor height plus the floor boundary height).
			newPosition.z = character.currentRoom.CalculateZFromFloorOffset(newPosition.x, character.floorOffset, targetFloorHeight + character.currentRoom.floorBoundaries.height < newPosition.y);
			character.transform.position = newPosition;
			if (character.currentRoom.IsElevator() && character.specialPlatform != null)
			{
				ElevatorShaft elevatorShaft = (ElevatorShaft)character.currentRoom;
				if (!elevatorShaft.IsOnSpecialPlatform(newPosition))
				{
					elevatorShaft.elevatorPlatform.RemoveEntityFromPlatform(character);
					// A jetpack wearer stops as soon as it is off the platform, takes a random
					// floor offset, and never walks the rest of the way.
					if (character.hasJetpack)
					{
						character.floorOffset = character.currentRoom.CalculateRandomFloorOffset(newPosition);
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
		// Runs again if the character is still tied to a platform, and for jetpack wearers turns
		// the thruster on, which the platform move had turned off.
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
