/// <summary>
/// A flying task that uses the multi-bot tool, with the base class doing all the work.
/// </summary>
public class HackerAITask_JetpackSpawnBot : GameEntityAITask_UseToolWhileFlying<MultiBotTool>
{
	public HackerAITask_JetpackSpawnBot(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.jetpackSpawnBot;
	}

	public override string GetDescription()
	{
		return "Spawning a bot";
	}
}
