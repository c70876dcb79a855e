/// <summary>
/// Follows the drone's owner, re-read every frame, at 0.2–0.4 horizontal distance and 0.75 altitude
/// with thruster power 1.25. When the drone is dead or incapacitated it cuts thruster power, unless
/// a tractor-beam debuff applies, and skips the base processing.
/// </summary>
public class DroneAITask_FollowOwner : DroneAITask_Follow
{
	public DroneAITask_FollowOwner(EntityAI ai)
		: base(ai, null)
	{
		taskType = DroneAITask.followOwner;
		thruster.SetAltitude(0.75f);
		minDistance = 0.2f;
		maxDistance = 0.4f;
		ignoreIdleTimers = true;
	}

	public override string GetDescription()
	{
		return "Following " + ((targetEntity != null) ? targetEntity.stats.entityName : string.Empty);
	}

	public override bool Process()
	{
		if (hoverEntity.dead || hoverEntity.incapacitated)
		{
			if (thruster.activated && !hoverEntity.actualStatics.HasDebuffOfType(StatusEffectType.tractorBeam))
			{
				thruster.TogglePower(enabled: false);
			}
			return true;
		}
		targetEntity = drone.owner;
		return base.Process();
	}

	protected override void SetThrusterParameters()
	{
		base.SetThrusterParameters();
		thruster.SetPower(1.25f);
	}
}
