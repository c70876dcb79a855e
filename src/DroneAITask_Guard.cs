/*
 * Stays near the owner like FollowOwner while shooting at a valid target. It picks the owner's
 * current target if valid, otherwise the owner's most threatening entity that passes the same
 * check. Valid means the drone's threat condition accepts the target and it is within weapon
 * range. Without an owner the task deletes itself.
 */
using UnityEngine;

public class DroneAITask_Guard : DroneAITask_FollowOwner
{
	private float weaponRange;

	public DroneAITask_Guard(EntityAI ai)
		: base(ai)
	{
		taskType = DroneAITask.droneGuard;
		thruster.SetAltitude(0.75f);
		minDistance = 0.2f;
		maxDistance = 0.4f;
		// Same range formula as the attack task: base weapon range scaled by one plus the range
		// bonus.
		weaponRange = (1f + drone.weapon.actualStats.actualRange) * drone.weapon.actualStats.baseStats.weaponRange;
		if (drone.owner == null)
		{
			flaggedForDeletion = true;
		}
	}

	public override string GetDescription()
	{
		return "Guarding " + ((targetEntity != null) ? targetEntity.stats.entityName : string.Empty);
	}

	public override bool Process()
	{
		if (hoverEntity.dead || hoverEntity.incapacitated)
		{
			return base.Process();
		}
		Entity validTarget = GetValidTarget();
		if (validTarget != null)
		{
			if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && validTarget != drone.target)
			{
				HostSend.EntitySync.TargetChange(drone);
			}
			drone.SetTargetEntity(validTarget, false);
			if (drone.weapon != null)
			{
				drone.weapon.ProcessFire();
			}
		}
		// Movement always tracks the owner, even while shooting at another entity.
		targetEntity = drone.owner;
		return base.Process();
	}

	private Entity GetValidTarget()
	{
		Entity target = drone.owner.target;
		if (target != null && IsValidTarget(target))
		{
			return target;
		}
		// Falls back to the owner's threat list, filtered by the same validity test.
		return drone.owner.threat.GetMostThreateningEntityMatching(IsValidTarget, out var weight);
	}

	private bool IsValidTarget(Entity target)
	{
		if (drone.threat.GetCondition()(target))
		{
			// Strictly closer than weapon range; a target exactly at range is rejected.
			return Vector2.Distance(target.transform.position, drone.transform.position) < weaponRange;
		}
		return false;
	}
}
