/// <summary>
/// A flying task that uses the multi-turret tool; everything beyond the description comes from the
/// base class.
/// </summary>
public class HackerAITask_JetpackSpawnTurret : GameEntityAITask_UseToolWhileFlying<MultiTurretTool>
{
	public HackerAITask_JetpackSpawnTurret(EntityAI ai)
		: base(ai)
	{
		taskType = HackerAITask.jetpackSpawnTurret;
	}

	public override string GetDescription()
	{
		return "Spawning a turret";
	}
}
