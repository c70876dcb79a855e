/*
 * Makes an entity use a tool of type T where it stands, without moving. If the entity lacks that
 * tool, the constructor logs an error and flags the task for deletion. Process runs gate checks,
 * then starts the tool either at once or after an idle task lasting the tool's idleTime. On later
 * ticks it uses the tool when ready and clears the tool target.
 */
using UnityEngine;

public abstract class GameEntityAITask_UseStaticTool<T> : EntityAITask where T : ToolUsageHandler
{
	public GameEntityAITask_UseStaticTool(EntityAI ai) : base(ai)
	{
		this.entity = (GameEntity)ai.entity;
		this.tool = this.entity.GetToolUsage<T>();
		if (this.tool == null)
		{
			Debug.LogError(string.Concat(new object[]
			{
				this.entity,
				" is trying to process ",
				base.GetType(),
				" without tool/ability ",
				typeof(T),
				" (incorrect AI profile or missing tool)!"
			}));
			this.flaggedForDeletion = true;
		}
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
			// Deletion waits for any use in progress to end.
			return this.flaggedForDeletion && !this.usingTool;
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
		return "Using static tool";
	}

	public virtual bool CanUseAbility()
	{
		return true;
	}

	public override bool Process()
	{
		if (this.entity.GetState(Entity.State.unableToUseTools | Entity.State.snare) || this.entity.incapacitated)
		{
			return false;
		}
		if (this.tool.ShouldStayStationary())
		{
			return true;
		}
		if (this.tool.IsInCooldown() || this.entity.HasOtherActiveTools(this.tool) || (!this.tool.beingUsed && (!this.CanUseAbility() || !this.tool.CanBeUsed())))
		{
			return false;
		}
		if (!this.entity.hasToolTarget)
		{
			if (this.tool.useInCombat && this.parentAI.state != EntityAI.State.aggro)
			{
				return false;
			}
			if (!this.tool.useAutomatically)
			{
				return false;
			}
			if (!this.entity.usingToolAutomatically)
			{
				return false;
			}
		}
		if (!this.usingTool)
		{
			this.waitForIdleTimeToComplete = true;
			if (this.tool.idleTime != 0f)
			{
				EntityAITask_Idle entityAITask = new EntityAITask_Idle(this.parentAI, this.tool.idleTime);
				entityAITask.OnComplete += this.ActuallyCompleteTask;
				// The idle task is queued at priority 100, and its OnComplete starts the tool
				// through ActuallyCompleteTask.
				this.parentAI.AddTask(entityAITask, 100, true);
			}
			else
			{
				this.ActuallyCompleteTask(null, null);
			}
			return true;
		}
		if (this.tool.IsReadyToUse())
		{
			this.tool.Use(this.entity);
			this.entity.ResetToolTarget();
			this.usingTool = false;
		}
		return true;
	}

	public override void DoHaltCleanup()
	{
		// While the idle wait is pending, halting leaves the tool and the tool target untouched,
		// since the tool only starts in ActuallyCompleteTask.
		if (this.waitForIdleTimeToComplete)
		{
			return;
		}
		if (this.tool.beingUsed)
		{
			this.tool.StopUsing(this.entity, false);
		}
		this.usingTool = false;
		this.entity.ResetToolTarget();
	}

	private void ActuallyCompleteTask(EntityAITask task, EntityAITask next)
	{
		this.tool.StartUsing(this.entity);
		this.usingTool = true;
		this.waitForIdleTimeToComplete = false;
	}

	protected GameEntity entity;

	protected T tool;

	protected bool usingTool;

	private bool waitForIdleTimeToComplete;
}
