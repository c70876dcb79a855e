/*
 * On the server or in singleplayer, occasionally spawns one healer drone for the holder. It sets
 * the drone's healing from item level and the holder's healing bonus, and syncs the spawn to
 * clients when hosting. As with the attack drone, a living drone blocks new spawns until its death
 * clears the field.
 */
using UnityEngine;

/// <summary>
/// An action that spawns a healing drone in combat
/// </summary>
public class ModAction_SpawnHealingDrone : ItemModifierAction
{
	private Drone deployedDrone;
	
	public ModAction_SpawnHealingDrone() {
	}
	
	public override string GetDescription() {
		return "Chance to spawn a healing drone when attacking";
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
		
		// This uses the same gate as the attack drone: no living drone, more than 5 seconds since
		// the last proc, and a roll of 5 / fire-rate percent.
		if (deployedDrone == null && timeSinceLastProc > 5f && Random.Range(0f, 100f) < (5f / entity.actualStatics.TotalFireRate(entity.mainWeapon.actualStats))) {

			string droneType = "healer_drone";
			int newSeed = Random.seed;
			
			Drone drone = Drone.Spawn(droneType, entity, 0f);

			EnemyAbility_DroneHeal toolUsage = drone.GetToolUsage<EnemyAbility_DroneHeal>();
			if(toolUsage != null)
			{
				// This equals 12.5 per item level plus a tenth of the healing bonus: level 10 with
				// bonus 50 gives 125 + 5 = 130.
				float healAmount = 5f * item.itemLevel * 2.5f + (entity.actualStatics.TotalHealingBonus() / 10f);
				toolUsage.SetHealingAmount(healAmount);
			}

			if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
				HostSend.EntitySync.SpawnDrone(droneType, drone.id, drone.transform.position, drone.floorOffset, newSeed, entity, 0f, false);

			drone.OnEntityDeath += OnDroneDeath;
			deployedDrone = drone;
			
			previousProc = Time.time;
		}
	}

	private void OnDroneDeath(Entity drone, Entity killer) {
		deployedDrone = null;
		previousProc = Time.time;
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_SpawnHealingDrone newObj = new ModAction_SpawnHealingDrone();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
	 	
		return newObj;
	}
}
