/*
 * Flies a character to a combat formation slot, then holds it there until every other group member
 * has arrived or died. Completion takes two passes: the first marks arrival and keeps the task
 * alive, and the second clears the waiting state.
 */
using UnityEngine;

public class HackerAITask_FlyInCombatFormation : HackerAITask_FlyToPosition
{
	private bool mapIsShip;

	public HackerAITask_FlyInCombatFormation(EntityAI ai, Vector3 position)
		: base(ai, position, waitForFormation: true)
	{
		taskType = GameEntityAITask.combatFormation;
		GameEntity gameEntity = (GameEntity)ai.entity;
		if (gameEntity.formation == null || gameEntity.formation.group == null)
		{
			// Without a formation group there is nothing to wait for, so the task deletes itself.
			flaggedForDeletion = true;
		}
		else
		{
			mapIsShip = MonoSingleton<IMap>.instance is MainShipMap;
		}
	}

	public override string GetDescription()
	{
		return "Flying in formation";
	}

	public override bool Process()
	{
		if (reachedPosition)
		{
			if (otherEntities.TrueForAll((GameEntity e) => e.reachedTargetPosition || e.dead))
			{
				Complete();
			}
			return true;
		}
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
		if (mapIsShip)
		{
			float y = hoverEntity.formation.target.transform.position.y;
			float y2 = hoverEntity.transform.position.y;
			// On the ship map, a vertical gap over 1 to the formation target ends the task through
			// Complete instead of flying.
			if (Mathf.Abs(y - y2) > 1f)
			{
				Complete();
				return false;
			}
		}
		if (IsInTargetRange())
		{
			Complete();
			return true;
		}
		hoverEntity.reachedTargetPosition = false;
		return ProcessBase();
	}

	protected override EntityAITask ProcessComplete()
	{
		// Unlike the base class, this first pass never calls DoStuffonCompletion.
		if (!reachedPosition)
		{
			GameEntity gameEntity = hoverEntity;
			gameEntity.formation.updating = false;
			gameEntity.reachedTargetPosition = true;
			gameEntity.SetState(Entity.State.waitForFormation, enabled: true);
			isNotReadyToComplete = true;
			reachedPosition = true;
		}
		else
		{
			hoverEntity.SetState(Entity.State.waitForFormation, enabled: false);
		}
		return null;
	}
}
