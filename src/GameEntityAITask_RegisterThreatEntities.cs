/// <summary>
/// Each Process call walks the entities in the current room. It adds every one that is neither
/// friendly to the player nor a critter to the threat table if it is missing, and it always returns
/// false.
/// </summary>
public class GameEntityAITask_RegisterThreatEntities : EntityAITask
{
	private GameEntity entity;

	public GameEntityAITask_RegisterThreatEntities(EntityAI ai)
		: base(ai)
	{
		taskType = GameEntityAITask.registerThreatEntities;
		entity = (GameEntity)ai.entity;
	}

	public override string GetDescription()
	{
		return "Doing stuff lol";
	}

	public override bool Process()
	{
		entity.currentRoom.ForEachEntity(delegate(Entity e)
		{
			if (!e.IsFriendlyTowardsPlayer() && !e.isCritter)
			{
				if (!entity.threat.IsThreatening(e))
				{
					entity.threat.AddEntity(e);
				}
				if (entity.ai.state == EntityAI.State.dead)
				{
					entity.threat.AggroUs(e);
				}
			}
		});
		return false;
	}
}
