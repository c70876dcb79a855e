/*
 * Enemy ability that keeps at most two assault drones for its user. Use, off the client,
 * deactivates the oldest drone at the limit and spawns a new one. When hosting it also sends the
 * spawn to clients. It gives the drone an AI profile and, if the user is fighting, shares the
 * user's threat list with it. OnDroneDeath removes dead drones from the tracked list.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyAbility_MimicDrones : EnemyAbilityHandler
{
	const int MaxDrones = 2;

	List<Drone> deployedDrones;

	public EnemyAbility_MimicDrones (GameEntity parent) : base(parent) {
		range = 1f;
		hasTarget = false;
		cooldownTime = 15;
		executionTime = 0f;
		stationaryTime = 1f;
		castBarVisible = false;
		usageType = ToolUsage.enemy_mimic_drones;
		aiTaskIDs = new int[] { EnemyAITask.mimicDrones };
		deployedDrones = new List<Drone>();
	}

	public override bool CanBeUsed() {
		return deployedDrones.Count < MaxDrones;
	}

	public override void Use (GameEntity user) {
		base.Use(user);
		StopUsing(user, true);

		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		// Index 0 is the oldest because drones are appended at the end; removing it keeps the
		// count at or below MaxDrones.
		if(deployedDrones.Count >= MaxDrones) {
			Drone drone = deployedDrones[0];
			DestroyDrone(drone);
		}

		string droneType = "cyborg_assault_drone1";
		// The seed is captured before Drone.Spawn and sent with the host's spawn message.
		int seed = Random.seed;
		Drone newDrone = Drone.Spawn(droneType, user, user.actualStatics.TotalDroneDmgBonus());

		if(newDrone != null) {
			if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
				HostSend.EntitySync.SpawnDrone(droneType, newDrone.id, newDrone.transform.position, newDrone.floorOffset, seed, user, user.actualStatics.TotalDroneDmgBonus(), false);
			}

			EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile("drone_cyborg_assault");
			if(profile != null) {
				newDrone.ai.SetProfile(profile);
			}

			newDrone.ForceRoomUpdate();

			newDrone.OnEntityDeath += OnDroneDeath;

			// Only a non-idle user pulls the drone into combat. Each live entity on the user's
			// threat list and the drone are added to each other's threat, skipping entities the
			// drone already threatens.
			if(user.ai.state != EntityAI.State.idle) {
				user.currentRoom.RegisterThreatEntity(newDrone, false);
				foreach(Threat.ThreatEntity te in user.threat.threatEntityList) {
					if(!te.entity.dead && !newDrone.threat.IsThreatening(te.entity)) {
						newDrone.threat.AddEntity(te.entity);
						te.entity.threat.AddEntity(newDrone);
					}
				}
			}

			deployedDrones.Add(newDrone);
		}
	}

	void DestroyDrone (Drone drone) {
		// The Contains guard makes this a no-op for a drone already removed here that later raises
		// OnEntityDeath.
		if(deployedDrones.Contains(drone)) {
			drone.Deactivate();
			deployedDrones.Remove(drone);
		}
	}

	void OnDroneDeath (Entity drone, Entity killer) {
		DestroyDrone((Drone)drone);
	}
}
