/*
 * Flies a hovering character to a point judged in x only, optionally waiting for the rest of its
 * formation group. Each Process call does one of four things: waits for the group after arrival,
 * holds in place when a tool is in use or the character is zombified or holding, resumes toward
 * the saved target, or completes within maxDistance. ProcessComplete runs once for a lone task and
 * twice when waiting. Subclasses build their own Process from UnableToProceed, IsInTargetRange and
 * ProcessBase.
 */
using System.Collections.Generic;
using UnityEngine;

public class HackerAITask_FlyToPosition : EntityAITask_Hover
{
	protected Character character;

	/// <summary>
	/// Group members other than this character, filled only when waiting; Process waits until each
	/// has arrived or died.
	/// </summary>
	protected List<GameEntity> otherEntities;

	protected bool reachedPosition;

	protected bool waitForRestOfFormation;

	/// <summary>
	/// The thruster target saved by UnableToProceed, so movement can resume after holding.
	/// </summary>
	protected Vector3 targetPosition;

	protected float maxDistance = 0.1f;

	public HackerAITask_FlyToPosition(EntityAI ai, Vector3 position, bool waitForFormation = false)
		: base(ai)
	{
		taskType = HackerAITask.flyToPosition;
		ignoreIdleTimers = true;
		isPlayerTask = true;
		character = (Character)ai.entity;
		character.reachedTargetPosition = false;
		character.formation.updating = !character.formation.broken;
		if (character.incapacitated)
		{
			character.SayLine("cant_move_incapacitated");
			flaggedForDeletion = true;
			return;
		}
		// A broken formation or a one-member group hovers at the clicked height: a point at y 2.3
		// over a floor height of 2.0 gives an offset of 0.3.
		if ((character.formation.broken || (character.formation.group != null && character.formation.group.members.Count == 1)) && character.currentRoom != null)
		{
			character.targetFloorOffset = position.y - character.currentRoom.FloorHeight(position.x, position.y, character.onPlatform);
		}
		else if (!character.formation.broken && MonoSingleton<LandingPartyHandler>.instance.GetLandingPartyMembersAlive() != 1)
		{
			character.targetFloorOffset = character.formation.formationOffset;
		}
		waitForRestOfFormation = waitForFormation;
		otherEntities = new List<GameEntity>();
		if (waitForFormation && character.formation.group != null)
		{
			character.formation.group.members.ForEach(delegate(FormationEntity e)
			{
				if (e.entity != character)
				{
					otherEntities.Add(e.entity);
				}
			});
		}
		thruster.SetTargetPosition(position);
		character.TurnTowards(position);
	}

	public override string GetDescription()
	{
		return "Flying to position";
	}

	protected override void SetThrusterParameters()
	{
		thruster.SetAltitude(0.25f);
		thruster.SetWobbleMultiplier(1f);
		thruster.SetPower(2f * character.actualStatics.ActualMovementSpeed());
		thruster.TurnTowardsPosition(turnTowards: false);
	}

	public override bool Process()
	{
		if (reachedPosition)
		{
			if (otherEntities.TrueForAll((GameEntity e) => e.reachedTargetPosition || e.dead))
			{
				Complete();
			}
			return false;
		}
		character.reachedTargetPosition = false;
		if (hoverEntity.usingTool && hoverEntity.hasToolTarget)
		{
			UnableToProceed();
			return false;
		}
		if (character.GetState(Entity.State.zombified) || character.HoldingPosition())
		{
			UnableToProceed();
			return false;
		}
		if (holdingPosition)
		{
			holdingPosition = false;
			thruster.SetTargetPosition(targetPosition);
		}
		if (IsInTargetRange())
		{
			Complete();
			return true;
		}
		character.formation.updating = !character.formation.broken;
		return ProcessBase();
	}

	protected void UnableToProceed()
	{
		character.formation.updating = false;
		// Saved only while not yet holding, so repeated calls keep the first saved target.
		if (!holdingPosition)
		{
			targetPosition = thruster.targetPosition;
		}
		HoldPositionRightHere();
	}

	protected bool IsInTargetRange()
	{
		// Only x is compared: a target x of 5.0 and a character x of 4.95 differ by 0.05, which is
		// within the default 0.1.
		return Mathf.Abs(thruster.targetPosition.x - character.transform.position.x) < maxDistance;
	}

	protected bool ProcessBase()
	{
		return base.Process();
	}

	public override void DoHaltCleanup()
	{
		base.DoHaltCleanup();
		character.formation.updating = false;
	}

	protected override EntityAITask ProcessComplete()
	{
		if (!reachedPosition || !waitForRestOfFormation)
		{
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(character);
			// A group other than the party's own formation is dissolved on arrival.
			if (party != null && character.formation.group != null && character.formation.group != party.formation)
			{
				character.formation.group.RemoveAll();
			}
			character.formation.updating = false;
			character.reachedTargetPosition = true;
			DoStuffonCompletion();
			if (waitForRestOfFormation)
			{
				character.SetState(Entity.State.waitForFormation, enabled: true);
				reachedPosition = true;
				// isNotReadyToComplete keeps the task alive until Process sees every other member
				// arrive and calls Complete again.
				isNotReadyToComplete = true;
			}
		}
		else
		{
			character.SetState(Entity.State.waitForFormation, enabled: false);
		}
		return null;
	}

	protected virtual void DoStuffonCompletion()
	{
	}

	public override void Destroy()
	{
		base.Destroy();
		// Marking arrival here lets other members' waiting tasks, which check
		// reachedTargetPosition, finish even if this task is destroyed early.
		character.reachedTargetPosition = true;
		character.SetState(Entity.State.waitForFormation, enabled: false);
	}
}
