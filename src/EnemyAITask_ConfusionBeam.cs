/// <summary>
/// Uses EnemyAbility_ConfusionBeam through the flying-tool base, holding altitude 0.75 with thrust
/// twice the user's movement speed and TurnTowardsPosition switched off.
/// </summary>
public class EnemyAITask_ConfusionBeam : GameEntityAITask_UseToolWhileFlying<EnemyAbility_ConfusionBeam>
{
	public EnemyAITask_ConfusionBeam (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.confusionBeam;
	}

	public override string GetDescription ()
	{
		return "Confusing";
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.75f);
		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}
}
