/// <summary>
/// Extends EnemyAITask_FollowParentsTarget with randomized spacing (min 0.05–0.25, max 0.3–0.7),
/// idle timers ignored, and a hover altitude of 0.5–1.
/// </summary>
public class EnemyAITask_FollowParentsTargetLower : EnemyAITask_FollowParentsTarget
{
	public EnemyAITask_FollowParentsTargetLower (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.followParentsTargetLower;
		thruster.TurnTowardsPosition (false);
		thruster.SetRotationParameters (0.25f, 1f, 1f);
		minDistance = 0.15f + UnityEngine.Random.Range (-0.1f, 0.1f);
		maxDistance = 0.5f + UnityEngine.Random.Range (-0.2f, 0.2f);

		ignoreIdleTimers = true;

		altitude = UnityEngine.Random.Range (0.5f, 1f);
		power = 0.2f;
		wobbleMultiplier = 0.75f;
	}
}
