/*
 * Kills the entity by its own hand on the first Process call, after disabling any DeathDissolve
 * component. It then calls Deactivate with 3 seconds and completes.
 */
using UnityEngine;

public class GameEntityAITask_KillYourself : EntityAITask
{
	public GameEntityAITask_KillYourself(EntityAI ai) : base(ai)
	{
		this.taskType = GameEntityAITask.killYourself;
	}

	public override string GetDescription()
	{
		return "Suicide";
	}

	public override bool Process()
	{
		GameEntity gameEntity = (GameEntity)this.ai.entity;
		DeathDissolve deathDissolve = gameEntity.GetComponent<DeathDissolve>();
		if (deathDissolve != null)
		{
			deathDissolve.enabled = false;
		}
		gameEntity.Kill(gameEntity);
		gameEntity.Deactivate(3f, true);
		this.Complete();
		return true;
	}
}
