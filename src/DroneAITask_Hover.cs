/*
 * Base class for drone hover tasks. It keeps the entity as a GameEntity, sets the first thruster
 * target, and stores an altitude that SetThrusterParameters applies. Subclasses change height by
 * changing thrusterAltitude rather than by calling the thruster directly.
 */
using UnityEngine;

/// <summary>
/// Base drone hover; thrusterAltitude is re-applied whenever thruster parameters are set.
/// </summary>
public class DroneAITask_Hover : EntityAITask_Hover
{
	protected GameEntity drone;

	protected float thrusterAltitude;

	public DroneAITask_Hover(EntityAI ai, Vector3 pos, float alt = 0.75f)
		: base(ai)
	{
		taskType = DroneAITask.droneHover;
		drone = (GameEntity)parentAI.entity;
		thruster.SetTargetPosition(pos);
		thrusterAltitude = alt;
		Drone typedDrone = drone as Drone;
		if (typedDrone != null)
		{
			// Only Drone instances pass their rotateTowardsTarget setting to the thruster.
			thruster.TurnTowardsPosition(typedDrone.rotateTowardsTarget);
		}
	}

	protected override void SetThrusterParameters()
	{
		thruster.SetAltitude(thrusterAltitude);
	}
}
