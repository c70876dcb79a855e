/*
 * On the server or in singleplayer, each call spawns one cyborg spider sub-entity near the holder
 * with the aggressive pet AI and stamps previousProc.
 */
using UnityEngine;

/// <summary>
/// Spawns a friendly cyborg spider at 0 health.
/// </summary>
public class ModAction_SpawnSpiders: ItemModifierAction {
	int spiderCount = 1;
	
	public ModAction_SpawnSpiders() {
	}
	
	public override string GetDescription() {
		// The wording follows spiderCount: 1 gives "1 cyborg spider" and 3 gives "3 cyborg
		// spiders".
		return "Spawns "+spiderCount+" cyborg spider" + (spiderCount == 1 ? "" : "s") + " at 0 health";
	}
	
	public override string GetActionDescription() {
		return string.Empty;
	}
	
	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		GameObject model = EntityModelManager.instance.GetModel("subentity_spider");
		if (model != null)
		{
			// The spider is placed up to 0.5 units left or right of the holder, at the same
			// height.
			GameEntity spider = SubEntity.SpawnSubEntity(model, entity.currentRoom, 
				entity.transform.position + new Vector3(Random.Range(-0.5f, 0.5f), 0, 0), entity, true, false) as GameEntity;

			spider.ai.SetProfile(MonoSingleton<EntityAIProfileManager>.instance.GetProfile("pet_aggressive"));
		}

		previousProc = Time.time;
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_SpawnSpiders newObj = new ModAction_SpawnSpiders();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		// Integer division: level 45 gives 45 / 20 + 1 = 3, and level 19 gives 1. The result is
		// written to this instance's spiderCount.
		this.spiderCount = (parentItem.itemLevel/20)+1;
		return newObj;
	}
}
