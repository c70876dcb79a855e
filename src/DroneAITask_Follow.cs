/*
 * Hover-based follow with a deadband. The drone moves toward the target when its horizontal gap
 * reaches maxDistance, keeps closing while the gap is at least minDistance, and holds its own
 * position below that. Leaving a hold takes a gap of maxDistance again. In an elevator shaft it
 * waits whenever the target is on another floor or riding a moving small platform. When the
 * target's platform moves, the drone is shifted by the target's per-frame movement so it rides
 * along. With no target it only runs the base hover.
 */
using UnityEngine;

public class DroneAITask_Follow : DroneAITask_Hover
{
	protected Entity targetEntity;

	protected Vector3 previousPosition;

	protected bool previousPositionSet;

	protected float minDistance;

	protected float maxDistance;

	private bool hovering;

	private Vector3 hoverPosition;

	public DroneAITask_Follow(EntityAI ai, Entity target, float altitude = 1f)
		: base(ai, (target != null) ? target.transform.position : ai.entity.transform.position, altitude)
	{
		taskType = DroneAITask.followTarget;
		targetEntity = target;
	}

	public override string GetDescription()
	{
		return "Following " + ((targetEntity != null) ? targetEntity.stats.entityName : string.Empty);
	}

	public override bool Process()
	{
		if (hoverEntity.dead || hoverEntity.incapacitated)
		{
			return base.Process();
		}
		Room currentRoom = drone.currentRoom;
		Room r = null;
		if (targetEntity != null)
		{
			r = targetEntity.currentRoom;
			if (targetEntity.currentRoom.IsElevator())
			{
				ElevatorShaft elevatorShaft = (ElevatorShaft)targetEntity.currentRoom;
				// Small platforms only: a target on another floor, or riding a moving platform,
				// makes the drone freeze at its current spot instead of chasing.
				if (!elevatorShaft.fullSizePlatform && ((targetEntity.onPlatform && elevatorShaft.IsPlatformMoving()) || elevatorShaft.GetFloor(targetEntity.transform.position.y) != elevatorShaft.GetFloor(hoverEntity.transform.position.y)))
				{
					if (!hovering)
					{
						thruster.SetTargetPosition(drone.transform.position);
					}
					hovering = true;
					return base.Process();
				}
				if (elevatorShaft.IsPlatformMoving())
				{
					if (previousPositionSet)
					{
						// Applies the target's movement since the last frame directly to the
						// drone's position; previousPositionSet is cleared when the platform
						// stops, so stale deltas are not used.
						Vector3 targetMovement = targetEntity.transform.position - previousPosition;
						drone.transform.position += targetMovement;
					}
					previousPosition = targetEntity.transform.position;
					previousPositionSet = true;
				}
				else
				{
					previousPositionSet = false;
				}
			}
			bool inStoppedSmallElevator = currentRoom.IsElevator() && !((ElevatorShaft)currentRoom).fullSizePlatform && !((ElevatorShaft)currentRoom).IsPlatformMoving();
			// A target in another room, or not safely inside its room, drops both distances to 0,
			// so the drone homes straight onto it.
			bool mustCloseIn = r != null && (currentRoom != r || !r.IsSafelyInsideRoom(drone.transform.position));
			Vector3 position = targetEntity.transform.position;
			float horizontalDistance = Mathf.Abs(position.x - drone.transform.position.x);
			float maxFollowDistance = (mustCloseIn ? 0f : maxDistance);
			float minFollowDistance = (mustCloseIn ? 0f : minDistance);
			if (inStoppedSmallElevator && Vector2.Distance(thruster.targetPosition, drone.transform.position) >= maxFollowDistance)
			{
				thruster.SetTargetPosition(position);
				hovering = false;
			}
			// For example, with min 0.2 and max 0.4: a gap of 0.5 retargets and ends hovering, 0.3
			// keeps chasing unless hovering, and 0.1 stops at the drone's current spot.
			if (horizontalDistance >= maxFollowDistance)
			{
				thruster.SetTargetPosition(position);
				hovering = false;
			}
			else if (!hovering && horizontalDistance >= minFollowDistance)
			{
				thruster.SetTargetPosition(position);
			}
			else if (!hovering)
			{
				thruster.SetTargetPosition(drone.transform.position);
				hovering = true;
			}
		}
		return base.Process();
	}
}
