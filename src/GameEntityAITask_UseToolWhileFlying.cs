/*
 * Flies a hovering entity within range of its target or tool position and uses a T tool there, as
 * a permanent hover task driven by the inherited thruster. Process either holds
 * stationaryPosition, while the tool is in use or must stay put, or picks a goal and moves toward
 * a point short of it. Once in range, the entity records its own position as the hold point and
 * starts the tool. Later ticks warm the tool up and use it when ready. Halting stops a running
 * tool and clears the tool target.
 */
using UnityEngine;

public abstract class GameEntityAITask_UseToolWhileFlying<T> : EntityAITask_Hover where T : ToolUsageHandler
{
	public GameEntityAITask_UseToolWhileFlying(EntityAI ai) : base(ai)
	{
		this.toolUser = (GameEntity)ai.entity;
		this.tool = this.toolUser.GetToolUsage<T>();
		this.permanentTask = true;
		this.ignoreIdleTimers = true;
	}

	public override bool toBeDeleted
	{
		get
		{
			// Deletion waits until any warmup is over and no tool target remains.
			return this.flaggedForDeletion && !this.warmingUp && !this.hoverEntity.hasToolTarget;
		}
	}

	public override bool ignoreIdleWaitTime
	{
		get
		{
			return this.hoverEntity.hasToolTarget;
		}
	}

	protected override void SetThrusterParameters()
	{
		// Altitude is 0.4 for NPCs and 0.3 otherwise, and thrust power is twice the movement
		// speed, so speed 1.5 gives 3.
		this.thruster.SetAltitude(this.toolUser.isNPC ? 0.4f : 0.3f);
		this.thruster.SetPower(2f * this.toolUser.actualStatics.ActualMovementSpeed());
		this.thruster.TurnTowardsPosition(false);
	}

	protected virtual GameEntity GetTarget()
	{
		return this.hoverEntity.target as GameEntity;
	}

	public override bool Process()
	{
		// A tool in cooldown still passes when it must stay stationary, so that branch keeps
		// holding position.
		if (this.tool == null || this.hoverEntity.HasOtherActiveTools(this.tool) || (this.tool.IsInCooldown() && !this.tool.ShouldStayStationary()))
		{
			return false;
		}
		if (this.tool.ShouldStayStationary())
		{
			this.thruster.SetTargetPosition(this.stationaryPosition);
			this.SetThrusterParameters();
			base.Process();
			return true;
		}
		if (!this.tool.beingUsed && !this.tool.CanBeUsed())
		{
			return false;
		}
		if (this.tool.targetNeeded)
		{
			// A chosen target is kept across ticks. If it becomes invalid, any running use is
			// stopped and the target is cleared so it is picked again.
			this.targetEntity = (this.targetEntity ?? this.GetTarget());
			if (this.targetEntity == null || !this.tool.CanBeUsedOn(this.toolUser, this.targetEntity))
			{
				if (this.tool.IsUsing())
				{
					this.tool.StopUsing(this.toolUser, false);
					this.warmingUp = false;
				}
				this.targetEntity = null;
				return false;
			}
		}
		// While snared, unable to use tools or incapacitated, the entity only keeps hovering.
		if (this.toolUser.GetState(Entity.State.unableToUseTools | Entity.State.snare) || this.toolUser.incapacitated)
		{
			base.Process();
			return true;
		}
		this.SetThrusterParameters();
		if (this.tool.IsUsing())
		{
			if (this.tool.IsReadyToUse())
			{
				if (!this.warmingUp && this.tool.NeedsWarmup())
				{
					this.tool.WarmUp(this.toolUser);
					this.warmingUp = true;
				}
				else if (!this.tool.IsWarmingUp())
				{
					if (this.tool.targetNeeded)
					{
						this.tool.Use(this.toolUser, this.targetEntity);
					}
					else
					{
						this.tool.Use(this.toolUser);
					}
					this.targetEntity = null;
					this.warmingUp = false;
					this.toolUser.ResetToolTarget();
					// Complete runs only if permanentTask is false, and the constructor sets it to
					// true.
					if (!this.permanentTask)
					{
						this.Complete();
					}
				}
			}
			if (this.targetEntity != null && this.turnTowardsTarget)
			{
				this.toolUser.TurnTowards(this.toolUser.IsToTheLeft(this.targetEntity));
			}
			this.thruster.SetTargetPosition(this.stationaryPosition);
			base.Process();
			return true;
		}
		Vector3 position;
		// The goal is the target when the tool needs one, the tool position for a player entity,
		// or the override position for an NPC that has one. Failing those it is the entity's own
		// position, which makes horizontal distance zero and starts the tool in place.
		if (this.tool.targetNeeded)
		{
			if (this.targetEntity == null)
			{
				return false;
			}
			position = this.targetEntity.transform.position;
		}
		else if (!this.hoverEntity.isNPC)
		{
			if (!this.toolUser.hasToolTarget)
			{
				return false;
			}
			position = this.toolUser.toolPosition;
		}
		else if (this.overrideTargetPositionSet)
		{
			position = this.overrideTargetPosition;
		}
		else
		{
			position = this.hoverEntity.transform.position;
		}
		bool targetIsLeft = this.toolUser.IsToTheLeft(position);
		Vector3 userPosition = this.toolUser.transform.position;
		Vector3 approachPosition = position;
		float distance = 0f;
		if (this.useHorizontalDistance)
		{
			distance = Mathf.Abs(userPosition.x - position.x);
		}
		else
		{
			Room currentRoom = this.hoverEntity.currentRoom;
			// Without horizontal mode, distance is measured to a point above the goal at floor
			// height plus the entity's floor offset plus flight altitude.
			distance = Vector2.Distance(userPosition, new Vector2(position.x, currentRoom.FloorHeight(position.x, position.y, false) + this.hoverEntity.floorOffset + this.thruster.flightAltitude));
		}
		// A static tool measured horizontally starts regardless of range.
		if (distance < this.tool.toolRange || (this.tool.staticTool && this.useHorizontalDistance))
		{
			if (this.isMoving)
			{
				this.StopMoving();
			}
			this.isMoving = false;
			// The current position becomes the hold point used on later ticks while the tool is in
			// use.
			this.stationaryPosition = userPosition;
			this.thruster.SetTargetPosition(this.stationaryPosition);
			if (this.tool.targetNeeded && this.tool.targetNeededBeforeUsing)
			{
				this.tool.StartUsing(this.toolUser, this.targetEntity);
			}
			else
			{
				this.tool.StartUsing(this.toolUser);
			}
			this.OnStartUsingTool();
			return true;
		}
		if (!this.isMoving)
		{
			this.StartMoving();
		}
		// The approach point is shifted from the goal by plus 0.8 of tool range when targetIsLeft
		// is true and by minus that otherwise. With range 2, a goal at x 10 gives 11.6 or 8.4.
		approachPosition.x += (targetIsLeft ? (0.8f * this.tool.toolRange) : (-0.8f * this.tool.toolRange));
		this.isMoving = true;
		this.thruster.SetTargetPosition(approachPosition);
		this.toolUser.TurnTowards(targetIsLeft);
		base.Process();
		return true;
	}

	protected virtual void StartMoving()
	{
		if (this.toolUser.entityAnimator != null)
		{
			this.toolUser.entityAnimator.ToggleWalkAnimation(true);
		}
	}

	protected virtual void StopMoving()
	{
		if (this.toolUser.entityAnimator != null)
		{
			this.toolUser.entityAnimator.ToggleWalkAnimation(false);
		}
	}

	protected bool IsWithinAcceptableRange(Vector3 targetPos)
	{
		// When holding position with automatic use, the 2D distance must be below full range, and
		// manual use accepts any point. Otherwise the same room passes, or a neighbouring room
		// with open doors and access within the larger of 3 and twice the range.
		if (!this.toolUser.HoldingPosition() || !this.toolUser.usingToolAutomatically)
		{
			if (!this.toolUser.usingToolAutomatically)
			{
				return true;
			}
			Room currentRoom = this.hoverEntity.currentRoom;
			if (currentRoom.IsInRoom(targetPos))
			{
				return true;
			}
			Room room = IMap.instance.GetRoom(targetPos);
			if (!currentRoom.DoorsOpenToRoom(room, 6) || !room.CanBeAccessedBy(this.hoverEntity))
			{
				return false;
			}
			return Vector2.Distance(this.hoverEntity.transform.position, targetPos) < Mathf.Max(3f, 2f * this.tool.toolRange);
		}
		else
		{
			return Vector2.Distance(targetPos, this.hoverEntity.transform.position) < this.tool.toolRange;
		}
	}

	public override void DoHaltCleanup()
	{
		if (this.tool != null && this.tool.beingUsed)
		{
			this.tool.StopUsing(this.toolUser, false);
		}
		this.warmingUp = false;
		this.toolUser.ResetToolTarget();
	}

	public virtual void OnStartUsingTool()
	{
	}

	protected GameEntity toolUser;

	protected GameEntity targetEntity;

	protected T tool;

	protected bool isMoving;

	protected bool warmingUp;

	protected Vector3 stationaryPosition;

	protected bool overrideTargetPositionSet;

	protected Vector3 overrideTargetPosition;

	protected bool useHorizontalDistance = true;

	protected bool turnTowardsTarget = true;
}
