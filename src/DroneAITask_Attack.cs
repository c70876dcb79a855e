/*
 * Follows a target while firing at it. The target is the owner's target, or the drone's own target
 * when it has no owner, and the caster of the drone's first target-override debuff takes
 * precedence over both. The follow distances keep the drone 70–100% of its weapon range away. It
 * fires only inside that range and only when the target's room is the drone's room or one its
 * doors open to. Without a target it follows the owner instead.
 */
using UnityEngine;

public class DroneAITask_Attack : DroneAITask_Follow
{
	private float weaponRange;

	public DroneAITask_Attack(EntityAI ai)
		: base(ai, null, 0.7f)
	{
		taskType = DroneAITask.droneAttack;
		thruster.SetWobbleMultiplier(2.5f);
		thruster.SetPower(0.6f);
		// Range grows with the weapon's range bonus. For example, a bonus of 0.2 on a base range
		// of 5 gives 6, which sets a minimum follow distance of 4.2.
		weaponRange = (1f + drone.weapon.actualStats.actualRange) * drone.weapon.actualStats.baseStats.weaponRange;
		minDistance = 0.7f * weaponRange;
		maxDistance = weaponRange;
	}

	public override string GetDescription()
	{
		return "Attacking " + ((targetEntity != null) ? targetEntity.stats.entityName : string.Empty);
	}

	public override bool Process()
	{
		if (hoverEntity.dead || hoverEntity.incapacitated)
		{
			return base.Process();
		}
		bool hasTargetOverride = drone.actualStatics.HasDebuffOfType(StatusEffectType.droneTargetOverrideChild);
		bool faceLeft = false;
		targetEntity = ((!(drone.owner != null)) ? drone.target : drone.owner.target);
		if (hasTargetOverride)
		{
			targetEntity = drone.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.droneTargetOverrideChild][0].caster;
		}
		if (targetEntity != null)
		{
			Room currentRoom = drone.currentRoom;
			Room targetRoom = targetEntity.currentRoom;
			faceLeft = drone.IsToTheLeft(targetEntity);
			// Distance is measured from the thruster's target point, not from the target entity
			// itself.
			float distance = Vector2.Distance(thruster.targetPosition, drone.transform.position);
			if (distance < weaponRange && (currentRoom == targetRoom || currentRoom.DoorsOpenToRoom(targetRoom) == targetRoom))
			{
				if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && targetEntity != drone.target)
				{
					HostSend.EntitySync.TargetChange(drone);
				}
				// Uses a lower altitude when shooting through a door into another room.
				thrusterAltitude = ((currentRoom != targetRoom) ? 0.25f : 0.7f);
				drone.SetTargetEntity(targetEntity, false);
				if (drone.weapon != null)
				{
					drone.weapon.ProcessFire();
				}
			}
		}
		else
		{
			targetEntity = drone.owner;
			// With no owner either, the drone keeps the facing of its hover entity.
			faceLeft = ((!(drone.owner != null)) ? hoverEntity.IsFacingLeft() : drone.IsToTheLeft(drone.owner));
		}
		bool result = base.Process();
		if (drone.rotateTowardsTarget)
		{
			drone.TurnTowards(faceLeft);
		}
		return result;
	}

	public override void DoHaltCleanup()
	{
		base.DoHaltCleanup();
		// Firing is stopped on halt so the weapon does not keep shooting after the task ends.
		drone.weapon.StopFiring();
	}
}
