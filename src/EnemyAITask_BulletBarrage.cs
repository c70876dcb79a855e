/// <summary>
/// Extends EnemyAITask_FollowParentsTarget with randomized spacing (min 0.05–0.25, max 0.3–0.7),
/// hover altitude 0.75–1.25 and idle timers ignored; each Process tick first asks the entity's
/// EnemyAbility_BallBarrage, when present, to charge bullets, then runs the base step.
/// </summary>
public class EnemyAITask_BulletBarrage : EnemyAITask_FollowParentsTarget
{
	private EnemyAbility_BallBarrage ballBarrage;

	public EnemyAITask_BulletBarrage (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.bulletBarrage;
		thruster.TurnTowardsPosition (false);
		thruster.SetRotationParameters (0.25f, 1f, 1f);
		minDistance = 0.15f + UnityEngine.Random.Range (-0.1f, 0.1f);
		maxDistance = 0.5f + UnityEngine.Random.Range (-0.2f, 0.2f);

		ignoreIdleTimers = true;

		altitude = UnityEngine.Random.Range (0.75f, 1.25f);
		power = 0.2f;
		wobbleMultiplier = 0.75f;

		ballBarrage = hoverEntity.GetToolUsage<EnemyAbility_BallBarrage> ();
	}

	public override bool Process ()
	{
		if(ballBarrage != null)
			ballBarrage.ChargeBullets ();

		return base.Process ();
	}
}
