/*
 * On the server or in singleplayer, spawns at most one assault drone per action instance while the
 * holder attacks. ModAction_SpawnGuardDrone reuses the same logic and drone type and changes only
 * the AI profile assigned after spawning. The deployed drone blocks further spawns until its death
 * handler clears it, and both spawning and death stamp previousProc with the current time.
 */
using UnityEngine;

/// <summary>
/// An action that spawns a guard drone in combat
/// </summary>
public class ModAction_SpawnGuardDrone : ModAction_SpawnAttackDrone
{
	public ModAction_SpawnGuardDrone() {
		// This spawns the same assault drone, driven by the guard AI profile instead of the
		// assault one.
		this.aiProfile = "drone_guard";
	}
	
	public override string GetDescription() {
		return "Chance to spawn a guard drone when attacking";
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_SpawnGuardDrone newObj = new ModAction_SpawnGuardDrone ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}

/// <summary>
/// An action that spawns an attack drone in combat
/// </summary>
public class ModAction_SpawnAttackDrone : ItemModifierAction
{
	private Drone deployedDrone;
	protected string aiProfile = "drone_assault";

	public ModAction_SpawnAttackDrone() {
	}
	
	public override string GetDescription() {
		return "Chance to spawn an assault drone when attacking";
	}
	
	public override string GetActionDescription() {
		return string.Empty;
	}

	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);

		// server only
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;
		
		// The roll is a percentage that falls as fire rate rises: fire rate 2 gives 5 / 2 = 2.5%
		// per trigger, and fire rate 0.5 gives 10%. The roll is skipped while a drone is alive or
		// within 5 seconds of the last proc.
		if (deployedDrone == null && timeSinceLastProc > 5f && Random.Range(0f, 100f) < (5f / entity.actualStatics.TotalFireRate(entity.mainWeapon.actualStats))) {

			string droneType = "assault_drone";
			// The seed is read before Drone.Spawn and sent to clients with the spawn message.
			int newSeed = Random.seed;
			
			Drone drone = Drone.Spawn(droneType, entity, entity.actualStatics.TotalDroneDmgBonus());
			if (drone != null) {
				if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
					HostSend.EntitySync.SpawnDrone(droneType, drone.id, drone.transform.position, drone.floorOffset, newSeed, entity, 0f, false);

				EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(aiProfile);
				if (profile != null)
					drone.ai.SetProfile(profile);

				drone.ForceRoomUpdate();
				drone.OnEntityDeath += OnDroneDeath;

				// When the holder's AI state is nonzero, the drone joins the room's threats. It is
				// then linked both ways with every living entity already on the holder's threat
				// list.
				if(entity.ai.state != 0)
				{
					entity.currentRoom.RegisterThreatEntity(drone);

					foreach (Threat.ThreatEntity threatEnt in entity.threat.threatEntityList)
					{
						if(!threatEnt.entity.dead && !drone.threat.IsThreatening(threatEnt.entity))
						{
							drone.threat.AddEntity(threatEnt.entity);
							threatEnt.entity.threat.AddEntity(drone);
						}
					}
				}

				deployedDrone = drone;
			}
			
			// This is stamped even when Drone.Spawn returned null, so a failed spawn still counts
			// as a proc.
			previousProc = Time.time;
		}
	}

	private void OnDroneDeath(Entity drone, Entity killer) {
		deployedDrone = null;
		previousProc = Time.time;
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_SpawnAttackDrone newObj = new ModAction_SpawnAttackDrone();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
	 	
		return newObj;
	}
}
