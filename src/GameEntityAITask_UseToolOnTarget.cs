/*
 * Moves an entity into range of a target entity, or of its tool position, and uses a ToolType tool
 * on it, as a permanent move task. With no use in progress, Process picks and checks a target,
 * then either waits in place or steers the inherited movement toward it until arrival calls
 * ProcessComplete. During a use it rechecks the target, warms the tool up, uses it and resets once
 * no charges remain. ProcessComplete may insert an idle delay before ActuallyCompleteTask starts
 * the tool, and waitForIdleTimeToComplete freezes Process until then. Targets that must stay still
 * get avoidMovement, and a healer link for healing tools, both undone when a use ends, is
 * abandoned, cancelled or halted.
 */
using UnityEngine;

public abstract class GameEntityAITask_UseToolOnTarget<ToolType> : EntityAITask_Move where ToolType : ToolUsageHandler
{
	public GameEntityAITask_UseToolOnTarget(EntityAI ai) : base(ai, 0f, 0f)
	{
		this.taskType = -1;
		this.permanentTask = true;
		this.entity = (GameEntity)this.parentAI.entity;
		this.usingTool = false;
		this.warmingUp = false;
		this.targetShouldRemainStationary = false;
		// GetTool also sets the movement distance band from the tool range.
		this.tool = (this.GetTool() as ToolType);
	}

	public override bool active
	{
		get
		{
			return this.usingTool;
		}
	}

	public override bool toBeDeleted
	{
		get
		{
			return this.flaggedForDeletion && !this.usingTool && !this.entity.hasToolTarget;
		}
	}

	public override bool ignoreIdleWaitTime
	{
		get
		{
			return this.entity.hasToolTarget;
		}
	}

	protected virtual bool CanUseToolOn(GameEntity target)
	{
		return this.tool.CanBeUsedOn(this.entity, target) && this.IsWithinAcceptableRange(target);
	}

	protected virtual GameEntity GetTarget()
	{
		GameEntity gameEntity = (GameEntity)this.entity.target;
		if (gameEntity != null && this.CanUseToolOn(gameEntity))
		{
			return gameEntity;
		}
		return null;
	}

	protected virtual void OnStartUsingTool()
	{
	}

	protected virtual void OnToolUsed()
	{
	}

	protected bool IsWithinAcceptableRange(Entity potentialTarget)
	{
		// A null target is rejected before the ignoreAcceptableRange override is consulted.
		if (potentialTarget == null)
		{
			return false;
		}
		if (this.ignoreAcceptableRange)
		{
			return true;
		}
		if (this.entity.HoldingPosition() && this.entity.usingToolAutomatically)
		{
			// When holding position with automatic use, only horizontal distance counts and must
			// be under 0.9 of tool range, so under 1.8 for range 2.
			return Mathf.Abs(potentialTarget.transform.position.x - this.entity.transform.position.x) < 0.9f * this.tool.toolRange;
		}
		if (!this.entity.usingToolAutomatically && !this.ignoreAutomaticUsageFlag)
		{
			return true;
		}
		Room currentRoom = this.entity.currentRoom;
		Room targetRoom = potentialTarget.currentRoom;
		// Equal rooms pass here, including the case where both are null, before the null check
		// below.
		if (currentRoom == targetRoom)
		{
			return true;
		}
		if (currentRoom == null || targetRoom == null)
		{
			return false;
		}
		// DoorsOpenToRoom must return the target room itself, and that room must be accessible to
		// this entity.
		if (currentRoom.DoorsOpenToRoom(targetRoom, 6) != targetRoom || !targetRoom.CanBeAccessedBy(this.entity))
		{
			return false;
		}
		Vector3 position = this.entity.transform.position;
		Vector3 targetPosition = potentialTarget.transform.position;
		if (this.discardTargetIfInaccessible && (currentRoom.IsBulkheadBlockingPath(position, targetPosition) || (currentRoom != targetRoom && targetRoom.IsBulkheadBlockingPath(position, targetPosition))))
		{
			return false;
		}
		// The horizontal limit is the larger of 3 and twice the range: range 1 allows under 3, and
		// range 2 allows under 4.
		return Mathf.Abs(position.x - targetPosition.x) < Mathf.Max(3f, 2f * this.tool.toolRange);
	}

	public override bool Process()
	{
		if (this.tool == null)
		{
			this.tool = (this.GetTool() as ToolType);
			return false;
		}
		// Until the idle delay ends, ActuallyCompleteTask takes the next step, so Process does
		// nothing.
		if (this.waitForIdleTimeToComplete)
		{
			return false;
		}
		if (!this.entity.usingToolAutomatically && !this.ignoreAutomaticUsageFlag && !this.executingTask && !this.entity.hasToolTarget)
		{
			return false;
		}
		if (this.tool.ShouldStayStationary())
		{
			return true;
		}
		if (this.entity.GetState(Entity.State.snare) && !this.IsWithinTargetRange())
		{
			return false;
		}
		if (this.entity.GetState(Entity.State.unableToUseTools | Entity.State.incapacitated) || this.entity.incapacitated)
		{
			if (this.tool.beingUsed)
			{
				this.DoHaltCleanup();
			}
			return false;
		}
		if (this.tool.IsInCooldown() || this.entity.HasOtherActiveTools(this.tool))
		{
			return false;
		}
		// Blocks a restart for one second after CancelUsingToolOnTarget recorded the cancel time.
		if (Time.time - this.taskWasCancelledTime < 1f)
		{
			return false;
		}
		// Automatic use pauses on an elevator platform that is not full-size; the current room is
		// cast to ElevatorShaft for this check.
		if (this.entity.usingToolAutomatically && !this.ignoreAutomaticUsageFlag && this.entity.onPlatform && !((ElevatorShaft)this.entity.currentRoom).fullSizePlatform)
		{
			if (this.active)
			{
				this.StopMovement();
			}
			return false;
		}
		if (this.usingTool)
		{
			if (this.targetEntity == null && !this.entity.hasToolTarget)
			{
				this.usingTool = false;
				this.warmingUp = false;
				return false;
			}
			if (this.targetEntity != null && !this.CanUseToolOn(this.targetEntity))
			{
				this.CancelUsingToolOnTarget();
				return false;
			}
			if (this.tool.IsReadyToUse())
			{
				// The range check uses the target entity's x, or the tool position's x when there
				// is no target entity.
				float targetX = (this.targetEntity != null) ? this.targetEntity.transform.position.x : this.entity.toolPosition.x;
				float distanceX = Mathf.Abs(this.entity.transform.position.x - targetX);
				// An interruptable tool whose target is now beyond full range is abandoned without
				// firing, and a pinned target is released. The cleared flags return the task to
				// the approach phase.
				if (distanceX > this.tool.toolRange && this.tool.interruptable)
				{
					if (this.targetEntity != null && this.targetShouldRemainStationary && this.targetEntity.GetState(Entity.State.avoidMovement))
					{
						this.targetEntity.SetState(Entity.State.avoidMovement, false);
						if (this.tool.healingTool)
						{
							this.targetEntity.SetBeingHealedBy(null);
						}
					}
					this.usingTool = false;
					this.warmingUp = false;
					this.executingTask = false;
					this.targetEntity = null;
					return true;
				}
				// The first ready tick starts warmup when one is needed, and the use happens on a
				// later tick once IsWarmingUp reports false.
				if (!this.warmingUp && this.tool.NeedsWarmup())
				{
					this.tool.WarmUp(this.entity);
					this.warmingUp = true;
				}
				else if (!this.tool.IsWarmingUp())
				{
					if (this.tool.targetNeeded)
					{
						this.tool.Use(this.entity, this.targetEntity);
					}
					else
					{
						this.tool.Use(this.entity);
					}
					this.warmingUp = false;
					// A tool with charges left stays in the using phase and fires again each time
					// it is ready. Only the last charge ends the use and clears the target and
					// flags.
					if (!this.tool.HasChargesLeft())
					{
						this.OnToolUsed();
						this.entity.ResetToolTarget();
						if (this.targetEntity != null && this.targetShouldRemainStationary)
						{
							this.targetEntity.SetState(Entity.State.avoidMovement, false);
							if (this.tool.healingTool)
							{
								this.targetEntity.SetBeingHealedBy(null);
							}
						}
						this.usingTool = false;
						this.warmingUp = false;
						this.executingTask = false;
						this.targetEntity = null;
					}
				}
			}
			return true;
		}
		else
		{
			// When routeBlockedByShit and discardTargetIfInaccessible are both set, a chosen
			// target is dropped unless an explicit tool target exists.
			if (this.routeBlockedByShit && this.discardTargetIfInaccessible && this.targetEntity != null && !this.entity.hasToolTarget)
			{
				this.targetEntity = null;
			}
			if (this.targetEntity == null)
			{
				// An explicit tool target takes priority over GetTarget, which accepts the
				// entity's current target only if CanUseToolOn passes. A target whose hasStarted
				// is false is skipped and picked again on a later tick.
				this.targetEntity = (this.entity.hasToolTarget ? this.entity.toolTarget : this.GetTarget());
				if (this.targetEntity == null)
				{
					return false;
				}
				if (!this.targetEntity.hasStarted)
				{
					this.targetEntity = null;
					return false;
				}
			}
			if (!this.entity.isNPC && this.entity.inCombat && this.entity.targetIsOverride && this.entity.target != this.targetEntity && this.entity.usingToolAutomatically && this.tool.type != ToolUsage.defib && (!this.tool.healingTool || !this.entity.attackedCurrentTargetForAWhile))
			{
				if (this.entity.walking)
				{
					this.StopMovement();
				}
				return false;
			}
			if (!(this.targetEntity != null) && !this.entity.hasToolTarget)
			{
				return false;
			}
			// A newly set explicit tool target replaces the current one, and the approach restarts
			// on the next tick.
			if (this.entity.hasToolTarget && this.entity.toolTarget != null && this.targetEntity != this.entity.toolTarget)
			{
				this.targetEntity = (this.entity.hasToolTarget ? this.entity.toolTarget : this.GetTarget());
				return true;
			}
			if (this.targetEntity != null)
			{
				// A hostile NPC target is dropped once it stops aggroing and is outside aggro
				// range.
				if (this.targetEntity.isNPC && !this.entity.IsFriendly(this.targetEntity) && !this.entity.threat.IsStillAggroing(this.targetEntity) && !this.entity.IsWithinAggroRange(this.targetEntity))
				{
					this.targetEntity = null;
					this.executingTask = false;
					return true;
				}
				if (!this.CanUseToolOn(this.targetEntity))
				{
					this.targetEntity = null;
					this.executingTask = false;
					return false;
				}
			}
			// In range-only or hold-position mode the entity never walks and completes only when
			// the target is within 0.9 of tool range. A target outside acceptable range while
			// holding position with automatic use is discarded.
			if (this.onlyUseInRange || (this.entity.HoldingPosition() && this.entity.usingToolAutomatically))
			{
				if (this.active)
				{
					this.StopMovement();
				}
				if (this.targetEntity != null)
				{
					if (this.entity.HoldingPosition() && this.entity.usingToolAutomatically && !this.entity.hasToolTarget && !this.IsWithinAcceptableRange(this.targetEntity))
					{
						this.entity.ResetToolTarget();
						this.targetEntity = null;
						this.executingTask = false;
						return false;
					}
					if (base.IsTargetInActualRange(this.targetEntity, 0.9f * this.tool.toolRange))
					{
						this.Complete();
						return true;
					}
				}
				return false;
			}
			if (this.targetEntity != null)
			{
				// The move target is refreshed every tick. The second argument is true once the
				// target has drifted more than 0.1 sideways from the stored target.
				base.UpdateTargetPosition(this.targetEntity, Mathf.Abs(this.targetEntity.transform.position.x - this.target.x) > 0.1f);
			}
			else
			{
				this.SetTargetPosition(this.entity.toolPosition, false);
			}
			this.executingTask = true;
			this.entity.SetMovingToToolTarget(true);
			base.Process();
			return true;
		}
	}

	protected void CancelUsingToolOnTarget()
	{
		if (this.targetEntity != null && this.targetShouldRemainStationary && this.targetEntity.GetState(Entity.State.avoidMovement))
		{
			this.targetEntity.SetState(Entity.State.avoidMovement, false);
			if (this.tool.healingTool)
			{
				this.targetEntity.SetBeingHealedBy(null);
			}
		}
		if (this.tool != null && this.tool.beingUsed)
		{
			this.tool.StopUsing(this.entity, false);
		}
		this.usingTool = false;
		this.warmingUp = false;
		this.executingTask = false;
		this.targetEntity = null;
		// The recorded time drives the one-second restart lockout in Process.
		this.taskWasCancelledTime = Time.time;
	}

	public override void CancelAction()
	{
		if (this.usingTool)
		{
			this.CancelUsingToolOnTarget();
		}
	}

	protected override EntityAITask ProcessComplete()
	{
		// Returning null chains no next task, and while the tool is in cooldown nothing is started
		// on this arrival.
		this.isNotReadyToComplete = true;
		if (this.tool.IsInCooldown())
		{
			return null;
		}
		this.waitForIdleTimeToComplete = true;
		// With idleTime 0 the tool starts at once. Otherwise an idle task of that length is queued
		// at priority 100 and starts the tool when it completes.
		if (this.tool.idleTime == 0f)
		{
			this.ActuallyCompleteTask(null, null);
		}
		else
		{
			EntityAITask_Idle entityAITask = new EntityAITask_Idle(this.parentAI, this.tool.idleTime);
			entityAITask.OnComplete += this.ActuallyCompleteTask;
			this.parentAI.AddTask(entityAITask, 100, true);
		}
		return null;
	}

	protected void ActuallyCompleteTask(EntityAITask task, EntityAITask nextInChain)
	{
		this.OnStartUsingTool();
		// A tool that needs its target before use receives it at start whenever a target entity
		// exists.
		if (this.tool.targetNeededBeforeUsing && this.targetEntity != null)
		{
			this.tool.StartUsing(this.entity, this.targetEntity);
		}
		else
		{
			this.tool.StartUsing(this.entity);
		}
		this.usingTool = true;
		this.executingTask = true;
		this.waitForIdleTimeToComplete = false;
		if (this.targetEntity != null)
		{
			if (this.targetShouldRemainStationary)
			{
				this.targetEntity.SetState(Entity.State.avoidMovement, true);
				if (this.tool.healingTool)
				{
					this.targetEntity.SetBeingHealedBy(this.entity);
				}
			}
			// Turning toward the target is skipped when idle rotation is disabled, while without a
			// target entity the entity always turns to the tool position.
			if (!this.entity.idleRotationDisabled)
			{
				this.entity.TurnTowards(this.targetEntity.transform.position);
				return;
			}
		}
		else
		{
			this.entity.TurnTowards(this.entity.toolPosition);
		}
	}

	public override void DoHaltCleanup()
	{
		base.DoHaltCleanup();
		// While the idle delay is pending, halting stops after the base cleanup and leaves the
		// target and flags as they are.
		if (this.waitForIdleTimeToComplete)
		{
			return;
		}
		if (this.tool != null && this.tool.beingUsed)
		{
			this.tool.StopUsing(this.entity, false);
		}
		if (this.targetEntity != null && this.targetShouldRemainStationary)
		{
			this.targetEntity.SetState(Entity.State.avoidMovement, false);
			if (this.tool.healingTool)
			{
				this.targetEntity.SetBeingHealedBy(null);
			}
		}
		this.usingTool = false;
		this.warmingUp = false;
		this.executingTask = false;
		this.targetEntity = null;
		this.entity.ResetToolTarget();
	}

	protected virtual ToolUsageHandler GetTool()
	{
		// The cached tool is returned first; otherwise the first entry in toolList of type
		// ToolType is taken.
		if (this.tool != null)
		{
			return this.tool;
		}
		foreach (ToolUsageHandler toolUsageHandler in this.entity.toolList)
		{
			this.tool = (toolUsageHandler as ToolType);
			if (this.tool != null)
			{
				// The minimum distance is the larger of 80% of range and range minus 0.3: range 2
				// gives 1.7 to 2, and range 1 gives 0.8 to 1.
				this.targetDistanceMin = Mathf.Max(this.tool.toolRange * 0.8f, this.tool.toolRange - 0.3f);
				this.targetDistanceMax = this.tool.toolRange;
				return this.tool;
			}
		}
		return null;
	}

	protected GameEntity entity;

	protected GameEntity targetEntity;

	protected ToolType tool;

	protected bool usingTool;

	protected bool warmingUp;

	protected bool executingTask;

	protected bool targetShouldRemainStationary;

	protected bool onlyUseInRange;

	protected bool ignoreAutomaticUsageFlag;

	private bool waitForIdleTimeToComplete;

	private float taskWasCancelledTime;

	protected bool discardTargetIfInaccessible;

	protected bool ignoreAcceptableRange;
}
