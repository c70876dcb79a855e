using UnityEngine;

// Token: 0x0200061A RID: 1562
public abstract class GameEntityAITask_UseToolWhileFlying<T> : EntityAITask_Hover where T : ToolUsageHandler
{
	// Token: 0x06002402 RID: 9218 RVA: 0x000E830D File Offset: 0x000E650D
	public GameEntityAITask_UseToolWhileFlying(EntityAI ai) : base(ai)
	{
		this.toolUser = (GameEntity)ai.entity;
		this.tool = this.toolUser.GetToolUsage<T>();
		this.permanentTask = true;
		this.ignoreIdleTimers = true;
	}

	// Token: 0x170005A5 RID: 1445
	// (get) Token: 0x06002404 RID: 9220 RVA: 0x000E8348 File Offset: 0x000E6548
	public override bool toBeDeleted
	{
		get
		{
			return this.flaggedForDeletion && !this.warmingUp && !this.bpv.hasToolTarget;
		}
	}

	// Token: 0x170005A6 RID: 1446
	// (get) Token: 0x06002405 RID: 9221 RVA: 0x000E8370 File Offset: 0x000E6570
	public override bool ignoreIdleWaitTime
	{
		get
		{
			return this.bpv.hasToolTarget;
		}
	}

	// Token: 0x06002406 RID: 9222 RVA: 0x000E837D File Offset: 0x000E657D
	protected override void SetThrusterParameters()
	{
		// NPCs hover at 0.4, other units at 0.3, with thrust at twice the movement speed.
		this.thruster.SetAltitude(this.toolUser.isNPC ? 0.4f : 0.3f);
		this.thruster.SetPower(2f * this.toolUser.actualStatics.ActualMovementSpeed());
		this.thruster.TurnTowardsPosition(false);
	}

	// Token: 0x06002407 RID: 9223 RVA: 0x000E83BD File Offset: 0x000E65BD
	protected virtual GameEntity GetTarget()
	{
		return this.bpv.target as GameEntity;
	}

	// Token: 0x06002408 RID: 9224 RVA: 0x000E83D0 File Offset: 0x000E65D0
	public override bool Process()
	{
		// Cooldown blocks the task unless the tool needs the user to stay in place, which is
		// handled below.
		if (this.tool == null || this.bpv.HasOtherActiveTools(this.tool) || (this.tool.IsInCooldown() && !this.tool.ShouldStayStationary()))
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
			// The target is kept across frames and only looked up again after it has been cleared.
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
		// A snared, aggro-memory or incapacitated user keeps hovering but does not act.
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
					// Permanent tasks stay alive after a use and keep re-targeting.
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
		if (this.tool.targetNeeded)
		{
			if (this.targetEntity == null)
			{
				return false;
			}
			position = this.targetEntity.transform.position;
		}
		else if (!this.bpv.isNPC)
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
			position = this.bpv.transform.position;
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
			Room currentRoom = this.bpv.currentRoom;
			// Without the horizontal rule, distance is measured to the point where a hovering user
			// would sit above the target's floor.
			distance = Vector2.Distance(userPosition, new Vector2(position.x, currentRoom.FloorHeight(position.x, position.y, false) + this.bpv.floorOffset + this.thruster.flightAltitude));
		}
		// A static tool fires anywhere when only horizontal distance is used.
		if (distance < this.tool.toolRange || (this.tool.staticTool && this.useHorizontalDistance))
		{
			if (this.isMoving)
			{
				this.StopMoving();
			}
			this.isMoving = false;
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
		// The user flies to a point 80% of range to the target's near side; with range 2 that is
		// 1.6 off.
		approachPosition.x += (targetIsLeft ? (0.8f * this.tool.toolRange) : (-0.8f * this.tool.toolRange));
		this.isMoving = true;
		this.thruster.SetTargetPosition(approachPosition);
		this.toolUser.TurnTowards(targetIsLeft);
		base.Process();
		return true;
	}

	// Token: 0x06002409 RID: 9225 RVA: 0x000E8841 File Offset: 0x000E6A41
	protected virtual void StartMoving()
	{
		if (this.toolUser.entityAnimator != null)
		{
			this.toolUser.entityAnimator.ToggleWalkAnimation(true);
		}
	}

	// Token: 0x0600240A RID: 9226 RVA: 0x000E8861 File Offset: 0x000E6A61
	protected virtual void StopMoving()
	{
		if (this.toolUser.entityAnimator != null)
		{
			this.toolUser.entityAnimator.ToggleWalkAnimation(false);
		}
	}

	// Token: 0x0600240B RID: 9227 RVA: 0x000E8884 File Offset: 0x000E6A84
	protected bool IsWithinAcceptableRange(Vector3 targetPos)
	{
		if (!this.toolUser.HoldingPosition() || !this.toolUser.usingToolAutomatically)
		{
			if (!this.toolUser.usingToolAutomatically)
			{
				return true;
			}
			Room currentRoom = this.bpv.currentRoom;
			if (currentRoom.IsInRoom(targetPos))
			{
				return true;
			}
			Room room = IMap.instance.GetRoom(targetPos);
			if (!currentRoom.DoorsOpenToRoom(room, 6) || !room.CanBeAccessedBy(this.bpv))
			{
				return false;
			}
			return Vector2.Distance(this.bpv.transform.position, targetPos) < Mathf.Max(3f, 2f * this.tool.toolRange);
		}
		else
		{
			return Vector2.Distance(targetPos, this.bpv.transform.position) < this.tool.toolRange;
		}
	}

	// Token: 0x0600240C RID: 9228 RVA: 0x000E8968 File Offset: 0x000E6B68
	public override void DoHaltCleanup()
	{
		if (this.tool != null && this.tool.beingUsed)
		{
			this.tool.StopUsing(this.toolUser, false);
		}
		this.warmingUp = false;
		this.toolUser.ResetToolTarget();
	}

	// Token: 0x0600240E RID: 9230 RVA: 0x00004095 File Offset: 0x00002295
	public virtual void OnStartUsingTool()
	{
	}

	// Token: 0x040022F8 RID: 8952
	protected GameEntity toolUser;

	// Token: 0x040022F9 RID: 8953
	protected GameEntity targetEntity;

	// Token: 0x040022FA RID: 8954
	protected T tool;

	// Token: 0x040022FB RID: 8955
	protected bool isMoving;

	// Token: 0x040022FC RID: 8956
	protected bool warmingUp;

	// Token: 0x040022FD RID: 8957
	protected Vector3 stationaryPosition;

	// Token: 0x040022FE RID: 8958
	protected bool overrideTargetPositionSet;

	// Token: 0x040022FF RID: 8959
	protected Vector3 overrideTargetPosition;

	// Token: 0x04002300 RID: 8960
	protected bool useHorizontalDistance = true;

	// Token: 0x04002301 RID: 8961
	protected bool turnTowardsTarget = true;
}
