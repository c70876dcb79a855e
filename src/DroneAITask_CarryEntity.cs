/*
 * Flies a carried entity to a random drop point, lowers it, drops it, and then warps away. The
 * drop point lies 10–30% or 70–90% across the room (chosen by coin flip) at 10–70% depth. Process
 * works through flags in order: first reach the drop point's x, then descend to the drop height,
 * then drop the entity. After a 3-second wait the task completes, and ProcessComplete uses the
 * warp-away ability.
 */
using UnityEngine;

public class DroneAITask_CarryEntity : DroneAITask_Hover
{
	private MountableEntity mountable;

	private Vector3 targetPosition;

	private bool hasReachedDropZone;

	private bool hasDroppedTarget;

	private bool hasWarpedAway;

	private bool turnTowardsLeft;

	private float warpAwayTimer;

	private float targetAltitude;

	public DroneAITask_CarryEntity(EntityAI ai)
		: base(ai, Vector3.zero, 0.75f)
	{
		taskType = DroneAITask.carryEntity;
		thrusterAltitude = 1f;
		Room currentRoom = drone.currentRoom;
		targetPosition = currentRoom.GetFloorPosition(new Vector2(Utils.FlipCoin(0.5f) ? UnityEngine.Random.Range(0.1f, 0.3f) : UnityEngine.Random.Range(0.7f, 0.9f), UnityEngine.Random.Range(0.1f, 0.7f)));
		mountable = hoverEntity.GetComponent<MountableEntity>();
		// Facing is decided once here, toward the drop side, rather than by the thruster turning
		// along the way.
		thruster.TurnTowardsPosition(turnTowards: false);
		turnTowardsLeft = drone.IsToTheLeft(targetPosition);
	}

	public override string GetDescription()
	{
		return "Carrying";
	}

	/// <summary>
	/// Re-applies the carry altitude, drop target, power and fixed facing, overriding the base
	/// hover settings.
	/// </summary>
	protected override void SetThrusterParameters()
	{
		thruster.TurnTowardsPosition(turnTowards: false);
		thruster.SetAltitude(thrusterAltitude);
		thruster.SetTargetPosition(targetPosition);
		thruster.SetPower(0.5f);
		drone.TurnTowards(turnTowardsLeft);
	}

	public override bool Process()
	{
		base.Process();
		if (hasDroppedTarget)
		{
			if (Time.time >= warpAwayTimer)
			{
				Complete();
				flaggedForDeletion = true;
			}
		}
		else if (hasReachedDropZone)
		{
			float distanceToDropPoint = Vector2.Distance(drone.transform.position, targetPosition);
			// Drops once the drone is within the drop height plus 0.05 of the drop point; e.g. a
			// rider height of 0.4 gives 0.45.
			if (distanceToDropPoint < targetAltitude + 0.05f)
			{
				hasDroppedTarget = true;
				// The drone lingers 3 seconds after the drop before it completes and warps away.
				warpAwayTimer = Time.time + 3f;
				thrusterAltitude = 0.9f;
				EnemyAbility_DropCarriedEntity toolUsage = hoverEntity.GetToolUsage<EnemyAbility_DropCarriedEntity>();
				if (toolUsage != null)
				{
					toolUsage.Use(hoverEntity);
				}
				return true;
			}
		}
		else
		{
			float horizontalDistance = Mathf.Abs(targetPosition.x - drone.transform.position.x);
			// Arrival is judged on x alone, within 0.1; after that the drone only descends.
			if (horizontalDistance < 0.1f)
			{
				hasReachedDropZone = true;
				// Descends to the rider's height, or to 0.2 when there is no mountable component
				// or no rider.
				targetAltitude = ((!(mountable != null) || !(mountable.rider != null)) ? 0.2f : mountable.rider.entityHeight);
				thrusterAltitude = targetAltitude;
			}
		}
		return true;
	}

	protected override EntityAITask ProcessComplete()
	{
		// The flag makes sure the warp ability is used at most once, even if ProcessComplete runs
		// more than once.
		if (!hasWarpedAway)
		{
			hasWarpedAway = true;
			EnemyAbility_WarpAway toolUsage = hoverEntity.GetToolUsage<EnemyAbility_WarpAway>();
			if (toolUsage != null)
			{
				toolUsage.Use(hoverEntity);
			}
		}
		return null;
	}
}
