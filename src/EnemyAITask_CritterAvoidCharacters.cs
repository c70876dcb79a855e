/*
 * Makes a critter run from crew members. While idle, Process waits out a one-second cooldown, then
 * looks for a crew member within 0.3 units. If it finds one, it picks a spot about one unit along
 * the x axis and lets the base move task walk there at triple speed. ProcessComplete clears the
 * fleeing flag and restarts the cooldown, so detection resumes one second after each flight ends.
 */
using UnityEngine;

public class EnemyAITask_CritterAvoidCharacters : EntityAITask_Move {

	GameEntity entity;
	GameEntity closestCharacter;

	bool isAvoidingCharacters = false;
	float waitTimer;

	public EnemyAITask_CritterAvoidCharacters(EntityAI ai):base(ai, 0f, 0f) {
		taskType = EnemyAITask.critterAvoidCharacters;
		entity = (GameEntity)ai.entity;
		movementSpeedMultiplier = 3f;
	}

	public override bool Process() {

		if(!isAvoidingCharacters) {
			if(Time.time < waitTimer) return true;
			if(!IsPlayerCharacterNearby()) return false;
			CalculateSafeTargetPosition();
			isAvoidingCharacters = true;
		}

		base.Process();
		
		return true;
	}

	protected override EntityAITask ProcessComplete() {
		base.ProcessComplete();
		isNotReadyToComplete = true;
		isAvoidingCharacters = false;
		waitTimer = Time.time + 1;
		return null;
	}

	private bool IsPlayerCharacterNearby() {
		Vector3 p = entity.transform.position;
		closestCharacter = null;

		foreach (GameEntity e in entity.currentRoom.entities) {
			// Distance is taken in x and y only, and the loop stops at the first crew member in
			// range rather than the nearest one.
			if(e.IsType(GameEntityType.crewMember) && Vector2.Distance(p, e.transform.position) < 0.3f) {
				closestCharacter = e;
				return true;
			}
		}
		return false;
	}

	private void CalculateSafeTargetPosition() {
		Room room = entity.currentRoom;
		Vector3 p = entity.transform.position;

		Vector3 target = p;
		bool char_to_left_of_entity = entity.IsToTheLeft(closestCharacter);

		// The critter moves right when the character is on its left and there is room, or when it
		// is pinned near the left wall. For example, with x 0, width 10 and walls 0.5 thick, a
		// character on the left and p.x 7 gives target min(8, 9) = 8. At p.x 8.5 the else branch
		// gives max(7.5, 0.5) = 7.5.
		if(char_to_left_of_entity && p.x < room.boundaries.x + room.boundaries.width - 4f * room.thicknessOfWalls ||
					!char_to_left_of_entity && p.x < room.boundaries.x + 3f * room.thicknessOfWalls) {

			target.x = Mathf.Min(target.x + 1f, room.boundaries.x + room.boundaries.width - 2f * room.thicknessOfWalls);

		} else {

			target.x = Mathf.Max(target.x - 1f, room.boundaries.x + 1f * room.thicknessOfWalls);

		}

		SetTargetPosition(target, true);

	}
	
}
