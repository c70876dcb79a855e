/*
 * Walks an entity to the point its tool is aimed at and uses the tool there, as a permanent move
 * task. Process first caches the tool and then runs gate checks. While no use is in progress, it
 * sets a move target around the tool position and drives the inherited movement until arrival
 * calls ProcessComplete, which starts the tool instead of chaining a new task. Later ticks wait
 * until the tool is ready, use it, clear the entity's tool target and drop back to the moving
 * phase. DoHaltCleanup stops a started tool and clears the same flags.
 */
using UnityEngine;

public class GameEntityAITask_UseGenericTool : EntityAITask_Move
{
	public GameEntityAITask_UseGenericTool(EntityAI ai) : base(ai, 0f, 0f)
	{
		this.taskType = GameEntityAITask.useGenericTool;
		this.permanentTask = true;
		this.entity = (GameEntity)ai.entity;
		this.SetTargetPosition(ai.transform.position, false);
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
			// A flagged task stays alive until the current use ends and no tool target remains.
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

	public override string GetDescription()
	{
		return "Using tool";
	}

	protected virtual bool CanUseTool()
	{
		return true;
	}

	protected virtual ToolUsageHandler GetTool()
	{
		return this.entity.tool;
	}

	protected virtual void OnStartUsingTool()
	{
	}

	protected virtual void OnCancelUsingTool()
	{
	}

	protected virtual void OnToolUsed()
	{
	}

	protected virtual bool SetOverrideTargetPosition()
	{
		return false;
	}

	public override bool Process()
	{
		// The first tick only caches the tool and returns false, so movement or use begins on a
		// later tick.
		if (this.tool == null)
		{
			this.tool = this.GetTool();
			return false;
		}
		// A combat-only tool with no explicit or special target waits for the aggro state, and a
		// use already under way is stopped.
		if (this.tool.useInCombat && !this.entity.hasToolTarget && !this.tool.specialTargetSet && this.parentAI.state != EntityAI.State.aggro)
		{
			if (this.tool != null && this.tool.beingUsed)
			{
				this.DoHaltCleanup();
			}
			return false;
		}
		if (!this.tool.useAutomatically && !this.entity.hasToolTarget && !this.tool.specialTargetSet)
		{
			return false;
		}
		if (!this.entity.usingToolAutomatically && !this.executingTask && !this.entity.hasToolTarget && !this.tool.specialTargetSet)
		{
			return false;
		}
		if (this.tool.ShouldStayStationary())
		{
			return true;
		}
		if (this.entity.GetState(Entity.State.snare | Entity.State.unableToUseTools | Entity.State.incapacitated) || this.entity.incapacitated)
		{
			return false;
		}
		if (this.tool.IsInCooldown() || this.entity.HasOtherActiveTools(this.tool))
		{
			return false;
		}
		if (!this.CanUseTool())
		{
			return false;
		}
		if (!this.usingTool)
		{
			if (this.entity.hasToolTarget)
			{
				float floorHeight = this.entity.currentRoom.FloorHeight(this.entity.toolPosition.x, this.entity.toolPosition.y, false);
				// Stores the tool position's height above the floor beneath it: a point at y 5.5
				// over a floor at 5.0 gives 0.5.
				this.entity.targetFloorOffset = this.entity.toolPosition.y - floorHeight;
				this.targetDistanceMax = this.tool.toolRange;
				// The entity stops within a band from 90% of tool range to full range, so range 2
				// gives 1.8 to 2. The second argument of SetTargetPosition is true only when the
				// stored target differs from the tool position by more than 0.1 sideways.
				this.targetDistanceMin = 0.9f * this.targetDistanceMax;
				this.SetTargetPosition(this.entity.toolPosition, Mathf.Abs(this.target.x - this.entity.toolPosition.x) > 0.1f);
				this.executingTask = true;
				this.entity.SetMovingToToolTarget(true);
			}
			else if (this.SetOverrideTargetPosition())
			{
				this.executingTask = true;
				this.entity.SetMovingToToolTarget(true);
			}
			else
			{
				// With neither a tool target nor an override position, the task completes on the
				// spot and starts the tool where the entity stands, unless usesOverrideTarget is
				// set.
				if (this.usesOverrideTarget)
				{
					return false;
				}
				this.executingTask = true;
				this.Complete();
				return true;
			}
			// A player-controlled entity fighting an override target while using tools
			// automatically stops and waits here. The defib tool is exempt, and so are healing
			// tools once the entity has been attacking its current target for a while.
			if (!this.entity.isNPC && this.entity.inCombat && this.entity.targetIsOverride && this.entity.usingToolAutomatically && this.tool.type != ToolUsage.defib && (!this.tool.healingTool || !this.entity.attackedCurrentTargetForAWhile))
			{
				if (this.entity.walking)
				{
					this.StopMovement();
				}
				return false;
			}
			// When holding position the entity never walks; it starts the tool only if already
			// within target range.
			if (this.entity.HoldingPosition())
			{
				if (this.active)
				{
					this.StopMovement();
				}
				if (this.IsWithinTargetRange())
				{
					this.Complete();
					return true;
				}
				return false;
			}
			base.Process();
			return true;
		}
		else
		{
			// In the using phase, each tick waits for readiness and then uses the tool on the
			// special target if one is needed and set, otherwise normally. Resetting the flags
			// makes the next tool target start a new cycle.
			if (this.tool.IsReadyToUse())
			{
				this.OnToolUsed();
				if (this.tool.specialTargetNeeded && this.tool.specialTargetSet)
				{
					this.tool.UseOnSpecialTarget(this.entity);
				}
				else
				{
					this.tool.Use(this.entity);
				}
				this.entity.ResetToolTarget();
				this.usingTool = false;
				this.executingTask = false;
			}
			return true;
		}
	}

	/// <summary>
	/// When holding position with automatic use, the 2D distance must be below 0.95 of tool range,
	/// and manual use accepts any point. Otherwise the same room passes. Another room needs open
	/// doors, access for this entity and a distance below the larger of 3 and twice the range,
	/// which is 4 for range 2.
	/// </summary>
	protected bool IsWithinAcceptableRange(Vector3 targetPos)
	{
		if (this.entity.HoldingPosition() && this.entity.usingToolAutomatically)
		{
			return Vector2.Distance(targetPos, this.entity.transform.position) < 0.95f * this.tool.toolRange;
		}
		if (!this.entity.usingToolAutomatically)
		{
			return true;
		}
		Room currentRoom = this.entity.currentRoom;
		if (currentRoom.IsInRoom(targetPos))
		{
			return true;
		}
		Room room = IMap.instance.GetRoom(targetPos);
		if (!currentRoom.DoorsOpenToRoom(room, 6) || !room.CanBeAccessedBy(this.entity))
		{
			return false;
		}
		return Vector2.Distance(this.entity.transform.position, targetPos) < Mathf.Max(3f, 2f * this.tool.toolRange);
	}

	protected override EntityAITask ProcessComplete()
	{
		// Returning null with isNotReadyToComplete set keeps this permanent task in place and
		// switches it to the using phase rather than chaining a next task.
		this.isNotReadyToComplete = true;
		this.OnStartUsingTool();
		this.tool.StartUsing(this.entity);
		this.usingTool = true;
		this.executingTask = true;
		return null;
	}

	public override void DoHaltCleanup()
	{
		base.DoHaltCleanup();
		if (this.tool != null && this.tool.beingUsed)
		{
			this.tool.StopUsing(this.entity, false);
			this.OnCancelUsingTool();
		}
		this.usingTool = false;
		this.executingTask = false;
		this.entity.ResetToolTarget();
	}

	protected GameEntity entity;

	protected ToolUsageHandler tool;

	protected bool usingTool;

	protected bool executingTask;

	protected bool usesOverrideTarget;
}
