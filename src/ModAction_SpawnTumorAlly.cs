/*
 * On the server or in singleplayer, occasionally spawns one friendly tumor sub-entity beside the
 * holder with the aggressive pet AI. The stored tumor reference blocks further spawns until its
 * death handler clears it, and both spawning and death stamp previousProc.
 */
using UnityEngine;

public class ModAction_SpawnTumorAlly : ItemModifierAction
{
	private GameEntity deployedTumor;

	public ModAction_SpawnTumorAlly() {
	}
	
	public override string GetDescription() {
		return "Chance to spawn a friendly tumor when attacking";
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
		
		// The odds match the drone actions: fire rate 4 gives a 5 / 4 = 1.25% roll, and only after
		// 5 seconds since the last proc.
		if (deployedTumor == null && timeSinceLastProc > 5f && Random.Range(0f, 100f) < (5f / entity.actualStatics.TotalFireRate(entity.mainWeapon.actualStats))) {

			GameObject model = EntityModelManager.instance.GetModel("friendly_tumor");
			if (model != null)
			{
				GameEntity tumor = SubEntity.SpawnSubEntity(model, entity.currentRoom, 
					entity.transform.position + new Vector3(Random.Range(-0.5f, 0.5f), 0, 0), entity, true, false) as GameEntity;

				deployedTumor = tumor;

				tumor.ai.SetProfile(MonoSingleton<EntityAIProfileManager>.instance.GetProfile("pet_aggressive"));
				tumor.OnEntityDeath += OnTumorDeath;
			}
			
			// This is stamped even when the model is missing; in that case no tumor exists to
			// block the next roll.
			previousProc = Time.time;
		}
	}
	
	private void OnTumorDeath(Entity tumor, Entity killer) {
		deployedTumor = null;
		previousProc = Time.time;
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_SpawnTumorAlly newObj = new ModAction_SpawnTumorAlly();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
	 	
		return newObj;
	}
}
