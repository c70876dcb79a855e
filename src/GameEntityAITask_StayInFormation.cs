/*
 * Keeps a party member walking to its slot behind its formation target, as a permanent move task.
 * Process first runs a chain of checks, any of which stops the entity and returns false: combat,
 * tool use, a broken or missing formation, holding position, a small elevator platform, no target,
 * a vertical gap on the ship map, zombified or lost direction, or a moving elevator. Past those,
 * the slot is the target's x offset by formationDistance against the group's direction.
 * shouldMoveCloser latches movement until the nav-grid check or ProcessComplete clears it.
 */
using UnityEngine;

public class GameEntityAITask_StayInFormation : EntityAITask_Move
{
	private GameEntity entity;
	private LandingParty party;
	private bool shouldMoveCloser;
	private float idleTime;
	private Room previousNavPathGenerationRoom;
	private float previousNavPathGeneration;
	private bool movementSpeedSet;
	private GridNode navGridCoords;
	private float navGridCoordsChanged;
	private float leaderTargetX;
	private bool wrongDirectionAllowed;
	private bool mapIsShip;

	public GameEntityAITask_StayInFormation(EntityAI ai, float minDistance = 0f, float maxDistance = 0.075f) : base(ai, minDistance, maxDistance)
	{
		this.taskType = GameEntityAITask.stayInFormation;
		this.permanentTask = true;
		this.ignoreIdleTimers = true;
		this.entity = (GameEntity)ai.entity;
		if (this.entity is Character)
		{
			this.party = MonoSingleton<LandingPartyHandler>.instance.GetParty(this.entity as Character);
		}
		this.mapIsShip = (MonoSingleton<IMap>.instance is MainShipMap);
	}

	public override bool active
	{
		get
		{
			return this.entity.walking;
		}
	}

	public override string GetDescription()
	{
		return "Staying in formation";
	}

	public override void OnActivate()
	{
		// The entity matches the walking speed of the group leader, or its own speed with no
		// group. The multiplier comes from the group's movementSpeed.
		GameEntity leader = (!(this.entity.formation.group != null)) ? null : this.entity.formation.group.leader;
		this.movementSpeedTarget = (leader ?? this.ai.entity);
		this.movementSpeedMultiplier = ((!(this.entity.formation.group != null)) ? 1f : this.entity.formation.group.movementSpeed);
	}

	public override bool Process()
	{
		// Each early exit stops walking only when active, meaning the entity is walking.
		if (this.party != null && this.party.inCombat)
		{
			if (this.active)
			{
				this.StopMovement();
			}
			return false;
		}
		if (this.entity.usingTool && this.entity.hasToolTarget)
		{
			if (this.active)
			{
				this.StopMovement();
			}
			return false;
		}
		if (this.entity.formation.broken || this.entity.HoldingPosition())
		{
			if (this.active)
			{
				this.StopMovement();
				this.entity.SetTargetMarker(null);
			}
			return false;
		}
		if (this.entity.onPlatform && this.entity.currentRoom.IsElevator() && !(this.entity.currentRoom as ElevatorShaft).fullSizePlatform)
		{
			if (this.active)
			{
				this.StopMovement();
				this.entity.SetTargetMarker(null);
			}
			return false;
		}
		if (this.entity.formation.group == null || this.entity.formation.group.formation == Formation.none)
		{
			if (this.active)
			{
				this.StopMovement();
				this.entity.SetTargetMarker(null);
			}
			return false;
		}
		if (this.entity.formation.target == null)
		{
			// With no formation target, an updating flag left set for more than two seconds of
			// standing still is cleared. For example, idle from t=10 is cleared at the first call
			// after t=12.
			if (this.idleTime != 0f && Time.time - this.idleTime > 2f)
			{
				this.entity.formation.updating = false;
				this.idleTime = 0f;
			}
			else if (this.idleTime == 0f && !this.entity.walking && this.entity.formation.updating)
			{
				this.idleTime = Time.time;
			}
			if (this.active)
			{
				this.StopMovement();
				this.entity.SetTargetMarker(null);
			}
			return false;
		}
		if (this.mapIsShip)
		{
			GameEntity formationTarget = this.entity.formation.target;
			float formationTargetYPosition = formationTarget.transform.position.y;
			float myYPosition = this.entity.transform.position.y;
			if (Mathf.Abs(formationTargetYPosition - myYPosition) > 1f)
			{
				if (this.active)
				{
					this.StopMovement();
					this.entity.SetTargetMarker(null);
				}
				return false;
			}
		}
		if (this.entity.GetState(Entity.State.zombified) || this.entity.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
		{
			// Zombified or direction-lost entities stop reporting formation updates, so followers
			// are not pulled along.
			this.entity.formation.updating = false;
			if (this.active)
			{
				this.StopMovement();
				this.entity.SetTargetMarker(null);
			}
			return false;
		}
		GameEntity leader = (!(this.entity.formation.group != null)) ? null : this.entity.formation.group.leader;
		GameEntity target = this.entity.formation.target;
		Vector3 formationPosition = target.transform.position;
		float y = this.entity.transform.position.y;
		Room currentRoom = this.entity.currentRoom;
		Room room = (!(this.entity.formation.group != null) || this.entity.formation.group.leader == null) ? currentRoom : this.entity.formation.group.leader.currentRoom;
		Vector3 position = this.entity.transform.position;
		bool isInCombat = this.entity.ai.state == EntityAI.State.aggro;
		float time = Time.time;
		if (currentRoom == null || room == null)
		{
			if (this.active)
			{
				this.StopMovement();
				this.entity.SetTargetMarker(null);
			}
			return false;
		}
		if (!this.entity.isNPC)
		{
			// Player members match the leader's speed. If the speed target is not walking, the
			// entity's own speed is used.
			this.movementSpeedTarget = (leader ?? this.entity);
		}
		if (!this.movementSpeedTarget.walking)
		{
			this.movementSpeedTarget = this.entity;
		}
		// The slot lies behind the target in the direction of travel. For example, when moving
		// left, a target at x 4 with distance 0.5 gives 4.5.
		if (this.entity.formation.group.IsMovingLeft())
		{
			formationPosition.x += this.entity.formation.formationDistance;
		}
		else
		{
			formationPosition.x -= this.entity.formation.formationDistance;
		}
		// While an elevator platform moves, an entity outside the reference room, or not safely
		// inside it, stops unless it is in combat.
		if (currentRoom.IsElevator() && !isInCombat && ((currentRoom != room || !currentRoom.IsSafelyInsideRoom(position)) && (currentRoom as ElevatorShaft).IsPlatformMoving()))
		{
			if (this.active)
			{
				this.StopMovement();
				this.entity.SetTargetMarker(null);
			}
			return false;
		}
		float distanceToFormationPosition = Mathf.Abs(formationPosition.x - position.x);
		float tightness = this.entity.formation.group.tightness;
		// Outside elevators, isSafeInRoom is always true.
		bool isSafeInRoom = !room.IsElevator() || room.IsSafelyInsideRoom(position);
		bool targetIsStationary = target.GetState(Entity.State.snare) || target.HoldingPosition() || target.incapacitated;
		// Once shouldMoveCloser is set, this branch is taken on every call until it is cleared.
		// The distance trigger applies only outside elevators, beyond tightness plus
		// targetDistanceMax, and when the entity is not busy with tools or combat.
		if (this.shouldMoveCloser || ((!currentRoom.IsElevator() && distanceToFormationPosition > tightness + this.targetDistanceMax && !this.entity.usingTool && !this.entity.movingToToolTarget && !isInCombat) || (target.formation.updating && !targetIsStationary) || (leader.IsExecutingControlTask() && !targetIsStationary) || !isSafeInRoom))
		{
			this.shouldMoveCloser = true;
			// The speed boost grows with distance: 0 gives 1.0, 0.125 gives 1.05, and 0.25 or more
			// gives 1.1.
			this.movementSpeedMultiplier = Mathf.Lerp(1f, 1.1f, Mathf.Clamp01(Mathf.Abs(distanceToFormationPosition) / 0.25f));
			// When the leader has stopped in an elevator, an unsafe slot is replaced by the
			// closest safe position inside the room.
			if (leader.reachedTargetPosition && room == leader.currentRoom && room.IsElevator() && !room.IsSafelyInsideRoom(formationPosition))
			{
				formationPosition = room.GetClosestSafePositionInsideRoom(formationPosition, 2.5f);
			}
			// The path is rebuilt every second, or every 0.25 seconds when sprinting. It is also
			// rebuilt when the slot moves more than 0.1 from the current target, or when the
			// reference room changes.
			bool regeneratePath = time >= this.previousNavPathGeneration + ((!this.entity.sprinting) ? 1f : 0.25f) || Mathf.Abs(formationPosition.x - this.target.x) > 0.1f || this.previousNavPathGenerationRoom != room;
			if (regeneratePath)
			{
				this.previousNavPathGeneration = time;
				if (this.shouldMoveCloser)
				{
					GridNode previousGridCoords = this.navGridCoords;
					this.navGridCoords = room.navGrid.WorldToGrid(this.actualTarget);
					bool gridCoordsChanged = previousGridCoords.x != this.navGridCoords.x || previousGridCoords.y != this.navGridCoords.y;
					// Movement is abandoned if the target's grid cell is not allowed, or if that
					// cell has not changed for over a second. For example, a cell unchanged since
					// t=5 stops movement at the first rebuild after t=6.
					if (!room.navGrid.IsAllowed(this.navGridCoords) || (!gridCoordsChanged && this.navGridCoordsChanged + 1f < time))
					{
						this.shouldMoveCloser = false;
						this.entity.SetTargetMarker(null);
					}
					if (gridCoordsChanged)
					{
						this.navGridCoordsChanged = time;
					}
				}
			}
			this.entity.targetFloorOffset = this.entity.formation.formationOffset;
			this.SetTargetPosition(formationPosition, regeneratePath);
			bool movingLeft = this.entity.formation.group.IsMovingLeft();
			// This is recomputed only when the leader's target x changes. It is true when the
			// entity is already past the leader's destination in the travel direction, so it may
			// walk backwards.
			if (!Utils.FloatEquals(this.leaderTargetX, leader.targetPosition.x, hysteresis))
			{
				this.leaderTargetX = leader.targetPosition.x;
				this.wrongDirectionAllowed = (movingLeft != position.x > this.leaderTargetX);
			}
			if (!this.wrongDirectionAllowed)
			{
				// Otherwise, a slot behind the entity relative to the group's direction stops it
				// rather than letting it walk back. For example, moving left at x 3 toward a
				// target at x 4 stops it.
				bool wrongDirection = movingLeft != position.x > this.target.x;
				if (wrongDirection)
				{
					if (this.active)
					{
						this.StopMovement();
					}
					return false;
				}
			}
			this.previousNavPathGenerationRoom = room;
			// Updating is reported while moving closer, so followers behind are triggered to move too.
			this.entity.formation.updating = (!this.entity.formation.broken && this.shouldMoveCloser);
			return base.Process();
		}
		if (this.active)
		{
			this.StopMovement();
			this.entity.SetTargetMarker(null);
		}
		return false;
	}

	protected override EntityAITask ProcessComplete()
	{
		// On arrival the permanent task stays alive, while the latch and the updating flag are
		// cleared and walking stops.
		this.isNotReadyToComplete = true;
		this.shouldMoveCloser = false;
		this.entity.formation.updating = false;
		this.StopMovement();
		return null;
	}

	public override void DoHaltCleanup()
	{
		this.StopMovement();
		base.DoHaltCleanup();
	}

	protected override int GetHeuristic(EntityAITask.AStarNode node1, EntityAITask.AStarNode node2, Vector2 start, Vector2 end)
	{
		if (this.pathRoom.floor != null)
		{
			return base.GetHeuristic(node1, node2, start, end);
		}
		// Without a floor, vertical grid steps cost 1.5 times as much as horizontal ones, scaled
		// by 10. For example, dx 2 and dy 2 give 50.
		float heuristic = (Mathf.Abs((float)node2.x - (float)node1.x) + 1.5f * Mathf.Abs((float)node2.y - (float)node1.y)) * 10f;
		return (int)heuristic;
	}
}
