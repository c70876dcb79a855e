/*
 * Holds the drone still at a given point for hoverTime seconds, unattackable, re-applying the
 * point and altitude every frame. It saves the drone's floorOffset and writes it back 0.2 seconds
 * in, on every later frame, and on complete, halt or destroy. Each of those exits also clears
 * overrideDepth and makes the drone attackable again.
 */
using UnityEngine;

public class DroneAITask_StayBehindHatch : DroneAITask_Hover
{
	private float hoveringEnds;

	private float resetOffset;

	private Vector3 stationaryPos;

	private float hoverAltitude;

	private float floorOffset;

	public DroneAITask_StayBehindHatch(EntityAI ai, Room room, Vector3 position, float hoverTime)
		: base(ai, position)
	{
		taskType = DroneAITask.stayBehindHatch;
		floorOffset = drone.floorOffset;
		drone.canbeAttacked = false;
		drone.SetPosition(position);
		Drone typedDrone = drone as Drone;
		if (typedDrone != null)
		{
			typedDrone.rotating = true;
		}
		stationaryPos = position;
		// Altitude puts the drone's centre at the given point. For example, y 3 over a floor at 1,
		// with offset 0.2 and height 0.6, gives 3 − 1 − 0.2 − 0.3 = 1.5.
		hoverAltitude = position.y - room.FloorHeight(position.x, position.y, hoverEntity.onPlatform) - floorOffset - 0.5f * drone.entityHeight;
		thruster.SetTargetPosition(position);
		thruster.SetAltitude(hoverAltitude);
		hoveringEnds = Time.time + hoverTime;
		resetOffset = Time.time + 0.2f;
	}

	public override string GetDescription()
	{
		return "Stationary hover";
	}

	public override bool Process()
	{
		float now = Time.time;
		if (now >= hoveringEnds)
		{
			// After the time is up the task completes, but this frame still applies the stationary
			// target and hover.
			Complete();
		}
		else if (now >= resetOffset)
		{
			// From 0.2 seconds on, the saved floor offset is forced back every frame.
			drone.floorOffset = floorOffset;
		}
		thruster.SetTargetPosition(stationaryPos);
		thruster.SetAltitude(hoverAltitude);
		base.Process();
		return true;
	}

	public override void DoHaltCleanup()
	{
		drone.overrideDepth = false;
		drone.canbeAttacked = true;
		drone.floorOffset = floorOffset;
	}

	public override void Destroy()
	{
		drone.overrideDepth = false;
		drone.canbeAttacked = true;
		drone.floorOffset = floorOffset;
	}

	protected override EntityAITask ProcessComplete()
	{
		drone.overrideDepth = false;
		drone.canbeAttacked = true;
		drone.floorOffset = floorOffset;
		return null;
	}
}
