/// <summary>
/// Uses the drone launcher through the base static-tool task. It skips base processing and returns
/// false once the launcher cannot spawn more drones.
/// </summary>
public class HackerAITask_LaunchDrones : GameEntityAITask_UseStaticTool<DroneLauncher>
{
	public HackerAITask_LaunchDrones(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.launchDrones;
	}

	public override string GetDescription()
	{
		return "Launching drones";
	}

	public override bool Process()
	{
		if (!tool.canSpawnMoreDrones)
		{
			return false;
		}
		return base.Process();
	}
}
