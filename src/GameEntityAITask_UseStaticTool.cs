using UnityEngine;

// Token: 0x02000617 RID: 1559
public abstract class GameEntityAITask_UseStaticTool<T> : EntityAITask where T : ToolUsageHandler
{
	// Token: 0x060023E9 RID: 9193 RVA: 0x000E751B File Offset: 0x000E571B
	public GameEntityAITask_UseStaticTool(EntityAI ai) : base(ai)
	{
		this.entity = (GameEntity)ai.entity;
		this.tool = this.entity.GetToolUsage<T>();
		// A missing tool is logged and the task flagged for deletion; Process does not check for
		// null.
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

	// Token: 0x1700059A RID: 1434
	// (get) Token: 0x060023EA RID: 9194 RVA: 0x000E7556 File Offset: 0x000E5756
	public override bool active
	{
		get
		{
			return this.usingTool;
		}
	}

	// Token: 0x1700059B RID: 1435
	// (get) Token: 0x060023EB RID: 9195 RVA: 0x000E755E File Offset: 0x000E575E
	public override bool toBeDeleted
	{
		get
		{
			return this.flaggedForDeletion && !this.usingTool;
		}
	}

	// Token: 0x1700059C RID: 1436
	// (get) Token: 0x060023EC RID: 9196 RVA: 0x000E7573 File Offset: 0x000E5773
	public override bool ignoreIdleWaitTime
	{
		get
		{
			return this.entity.hasToolTarget;
		}
	}

	// Token: 0x060023ED RID: 9197 RVA: 0x000E7580 File Offset: 0x000E5780
	public override string GetDescription()
	{
		return "Using static tool";
	}

	// Token: 0x060023EE RID: 9198 RVA: 0x000E7587 File Offset: 0x000E5787
	public virtual bool CanUseAbility()
	{
		return true;
	}

	// Token: 0x060023EF RID: 9199 RVA: 0x000E758C File Offset: 0x000E578C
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
		// Readiness checks are skipped once the tool is in use, so a use already started is not
		// cut off.
		if (this.tool.IsInCooldown() || this.entity.HasOtherActiveTools(this.tool) || (!this.tool.beingUsed && (!this.CanUseAbility() || !this.tool.CanBeUsed())))
		{
			return false;
		}
		// Without a player target, the tool must be automatic, usable now and, for combat tools,
		// used only in aggro.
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
			// Set before the idle task is queued, so a halt while waiting does not stop a tool
			// that has not started.
			this.waitForIdleTimeToComplete = true;
			if (this.tool.idleTime != 0f)
			{
				EntityAITask_Idle entityAITask = new EntityAITask_Idle(this.parentAI, this.tool.idleTime);
				entityAITask.OnComplete += this.ActuallyCompleteTask;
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

	// Token: 0x060023F0 RID: 9200 RVA: 0x000E7702 File Offset: 0x000E5902
	public override void DoHaltCleanup()
	{
		// During the idle wait the tool has not started, so there is nothing to stop.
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

	// Token: 0x060023F1 RID: 9201 RVA: 0x000E7740 File Offset: 0x000E5940
	private void ActuallyCompleteTask(EntityAITask task, EntityAITask next)
	{
		this.tool.StartUsing(this.entity);
		this.usingTool = true;
		this.waitForIdleTimeToComplete = false;
	}

	// Token: 0x0400228F RID: 8847
	protected GameEntity entity;

	// Token: 0x04002290 RID: 8848
	protected T tool;

	// Token: 0x04002291 RID: 8849
	protected bool usingTool;

	// Token: 0x04002292 RID: 8850
	private bool waitForIdleTimeToComplete;
}
