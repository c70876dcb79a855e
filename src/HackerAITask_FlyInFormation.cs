/*
 * Keeps a flying character in its formation slot behind the formation target, as a permanent task.
 * Each Process call first holds still for a broken or absent formation, a platform that is not
 * full size, a missing room, a vertical gap over 1 on the ship map or a moving elevator platform.
 * It returns early during party combat or incapacitation. Otherwise it decides whether to chase
 * the slot and steers the thruster there, refusing to reverse against the group's direction unless
 * the leader's latest target allowed it.
 */
using UnityEngine;

public class HackerAITask_FlyInFormation : EntityAITask_Hover
{
	private LandingParty party;

	private Character engineer;

	/// <summary>
	/// Set true once a chase starts; cleared only within max(0.05, 0.25 × tightness) of the slot, a
	/// tighter bound than the one that starts a chase.
	/// </summary>
	private bool shouldMoveCloser;

	/// <summary>
	/// The leader's target x as last seen; wrongDirectionAllowed is recomputed only when this moves
	/// by more than hysteresis.
	/// </summary>
	private float leaderTargetX;

	private bool wrongDirectionAllowed;

	private bool mapIsShip;

	public HackerAITask_FlyInFormation(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.flyInFormation;
		permanentTask = true;
		ignoreIdleTimers = true;
		engineer = (Character)hoverEntity;
		party = MonoSingleton<LandingPartyHandler>.instance.GetParty(engineer);
		HoldPositionRightHere();
		mapIsShip = MonoSingleton<IMap>.instance is MainShipMap;
	}

	public override string GetDescription()
	{
		return "Flying in formation";
	}

	protected override void SetThrusterParameters()
	{
		thruster.SetPower(2f * engineer.actualStatics.ActualMovementSpeed());
		thruster.SetAltitude(0.25f);
		thruster.SetWobbleMultiplier(1f);
		thruster.TurnTowardsPosition(turnTowards: false);
	}

	public override bool Process()
	{
		// Incapacitated members skip formation logic and only run the base hover.
		if (engineer.GetState(Entity.State.incapacitated) || engineer.incapacitated)
		{
			return base.Process();
		}
		if (party != null && party.inCombat)
		{
			return false;
		}
		if (engineer.formation.broken || engineer.HoldingPosition())
		{
			HoldPositionRightHere();
			return false;
		}
		Room room = engineer.currentRoom;
		if (engineer.onPlatform && !((ElevatorShaft)room).fullSizePlatform)
		{
			HoldPositionRightHere();
			return false;
		}
		if (engineer.formation.group == null || engineer.formation.group.formation == Formation.none)
		{
			HoldPositionRightHere();
			engineer.SetTargetMarker(null);
			return false;
		}
		Room leaderRoom = ((engineer.formation.group != null && engineer.formation.group.leader != null) ? engineer.formation.group.leader.currentRoom : room);
		Vector3 position = hoverEntity.transform.position;
		GameEntity leader = engineer.formation.group?.leader;
		GameEntity target = engineer.formation.target;
		if (target == null)
		{
			return false;
		}
		Vector3 slotPosition = target.transform.position;
		Vector3 pos = slotPosition;
		if (room == null || leaderRoom == null)
		{
			HoldPositionRightHere();
			return false;
		}
		if (mapIsShip)
		{
			float y = target.transform.position.y;
			float y2 = hoverEntity.transform.position.y;
			if (Mathf.Abs(y - y2) > 1f)
			{
				HoldPositionRightHere();
				hoverEntity.SetTargetMarker(null);
				return false;
			}
		}
		// The slot trails the target by formationDistance against the direction of travel: target
		// x 10, distance 0.6, moving right gives 9.4.
		slotPosition.x += ((!engineer.formation.group.IsMovingLeft()) ? (0f - engineer.formation.formationDistance) : engineer.formation.formationDistance);
		if (room.IsElevator() && (room != leaderRoom || !room.IsSafelyInsideRoom(position)) && ((ElevatorShaft)room).IsPlatformMoving())
		{
			HoldPositionRightHere();
			engineer.SetTargetMarker(null);
			return false;
		}
		float distanceX = Mathf.Abs(slotPosition.x - position.x);
		float tightness = engineer.formation.group.tightness;
		bool safeInLeaderRoom = !leaderRoom.IsElevator() || leaderRoom.IsSafelyInsideRoom(position);
		bool targetHolding = target.GetState(Entity.State.incapacitated) || target.HoldingPosition() || target.incapacitated;
		// A chase starts or continues in any of these cases: already chasing; outside an elevator
		// with the gap over tightness and no tool in use; the target updating or the leader
		// running a control task while the target is not held; or not safely inside an elevator
		// leader room.
		if (shouldMoveCloser || (!room.IsElevator() && distanceX > tightness && !engineer.usingTool && !engineer.movingToToolTarget) || (target.formation.updating && !targetHolding) || (leader.IsExecutingControlTask() && !targetHolding) || !safeInLeaderRoom)
		{
			shouldMoveCloser = true;
			if (leader.reachedTargetPosition && leaderRoom == leader.currentRoom && leaderRoom.IsElevator() && !leaderRoom.IsSafelyInsideRoom(slotPosition))
			{
				slotPosition = leaderRoom.GetClosestSafePositionInsideRoom(slotPosition, 2.5f);
			}
			holdingPosition = false;
			thruster.SetTargetPosition(slotPosition);
			engineer.TurnTowards(pos);
			bool movingLeft = engineer.formation.group.IsMovingLeft();
			if (!Utils.FloatEquals(leaderTargetX, leader.targetPosition.x, hysteresis))
			{
				leaderTargetX = leader.targetPosition.x;
				// If the character already stood on the far side of the leader's new target for
				// the travel direction, flying backwards is allowed for that target.
				wrongDirectionAllowed = movingLeft != position.x > leaderTargetX;
			}
			// Otherwise, a slot behind the character relative to travel makes it wait instead of
			// reversing.
			if (!wrongDirectionAllowed && !leader.reachedTargetPosition && movingLeft != position.x > thruster.targetPosition.x)
			{
				HoldPositionRightHere();
				return true;
			}
			bool result = base.Process();
			if (Mathf.Abs(slotPosition.x - position.x) < Mathf.Max(0.05f, 0.25f * tightness))
			{
				shouldMoveCloser = false;
			}
			engineer.formation.updating = !engineer.formation.broken && !shouldMoveCloser;
			return result;
		}
		HoldPositionRightHere();
		engineer.SetTargetMarker(null);
		return false;
	}
}
