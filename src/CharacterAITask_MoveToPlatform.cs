/*
 * Moves a character onto an elevator platform in three phases, which ProcessComplete advances.
 * First the base path move walks the character to a platform point. Next it climbs straight up
 * onto that point. Finally it stands and waits until every formation member collected on its floor
 * has arrived or died. Each ProcessComplete call flips a phase flag and sets isNotReadyToComplete
 * to keep the task alive. Only the final call, once ourJobHereIsDone is set, releases the task and
 * adds the character to the platform. Destroy marks the character as arrived so that others
 * waiting on it are not held up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterAITask_MoveToPlatform : EntityAITask_Move
{
	private Character character;

	private List<GameEntity> otherEntities;

	private Vector3 platformPosition;

	private float floorOffset;

	private bool reachedPosition;

	private bool waitForRestOfFormation;

	private bool climbingOnPlatform;

	private bool ourJobHereIsDone;

	public override bool active
	{
		get
		{
			return character.walking;
		}
	}	

	public CharacterAITask_MoveToPlatform(EntityAI ai, ElevatorShaft elevator, Vector3 position)
		: base(ai, 0f, 0f)
	{
		taskType = CharacterAITask.moveToPlatform;
		ignoreIdleTimers = true;
		isPlayerTask = true;
		character = (Character)ai.entity;
		character.formation.updating = !character.formation.broken;
		character.reachedTargetPosition = false;
		// The thruster stays off while the character walks and climbs; MoveFromPlatform turns it
		// back on for jetpack wearers.
		if (character.hasJetpack)
		{
			character.thruster.TogglePower(false);
		}
		// A deployed amp field blocks boarding: the character speaks a line and the task deletes
		// itself.
		if (character.tool != null && character.tool.type == ToolUsage.ampfield && ((AmpField)character.tool).isDeployed)
		{
			character.SayLine("ampfield_still_deployed");
			flaggedForDeletion = true;
		}
		else
		{
			Rect platformBoundaries = elevator.GetPlatformBoundaries();
			if (character.formation.group != null && character == character.formation.group.leader)
			{
				// The formation leader's requested point is clamped into the platform rectangle.
				// For example, with a platform spanning x 2 to 5, a request at x 6 becomes 5.
				position.x = Mathf.Clamp(position.x, platformBoundaries.x, platformBoundaries.x + platformBoundaries.width);
				position.y = Mathf.Clamp(position.y, platformBoundaries.y, platformBoundaries.y + platformBoundaries.height);
				platformPosition = position;
			}
			else if (elevator.IsOnPlatform(character.transform.position))
			{
				platformPosition = character.transform.position;
			}
			else
			{
				platformPosition.x = UnityEngine.Random.Range(platformBoundaries.x, platformBoundaries.x + platformBoundaries.width);
				platformPosition.y = UnityEngine.Random.Range(platformBoundaries.y, platformBoundaries.y + platformBoundaries.height);
			}
			// The offset is saved here because ProcessComplete restores it into targetFloorOffset
			// when the climb ends.
			character.targetFloorOffset = elevator.CalculateFloorOffset(platformPosition.x, platformPosition.y, true);
			floorOffset = character.targetFloorOffset;
			SetTargetPosition(platformPosition);
			// With loss of direction, control tasks are cleared and a move to the mirrored
			// position is queued instead; otherEntities is not created on this path.
			if (character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
			{
				character.RemoveAllControlTasks();
				character.ai.AddTask(new CharacterAITask_MoveToPosition(ai, Utils.GetMirroredPositionFromEntity(character, position), waitForFormation: false, 0f, 0f));
			}
			else
			{
				waitForRestOfFormation = true;
				otherEntities = new List<GameEntity>();
				if (!waitForRestOfFormation)
				{
					return;
				}
				// Only group members on the leader's floor are waited for. Without a group the
				// floor is 0 and the list stays empty.
				int formationFloor = (character.formation.group != null) ? elevator.GetFloor(character.formation.group.leader.transform.position.y) : 0;
				if (character.formation.group != null)
				{
					character.formation.group.members.ForEach(delegate(FormationEntity e)
					{
						if (elevator.GetFloor(e.entity.transform.position.y) == formationFloor)
						{
							otherEntities.Add(e.entity);
						}
					});
				}
			}
		}
	}

	public override bool Process()
	{
		if (reachedPosition)
		{
			if (character.walking)
			{
				character.ToggleWalkState(walking: false, character.walkingLeft);
			}
			// Arrival is judged by each member's reachedTargetPosition flag. TrueForAll on an
			// empty list is true, so a character with no group completes on the next frame.
			if (otherEntities.TrueForAll((GameEntity e) => e.reachedTargetPosition || e.dead))
			{
				ourJobHereIsDone = true;
				Complete();
			}
		}
		else if (climbingOnPlatform)
		{
			Vector3 position = myTransform.position;
			// The climb goes upward, so overshoot shows up as y at or above the platform point.
			if (Vector2.Distance(position, platformPosition) < 0.025f || position.y >= platformPosition.y)
			{
				character.ToggleWalkState(walking: false, character.walkingLeft);
				Complete();
				position.y = platformPosition.y;
				character.transform.position = position;
				character.floorOffset = position.y - character.currentRoom.FloorHeight(position.x, position.y);
			}
			else
			{
				character.ToggleWalkState(walking: true, character.walkingLeft);
				// Uses the base move's speed source and multiplier, so the climb matches the
				// walking pace.
				float step = Time.deltaTime * movementSpeedTarget.GetMovementSpeed() * movementSpeedMultiplier;
				Vector2 offset = platformPosition - position;
				offset.Normalize();
				offset *= step;
				Vector3 newPosition = new Vector3(position.x + offset.x, position.y + offset.y, position.z);
				character.transform.position = newPosition;
				character.floorOffset = newPosition.y - character.currentRoom.FloorHeight(newPosition.x, newPosition.y);
			}
		}
		else
		{
			character.reachedTargetPosition = false;
			// A zombified or position-holding character makes no progress and stops updating its
			// formation, and the task waits in this phase.
			if (character.GetState(Entity.State.zombified) || character.HoldingPosition())
			{
				character.formation.updating = false;
			}
			else
			{
				base.Process();
			}
		}
		return true;
	}

	protected override EntityAITask ProcessComplete()
	{
		// This is the final call, after the formation has gathered: the wait state is cleared, and
		// leaving isNotReadyToComplete false lets the task finish.
		if (ourJobHereIsDone)
		{
			character.SetState(Entity.State.waitForFormation, enabled: false);
			isNotReadyToComplete = false;
			if (character.currentRoom.IsElevator())
			{
				((ElevatorShaft)character.currentRoom).elevatorPlatform.AddEntityToPlatform(character);
			}
			return null;
		}
		// First call: the path walk has ended, so the next Process frames run the climbing branch.
		if (!climbingOnPlatform)
		{
			climbingOnPlatform = true;
		}
		else if (reachedPosition && waitForRestOfFormation)
		{
			character.SetState(Entity.State.waitForFormation, enabled: false);
		}
		else
		{
			// The climb has ended: the saved floor offset is restored, and setting
			// reachedTargetPosition signals this character's arrival to other members who are
			// waiting.
			character.targetFloorOffset = floorOffset;
			character.formation.updating = false;
			character.reachedTargetPosition = true;
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(character);
			// If the character's formation group is not its landing party's formation, the group
			// is dissolved.
			if (party != null && character.formation.group != null && character.formation.group != party.formation)
			{
				character.formation.group.RemoveAll();
			}
			if (waitForRestOfFormation)
			{
				character.SetState(Entity.State.waitForFormation, enabled: true);
				reachedPosition = true;
			}
		}
		// Keeps the task alive so Process can run the next phase.
		isNotReadyToComplete = true;
		return null;
	}

	public override void Destroy()
	{
		base.Destroy();
		// Marking arrival here means teammates still polling this character's
		// reachedTargetPosition are not left waiting.
		character.reachedTargetPosition = true;
		character.SetState(Entity.State.waitForFormation, enabled: false);
		// A task cancelled early still registers the character with the platform if it is standing
		// on it.
		if (!ourJobHereIsDone && character.currentRoom.IsElevator())
		{
			ElevatorShaft elevatorShaft = (ElevatorShaft)character.currentRoom;
			if (elevatorShaft.IsOnPlatform(character.transform.position))
			{
				elevatorShaft.elevatorPlatform.AddEntityToPlatform(character);
			}
		}
	}

	protected override int GetHeuristic(EntityAITask.AStarNode node1, EntityAITask.AStarNode node2, Vector2 start, Vector2 end)
	{
		// The custom cost is used only when the path room has no floor and the character is in a
		// group of more than one.
		if (pathRoom.floor != null || character.formation.group == null || character.formation.group.members.Count == 1)
		{
			return base.GetHeuristic(node1, node2, start, end);
		}
		// Vertical steps cost 1.5 times horizontal ones, scaled by 10 to an integer; e.g. dx 2, dy
		// 2 gives (2 + 3) × 10 = 50.
		return (int)((Mathf.Abs(node2.x - node1.x) + 1.5f * Mathf.Abs(node2.y - node1.y)) * 10f);
	}
}
