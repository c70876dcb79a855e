public class DroneAITask_PlayerDroneAttack : DroneAITask_Attack
{
	public DroneAITask_PlayerDroneAttack(EntityAI ai)
		: base(ai)
	{
		taskType = DroneAITask.playerDroneAttack;
	}

	protected override void SetThrusterParameters()
	{
		base.SetThrusterParameters();
		// Player drones fly at 1.5 power instead of the inherited 0.6.
		thruster.SetPower(1.5f);
	}
}
