/// <summary>
/// Flying task for EnemyAbility_TentacleBuffet that holds altitude 0.25, with thrust at twice the
/// user's movement speed and TurnTowardsPosition off.
/// </summary>
public class EnemyAITask_TentacleBuffet : GameEntityAITask_UseToolWhileFlying<EnemyAbility_TentacleBuffet>
{
	public EnemyAITask_TentacleBuffet (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.tentacleBuffet;
	}

	public override string GetDescription ()
	{
		return "Tentacle buffet";
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.25f);
		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}
}
