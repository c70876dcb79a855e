/*
 * Moves a formation member to a point offset by formationDistance from a given position, then
 * holds there until every other group member has reached its target or died. Construction copies
 * the group's other members and its leader, and flags the task for deletion when there is no
 * formation group. The first time the base move finishes, ProcessComplete marks the entity as
 * waiting for the formation and keeps the task alive. Later Process calls complete it once the
 * others arrive. On the ship map it ends when the formation target is more than one unit away
 * vertically.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameEntityAITask_CombatFormation : EntityAITask_Move
{
	private GameEntity entity;
	private GameEntity leader;
	private List<GameEntity> otherEntities;
	private bool reachedPosition;
	private bool mapIsShip;

	public GameEntityAITask_CombatFormation(EntityAI ai, Vector3 position) : base(ai, 0f, 0.075f)
	{
		this.taskType = GameEntityAITask.combatFormation;
		this.ignoreIdleTimers = true;
		this.entity = (GameEntity)ai.entity;
		if (this.entity.formation == null || this.entity.formation.group == null)
		{
			this.flaggedForDeletion = true;
			return;
		}
		this.otherEntities = new List<GameEntity>();
		this.entity.formation.group.members.ForEach(delegate(FormationEntity e)
		{
			if (e.entity != this.entity)
			{
				this.otherEntities.Add(e.entity);
			}
		});
		this.leader = this.entity.formation.group.leader;
		// The offset side depends on where the given point lies relative to the leader. For
		// example, a formationDistance of 0.3 shifts x by +0.3 or by -0.3.
		if (this.leader.IsToTheLeft(position))
		{
			position.x += this.entity.formation.formationDistance;
		}
		else
		{
			position.x -= this.entity.formation.formationDistance;
		}
		this.entity.targetFloorOffset = this.entity.formation.formationOffset;
		this.entity.reachedTargetPosition = false;
		this.SetTargetPosition(position, true);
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

	public override bool Process()
	{
		if (this.reachedPosition)
		{
			// TrueForAll on an empty list returns true, so a member with no other group members
			// completes at once.
			if (this.otherEntities.TrueForAll((GameEntity e) => e.reachedTargetPosition || e.dead))
			{
				this.Complete();
			}
			return false;
		}
		if (this.mapIsShip && this.entity.formation.target != null)
		{
			GameEntity formationTarget = this.entity.formation.target;
			float formationTargetYPosition = formationTarget.transform.position.y;
			float myYPosition = this.entity.transform.position.y;
			if (Mathf.Abs(formationTargetYPosition - myYPosition) > 1f)
			{
				if (this.active)
				{
					this.StopMovement();
				}
				this.Complete();
				return true;
			}
		}
		// While the entity uses a tool on a target, it stops walking and waits without completing.
		if (this.entity.usingTool && this.entity.hasToolTarget)
		{
			if (this.active)
			{
				this.StopMovement();
			}
			return false;
		}
		// Cleared on every moving frame, so the other members' checks see this entity as still on
		// its way.
		this.entity.reachedTargetPosition = false;
		return base.Process();
	}

	protected override EntityAITask ProcessComplete()
	{
		if (!this.reachedPosition)
		{
			this.entity.formation.updating = false;
			this.entity.reachedTargetPosition = true;
			this.entity.SetState(Entity.State.waitForFormation, true);
			// Setting isNotReadyToComplete and reachedPosition sends later Process calls into the
			// waiting branch instead of moving again.
			this.isNotReadyToComplete = true;
			this.reachedPosition = true;
			this.StopMovement();
		}
		else
		{
			this.entity.SetState(Entity.State.waitForFormation, false);
		}
		return null;
	}

	public override void Destroy()
	{
		base.Destroy();
		// Restores the flag and clears the wait state, so a task removed mid-move does not leave
		// the entity waiting or holding up its group.
		this.entity.reachedTargetPosition = true;
		this.entity.SetState(Entity.State.waitForFormation, false);
	}
}
