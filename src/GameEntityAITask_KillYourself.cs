using UnityEngine;

/// <summary>
/// Kills and deactivates its own entity at once.
/// </summary>
public class GameEntityAITask_KillYourself : EntityAITask
{
	public GameEntityAITask_KillYourself(EntityAI ai) : base(ai)
	{
		this.taskType = 225;
	}

	public override string GetDescription()
	{
		return "Suicide";
	}

	public override bool Process()
	{
		GameEntity gameEntity = (GameEntity)this.ai.entity;
		DeathDissolve component = gameEntity.GetComponent<DeathDissolve>();
		if (component != null)
		{
			// Disabling the dissolve suppresses the death dissolve effect before the kill.
			component.enabled = false;
		}
		gameEntity.Kill(gameEntity);
		gameEntity.Deactivate(3f, true);
		this.Complete();
		return true;
	}
}
