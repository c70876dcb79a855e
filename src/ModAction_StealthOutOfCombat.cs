/*
 * Cloaks the holder whenever it is out of combat. Every peer gets the cloak tool added, but only
 * the server or singleplayer listens to combat and target events and decides when to cloak.
 * Leaving combat schedules a cloak once the game is ready, and an override target set while
 * cloaked breaks the cloak.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModAction_StealthOutOfCombat : ItemModifierAction
{
	GameEntity parentEntity;
	EntityAction_CloakEffect cloakEffect;

	public ModAction_StealthOutOfCombat() {
	}
	
	public override string GetDescription()
	{
		return "Stealth out of combat";
	}
	
	public override string GetActionDescription() 
	{
		return string.Empty;
	}

	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		// The holder is stored so the event handlers can ignore events raised by other entities.
		parentEntity = entity;
		cloakEffect = new EntityAction_CloakEffect (entity);
		entity.toolList.Add (cloakEffect);

		// server & singleplayer only
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) 
		{
			entity.OnEntityCombatStateChange += OnEntityCombatStateChange;
			entity.OnEntityTargetChange += OnEntityTargetChange;
			// Both target events share one handler, which reacts only when isOverride is true and
			// the target is non-null.
			entity.OnEntitySetOverrideTarget += OnEntityTargetChange;
			MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine (ApplyStealthSometimeInTheFuture ());
		}
	}

	void OnEntityCombatStateChange(Entity ent, bool enteredCombat) {

		GameEntity gEnt = (GameEntity)ent;
		// Leaving combat triggers a new cloak attempt unless the entity is already cloaked, dead
		// or incapacitated.
		if (gEnt == parentEntity && !enteredCombat && !gEnt.cloaked && !gEnt.dead && ! gEnt.incapacitated) {
			gEnt.StartCoroutine (ApplyStealthSometimeInTheFuture ());
		}
	}

	void OnEntityTargetChange(Entity ent, Entity target, bool isOverride) {
		GameEntity gEnt = (GameEntity)ent;
		if (gEnt == parentEntity && target != null && isOverride) {
			if (gEnt.cloaked) {
				gEnt.ApplyStealthEffect (false,true);
				cloakEffect.Use (gEnt);
				gEnt.StopCoroutine ("ApplyStealthSometimeInTheFuture");
			}
		}
	}

	IEnumerator ApplyStealthSometimeInTheFuture() {
		while(MonoSingleton<InitGame>.instance == null || !MonoSingleton<InitGame>.instance.gameReady)
			yield return null;

		// These are checked again after the wait, because the entity may have died or entered
		// combat in the meantime.
		if(parentEntity.dead || parentEntity.incapacitated || parentEntity.inCombat)
			yield break;
		
		parentEntity.ApplyStealthEffect(true, true);
		cloakEffect.Use (parentEntity);
	}

	public override void Proc(GameEntity entity, GameEntity target, InventoryItem item)
	{

		base.Proc(entity, target, item);
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_StealthOutOfCombat newObj = new ModAction_StealthOutOfCombat();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
