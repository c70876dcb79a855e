/*
 * Hovers toward a fixed point and completes once it is within maxDistance (default 0.5). The check
 * runs after the base hover step in the same frame.
 */
using UnityEngine;

public class DroneAITask_HoverTo : DroneAITask_Hover
{
	protected float maxDistance;

	public DroneAITask_HoverTo(EntityAI ai, Vector3 pos, float maxDist = 0.5f)
		: base(ai, pos)
	{
		taskType = DroneAITask.hoverTo;
		maxDistance = maxDist;
		// A fixed 0.75 altitude set directly on the thruster, alongside the base class's stored
		// altitude.
		thruster.SetAltitude(0.75f);
	}

	public override string GetDescription()
	{
		return "Hovering to position";
	}

	public override bool Process()
	{
		bool result = base.Process();
		if (Vector2.Distance(drone.transform.position, thruster.targetPosition) < maxDistance)
		{
			Complete();
			return true;
		}
		return result;
	}
}
